/*
 * Builds a scrolling page with a child's round avatar over a background card, followed by four
 * measurement rows bound to KidsVitalStatsViewModel properties. The avatar is centred and placed
 * widthAvatar lower than where it ends up. OnAppearing animates it up by that amount with a
 * bounce, and OnDisappearing moves it straight back down so the animation repeats on the next
 * appearance. Configure adds an edit toolbar button bound to the view model's command and selected
 * user, and only when editing is allowed.
 */
using System;

using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace MimeTro.Core
{
    public class KidsVitalStatsPage : BaseView<KidsVitalStatsViewModel>
    {
        readonly ExtendedCircleImage avatarImage;
        readonly double widthAvatar;

        public override string ID {
            get { return "ourmob.profile.vitalstats"; }
        }

        public KidsVitalStatsPage ()
        {
            Title      = "Vital Stats";

            BackgroundColor = Colours.VitalStatsBlue;

            var contentLayout = new RelativeLayout ();

            // The card takes 70% of the screen width and x centres it; for example, a 400-wide
            // screen gives a width of 280 and x = 60.
            var imageWidth = Screen.Width * 0.70f;

            var x = (Screen.Width - imageWidth) / 2f;

            // The single action is the iOS argument of Device.OnPlatform, so the shadow is added
            // only on iOS. It is added before the card, so it is drawn beneath it at the same
            // position.
            Device.OnPlatform (() => {
                var shadow = new Image () { Source = "vital_stats_bg_shadow.png" };
                contentLayout.Children.Add (shadow,
                    Constraint.RelativeToParent (p => x),
                    Constraint.RelativeToParent (p => 20f)
                );
            });

            // The avatar diameter is 26.6% of the screen width, about 106.4 on a 400-wide screen.
            widthAvatar   = Screen.Width * 0.266f;
            avatarImage = new ExtendedCircleImage () {
                Aspect      = Aspect.AspectFill,
                BorderColor = Color.White,
                BorderWidth = 0,
                WidthRequest= widthAvatar,
                HeightRequest = widthAvatar,
            };
            avatarImage.SetBinding (Image.SourceProperty, "AvatarImage");
            contentLayout.Children.Add (avatarImage, 
                Constraint.RelativeToParent ((parent) => {
			    // Uses the avatar's own laid-out width, so it stays centred whatever size it
			    // renders at.
			    return (parent.Width - avatarImage.Width) / 2;
                }),
                Constraint.RelativeToParent ((parent) => {
                // The top is 14% of the parent width plus widthAvatar; for a 400-wide parent that
                // is 56 + 106.4 = 162.4, and OnAppearing lifts it to 56.
                return (parent.Width * 0.14) + widthAvatar;
                })
            );
            contentLayout.UpdateConstraints(avatarImage);

            // The height is the width divided by a fixed ratio, so a 280-wide card is about 395.7
            // high.
            var bgImage = new Image () { Source = "vital_stats_bg.png", WidthRequest = imageWidth, HeightRequest = (imageWidth / 0.7075606276747504), Aspect = Aspect.AspectFit };
            contentLayout.Children.Add (bgImage,
                Constraint.RelativeToParent (p => x),
                Constraint.RelativeToParent (p => 20f)
            );
            contentLayout.UpdateConstraints(bgImage);

            var linesLayout = new StackLayout () { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand };
            linesLayout.Padding = 0;

            linesLayout.Children.Add (TextLine("HEIGHT", "Height"));
            linesLayout.Children.Add (TextLine("SHIRT SIZE", "ShirtSize"));
            linesLayout.Children.Add (TextLine("PANTS SIZE", "PantSize"));
            // The last row passes false, so no separator line is drawn under it.
            linesLayout.Children.Add (TextLine("SHOE SIZE", "ShoeSize", false));

            // The rows start 10 below the card's bottom edge and span the full parent width.
            contentLayout.Children.Add (linesLayout,
                Constraint.RelativeToParent (p => 0),
                Constraint.RelativeToView (bgImage, (p, v) => v.Y + v.Height + 10),
                Constraint.RelativeToParent (p => p.Width)
            );
            contentLayout.UpdateConstraints(linesLayout);

            Content = new ScrollView () { 
                Content = contentLayout
            };
        }

        /// <summary>
        /// Must be called separately from construction; without a true argument the page has no
        /// edit button.
        /// </summary>
        public void Configure(bool canEditProfile)
        {
            if (canEditProfile)
            {
                var editButton = new ToolbarItem { Icon = "edit_pencil.png" };

                // Both bindings resolve against the page's binding context, so they are bound to
                // the view model's command and its SelectedUser.
                editButton.SetBinding (ToolbarItem.CommandProperty, (KidsVitalStatsViewModel vm) => vm.NavigateToEditVitalStats);
                editButton.SetBinding (ToolbarItem.CommandParameterProperty, (KidsVitalStatsViewModel vm) => vm.SelectedUser);

                ToolbarItems.Add (editButton);
            }
        }

        /// <summary>
        /// One line of textual infomation
        /// </summary>
        /// <returns>The line.</returns>
        /// <param name="placeholder">Label for the measurement</param>
        /// <param name="binding">Text for the measurement (could be empty)</param>
        private static View TextLine (string placeholder, string binding, bool showLine = true)
        {
            var leftLabel = new Label { FontFamily = FontFamily.Condensed, FontSize = FontSize.MediumLarge, Text = placeholder, TextColor = Color.White, LineBreakMode = LineBreakMode.NoWrap, HorizontalOptions = LayoutOptions.StartAndExpand };

            var rightLabel = new Label { FontFamily = FontFamily.Light, FontSize = FontSize.Medium, TextColor = Color.White, Opacity = 0.8f, LineBreakMode = LineBreakMode.TailTruncation, XAlign = TextAlignment.End, HorizontalOptions = LayoutOptions.EndAndExpand };
            // The binding is a property name on the view model, so the value shows as the
            // right-hand text and is truncated at the tail when too long.
            rightLabel.SetBinding(Label.TextProperty, binding);

            var layout = new AbsoluteLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            if (showLine)
            {
                var line = LayoutExtensions.GreyLine();
                line.Opacity = 0.5;
                // A proportional Y of 1 pins the line to the bottom, a proportional width of 1
                // makes it full width, and a height of -1 lets it size itself.
                layout.Children.Add(line, new Rectangle(0, 1, 1, -1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            }
            var textLayout = new StackLayout { Children = { leftLabel, rightLabel }, Orientation = StackOrientation.Horizontal, Padding = new Thickness(20, 10) };
            // Added after the line, so the text is drawn above it; it is pinned top-left at full
            // width with its natural height.
            layout.Children.Add(textLayout, new Rectangle(0, 0, 1, -1), AbsoluteLayoutFlags.WidthProportional);

            return layout;
        }

        /// <summary>
        /// Starts from the lowered bounds set by the layout constraints or by OnDisappearing.
        /// </summary>
        protected override async void OnAppearing ()
        {
            base.OnAppearing ();
            // Animate In
            var x = avatarImage.Bounds;
            // Moves the avatar up by exactly the extra offset over 300 ms.
            x.Y -= widthAvatar;
            await avatarImage.LayoutTo(x, 300, Easing.BounceOut);
        }

        protected override void OnDisappearing ()
        {
            base.OnDisappearing ();
            // Animate Out
            var x = avatarImage.Bounds;
            // Layout applies the bounds instantly with no animation, restoring the lowered start
            // position for the next OnAppearing.
            x.Y += widthAvatar;
            avatarImage.Layout(x);
        }
    }
}
