/*
 * Supplies an abstract page base typed by its view model, plus a kit of static and instance
 * factory helpers that build styled Xamarin.Forms controls, table cells and composite
 * RelativeLayout pieces for derived pages. Each page reports its ID to analytics whenever it
 * appears, and reads its view model by casting BindingContext. Most helpers take binding paths as
 * strings and attach them with SetBinding, so they resolve against whatever BindingContext the
 * control inherits from the page. The composite layouts position children with RelativeLayout
 * constraints, some of which read the child's own measured size. Decorative children are made
 * input transparent, so taps fall through to the outer layout that owns the gesture recognizer.
 */
namespace MimeTro.Core
{
    using System;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using Xamarin.Forms;
    using XLabs.Forms.Controls;
    using XLabs.Forms.Mvvm;

    /// <summary>
    /// Abstract page that every typed view derives from; TViewModel is only used to type the
    /// ViewModel getter, so the page works with no constraint on the type argument.
    /// </summary>
    public abstract class BaseView<TViewModel> : XLabs.Forms.Mvvm.BaseView
    {
        public const double CustomCalendarViewHeightRequest = 366;

        public const int CustomCalendarViewMaxMonths = 12;

        /// <summary>
        /// Every derived page starts with a white background; a subclass can still override it
        /// after this base constructor runs.
        /// </summary>
        protected BaseView()
        {
            this.BackgroundColor = Color.White;
        }

        /// <summary>
        /// Page name sent to analytics each time the page appears, so each subclass should return a
        /// stable, distinct value.
        /// </summary>
        public abstract string ID { get; }

        /// <summary>
        /// Casts BindingContext on each read rather than caching it, so it always reflects the
        /// current context; BindingContext must hold a TViewModel, or the cast throws.
        /// </summary>
        public TViewModel ViewModel { 
            get { return (TViewModel)BindingContext; }
        }

        /// <summary>
        /// Calls the base first so the platform appearing logic runs before the page view is
        /// tracked under ID.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.Instance.Analytics.TrackPage(this.ID);
        }

        /// <summary>
        /// Builds a borderless, full-width entry whose Text is bound to the given path using the
        /// binding's default mode; passing a null keyboard keeps the control's default keyboard.
        /// </summary>
        public static ExtendedEntry EntryTextField(string placeholder, string binding, bool isPassword = false, Keyboard keyboard = null)
        {
            var entry  = new ExtendedEntry {
                Placeholder = placeholder,
                PlaceholderTextColor = Colours.LightGrey,
                HasBorder = false,
                IsPassword = isPassword,
                Font = Fonts.MediumLarge(Fonts.Thin),
                TextColor = Colours.DarkText,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            entry.SetBinding(Entry.TextProperty, binding);

            if (keyboard != null)
            {
                entry.Keyboard = keyboard;
            }

            return entry;
        }

        /// <summary>
        /// On iOS this returns a visible light grey line under entries; on every other platform it
        /// returns a line coloured transparent.
        /// </summary>
        public static BoxView GreyLineWithEntryText()
        {
            return LayoutExtensions.Line(Device.RuntimePlatform == Device.iOS ? Colours.LightGreyLine : Color.Transparent);
        }

        public static BoxView GreyLine()
        {
            return LayoutExtensions.GreyLine();
        }

        public static BoxView Spacer(double height = 20)
        {
            return LayoutExtensions.Spacer(height);
        }

        /// <summary>
        /// Builds a pill-shaped blue button whose radius is half its height on both platforms:
        /// Android uses height 40 and radius 20, others use 34 and 17. The Command is bound only
        /// when bindCommand is non-empty, so null or "" leaves the button without a command.
        /// </summary>
        public static ExtendedButton RoundedButton(string text, double width = 130, string bindCommand = null)
        {
            var isAndroid = Device.RuntimePlatform == Device.Android;
            var fontSize = isAndroid ? FontSize.Small : FontSize.Medium;
            var height = isAndroid ? 40 : 34;
            var radius = isAndroid ? 20 : 17;

            var button = new MimeTroExtendedButton
            {
                Text = text,
                TextColor = Color.White,
                BackgroundColor = Colours.Blue,
                FontSize = fontSize,
                FontAttributes = FontAttributes.Bold,
                WidthRequest = width,
                HeightRequest = height,
                BorderRadius = radius,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                VerticalContentAlignment = TextAlignment.Center
            };

            if (!String.IsNullOrEmpty(bindCommand))
            {
                button.SetBinding(Button.CommandProperty, bindCommand);
            }

            return button;
        }

        /// <summary>
        /// White, bold, condensed title text aligned to the bottom, used as the caption inside
        /// HeaderLayout.
        /// </summary>
        public static Label HeaderTitleLabel(string text)
        {
            return new Label
            {
                FontFamily = FontFamily.Condensed,
                FontAttributes = FontAttributes.Bold,
                FontSize = FontSize.Large,
                Text = text,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End,
            };
        }

        /// <summary>
        /// Returns the header layout and hands the avatar image back through result so the caller
        /// can reach it after layout. The coloured box covers the full width and 30% of it in
        /// height; for a 360-wide parent the box is 108 high.
        /// </summary>
        public RelativeLayout CreateProfileHeader(Color boxBackgroundColor, out ExtendedCircleImage result)
        {
            var statusLabel = new Label
            {
                TextColor = Color.White,
                FontFamily = FontFamily.Thin,
                FontSize = FontSize.Medium,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // Reads the Status property from the inherited binding context.
            statusLabel.SetBinding(Label.TextProperty, "Status");

            var layout = new RelativeLayout();
            layout.BackgroundColor = Color.White;
            layout.Children.Add(new BoxView
            {
                BackgroundColor = boxBackgroundColor
            }, Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => p.Width * 0.3f));

            // The x constraint centres the label using its own width, while its width is capped at
            // the parent width minus 40.
            layout.Children.Add(statusLabel,
                Constraint.RelativeToParent(p => (p.Width - statusLabel.Width) / 2),
                Constraint.RelativeToParent(p => 10),
                Constraint.RelativeToParent(p => p.Width - 40));

            // Called after adding a child whose x constraint reads that same child's Width, the
            // same pattern used for the avatar below.
            layout.UpdateConstraints(statusLabel);

            // Diameter is a third of the screen width, not the parent width, so on a 360-wide
            // screen the circle is 120 by 120.
            var circleWidth = Screen.Width / 3;

            var avatarImage = new ExtendedCircleImage
            {
                Aspect = Aspect.AspectFill,
                BorderColor = Color.White,
                BorderWidth = 6,
                WidthRequest = circleWidth,
                HeightRequest = circleWidth
            };

            avatarImage.SetBinding(Image.SourceProperty, "AvatarImage");

            // The avatar sits 10 units below the bottom of the status label and is centred
            // horizontally by its own width.
            layout.Children.Add(avatarImage,
                Constraint.RelativeToParent(p => (p.Width - avatarImage.Width) / 2),
                Constraint.RelativeToView(statusLabel, (p, v) => v.Y + v.Height + 10));

            layout.UpdateConstraints(avatarImage);

            result = avatarImage;

            return layout;
        }

        /// <summary>
        /// Read-only cell 40 high; with a null binding its Text stays unset, otherwise it is bound
        /// OneWay so the cell never writes back.
        /// </summary>
        public static CustomLabelCell LabelCell(string placeholder, string binding = null)
        {
            var label = new CustomLabelCell
            {
                Label = placeholder,
                Height = 40
            };

            if (binding != null)
            {
                label.SetBinding(CustomLabelCell.TextProperty, binding, BindingMode.OneWay);
            }

            return label;
        }

        /// <summary>
        /// Editable 40-high cell whose text is bound TwoWay, so user edits flow back to the source
        /// property.
        /// </summary>
        public static CustomEntryCell EntryCellText(string placeholder, string binding, Keyboard keyboard = null, bool isPassword = false)
        {
            var entry = new CustomEntryCell
            {
                Label = placeholder,
                Height = 40,
                IsPassword = isPassword
            };

            entry.SetBinding(CustomEntryCell.TextProperty, binding, BindingMode.TwoWay);

            if (keyboard != null)
            {
                entry.Keyboard = keyboard;
            }

            return entry;
        }

        /// <summary>
        /// Multi-line editor cell 110 high, bound TwoWay like the entry cell.
        /// </summary>
        public static BaseCustomViewCell EditorCellText(string placeholder, string binding)
        {
            var entry = new CustomEditorCell
            {
                Label = placeholder,
                Height = 110
            };

            entry.SetBinding(CustomEditorCell.TextProperty, binding, BindingMode.TwoWay);

            return entry;
        }

        public static CustomDatePickerCell DatePickerCell(string placeholder, string binding)
        {
            var picker = new CustomDatePickerCell
            {
                Placeholder = placeholder,
                Height = 40
            };

            picker.SetBinding(CustomDatePickerCell.DateProperty, binding, BindingMode.TwoWay);

            return picker;
        }

        /// <summary>
        /// Variant where the maximum date is fixed at build time while the minimum date follows a
        /// second bound property; both date bindings are TwoWay.
        /// </summary>
        public static CustomDatePickerCell DatePickerCell(string placeholder, string binding, string bindingMinimumDate, DateTime maxDate)
        {
            var picker = new CustomDatePickerCell
            {
                Placeholder = placeholder,
                MaximumDate = maxDate,
                Height = 40
            };

            picker.SetBinding(CustomDatePickerCell.DateProperty, binding, BindingMode.TwoWay);
            picker.SetBinding(CustomDatePickerCell.MinimumDateProperty, bindingMinimumDate, BindingMode.TwoWay);

            return picker;
        }

        public static CustomTimePickerCell TimePickerCell(string placeholder, string binding)
        {
            var picker = new CustomTimePickerCell
            {
                Placeholder = placeholder,
                Height = 40
            };

            picker.SetBinding(CustomTimePickerCell.TimeProperty, binding, BindingMode.TwoWay);

            return picker;
        }

        public static CustomTextPickerCell TextPickerCell(string placeholder, string binding)
        {
            var picker = new CustomTextPickerCell
            {
                Placeholder = placeholder,
                Height = 40
            };

            picker.SetBinding(CustomTextPickerCell.TextProperty, binding, BindingMode.TwoWay);

            return picker;
        }

        /// <summary>
        /// Flat, square-cornered, borderless button whose colours are supplied by the caller.
        /// </summary>
        public static ExtendedButton ToggleExtendedButton(string text, Color backgroundColor, Color textColor)
        {
            return new MimeTroExtendedButton
                {
                    Text = text,
                    BackgroundColor = backgroundColor,
                    TextColor = textColor,
                    BorderWidth = 0,
                    BorderRadius = 0,
                    FontSize = FontSize.Medium,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalContentAlignment = TextAlignment.Center,
                    VerticalContentAlignment = TextAlignment.Center
                };
        }

        /// <summary>
        /// Circular avatar that shows "default_avatar.png" until its Source is replaced; defaults
        /// are a 2-unit white border and a 50 by 50 size.
        /// </summary>
        public static ExtendedCircleImage AvatarCircleImage(int border = 2, double width = 50, double height = 50)
        {
            return new ExtendedCircleImage
                {
                    Aspect = Aspect.AspectFill,
                    Source = "default_avatar.png",
                    BorderColor = Color.White,
                    BorderWidth = border,
                    WidthRequest = width,
                    HeightRequest = height
                };
        }

        /// <summary>
        /// Stretches the pattern image over the whole parent with fixed (0,0) origin.
        /// </summary>
        public static RelativeLayout GamesPatternLayout()
        {
            var layout = new RelativeLayout();
            var image = new Image { Source = "games_pattern.png", Aspect = Aspect.AspectFill };

            layout.Children.Add(image, 
                Constraint.Constant(0), 
                Constraint.Constant(0), 
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => p.Height));

            return layout;
        }

        /// <summary>
        /// Shortcut that uses "header_close.png" as the button image.
        /// </summary>
        public static RelativeLayout HeaderLayout(string title, Color colour, string bindCommand)
        {
            return HeaderLayout(title, colour, bindCommand, "header_close.png");
        }

        /// <summary>
        /// Header 100 high with a top-left button bound to bindCommand and a centred title. When
        /// bindTitleText is non-empty, the bound text replaces the static title once the binding
        /// resolves.
        /// </summary>
        public static RelativeLayout HeaderLayout(string title, Color colour, string bindCommand, string buttonImage, string bindTitleText = null)
        {
            var backButton = new Button
            {
                BackgroundColor = Color.Transparent,
                Image = buttonImage,
                WidthRequest = 80,
                HeightRequest = 60
            };

            backButton.SetBinding(Button.CommandProperty, bindCommand);

            var bgImage = new Image 
            { 
                Source = "games_pattern.png", 
                Aspect = Aspect.AspectFill, 
                Opacity = 0.5 };
            var titleLabel = HeaderTitleLabel(title);

            if (!String.IsNullOrEmpty(bindTitleText))
            {
                titleLabel.SetBinding(Label.TextProperty, bindTitleText);
            }

            // The header colour is drawn at 90% of its own alpha.
            var headerLayout = new RelativeLayout
            {
                BackgroundColor = colour.MultiplyAlpha(0.90f),
                HeightRequest = 100
            };

            // The half-opaque pattern starts 30% of the header height above the top and is 130%
            // tall, so for a height of 100 it spans y = -30 to 100 and fills the header.
            headerLayout.Children.Add(bgImage,
                Constraint.Constant(0),
                Constraint.RelativeToParent(p => -(p.Height * 0.3f)),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => p.Height * 1.3f));

            // The 80 by 60 back button is pinned at the top-left corner.
            headerLayout.Children.Add(backButton,
                () => 0,
                () => 0);

            // The title is centred by its own width and placed 50 from the top.
            headerLayout.Children.Add(titleLabel,
                Constraint.RelativeToParent(p => (p.Width - titleLabel.Width) / 2), 
                Constraint.RelativeToParent (p => 50));

            headerLayout.UpdateConstraints(titleLabel);

            return headerLayout;
        }

        /// <summary>
        /// Builds a rounded hint bubble with an arrow; downArrow puts the arrow below the bubble at
        /// the left, otherwise above it at the right. Visibility is bound, but the layout starts at
        /// opacity 0, so even while IsVisible is true it draws nothing until its Opacity is raised.
        /// </summary>
        public static RelativeLayout OnboardingHintLayout(string bindingText, string bindingVisible, bool downArrow = true)
        {
            var wholeLayout = new RelativeLayout();
            wholeLayout.Opacity = 0;
            wholeLayout.IsEnabled = true;
            wholeLayout.InputTransparent = false;

            wholeLayout.SetBinding(VisualElement.IsVisibleProperty, bindingVisible);

            // All children are disabled and input transparent, leaving the outer layout as the
            // only element that receives touches.
            var arrow = new Image {Source = (downArrow ? "hint_arrow_down.png" : "hint_arrow_up.png")};
            arrow.IsEnabled = false;
            arrow.InputTransparent = true;

            // With downArrow the arrow sits at x 20 and y at 70% of the height; otherwise it sits
            // at y 0 and 20 from the right edge, using its own width.
            wholeLayout.Children.Add(arrow, 
                Constraint.RelativeToParent(p => downArrow ? 20 : p.Width - arrow.Width - 20), 
                Constraint.RelativeToParent(p => downArrow ? p.Height * 0.7f : 0));
            wholeLayout.UpdateConstraints (arrow);

            var outerbox = new RoundedBoxView { BackgroundColor = Colours.OnboardingHintBackground, CornerRadius = 10 };
            outerbox.IsEnabled = false;
            outerbox.InputTransparent = true;
            // The bubble takes the top 70% of the height; when the arrow is on top, the bubble
            // starts below it. For a height of 200 the bubble is 140 high and a down arrow starts
            // at y 140.
            wholeLayout.Children.Add(outerbox, 
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => (downArrow ? 0 : arrow.Height)),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => p.Height * 0.7f));

            // Medium is the fallback for any platform other than iOS and Android; iOS drops to
            // SmallMedium unless Screen reports a plus-size device, and Android uses Small.
            var fontSize = FontSize.Medium;
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    fontSize = !Screen.IsPlusSize ? FontSize.SmallMedium : FontSize.Medium;
                    break;
                case Device.Android:
                    fontSize = FontSize.Small;
                    break;
            }
            var label = new Label { TextColor = Color.White, 
                FontSize = fontSize, 
                LineBreakMode = LineBreakMode.WordWrap, 
                HorizontalTextAlignment = TextAlignment.Center, 
                VerticalTextAlignment = TextAlignment.Center };
            label.IsEnabled = false;
            label.InputTransparent = true;

            label.SetBinding(Label.TextProperty, bindingText);

            var stack = new StackLayout { Padding = new Thickness(10) };
            stack.Children.Add(label);
            stack.IsEnabled = false;
            stack.InputTransparent = true;

            // The padded text stack is centred by its own width and starts 5 below the top of the
            // bubble in both orientations.
            wholeLayout.Children.Add(stack, 
                Constraint.RelativeToParent(p => (p.Width - stack.Width) * 0.5),
                Constraint.RelativeToParent(p => (downArrow ? 5 : arrow.Height + 5)));

            wholeLayout.UpdateConstraints(stack);
            return wholeLayout;
        }

        /// <summary>
        /// Banner 150 high whose visibility follows "ShowProfanity". A single tap anywhere on it
        /// hides it, and because BannerLayout binds IsVisible TwoWay, that false is written back to
        /// the source property.
        /// </summary>
        public static RelativeLayout ProfanityLayout()
        {
            var layout = BannerLayout("ProfanityText", "ShowProfanity", 150);
            layout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = StraightJacket.PrimaryUIAction(() => layout.IsVisible = false)
            });
            return layout;
        }

        /// <summary>
        /// Builds a dismissible message banner. Its children are input transparent so a tap
        /// anywhere reaches gesture recognizers on the outer layout. IsVisible is bound TwoWay so
        /// hiding the view updates the bound property.
        /// </summary>
        public static RelativeLayout BannerLayout(string bindingText, string bindingVisible, double heightRequest = 100)
        {
            var wholeLayout = new RelativeLayout();
            wholeLayout.IsEnabled = true;
            wholeLayout.InputTransparent = false;
            wholeLayout.SetBinding(VisualElement.IsVisibleProperty, bindingVisible, BindingMode.TwoWay);

            var bannerBox = new RoundedBoxView { BackgroundColor = Colours.BannerBackground, CornerRadius = 8 };
            bannerBox.IsEnabled = false;
            bannerBox.InputTransparent = true;
            // The rounded box is 90% of the parent width, centred by its own width, 20 from the
            // top and heightRequest + 20 tall; the default 100 gives a height of 120.
            wholeLayout.Children.Add (bannerBox, 
                Constraint.RelativeToParent(p => (p.Width - bannerBox.Width) * 0.5),
                Constraint.RelativeToParent(p => 20),
                Constraint.RelativeToParent(p => p.Width * 0.9f),
                Constraint.RelativeToParent(p => heightRequest + 20));
            wholeLayout.UpdateConstraints(bannerBox);

            var arrow = new Image {Source = "close.png", Aspect = Aspect.AspectFill };
            arrow.WidthRequest = 16;
            arrow.HeightRequest = 16;
            arrow.IsEnabled = false;
            arrow.InputTransparent = true;
            // The 16 by 16 close icon is offset 15 right and 17 down from the box's top-left
            // corner.
            wholeLayout.Children.Add(arrow,
                Constraint.RelativeToView(bannerBox, (p, v) => v.X + 15),
                Constraint.RelativeToView(bannerBox, (p, v) => v.Y + 17));

            var label = new Label { 
                FontSize = FontSize.SmallMedium, 
                TextColor = Color.White, 
                LineBreakMode = LineBreakMode.WordWrap
            };
            label.IsEnabled = false;
            label.InputTransparent = true;

            label.SetBinding(Label.TextProperty, bindingText);

            // The text is inset 40 from the box's left and 15 from its top, with 60 taken from the
            // width and 30 from the height; in a 120-high box it gets 90.
            wholeLayout.Children.Add(label,
                Constraint.RelativeToView(bannerBox, (p, v) => v.X + 40),
                Constraint.RelativeToView(bannerBox, (p, v) => v.Y + 15),
                Constraint.RelativeToView(bannerBox, (p, v) => v.Width - 60),
                Constraint.RelativeToView(bannerBox, (p, v) => v.Height - 30));

          
            return wholeLayout;

        }

        /// <summary>
        /// Plain read-only row with no tap handling.
        /// </summary>
        public RelativeLayout TextLine(string placeholder, string binding)
        {
            return TextLine(placeholder, binding, false, false);
        }

        /// <summary>
        /// Row with a fixed caption on the left and bound text on the right, at most 70% of the
        /// width and truncated at the tail. A tap handler is added only when openLink is true;
        /// callPhone has no effect otherwise.
        /// </summary>
        public RelativeLayout TextLine(string placeholder, string binding, bool openLink, bool callPhone)
        {
            var wholeLayout = new RelativeLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            var titleLabel = new Label { FontFamily = FontFamily.Condensed, FontSize = FontSize.MediumLarge, Text = placeholder, TextColor = Colours.DarkText };
            var textLabel = new Label { FontFamily = FontFamily.Light, FontSize = FontSize.Medium, TextColor = Colours.DarkText, LineBreakMode = LineBreakMode.TailTruncation, HorizontalTextAlignment = TextAlignment.End };

            textLabel.SetBinding(Label.TextProperty, binding);

            if(openLink)
            {
                // Local handler captures this page and the label. It does nothing when the text is
                // blank, otherwise it either opens the text as a URI or asks for confirmation
                // before dialling.
                async Task Link()
                {
                    if(string.IsNullOrWhiteSpace(textLabel.Text)) return;
                    if(callPhone)
                    {
                        // The alert shows the raw text, and only the "Call" answer dials. Spaces
                        // are trimmed and removed before building the URI, so "12 34 56" becomes
                        // "tel:123456".
                        if(await this.DisplayAlert("", textLabel.Text, "Call", "Cancel"))
                            Device.OpenUri(new Uri($"tel:{textLabel.Text.Trim().Replace(" ", "")}"));
                    }
                    else Device.OpenUri(new Uri(textLabel.Text));
                }

                textLabel.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                    Command = StraightJacket.PrimaryUIAction(Link, false)
                });
            }

            wholeLayout.Children.Add(titleLabel, () => 20, () => 10);
            // The right edge of the text sits 20 from the parent edge, using the label's own
            // measured width.
            wholeLayout.Children.Add(textLabel, 
                Constraint.RelativeToParent(p => p.Width - textLabel.Width - 20), 
                Constraint.RelativeToParent(p => 10),
                Constraint.RelativeToParent(p => p.Width * 0.7f));
            wholeLayout.UpdateConstraints(textLabel);

            // The separator is drawn 10 below the caption's bottom, not the value's, so a taller
            // value label is not taken into account.
            wholeLayout.Children.Add(LayoutExtensions.GreyLine(), 
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToView(titleLabel, (p, v) => v.Y + v.Height + 10),
                Constraint.RelativeToParent(p => p.Width));

            return wholeLayout;
        }

        /// <summary>
        /// Like TextLine, but the value wraps onto as many lines as needed below the caption, at
        /// 80% of the width. The separator follows the value label's bottom, so the row grows with
        /// the text.
        /// </summary>
        public RelativeLayout TextAreaLine(string placeholder, string binding)
        {
            var wholeLayout = new RelativeLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            var titleLabel = new Label { FontFamily = FontFamily.Condensed, FontSize = FontSize.MediumLarge, Text = placeholder, TextColor = Colours.DarkText };
            var textLabel = new Label
            {
                FontFamily = FontFamily.Light,
                FontSize = FontSize.Medium,
                TextColor = Colours.DarkText,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start
            };

            textLabel.SetBinding(Label.TextProperty, binding);

            wholeLayout.Children.Add(titleLabel, () => 20, () => 10);
            // The value starts 5 below the caption and is left-aligned at x 20.
            wholeLayout.Children.Add(textLabel, 
                Constraint.RelativeToParent(p => 20), 
                Constraint.RelativeToView(titleLabel, (p, v) => v.Y + v.Height + 5),
                Constraint.RelativeToParent(p => p.Width * 0.8f));
            wholeLayout.UpdateConstraints(textLabel);

            // The separator sits 15 below the bottom of the wrapped text, so it moves down as the
            // value gains lines.
            wholeLayout.Children.Add(LayoutExtensions.GreyLine(), 
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToView(textLabel, (p, v) => v.Y + v.Height + 15),
                Constraint.RelativeToParent(p => p.Width));

            return wholeLayout;
        }
    }
}
