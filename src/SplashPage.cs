/*
 * Shows a splash screen with a centred image and an activity indicator bound to IsBusy. A message
 * block and a LOGIN / SIGN UP button row start fully transparent. On appearing it hides the status
 * bar. Unless the view model reports IsConfigured, it subscribes to a "splash" message and
 * unsubscribes on disappearing. When the message arrives, ToggleMessaging shrinks the image, moves
 * it towards the top and pins it there, then fades in the message and then the buttons. Each
 * button opens a modal navigation page built for its view model type.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class SplashPage : BaseView<SplashViewModel>
    {
        /// <summary>
        /// Kept as fields because ToggleMessaging animates and re-positions these views after
        /// construction.
        /// </summary>
        private readonly Image image;
        private readonly RelativeLayout layout;
        private readonly RelativeLayout messageLayout;
        private readonly StackLayout hstack;
        public override string ID { get { return "splash"; } }

        public SplashPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            image = new Image
                    {
                        Source = "splash.png"
                    };

            var activity = new ActivityIndicator
                           {
                               IsRunning = true
                           };

            activity.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

            layout = new RelativeLayout();
            // Centred by its own measured size, with width set to the parent's width.
            layout.Children.Add(image, Constraint.RelativeToParent(p => (p.Width - image.Width) * 0.5), Constraint.RelativeToParent(p => (p.Height - image.Height) * 0.5), Constraint.RelativeToParent(p => p.Width));
            layout.UpdateConstraints(image);
            // The indicator sits at 70% of the page height, below the centred image.
            layout.Children.Add(activity, Constraint.RelativeToParent(p => (p.Width - activity.Width) * 0.5), Constraint.RelativeToParent(p => p.Height * 0.7f));
            layout.UpdateConstraints(activity);

            var titleLabel = new Label
                             {
                                 FontFamily = FontFamily.Condensed,
                                 FontAttributes = FontAttributes.Bold,
                                 FontSize = Device.OnPlatform(Screen.IsPlusSize ? FontSize.ExtraLarge : FontSize.Large, FontSize.Large, FontSize.Large),
                                 Text = "Now it's easy for families\nto stay connected.",
                                 TextColor = Colours.DarkText,
                                 XAlign = TextAlignment.Center,
                                 LineBreakMode = LineBreakMode.WordWrap
                             };

            var mainLabel = new Label
                            {
                                FontFamily = FontFamily.Light,
                                FontSize = Device.OnPlatform(Screen.IsPlusSize ? FontSize.MediumLarge : FontSize.SmallMedium, FontSize.Small, FontSize.Small),
                                Text = "MimeTro encourages positive communication to help you build a stronger family.\n\nShare private messages, calendars and other info with your mob. All you need is an email to sign up.",
                                TextColor = Colours.DarkText,
                                XAlign = TextAlignment.Center
                            };

            // Starts invisible; only ToggleMessaging raises its opacity to 1.
            messageLayout = new RelativeLayout { Opacity = 0 };
            // The title is 70% of the parent's width and the body 75%, each centred by its own
            // width. The body starts 20 below the title and is half the parent's height.
            messageLayout.Children.Add(titleLabel, Constraint.RelativeToParent(p => (p.Width - titleLabel.Width) / 2), Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => p.Width * 0.70f));
            messageLayout.UpdateConstraints(titleLabel);
            messageLayout.Children.Add(mainLabel, Constraint.RelativeToParent(p => (p.Width - mainLabel.Width) / 2), Constraint.RelativeToView(titleLabel, (p, v) => v.Y + v.Height + 20), Constraint.RelativeToParent(p => p.Width * 0.75), Constraint.RelativeToParent(p => p.Height * 0.5));
            messageLayout.UpdateConstraints(mainLabel);


            // The message block's top is at 40% of the page height.
            layout.Children.Add(messageLayout, Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => p.Height * 0.40f), Constraint.RelativeToParent(p => p.Width));


            // Also starts at opacity 0 and is faded in last, after the message.
            hstack = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Padding = 10,
                            Spacing = 10,
                            Children =
                            {
                                RoundedButton<LoginViewModel>("LOGIN", 130),
                                RoundedButton<RegisterViewModel>("SIGN UP", 130),
                            },
                            Opacity = 0
                        };

            // Centred horizontally by its own width, with its bottom 20 above the page bottom.
            layout.Children.Add(hstack, Constraint.RelativeToParent(p => (p.Width - hstack.Width) / 2), Constraint.RelativeToParent(p => p.Height - hstack.Height - 20));

            layout.UpdateConstraints(hstack);

            Content = layout;
        }

        /// <summary>
        /// Wraps the base RoundedButton and adds navigation to the page created for TViewModel.
        /// </summary>
        private Button RoundedButton<TViewModel>(string text, double width = 130) where TViewModel : class
        {
            var button = RoundedButton(text, width);

            button.Clicked += async (sender, e) =>
                                    {
                                        // Wrapping the created page in a NavigationPage gives the
                                        // modal its own navigation stack.
                                        var page = new NavigationPage(XLabs.Forms.Mvvm.ViewFactory.CreatePage(typeof(TViewModel)) as Page);
                                        await Navigation.PushModalAsync(page);
                                    };

            return button;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            App.Instance.Platform.SetStatusBarHidden(state:true);

            // Returns early when configured, leaving the message and buttons transparent on this
            // page.
            if (ViewModel.IsConfigured)
                return;

            // Subscribed with this page as subscriber. OnDisappearing must use the same string
            // type and "splash" name to remove it.
            MessagingCenter.Subscribe<string>(this, "splash", async msg => await this.ToggleMessaging());

        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<string>(this, "splash");
            base.OnDisappearing();
        }

        private async Task ToggleMessaging()
        {
            // Copies the image's bounds and changes only Top, to 10% of the content height (600
            // gives 60). X, width and height stay as they are.
            var position = image.Bounds;
            position.Top = this.Content.Height * 0.1;

            // The scale (200 ms) and the move (250 ms) run together; execution continues once both
            // finish.
            await Task.WhenAll(
                                image.ScaleTo(0.8, 200),
                                image.LayoutTo(position, 250, Easing.SinInOut)
                              );

            // The visual width after scaling, for example 400 * 0.8 = 320, is used to re-centre
            // the image.
            var imageWidth = (image.Width * image.Scale);

            // LayoutTo's position lasts only until the next layout pass. Adding the image with new
            // constraints keeps it at 10% height, centred by its scaled width.
            layout.Children.Add(image, Constraint.RelativeToParent(p => (p.Width - imageWidth) / 2), Constraint.RelativeToParent(p => p.Height * 0.1));

            // The fades run in sequence: the message over 250 ms, then the buttons over 250 ms.
            await messageLayout.FadeTo(1, 250, Easing.SinIn);
            await hstack.FadeTo(1, 250);
        }
    }
}
