/*
 * Builds a password-change screen whose controls are bound by name to the view model's state. The
 * entry and the button follow ShowChangeButton, the status label takes its text and colour from
 * MessageText and MessageColour, and the spinner follows IsBusy. Advice text, entry, underline,
 * button, message and spinner sit in one padded column inside a scroll view that fills the page.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace MimeTro.Core
{
    public class ChangePasswordPage : BaseView<ChangePasswordViewModel>
    {
        public override string ID
        {
            get
            {
                return "profile.edit.password";
            }
        }

		public ChangePasswordPage ()
		{
			Title = "Change Password";

			var layout = new RelativeLayout ();

            var adviceLabel = new Label{ FontSize = FontSize.MicroSmall, Text = "Want to change your password to something that's easy to remember? Try combining two words, like \"DogPizza\".", TextColor = Colours.DarkText };

            var entry = EntryTextField("Password","Password",true);
            // Binding IsEnabled to ShowChangeButton locks the field once the view model hides the
            // button after a successful change.
            entry.SetBinding(IsEnabledProperty, "ShowChangeButton");
            entry.Completed += (object sender, EventArgs e) => 
            {};
                
            var indicator = new ActivityIndicator{ IsRunning = true };
            // IsRunning starts true here, but the IsBusy binding replaces that value once a
            // binding context is applied.
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

            var label = new Label
            {
                FontSize = FontSize.SmallMedium,
                TextColor = Colours.Blue,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.WordWrap,
                XAlign = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, "MessageText");
            // The colour binding overrides the blue set above whenever MessageColour changes, so
            // errors can show in red.
            label.SetBinding(Label.TextColorProperty, "MessageColour");
            
            var changePassword = RoundedButton("CHANGE PASSWORD", 220, "ChangePassword");
            // Hiding the button rather than disabling it removes it from the column, so it cannot
            // be pressed again after a success.
            changePassword.SetBinding(IsVisibleProperty,"ShowChangeButton");

            var scroller = new ScrollView();

            var contentSection = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 40,
                Spacing = 0,
                Children =
                {
                    adviceLabel,

                    Spacer(20), 

                    entry,

                    GreyLineWithEntryText(), 

                    Spacer (70),

                    changePassword,

                    Spacer (20),

                    label,

                    Spacer (5),

                    indicator
                }
            };

            scroller.Content = contentSection;

            // The scroll view is pinned at the origin and sized to the parent's full width and
            // height.
            layout.Children.Add(scroller,
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => p.Height));

            Content = layout;
		}
    }
}
