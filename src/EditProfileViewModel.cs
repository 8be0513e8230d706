/*
 * Backs a screen that edits one family member's profile. Configure copies a stored user into the
 * bindable fields, and for children or pets also copies the extra profile fields.
 * UpdateProfileAsync rebuilds a User from those fields through GetUserFromProfile and sends it to
 * the account manager. The avatar, change-password and delete commands share one IsBusy flag, so
 * only one of these actions runs at a time. The visibility flags set in Configure repeat the
 * permission tests that the command methods check again before acting.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MimeTro.Core
{
	public class EditProfileViewModel : BaseViewModel
	{
		private readonly ILogger logger;
		private readonly IAccountManager accountManager;
		/// <summary>
		/// Profile page that opened this editor, if any; DeleteAccountAsync removes it from the
		/// navigation stack so the user does not go back to a deleted account.
		/// </summary>
		private ProfileViewModel fromProfile;

		#region Bindable Properties

		public EditProfileViewModel(IAccountManager accountManager)
		{
			logger = Logger.Create(GetType().Name);
			this.accountManager = accountManager;

			// Each command wraps its async method; every method also checks IsBusy itself and
			// returns at once while another command is running.
			UpdateProfile = StraightJacket.PrimaryUIAction(() => UpdateProfileAsync(), false);
			ChangeAvatar = StraightJacket.PrimaryUIAction(() => ChangeAvatarAsync(), false);
			NavigateToChangePassword = StraightJacket.PrimaryUIAction(() => NavigateToChangePasswordAsync(), false);
			DeleteAccount = StraightJacket.PrimaryUIAction(() => DeleteAccountAsync(), false);

			// The onboarding hint shows until OnViewDisappearing marks it presented.
			ShowHint = AppContext.Current.ShowOnboardingHint(AppContextHints.ProfileFirstTimeBelowTickIcon);
			HintText = AppContextHints.ProfileFirstTimeBelowTickIcon.Text();
		}

		public bool ShowDeleteAccount
		{
			get;
			private set;
		}

		public bool ShowChangePassword
		{
			get;
			private set;
		}

		public bool ShowHint
		{
			get;
			private set;
		}

		public string HintText
		{
			get;
			private set;
		}

		public UserModel SelectedUser
		{
			get;
			private set;
		}

		public ImageSource AvatarImage
		{
			get;
			set;
		}

		public string Role
		{
			get;
			set;
		}

		public string Status
		{
			get;
			set;
		}

		public string FirstName
		{
			get;
			set;
		}

		public string Address
		{
			get;
			set;
		}

		public string Mobile
		{
			get;
			set;
		}

		public string Phone
		{
			get;
			set;
		}

		public string Email
		{
			get;
			set;
		}

		public DateTime BirthDate
		{
			get;
			set;
		}

		public string Password
		{
			get;
			set;
		}

		public string Favourites
		{
			get;
			set;
		}

		public string WhatWeLove
		{
			get;
			set;
		}

		public string Username
		{
			get;
			set;
		}

		public string SchoolHeadTeacher
		{
			get;
			set;
		}

		public string SchoolYear
		{
			get;
			set;
		}

		public string SchoolClassTeacher
		{
			get;
			set;
		}

		public string SchoolAddress
		{
			get;
			set;
		}

		public string SchoolPhone
		{
			get;
			set;
		}

		public string SchoolEmail
		{
			get;
			set;
		}

		public string MedicalDoctorName
		{
			get;
			set;
		}

		public string MedicalSurgery
		{
			get;
			set;
		}

		public string MedicalAllergies
		{
			get;
			set;
		}

		public string MedicalMedication
		{
			get;
			set;
		}

		public string OtherInfo
		{
			get;
			set;
		}

		public string Height
		{
			get;
			set;
		}

		public string ShirtSize
		{
			get;
			set;
		}

		public string PantSize
		{
			get;
			set;
		}

		public string ShoeSize
		{
			get;
			set;
		}
		#endregion

		#region Commands

		public Command UpdateProfile
		{
			get;
			private set;
		}

		public Command ChangeAvatar
		{
			get;
			private set;
		}

		public Command NavigateToChangePassword
		{
			get;
			private set;
		}

		public Command DeleteAccount
		{
			get;
			private set;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Does nothing for an unknown key, so every field keeps its earlier value. The &amp;&amp;
		/// binds tighter than ||, so password change is offered for the signed-in user's own
		/// account, or for a child when the signed-in user is a parent. Deletion is offered only
		/// for one's own account or a pet.
		/// </summary>
		public void Configure(int userkey, ProfileViewModel fromProfile = null)
		{
			if (!accountManager.Users.ContainsKey(userkey)) return;

			this.fromProfile = fromProfile;
			User user = accountManager.Users[userkey];

			SelectedUser = user.ToUserModel();
			ShowChangePassword = SelectedUser.UserID == AppContext.Current.User.UserID || SelectedUser.IsChild && AppContext.Current.User.IsParent;
			ShowDeleteAccount = SelectedUser.UserID == AppContext.Current.User.UserID || SelectedUser.IsPet;
			AvatarImage = SelectedUser.AvatarImage;
						
			FirstName = user.first_name;
			Role = user.role;
			Status = user.status;
			Address = user.address;
			Mobile = user.mobile;
			Phone = user.phone;
			Email = user.email;
			Username = user.username;
			DateTime parsedDate;
			// Stored dates are read as month/day/year. Anything that does not parse falls back to
			// today, and GetUserFromProfile then leaves that date out.
			BirthDate = DateTime.TryParseExact(user.birth_date, "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedDate) ? parsedDate : DateTime.Today;

			// Without a profile object the school, medical, sizing and pet fields are not assigned
			// and keep whatever they held before.
			if (user.profile == null) return;
			if (SelectedUser.UserType == UserType.Children)
			{
				SchoolHeadTeacher = user.profile.school_head_teacher;
				SchoolYear = user.profile.school_year;
				SchoolClassTeacher = user.profile.school_class_teacher;
				SchoolAddress = user.profile.school_address;
				SchoolPhone = user.profile.school_phone;
				SchoolEmail = user.profile.school_email;

				MedicalDoctorName = user.profile.medical_info_doctor_name;
				MedicalSurgery = user.profile.medical_info_surgery;
				MedicalAllergies = user.profile.medical_info_allergies;
				MedicalMedication = user.profile.medical_info_medication;

				OtherInfo = user.profile.other_info;
				Height = user.profile.height;
				ShirtSize = user.profile.shirt_size;
				PantSize = user.profile.pants_size;
				ShoeSize = user.profile.shoe_size;
			}
			
			if (SelectedUser.UserType == UserType.Pet)
			{
				Favourites = user.profile.favorites;
				WhatWeLove = user.profile.what_we_love;
			}
		}

		/// <summary>
		/// Clears IsBusy on every path: the early email return, success, and any exception, which
		/// is logged and not shown to the user. On success the page pops; on failure it stays open
		/// with the edits intact.
		/// </summary>
		protected async Task UpdateProfileAsync()
		{
			if (IsBusy)
			{
				return;
			}
			IsBusy = true;
			try
			{
				// validate email of parent
				if (SelectedUser.UserType == UserType.Parent && !Email.IsValidEmail())
				{
					IsBusy = false;
					return;
				}

				int userid = SelectedUser.UserID;
				User user = GetUserFromProfile(userid);

				//If child is updating own status, we need to update it before pushing the other profile values, otherwise server wont allow him
				if (SelectedUser.UserType == UserType.Children
					&& SelectedUser.Status != Status
					&& AppContext.Current.User.UserID == SelectedUser.UserID)
				{
					// A failed status update is only logged, and the full profile update still
					// goes ahead.
					if (! await accountManager.UpdateStatus(userid, Status))
					{
						logger.Debug("UpdateProfileAsync {0}", Status);
					}
					
				}
				bool success = await accountManager.UpdateProfile(userid, user);
				if (success)
				{
					await Navigation.PopAsync();
				}
			}
			catch (Exception ex)
			{
				logger.Error("{0} {1}", ex.Message, ex.StackTrace);
			}
			IsBusy = false;
		}

		/// <summary>
		/// Builds the payload from the bindable fields. An empty or whitespace Password is left
		/// out, so saving does not clear the stored password. Only a children or pet account gets a
		/// profile object, holding the fields for that type.
		/// </summary>
		private User GetUserFromProfile(int id)
		{
			User user = new User
			{
				id = id,
				first_name = FirstName,
				role = Role,
				status = Status,
				address = Address,
				mobile = Mobile,
				phone = Phone,
				email = Email,
			};
			
			if (!string.IsNullOrWhiteSpace(Password))
			{
				user.password = Password;
			}
			// The date is sent only if it is strictly before today. The today fallback from
			// Configure is therefore dropped: a birth date that failed to parse is sent as
			// nothing, not as today. It is written as year-month-day, not in the format Configure
			// reads.
			if (BirthDate > DateTime.MinValue &&
				BirthDate < DateTime.Today)
			{
				user.birth_date = BirthDate.ToString("yyyy-MM-dd");
			}

			if (SelectedUser.UserType == UserType.Children)
			{
				user.profile = new UserProfile
				{
					school_head_teacher = SchoolHeadTeacher,
					school_year = SchoolYear,
					school_class_teacher = SchoolClassTeacher,
					school_address = SchoolAddress,
					school_phone = SchoolPhone,
					school_email = SchoolEmail,

					medical_info_doctor_name = MedicalDoctorName,
					medical_info_surgery = MedicalSurgery,
					medical_info_allergies = MedicalAllergies,
					medical_info_medication = MedicalMedication,

					other_info = OtherInfo,
					height = Height,
					shirt_size = ShirtSize,
					pants_size = PantSize,
					shoe_size = ShoeSize
				};
			}
			
			if (SelectedUser.UserType == UserType.Pet)
			{
				user.profile = new UserProfile
				{
					favorites = Favourites,
					what_we_love = WhatWeLove
				};
			}
			
			return user;
		}

		/// <summary>
		/// Shows a preview and updates the local state before the upload, so the top window changes
		/// at once. If the server returns a user, SelectedUser is replaced with it and the refresh
		/// message is sent a second time.
		/// </summary>
		protected async Task ChangeAvatarAsync()
		{
			if (IsBusy)
			{
				return;
			}
			IsBusy = true;
			try
			{
				string action = await App.Instance.MainPage.DisplayActionSheet(null, "Cancel", null, "Take photo", "Choose from library");
				// A dismissed sheet gives null or empty, which is treated like Cancel.
				if (string.IsNullOrEmpty(action) || action == "Cancel")
				{
					IsBusy = false;
					return;
				}
				bool cameraSelected = action == "Take photo";
				// Yields once between closing the action sheet and opening the media source.
				await Task.Delay(1);

				byte[] bytes = await GetSelectedMedia(cameraSelected);
				if (bytes != null && bytes.Length > 0)
				{
					logger.Debug("ChangeAvatarAsync Using streamed image source... ####");
					//set preview avatar
					SelectedUser.AvatarUri = "use-stream-image";
					SelectedUser.AvatarImage = ConvertToStreamImageSource(bytes);
					//refresh top window
					MessagingCenter.Send(SelectedUser, "refresh.avatar");
					//update local dictionary
					accountManager.Accounts[SelectedUser.UserID].AvatarImage = SelectedUser.AvatarImage;
					accountManager.Accounts[SelectedUser.UserID].AvatarUri = SelectedUser.AvatarUri;

					//save and update user
					User newUser = await accountManager.UpdateAvatar(SelectedUser.UserID, bytes);
					// A null result leaves the local preview in place, with no message to the
					// user.
					if (newUser != null)
					{
						SelectedUser = newUser.ToUserModel();
						MessagingCenter.Send(SelectedUser, "refresh.avatar");
					}
				} else
				{
					// Reached when no bytes came back, including when the user cancels the picker.
					await App.Instance.MainPage.DisplayAlert(string.Empty, "Failed to save photo.", "Ok");
				}
			}
			catch (Exception ex)
			{
				logger.Error("{0} {1}", ex.Message, ex.StackTrace);
			}
			IsBusy = false;
		}

		/// <summary>
		/// Marks the hint as presented only the first time the page closes while it is showing, so
		/// it is not shown again.
		/// </summary>
		public override async void OnViewDisappearing()
		{
			if (ShowHint)
			{
				ShowHint = false;
				await AppContext.Current.PresentedOnboardingHint(AppContextHints.ProfileFirstTimeBelowTickIcon);
			}
			base.OnViewDisappearing();
		}

		private async Task NavigateToChangePasswordAsync()
		{
			if (IsBusy)
			{
				return;
			}
			IsBusy = true;
			// Same rule as ShowChangePassword, checked again here so the command stays bound to it
			// whatever the button's visibility.
			if (SelectedUser.UserID == AppContext.Current.User.UserID || SelectedUser.IsChild && AppContext.Current.User.IsParent)
			{
				await Navigation.PushAsync<ChangePasswordViewModel>((vm, pg) => vm.Configure(SelectedUser.UserID));
			}
			IsBusy = false;
		}

		/// <summary>
		/// Same rule as ShowDeleteAccount, and it asks for confirmation first. Deleting one's own
		/// account logs out and returns to the splash page. Deleting a pet pops this editor and
		/// first removes the profile page that opened it, so going back does not reach the deleted
		/// pet.
		/// </summary>
		private async Task DeleteAccountAsync()
		{
			if (IsBusy)
			{
				return;
			}
			IsBusy = true;
			try
			{
				bool isCurrentSelectedUser = SelectedUser.UserID == AppContext.Current.User.UserID;
				if (isCurrentSelectedUser || SelectedUser.IsPet)
				{
					Page rootPage = App.Instance.Navigation;
					if (await rootPage.DisplayAlert(string.Empty, "Are you sure you want to delete this account?", "OK", "Cancel"))
					{
						await accountManager.Delete(SelectedUser.UserID);
						if (isCurrentSelectedUser)
						{
							await AppContext.Current.Logout();
							App.Instance.SwitchSplashPage();
						} else
						{
							if (fromProfile != null)
							{
								await Navigation.RemoveAsync<ProfileViewModel>(fromProfile);
							}
							await Navigation.PopAsync();
						}
					}
				}
			}
			catch (Exception ex)
			{
				logger.Error("{0} {1}", ex.Message, ex.StackTrace);
			}
			IsBusy = false;
		}

		#endregion
	}
}
