/*
 * Builds a profile editing form whose table sections depend on the kind of user, with a save
 * toolbar item bound to the view model's UpdateProfile command and an onboarding hint overlay in
 * the top right corner. The constructor only prepares the avatar cell, an empty table and the
 * layout; Configure must be called afterwards to fill the table, and each section is appended in
 * the order the Configure methods add it. While the page is shown it listens for avatar refresh
 * messages and may fade the hint in; disappearing hides the hint and drops that subscription.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using XLabs.Forms.Controls;
using Plugin.Settings;

namespace MimeTro.Core
{
	public class EditProfilePage : BaseView<EditProfileViewModel>
	{
		/// <summary>
		/// Created once in the constructor but only placed in the table by Configure when
		/// vitalStatsOnly is false; OnAppearing also sets its image directly on a refresh message.
		/// </summary>
		readonly EditAvatarCell avatarcell;
    	readonly TableView tableView;
        /// <summary>
        /// Opacity is driven by the page lifecycle: faded to 1 in OnAppearing, faded to 0 when
        /// tapped, and reset to 0 in OnDisappearing.
        /// </summary>
        readonly RelativeLayout hintLayout;

		public override string ID { get { return "profile.edit"; } }

    	public EditProfilePage()
		{
            this.Title = "Profile";
			// The fixed "Profile" title is replaced by the bound FirstName value once the binding
			// resolves.
			this.SetBinding(Page.TitleProperty, new Binding("FirstName"));

			// Height scales with the screen, e.g. a width of 320 gives a 96 unit tall avatar row.
			this.avatarcell = new EditAvatarCell{
				Height = Screen.Width * 0.3f

			};
			this.avatarcell.SetBinding(EditAvatarCell.ImageSourceProperty, "SelectedUser.AvatarImage");
			// ViewModel is read when the tap happens, not here, so the command comes from whatever
			// view model is bound at tap time.
			avatarcell.Tapped += (sender, e) => ViewModel.ChangeAvatar.Execute(null);

			// Root starts empty; every Configure call appends further sections rather than
			// replacing existing ones.
			this.tableView = new TableView
            {
				HasUnevenRows = true,
          		Intent = TableIntent.Form,
				Root = new TableRoot()
			};

            var saveButton = new ToolbarItem();
            saveButton.Icon = "save.png";
            saveButton.SetBinding<EditProfileViewModel>(MenuItem.CommandProperty, vm => vm.UpdateProfile);

            ToolbarItems.Add(saveButton);

            var mainLayout = new RelativeLayout();
            mainLayout.Children.Add(
                tableView, 
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => p.Height));


            hintLayout = OnboardingHintLayout("HintText", "ShowHint");

            // X is the parent width minus the hint's own width minus 10, width is half the parent,
            // height 70; for a 400 wide parent the hint is 200 wide at X 190.
            mainLayout.Children.Add(
                hintLayout,
                Constraint.RelativeToParent(p => (p.Width - hintLayout.Width) - 10),
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => (p.Width) * 0.5),
                Constraint.RelativeToParent(p => 70)
            );
           
            // The X constraint reads the hint's own Width, so the constraints are re-applied after
            // adding it.
            mainLayout.UpdateConstraints(hintLayout);
            Content = mainLayout;
		}

		/// <summary>
		/// canEditStatus only matters for children; for parents and pets vitalStatsOnly only drops
		/// the avatar section, and any other userType yields just the avatar section.
		/// </summary>
		public void Configure(UserType userType, bool canEditStatus, bool vitalStatsOnly = false)
		{
			if (!vitalStatsOnly)
			{
				tableView.Root.Add(new TableSection("") { avatarcell });
			}

			switch (userType)
			{
                case UserType.Parent:
					ConfigureParent();
					break;
                case UserType.Pet:
					ConfigurePet();
					break;
				case UserType.Children:
					if (vitalStatsOnly)
					{
						ConfigureKidsVitalStats();
					}
					else
					{
						ConfigureKids(canEditStatus);
					}
					break;
			}
		}

		protected void ConfigureParent()
		{
			tableView.Root.Add(new TableSection("")
			    {
			        EntryCellText("First Name", "FirstName", keyboard:Keyboard.Create(KeyboardFlags.CapitalizeSentence)),
			        EntryCellText("Address", "Address"),
			        EntryCellText("Mobile", "Mobile", keyboard:Keyboard.Telephone),
			        EntryCellText("Phone", "Phone", keyboard:Keyboard.Telephone),
			        DatePickerCell("Birthday", "BirthDate")
			    });

			// Shared cell holding the change password and delete account buttons, each shown or
			// hidden by its own view model flag.
			var buttons = ConfigureExtraButtons();

			tableView.Root.Add(new TableSection("Account Info")
				{
					EntryCellText("Email", "Email", keyboard:Keyboard.Email),
                    buttons
				});
		}

		protected void ConfigureKids(bool canEditStatus)
		{
			var personalSection = new TableSection("")
				{
					EntryCellText("First Name", "FirstName", keyboard:Keyboard.Create(KeyboardFlags.CapitalizeSentence)),
					EntryCellText("Mobile", "Mobile", keyboard:Keyboard.Telephone),
					DatePickerCell("Birthday", "BirthDate")
				};
			// The Status field is added at the end of the personal section, after Birthday, only
			// when editing is allowed.
			if (canEditStatus)
			{
				personalSection.Add(EntryCellText("Status", "Status"));
			}
			tableView.Root.Add(personalSection);

			tableView.Root.Add(new TableSection("School Info")
				{
					EntryCellText("Head Teacher", "SchoolHeadTeacher"),
					EntryCellText("Year", "SchoolYear"),
					EntryCellText("Class Teacher", "SchoolClassTeacher"),
					EntryCellText("School Address", "SchoolAddress"),
					EntryCellText("Phone", "SchoolPhone", keyboard:Keyboard.Telephone),
					EntryCellText("Email", "SchoolEmail", keyboard:Keyboard.Email)
				});

			tableView.Root.Add(new TableSection("Medical Info")
				{
					EntryCellText("Doctor Name", "MedicalDoctorName"),
					EntryCellText("Doctor Surgery", "MedicalSurgery"),
					EditorCellText("Allergies", "MedicalAllergies"),
					EditorCellText("Medication", "MedicalMedication")
				});

			var buttons = ConfigureExtraButtons();

            var usernameCell = EntryCellText("Username", "Username", keyboard: Keyboard.Email);
            // Username is shown but cannot be edited in this form.
            usernameCell.IsEnabled = false;

			tableView.Root.Add(new TableSection("Account Info")
				{
                    usernameCell,
                    buttons
				});
		}

        private ViewCell ConfigureExtraButtons()
        {
            var changePasswordButton = RoundedButton("Change password", 200, "NavigateToChangePassword");
            changePasswordButton.SetBinding(VisualElement.IsVisibleProperty, "ShowChangePassword");
            var deleteAccountButton = RoundedButton("Delete account", 220, "DeleteAccount");
            deleteAccountButton.SetBinding(VisualElement.IsVisibleProperty, "ShowDeleteAccount");


            var buttonsWrapper = new StackLayout
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,

                Padding = 20,
                Spacing = 20,
                Children = { changePasswordButton, deleteAccountButton }
            };
            // Taps on the wrapper, outside the buttons, move focus to the change password button.
            buttonsWrapper.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = StraightJacket.PrimaryUIAction(() => changePasswordButton.Focus())
            });

            // Fixed 150 unit height so the two buttons, 20 padding and 20 spacing fit in the row.
            return new ViewCell
                {
                    Height = 150,
                    View = buttonsWrapper
                };
        }

		/// <summary>
		/// Vital stats mode gets no account section and no extra buttons.
		/// </summary>
		protected void ConfigureKidsVitalStats()
		{
			tableView.Root.Add(new TableSection("")
				{
 					EntryCellText("Height", "Height"),
					EntryCellText("Shirt Size", "ShirtSize"),
					EntryCellText("Pants Size", "PantSize"),
					EntryCellText("Shoe Size", "ShoeSize")
				});
		}

		protected void ConfigurePet()
		{
            tableView.Root.Add(new TableSection("")
				{
					EntryCellText("First Name", "FirstName"),
					EditorCellText("Favourite things", "Favourites"),
					EditorCellText("What we love about our pet", "WhatWeLove")
				});
			
			var buttons = ConfigureExtraButtons();

			// Pets get an account section containing only the extra buttons, with no email or
			// username field.
			tableView.Root.Add(new TableSection("Account Info")
				{
					buttons
				});
		}

        protected override async void OnAppearing()
		{
			base.OnAppearing();

            App.Instance.Platform.SetStatusBarHidden(false);


			// refresh the picture...
			MessagingCenter.Subscribe<UserModel>(this, "refresh.avatar", user => {
				Logger.Debug("EditProfilePage", "OnAppearing... refresh.avatar {0}", user.AvatarUri);
				// Sets the image directly rather than through the SelectedUser.AvatarImage
				// binding.
				avatarcell.ImageSource = user.AvatarImage;
			});

            if (ViewModel.ShowHint)
            {
                if (ToolbarItems.Count > 0)
                {
                    // The layout outlives appearances, so the tap recognizer is added only the
                    // first time.
                    if (hintLayout.GestureRecognizers.None())
                    {
                        hintLayout.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            NumberOfTapsRequired = 1,
                            Command = StraightJacket.PrimaryUIAction(async ()=> {
                                await hintLayout.FadeTo(0);
                            })
                        });
                    }

                    // Awaited inside async void, so the fade runs after OnAppearing has already
                    // returned to its caller.
                    await hintLayout.FadeTo(1);
                }
            }
		}

        protected override void OnDisappearing()
        {
            // Resetting opacity makes the next appearance fade in from invisible again.
            hintLayout.Opacity = 0;
            MessagingCenter.Unsubscribe<UserModel>(this, "refresh.avatar");
            base.OnDisappearing();
        }

	}
}
