/*
 * Builds the home dashboard over a patterned relative layout: a centred avatar of the current user
 * that opens the own profile, the first name below it, a two-column grid of six section tiles and
 * a busy indicator at the top right. Four onboarding hints float over the avatar and tiles, and
 * tapping one opens the same target as the thing it points at. On every appearance the view
 * model's flags decide which hints fade in; on leaving, all of them turn transparent again.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MimeTro.Core
{
    /// <summary>
    /// The dashboard: the current user's avatar (tap for the own profile) and one tile per section.
    /// </summary>
    public class HomePage : BaseView<HomeViewModel>
    {
        readonly ExtendedCircleImage avatarImage;
        readonly RelativeLayout profileHintLayout;
        readonly RelativeLayout ourMobHintLayout;
        readonly RelativeLayout messagesHintLayout;
        readonly RelativeLayout diaryHintLayout;

        public override string ID
        {
            get { return "home"; }
        }

        public HomePage()
        {
            Title = "Home";
            BackgroundColor = Colours.LightBackgroundForGamesPattern;

            // A quarter of the screen width, e.g. 90 on a 360-wide screen, used for both sides of
            // the avatar.
            var avatarSize = Screen.Width / 4;
            avatarImage = AvatarCircleImage(4, avatarSize, avatarSize);
            avatarImage.SetBinding(Image.SourceProperty, "CurrentUser.AvatarImage");
            avatarImage.SetBinding(ExtendedCircleImage.BorderColorProperty, "CurrentUser.BorderColour");
            avatarImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() => ViewModel.NavigateToCurrentProfile.Execute(null))
            });

            var nameLabel = new Label
            {
                FontFamily = FontFamily.Condensed,
                FontSize = FontSize.MediumLarge,
                TextColor = Colours.DarkText,
                HorizontalTextAlignment = TextAlignment.Center
            };
            nameLabel.SetBinding(Label.TextProperty, "CurrentUser.FirstName");

            var tiles = new Grid
            {
                ColumnSpacing = 10,
                RowSpacing = 10,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            // Tiles fill three rows two by two; the first number is the column, the second the
            // row. Every tile except Resources navigates by view model type.
            tiles.Children.Add(Tile("Message Board", Colours.Purple, () => OpenSection(typeof(TopicViewModel))), 0, 0);
            tiles.Children.Add(Tile("Diary", Colours.Mustard, () => OpenSection(typeof(DiaryViewModel))), 1, 0);
            tiles.Children.Add(Tile("Fridge", Colours.Pink, () => OpenSection(typeof(FridgeViewModel))), 0, 1);
            tiles.Children.Add(Tile("Our Mob", Colours.BlueMob, () => OpenSection(typeof(OurMobViewModel))), 1, 1);
            tiles.Children.Add(Tile("Kids Zone", Colours.Peach, () => OpenSection(typeof(KidsZoneViewModel))), 0, 2);
            // Resources needs the user type instead of a view model type, so it has its own
            // handler.
            tiles.Children.Add(Tile("Resources", Colours.ResourcesToggleActiveBackground, OpenResources), 1, 2);

            var processing = new ActivityIndicator { Color = Colours.DarkText };
            processing.SetBinding(ActivityIndicator.IsRunningProperty, "IsProcessing");
            processing.SetBinding(VisualElement.IsVisibleProperty, "IsProcessing");

            var layout = GamesPatternLayout();

            // Centred horizontally: x is half the width the avatar leaves free, e.g. (360 - 90) /
            // 2 = 135.
            layout.Children.Add(avatarImage,
                Constraint.RelativeToParent(p => (p.Width - avatarSize) / 2),
                Constraint.Constant(20));

            layout.Children.Add(nameLabel,
                Constraint.Constant(20),
                Constraint.RelativeToView(avatarImage, (p, v) => v.Y + v.Height + 5),
                Constraint.RelativeToParent(p => p.Width - 40));

            // The tiles start 20 below the name and reach to 20 above the bottom: with the name
            // ending at 200 in a 700-high page they span 220 to 680.
            layout.Children.Add(tiles,
                Constraint.Constant(20),
                Constraint.RelativeToView(nameLabel, (p, v) => v.Y + v.Height + 20),
                Constraint.RelativeToParent(p => p.Width - 40),
                Constraint.RelativeToView(nameLabel, (p, v) => p.Height - v.Y - v.Height - 40));

            layout.Children.Add(processing,
                Constraint.RelativeToParent(p => p.Width - 40),
                Constraint.Constant(10));

            // The profile hint sits a quarter of the width in from the left, just under the
            // avatar, and is the only hint without a down arrow.
            profileHintLayout = HintLayout(layout, "ProfileHintText", "ShowProfileHint", false,
                () => ViewModel.NavigateToCurrentProfile.Execute(null),
                Constraint.RelativeToParent(p => p.Width * 0.25),
                Constraint.RelativeToView(avatarImage, (p, v) => v.Y + v.Height));

            // Hints are 100 high, so starting 90 above the tiles makes them overlap the tiles' top
            // by 10.
            messagesHintLayout = HintLayout(layout, "ReturnHomeMessagesText", "ShowReturnMessagesHint", true,
                () => OpenSection(typeof(TopicViewModel)),
                Constraint.Constant(20),
                Constraint.RelativeToView(tiles, (p, v) => v.Y - 90));

            diaryHintLayout = HintLayout(layout, "ReturnHomeDiaryText", "ShowReturnDiaryHint", true,
                () => OpenSection(typeof(DiaryViewModel)),
                Constraint.RelativeToParent(p => p.Width * 0.5),
                Constraint.RelativeToView(tiles, (p, v) => v.Y - 90));

            // Placed a third of the way down the tiles, lower than the other two arrowed hints.
            ourMobHintLayout = HintLayout(layout, "OurMobHintText", "ShowOurMobHint", true,
                () => OpenSection(typeof(OurMobViewModel)),
                Constraint.RelativeToParent(p => p.Width * 0.5),
                Constraint.RelativeToView(tiles, (p, v) => v.Y + v.Height / 3 - 90));

            Content = layout;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Subscribed here and dropped in OnDisappearing, so each visit holds one subscription
            // and a page that is not shown gets no updates; a message sets the picture directly
            // instead of through the binding.
            MessagingCenter.Subscribe<UserModel>(this, "refresh.avatar", user =>
            {
                avatarImage.Source = user.AvatarImage;
            });

            // The flags are read once per appearance; the fades run together, and each hint whose
            // flag is off is simply hidden.
            await Task.WhenAll(
                ShowHint(profileHintLayout, ViewModel.ShowProfileHint),
                ShowHint(ourMobHintLayout, ViewModel.ShowOurMobHint),
                ShowHint(messagesHintLayout, ViewModel.ShowReturnMessagesHint),
                ShowHint(diaryHintLayout, ViewModel.ShowReturnDiaryHint));
        }

        protected override void OnDisappearing()
        {
            // Opacity goes back to 0 so the next appearance fades the hints in again instead of
            // showing them at once.
            profileHintLayout.Opacity = 0;
            ourMobHintLayout.Opacity = 0;
            messagesHintLayout.Opacity = 0;
            diaryHintLayout.Opacity = 0;
            MessagingCenter.Unsubscribe<UserModel>(this, "refresh.avatar");
            base.OnDisappearing();
        }

        void OpenSection(Type viewModelType)
        {
            ViewModel.NavigateToPage.Execute(viewModelType);
        }

        void OpenResources()
        {
            // Passes the signed-in user's type from the app context, not from the view model's
            // CurrentUser.
            ViewModel.NavigateToResources.Execute(AppContext.Current.User.UserType);
        }

        /// <summary>
        /// Makes a rounded section button with its text upper-cased; a click runs the given action.
        /// </summary>
        static Button Tile(string text, Color colour, Action action)
        {
            var button = new MimeTroExtendedButton
            {
                Text = text.ToUpper(),
                TextColor = Color.White,
                BackgroundColor = colour,
                FontFamily = FontFamily.Condensed,
                FontSize = FontSize.Large,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = 6,
                HorizontalContentAlignment = TextAlignment.Center,
                VerticalContentAlignment = TextAlignment.Center
            };
            button.Clicked += (sender, e) => action();
            return button;
        }

        /// <summary>
        /// Builds a hint from the base's hint layout with the given text and visibility binding
        /// names, makes a tap run the action, and adds it at x, y with half the parent's width and
        /// a height of 100.
        /// </summary>
        static RelativeLayout HintLayout(RelativeLayout layout, string bindingText, string bindingVisible, bool downArrow,
            Action tapped, Constraint x, Constraint y)
        {
            var hint = OnboardingHintLayout(bindingText, bindingVisible, downArrow);
            hint.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(tapped)
            });
            layout.Children.Add(hint, x, y,
                Constraint.RelativeToParent(p => p.Width * 0.5),
                Constraint.Constant(100));
            layout.UpdateConstraints(hint);
            return hint;
        }

        /// <summary>
        /// Sets visibility first, so a hint that shouldn't show is hidden without animation;
        /// otherwise it fades from its current opacity to 1 over 250 ms.
        /// </summary>
        static async Task ShowHint(RelativeLayout hint, bool show)
        {
            hint.IsVisible = show;
            if (show)
                await hint.FadeTo(1, 250);
        }
    }
}
