/*
 * Builds the registration terms page, which has no navigation bar. It shows a header, three
 * centred summary lines, a row where an accept button sits beside a sentence split into label
 * fragments, and an activity indicator bound to IsBusy. The accept button runs the binding
 * context's Register command. On click it also swaps to a tick image and disables itself.
 * Fragments given a URL become tappable links that log an analytics event and open that address.
 * Fragments are placed by RelativeToView constraints, each anchored to the one before it, so the
 * split sentence reads as continuous text.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class RegisterTermsPage : BaseView<RegisterTermsViewModel>
    {
        public override string ID { get { return "regsiter.terms"; } }

        public RegisterTermsPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            var header = HeaderLayout("Terms & Conditions", Colours.UserOrange, "Close", "header_back.png");

            var layout = new RelativeLayout();

            layout.Children.Add(header, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(p => p.Width));

            var termsLayout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // Transparent background and zero border leave only the image visible as the checkbox.
            var acceptTermsButton = new Button
            {
                BackgroundColor = Color.Transparent,
                Image = "terms.png",
                BorderRadius = 0,
                BorderWidth = 0
            };

            // A tap runs both the bound command and this Clicked handler; the handler then
            // disables the button, so later taps trigger neither.
            acceptTermsButton.SetBinding(Button.CommandProperty, "Register");
            acceptTermsButton.Clicked += (sender, e) =>
                                         {
                                             acceptTermsButton.Image = "terms_tick.png";
                                             acceptTermsButton.IsEnabled = false;
                                         };

            // The sentence is split so "Terms" and "Privacy Policy" can be coloured and tapped on
            // their own. Leading and trailing spaces in the strings supply the gaps between
            // fragments.
            var label = LabelTerms("By registering for MimeTro, you agree to");
            var second = LabelTerms("our ");
            var tc = LabelTerms("Terms", true, "http://www.app.example/terms.html");
            var and = LabelTerms(" and that you have read our ");
            var pp = LabelTerms("Privacy Policy", true, "http://www.app.example/privacy.html");
            var cookie = LabelTerms(" including our cookie use.");

            // Fixed 50x40 box at the top-left of termsLayout; every fragment's position chains
            // back to this button.
            termsLayout.Children.Add(acceptTermsButton, () => 0, () => 0, () => 50, () => 40);

            // The first line starts 10 right of the button and 5 above its top: with X=0 and width
            // 50 that gives X=60, Y=-5.
            termsLayout.Children.Add(label, Constraint.RelativeToView(acceptTermsButton, (p, v) => v.X + v.Width + 10), Constraint.RelativeToView(acceptTermsButton, (p, v) => v.Y - 5));
            // Each new line shares the first label's X and starts 4 below the line above.
            // Fragments within a line start at the previous fragment's right edge.
            termsLayout.Children.Add(second, Constraint.RelativeToView(label, (p, v) => v.X), Constraint.RelativeToView(label, (p, v) => v.Y + v.Height + 4));
            termsLayout.Children.Add(tc, Constraint.RelativeToView(second, (p, v) => v.X + v.Width), Constraint.RelativeToView(second, (p, v) => v.Y));
            termsLayout.Children.Add(and, Constraint.RelativeToView(tc, (p, v) => v.X + v.Width), Constraint.RelativeToView(tc, (p, v) => v.Y));

            // The third line is anchored to "second", not "label", so it stacks below the middle
            // line.
            termsLayout.Children.Add(pp, Constraint.RelativeToView(second, (p, v) => v.X), Constraint.RelativeToView(second, (p, v) => v.Y + v.Height + 4));
            termsLayout.Children.Add(cookie, Constraint.RelativeToView(pp, (p, v) => v.X + v.Width), Constraint.RelativeToView(pp, (p, v) => v.Y));

            var activity = new ActivityIndicator
            {
                IsRunning = true
            };

            // Once a binding context is set, the binding replaces the initial IsRunning=true with
            // the view model's IsBusy.
            activity.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

            var vstack = new StackLayout()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = 30,
                Spacing = 10,
                Children =
                {
                    LabelSummary("Please take time to read our terms and conditions."),
                    LabelSummary("To keep families safe, all communications in the app is for keeps, which means you can’t delete it."),
                    LabelSummary("MimeTro users take their own responsibility for sharing information and should respect existing legal family arrangements.")
                }
            };

            // The lambda reads header.Height at layout time, so the summary sits 30 below whatever
            // height the header ends up with.
            layout.Children.Add(vstack, Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => header.Height + 30), Constraint.RelativeToParent(p => p.Width));
            layout.UpdateConstraints(vstack);

            // Centred using the block's own measured width: a parent 400 wide and a block 300 wide
            // gives X=50. The top sits 140 above the parent's bottom.
            layout.Children.Add(termsLayout, Constraint.RelativeToParent(p => (p.Width - termsLayout.Width) * 0.5), Constraint.RelativeToParent(p => p.Height - 140));
            layout.UpdateConstraints(termsLayout);

            // Centred the same way, 50 above the bottom, below the terms block.
            layout.Children.Add(activity, Constraint.RelativeToParent(p => (p.Width - activity.Width) * 0.5), Constraint.RelativeToParent(p => p.Height - 50));
            layout.UpdateConstraints(activity);

            this.Content = layout;
        }

        protected Label LabelSummary(string text)
        {
            return new Label
                   {
                       FontFamily = FontFamily.Light,
                       FontSize = Device.OnPlatform(Screen.IsPlusSize ? FontSize.Medium : FontSize.Small, FontSize.SmallMedium, FontSize.Small),
                       Text = text,
                       TextColor = Colours.DarkText,
                       XAlign = TextAlignment.Center
                   };
        }

        /// <summary>
        /// highlight only changes the colour; a link needs a non-empty url.
        /// </summary>
        protected Label LabelTerms(string text, bool highlight = false, string url = null)
        {
            var label = new Label
                        {
                            Text = text,
                            TextColor = highlight ? Colours.Blue : Colours.DarkText,
                            FontSize = 13
                        };

            // A null or empty url adds no recognizer, so plain fragments ignore taps.
            if (string.IsNullOrEmpty(url) == false)
                label.GestureRecognizers.Add(new TapGestureRecognizer
                                             {
                                                 NumberOfTapsRequired = 1,
                                                 Command = StraightJacket.PrimaryUIAction(() =>
                                                                                          {
                                                                                              // The analytics event is logged before the link
                                                                                              // opens; the same event name is used for both links.
                                                                                              App.Instance.Analytics.TrackEvent("register", "tap-link");
                                                                                              Device.OpenUri(new System.Uri(url));
                                                                                          })
                                             });
            return label;
        }
    }
}
