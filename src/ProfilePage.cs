/*
 * Builds a scrolling profile screen bound to a ProfileViewModel: a header holding an avatar, rows
 * of bound fields chosen by user type, and an onboarding hint laid over the top-right corner. The
 * constructor builds only the fixed shell, and Configure must be called afterwards to add the edit
 * toolbar item and the type-specific rows, each anchored below avatarImage inside contentLayout.
 * OnAppearing subscribes to "refresh.avatar" to swap the avatar and fades the hint in when asked
 * to. OnDisappearing hides the hint and unsubscribes, so the subscription lasts only while the
 * page is visible.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class ProfilePage : BaseView<ProfileViewModel>
    {
        private readonly ILogger logger;
        /// <summary>
        /// Filled through the out parameter of CreateProfileHeader. It anchors the vertical
        /// position of the Configure stacks and is given a new Source on each "refresh.avatar"
        /// message.
        /// </summary>
        private readonly ExtendedCircleImage avatarImage;
        /// <summary>
        /// The header layout shown inside the scroll view. The Configure methods append their rows
        /// to it beneath the avatar.
        /// </summary>
        private readonly RelativeLayout contentLayout;
        /// <summary>
        /// Overlaid on the scroll view. Its opacity is reset to 0 on disappearing and faded to 1 on
        /// appearing.
        /// </summary>
        private readonly RelativeLayout hintLayout;

        public override string ID
        {
            get { return "profile"; }
        }

        public ProfilePage()
        {
            logger = Logger.Create(GetType().Name);

            Title = "Profile";
            // The fixed "Profile" text is the title until the binding supplies a FirstName value
            // from the binding context.
            SetBinding(TitleProperty, new Binding("FirstName"));
            BackgroundColor = Colours.SelectedBarBackgroundColor;

            contentLayout = CreateProfileHeader(BackgroundColor, out avatarImage);

            var content = new RelativeLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

            var scrollView = new ScrollView
                {
                    Content = contentLayout
                };

            // The scroll view covers the whole page, so the hint added next sits over it rather
            // than beside it.
            content.Children.Add(scrollView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((p) => p.Width),
                Constraint.RelativeToParent((p) => p.Height)
            );

            hintLayout = OnboardingHintLayout("HintText", "ShowHint", false);
            // The hint is half the parent's width and 70 high, with its right edge 10 in from the
            // parent's right edge. For example, a 400-wide parent gives a width of 200 and x = 400
            // - 200 - 10 = 190. The x constraint reads hintLayout's own width, which is known only
            // after layout.
            content.Children.Add(
                hintLayout,
                Constraint.RelativeToParent((p) => p.Width - hintLayout.Width - 10),
                Constraint.RelativeToParent((p) => 0),
                Constraint.RelativeToParent((p) => p.Width * 0.5),
                Constraint.RelativeToParent((p) => 70d)
            );

            // This follows the add because the hint's x depends on its own measured width.
            content.UpdateConstraints(hintLayout);

            Content = content;
        }

        /// <summary>
        /// The subscription made here is removed in OnDisappearing. Repeated appearances therefore
        /// do not pile up handlers.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            logger.Debug("OnAppearing...");

            // The handler runs for any UserModel sender that publishes "refresh.avatar", and it
            // receives that sender as its argument.
            MessagingCenter.Subscribe<UserModel>(
                this,
                "refresh.avatar",
                (user) => {
                    logger.Debug("OnAppearing... refresh.avatar {0}", user.AvatarUri);
                    avatarImage.Source = user.AvatarImage;
                });

            // ToolbarItems is non-empty when Configure added the edit button, so the hint only
            // shows where editing is offered.
            if (ViewModel.ShowHint && ToolbarItems.Count > 0)
            {
                // This guard adds the tap recognizer only on the first qualifying appearance. It
                // also means the command captured from ViewModel at that time is the one kept.
                if (hintLayout.GestureRecognizers.None()) {
                    hintLayout.GestureRecognizers.Add(new TapGestureRecognizer {
                        NumberOfTapsRequired = 1,
                        Command = ViewModel.NavigateToEditSelectedProfile
                    });
                }

                // The fade to full opacity takes 250 ms.
                await hintLayout.FadeTo(1, 250);
            }
        }

        protected override void OnDisappearing()
        {
            // Resetting here lets the hint fade in again on the next appearance.
            hintLayout.Opacity = 0;
            MessagingCenter.Unsubscribe<UserModel>(this, "refresh.avatar");
            base.OnDisappearing();
        }

        /// <summary>
        /// Builds one address row: a heading at (20,10), a location marker whose visibility is
        /// bound to bindingIsVisible, a tappable single-line address, and a grey divider. The
        /// placeholder serves both as the heading and as the label passed to maps.
        /// </summary>
        private RelativeLayout AddressLine(string placeholder, string binding, string bindingIsVisible)
        {
            var layout = new RelativeLayout { HorizontalOptions = LayoutOptions.FillAndExpand };

            var label = new Label
                {
                    FontFamily = FontFamily.Condensed,
                    FontSize = FontSize.MediumLarge,
                    Text = placeholder,
                    TextColor = Colours.DarkText
                };

            var icon = new Image { Source = "location_marker.png" };
            icon.SetBinding(IsVisibleProperty, bindingIsVisible);

            var textLabel = new Label
                {
                    FontSize = FontSize.Medium,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Colours.LocationMarkerBlue,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    XAlign = TextAlignment.Start
                };
            textLabel.SetBinding(Label.TextProperty, binding);
            textLabel.GestureRecognizers.Add(new TapGestureRecognizer{
                NumberOfTapsRequired = 1,
                Command = new Command(() => {
                    // A blank or whitespace-only address does nothing, so an empty row cannot open
                    // maps.
                    if (!string.IsNullOrWhiteSpace(textLabel.Text)) {
                        // The maps command receives the row heading together with the address text
                        // currently shown.
                        ViewModel.NavigateToMaps.Execute(new GeoPosition(placeholder, textLabel.Text));                        
                    }
                })
            });

            layout.Children.Add(label, () => 20, () => 10);
            layout.Children.Add(icon,
                Constraint.RelativeToParent((p) => 20),
                Constraint.RelativeToView(label, (p, v) => v.Y + v.Height + 5)
            );
            // The address begins 10 to the right of the marker and shares its top edge. Its width
            // is 80% of the row, so a 360-wide row gives 288, and longer text is truncated at the
            // tail.
            layout.Children.Add(textLabel,
                Constraint.RelativeToView(icon, (p, v) => v.X + v.Width + 10),
                Constraint.RelativeToView(icon, (p, v) => v.Y),
                Constraint.RelativeToParent((p) => p.Width * 0.8f)
            );

            layout.UpdateConstraints(textLabel);

            // The divider spans the full row width, 10 below the bottom of the marker.
            layout.Children.Add(LayoutExtensions.GreyLine(), 
                Constraint.RelativeToParent((p) => 0),
                Constraint.RelativeToView(icon,(p, v) => v.Y + v.Height + 10),
                Constraint.RelativeToParent((p) => p.Width)
                );
            return layout;
        }

        /// <summary>
        /// Call this once after construction. Each call adds another toolbar item and another set
        /// of rows, and a user type other than the three shown adds only the edit button.
        /// </summary>
        public void Configure(bool canEditProfile, UserType userType)
        {
            if (canEditProfile)
            {
                var editButton = new ToolbarItem
                    {
                        Icon = new FileImageSource {File = "edit_pencil.png" }
                    };
                // The command comes from the view model's edit-navigation command. The hint tap in
                // OnAppearing uses the same one.
                editButton.SetBinding<ProfileViewModel>(MenuItem.CommandProperty, vm => vm.NavigateToEditSelectedProfile);
                ToolbarItems.Add(editButton);
            }

            if (userType == UserType.Parent)
            {
                ConfigureParent();
            }
            else if (userType == UserType.Children)
            {
                ConfigureChildren();
            }
            else if (userType == UserType.Pet)
            {
                ConfigurePet();
            }
        }

        private void ConfigureParent()
        {
            var vstack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = 0,
                    Children =
                        {
                            TextLine("First Name", "FirstName"),
                            AddressLine("Address", "Address", "HasAddress"),
                            TextLine("Mobile", "Mobile", true, true),
                            TextLine("Phone", "Phone", true, true),
                            TextLine("Email", "Email"),
                            TextLine("Birthday", "Birthday"),
                            Spacer(50),
                        }
                };

            // Only x, y and width are constrained, so the stack takes its content's height and the
            // scroll view scrolls over it. It starts 20 below the avatar's bottom edge.
            contentLayout.Children.Add(vstack,
                Constraint.RelativeToParent((p) => 0),
                Constraint.RelativeToView(avatarImage, (p, v) => v.Y + v.Height + 20),
                Constraint.RelativeToParent((p) => p.Width)
            );
        }

        private void ConfigureChildren()
        {
            // Each button is 40% of the screen width. On a 360-wide screen that gives two 144
            // buttons, plus 10 spacing and 10 padding on each side, for 318 in total.
            var buttonWidth = Screen.Width * 0.4f;
            var hstack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = 10,
                Spacing = 10,
                Children =
                {
                    RoundedButton<DiaryViewModel>("Housing Info", buttonWidth, "NavigateToHousing"),
                    RoundedButton<KidsVitalStatsViewModel>("Vital Stats", buttonWidth, "NavigateToVitalStats")
                }
            };

            // The x value centres the row: (parent width - row width) / 2. Because it depends on
            // the row's own width, constraints are refreshed next.
            contentLayout.Children.Add(hstack,
                Constraint.RelativeToParent((p) => (p.Width - hstack.Width) / 2),
                Constraint.RelativeToView(avatarImage, (p, v) => v.Y + v.Height + 10)
            );

            contentLayout.UpdateConstraints(hstack);

            var vstack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 0,
                Children =
                        {
                            SeparatorLabel("Child Info"),
                            TextLine("First Name", "FirstName"),
                            TextLine("Mobile", "Mobile", true, true),
                            TextLine("Birthday", "Birthday"),
                            Spacer(50),
                            SeparatorLabel("School Info"),
                            TextLine("Head Teacher", "SchoolHeadTeacher"),
                            TextLine("Year", "SchoolYear"),
                            TextLine("Class Teacher", "SchoolClassTeacher"),
                            AddressLine("School Address", "SchoolAddress", "HasSchoolAddress"),
                            TextLine("School Phone", "SchoolPhone", true, true),
                            TextLine("School Email", "SchoolEmail"),
                            Spacer(50),
                            SeparatorLabel("Medical Info"),
                            TextLine("Doctor Name", "MedicalDoctorName"),
                            AddressLine("Doctor Surgery", "MedicalSurgery", "HasMedicalSurgery"),
                            TextAreaLine("Allergies", "MedicalAllergies"),
                            TextAreaLine("Medication", "MedicalMedication"),
                            Spacer(50),
                        }
            };

            // The fields are chained under the button row rather than under the avatar, so they
            // move if the buttons change height.
            contentLayout.Children.Add(vstack,
                Constraint.RelativeToParent((p) => 0),
                Constraint.RelativeToView(hstack, (p, v) => v.Y + v.Height + 10),
                Constraint.RelativeToParent((p) => p.Width)
            );
        }

        private void ConfigurePet()
        {
            var vstack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 0,
                Children =
                        {
                            TextAreaLine("Favourite things", "Favourites"),
                            TextAreaLine("What we love", "WhatWeLove"),
                            Spacer(50),
                        }
            };

            // Pet profiles show only the two free-text areas, starting 20 below the avatar.
            contentLayout.Children.Add(vstack,
                Constraint.RelativeToParent((p) => 0),
                Constraint.RelativeToView(avatarImage, (p, v) => v.Y + v.Height + 20),
                Constraint.RelativeToParent((p) => p.Width)
            );
        }

        private Button RoundedButton<TViewModel>(string text, double width, string commandBinding)
            where TViewModel:class
        {
            // A corner radius of 17, half the 34 height, gives the button fully rounded ends.
            var button = new MimeTroExtendedButton
            {
                FontSize = FontSize.Medium,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Colours.SelectedBarBackgroundColor,
                Text = text,
                TextColor = Color.White,
                WidthRequest = width,
                HeightRequest = 34,
                BorderRadius = 17,
                HorizontalOptions = LayoutOptions.Center
            };
            // The command path is resolved against the button's inherited binding context, not a
            // new instance of TViewModel.
            button.SetBinding(Button.CommandProperty, commandBinding);
            return button;
        }

        /// <summary>
        /// Builds the centred bold grey heading that opens each group of rows in ConfigureChildren.
        /// </summary>
        private static Label SeparatorLabel(string text)
        {
            return new Label
            {
                Text = text,
                TextColor = Colours.LightGrey,
                FontAttributes=FontAttributes.Bold,
                FontSize=FontSize.SmallMedium,
                XAlign = TextAlignment.Center
            };
        }
    }
}
