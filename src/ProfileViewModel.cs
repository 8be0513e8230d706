/*
 * Backs a profile page for one family member. Configure passes a user id to LoadUser, which copies
 * that member's data from the account manager's Users and Accounts dictionaries into bindable
 * properties. School and medical fields are filled only for children, and favourites only for
 * pets. The three commands push the housing diary, the vital stats page or the profile editor onto
 * Navigation. Leaving the view sets a flag so the next appearance reloads the user and picks up
 * any edits, while IsBusy keeps the async steps from overlapping.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using Newtonsoft.Json;
using System.Globalization;

namespace MimeTro.Core
{
    public class ProfileViewModel : BaseViewModel
    {
        readonly ILogger logger;
        readonly IAccountManager accountManager;

        public ProfileViewModel(IAccountManager accountManager)
        {   
            logger = Logger.Create(GetType().Name);
            this.accountManager = accountManager;

            NavigateToHousing = StraightJacket.PrimaryUIAction(async () =>
            {
                await NavigateToHousingAsync();
            });

            NavigateToVitalStats = StraightJacket.PrimaryUIAction(async () =>
            {
                await NavigateToVitalStatsAsync();
            });					

            // Whether to show the edit-icon hint is decided once, at construction.
            // OnViewDisappearing is the only place that turns it off.
            ShowHint = AppContext.Current.ShowOnboardingHint(AppContextHints.ProfileFirstTimeBelowEditIcon);
            HintText = AppContextHints.ProfileFirstTimeBelowEditIcon.Text();

            // Only way to get back is to "Cancel" or "Save" - so we can reload the user at that point.
            NavigateToEditSelectedProfile = StraightJacket.PrimaryUIAction(async () =>
            {
                await NavigateToEditSelectedProfileAsync();
            });
        }

        public bool ShowHint { get; private set; }

        public string HintText { get; private set; }

        public Command NavigateToEditSelectedProfile { get; private set; }

        public Command NavigateToHousing { get; private set; }

        public Command NavigateToVitalStats { get; private set; }

        /// <summary>
        /// LoadUser fills this from Accounts on first load and replaces it only when the avatar URI
        /// changes. It stays null until Configure is given a known user, which OnViewAppearing
        /// checks for.
        /// </summary>
        public UserModel SelectedUser { get; private set; }

        ImageSource _avatarImage;

        public ImageSource AvatarImage
        {
            get { return _avatarImage; }
            set { SetProperty(ref _avatarImage, value); }
        }

        string _firstname;

        public string FirstName
        {
            get { return _firstname; }
            set { SetProperty(ref _firstname, value); }
        }

        string _role;

        public string Role
        {
            get { return _role; }
            set { SetProperty(ref _role, value); }
        }

        string _status;

        public string Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        string _address;

        public string Address
        {
            get { return _address; }
            set 
            { 
                SetProperty(ref _address, value);
                // Recomputed on every set so the view can hide an empty address. Whitespace counts
                // as empty, so "  " gives false.
                HasAddress = !String.IsNullOrWhiteSpace(value);
            }
        }

        bool _has_address;

        public bool HasAddress
        {
            get { return _has_address; }
            set { SetProperty(ref _has_address, value); }
        }

        string _mobile;

        public string Mobile
        {
            get { return _mobile; }
            set { SetProperty(ref _mobile, value); }
        }

        string _phone;

        public string Phone
        {
            get { return _phone; }
            set { SetProperty(ref _phone, value); }
        }

        string _email;

        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }

        string _birthday;

        public string Birthday
        {
            get { return _birthday; }
            set { SetProperty(ref _birthday, value); }
        }

        string _favourites;

        public string Favourites
        {
            get { return _favourites; }
            set { SetProperty(ref _favourites, value); }
        }

        string _whatwelove;

        public string WhatWeLove
        {
            get { return _whatwelove; }
            set { SetProperty(ref _whatwelove, value); }
        }

        string _school_head_teacher;

        public string SchoolHeadTeacher
        {
            get { return _school_head_teacher; }
            set { SetProperty(ref _school_head_teacher, value); }
        }

        string _school_year;

        public string SchoolYear
        {
            get { return _school_year; }
            set { SetProperty(ref _school_year, value); }
        }

        string _school_class_teacher;

        public string SchoolClassTeacher
        {
            get { return _school_class_teacher; }
            set { SetProperty(ref _school_class_teacher, value); }
        }

        string _school_address;

        public string SchoolAddress
        {
            get { return _school_address; }
            set 
            { 
                SetProperty(ref _school_address, value);
                // Follows the same rule as HasAddress: null, empty or whitespace gives false.
                HasSchoolAddress = !string.IsNullOrWhiteSpace(value);
            }
        }

        bool _has_school_address;

        public bool HasSchoolAddress
        {
            get { return _has_school_address; }
            set { SetProperty(ref _has_school_address, value); }
        }

        string _school_phone;

        public string SchoolPhone
        {
            get { return _school_phone; }
            set { SetProperty(ref _school_phone, value); }
        }

        string _school_email;

        public string SchoolEmail
        {
            get { return _school_email; }
            set { SetProperty(ref _school_email, value); }
        }

        string _medical_doctor_name;

        public string MedicalDoctorName
        {
            get { return _medical_doctor_name; }
            set { SetProperty(ref _medical_doctor_name, value); }
        }

        string _medical_surgery;

        public string MedicalSurgery
        {
            get { return _medical_surgery; }
            set 
            { 
                SetProperty(ref _medical_surgery, value);
                // Reads the backing field after SetProperty, which holds the same value that was
                // just assigned.
                HasMedicalSurgery = !string.IsNullOrWhiteSpace(_medical_surgery);
            }
        }

        bool _has_medical_surgery;

        public bool HasMedicalSurgery
        {
            get { return _has_medical_surgery; }
            set { SetProperty(ref _has_medical_surgery, value); }
        }

        string _medical_allergies;

        public string MedicalAllergies
        {
            get { return _medical_allergies; }
            set { SetProperty(ref _medical_allergies, value); }
        }

        string _medical_medication;

        public string MedicalMedication
        {
            get { return _medical_medication; }
            set { SetProperty(ref _medical_medication, value); }
        }

        string _other_info;

        public string OtherInfo
        {
            get { return _other_info; }
            set { SetProperty(ref _other_info, value); }
        }

        /// <summary>
        /// False on the first appearance, since Configure has already loaded the data. It becomes
        /// true from the first disappearance onward and is never reset.
        /// </summary>
        bool shouldReloadData;

        public void Configure(UserModel model)
        {
            // A null model is ignored and every property keeps its current value.
            if(model == null)
            {
                return;
            }

			LoadUser(model.UserID);
        }

        void LoadUser(int userkey)
        {
            // Users holds the raw user data with lower-case fields, and Accounts holds UserModel
            // entries under the same key. An id missing from Users leaves everything unchanged.
            if(!accountManager.Users.ContainsKey(userkey))
            {
                return;
            }

            var user = accountManager.Users[userkey];

            // Only the first load takes the account as SelectedUser. Later loads keep it unless
            // the avatar URI below differs.
            if (SelectedUser == null)
            {
                SelectedUser = accountManager.Accounts[userkey];
            }

            // AvatarImage is read from the model held before the URI check. When the URI differs,
            // the newer model is sent with "refresh.avatar" to subscribers and becomes
            // SelectedUser.
            AvatarImage = SelectedUser.AvatarImage;

            var latest = accountManager.Accounts[userkey];

            if(latest.AvatarUri != SelectedUser.AvatarUri)
            {
                logger.Debug("LoadUser Sending refresh.avatar...");

                MessagingCenter.Send(latest, "refresh.avatar");
                SelectedUser = latest;
            }

            // An empty or null role or status becomes a single space, so the bound label always
            // gets a non-empty string.
            Role = string.IsNullOrEmpty(user.role) ? " " : user.role; 
            Status = string.IsNullOrEmpty(user.status) ? " " : user.status; 
            FirstName = user.first_name;
            Address = user.address;
            Mobile = user.mobile;
            Phone = user.phone;
            Email = user.email;

            // MM/dd/yyyy
            DateTime birthdate;
            // For example, "03/07/2015" parses as 7 March 2015 and, in an English culture, shows
            // as "Sat, 7 March 2015". If parsing fails, Birthday keeps its earlier value.
            if (DateTime.TryParseExact(user.birth_date, 
                                       "MM/dd/yyyy",
                                       CultureInfo.InvariantCulture,
                                       DateTimeStyles.None,
                                       out birthdate))
            {
                Birthday = birthdate.ToString("ddd, d MMMM yyyy");
            }

            // Without a profile the method stops here, so the school, medical and pet fields keep
            // whatever they held before.
            if (user.profile == null) return;

            // The type comes from SelectedUser, the Accounts model, not from the raw user data.
            if(SelectedUser.UserType == UserType.Children)
            {
                var profile = user.profile;
                SchoolHeadTeacher = profile.school_head_teacher;
                SchoolYear = profile.school_year;
                SchoolClassTeacher = profile.school_class_teacher;
                SchoolAddress = profile.school_address;
                SchoolPhone = profile.school_phone;
                SchoolEmail = profile.school_email;

                MedicalDoctorName = profile.medical_info_doctor_name;
                MedicalSurgery = profile.medical_info_surgery;
                MedicalAllergies = profile.medical_info_allergies;
                MedicalMedication = profile.medical_info_medication;
                OtherInfo = profile.other_info;
            }

            if (SelectedUser.UserType == UserType.Pet)
            {
                var profile = user.profile;
                Favourites = profile.favorites;
                WhatWeLove = profile.what_we_love;
            }
        }

        /// <summary>
        /// Returns early when no user has been configured or when another step is busy. Otherwise
        /// it marks the home hint as presented, waits 100 ms, and reloads only after the view has
        /// disappeared at least once.
        /// </summary>
        public async override void OnViewAppearing()
        {
            base.OnViewAppearing();

            // can be null when called from register create
            if (SelectedUser == null)
                return;

            // A busy appearance skips the reload. shouldReloadData stays true, so the next
            // appearance still reloads.
            if (IsBusy) return;
            IsBusy = true;

            // Records the home page hint that points at the profile icon as presented, now that
            // this page has been reached.
            await AppContext.Current.PresentedOnboardingHint(AppContextHints.HomeFirstTimeBelowProfileIcon);

            await Task.Delay(100);

            if (shouldReloadData && SelectedUser != null)
            {
                LoadUser(SelectedUser.UserID);
            }

            IsBusy = false;
        }

        public async override void OnViewDisappearing()
        {
            // Set before any await, so the flag is already in place however long the hint call
            // takes.
            shouldReloadData = true;

            // If the user navigates somewhere we have to take down the hint gracefully.
            if (ShowHint)
            {
                // Cleared before the await so the binding hides the hint even while the
                // presentation is still being recorded.
                ShowHint = false;
                await AppContext.Current.PresentedOnboardingHint(AppContextHints.ProfileFirstTimeBelowEditIcon);
            }

            base.OnViewDisappearing();
        }

        /// <summary>
        /// The diary view model is configured in the callback before the page is pushed.
        /// SelectedParent is set only when the current user is a parent, and SelectedChild always
        /// receives the profile's user.
        /// </summary>
        async Task NavigateToHousingAsync()
        {
            if (IsBusy) return;
            IsBusy = true;

            var page = ViewFactory.CreatePage<DiaryViewModel, DiaryPage>(
                            (vm, pg) =>
                            {
                                vm.EnableHousing = true;
                                if (AppContext.Current.User.IsParent)
                                    vm.SelectedParent = AppContext.Current.User;
                                vm.SelectedChild = SelectedUser;
                            }) as Page;

            await Navigation.PushAsync(page);
            IsBusy = false;
        }

        async Task NavigateToVitalStatsAsync()
        {
            // Parents may edit anyone, and other users only themselves. A child with id 7 gets
            // true on their own stats and false on a sibling with id 8.
            var canEditProfile = AppContext.Current.User.IsParent 
                || AppContext.Current.User.UserID == SelectedUser.UserID;

            var page = ViewFactory.CreatePage<KidsVitalStatsViewModel, KidsVitalStatsPage>(
                (vm, pg) =>
            {
                pg.Configure(canEditProfile);
                vm.Configure(SelectedUser.UserID);
            }) as Page;

            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// IsBusy stays set for the whole edit navigation, so a second tap cannot open another
        /// editor.
        /// </summary>
        async Task NavigateToEditSelectedProfileAsync()
        {
            if (IsBusy) return;
            IsBusy = true;

            await NavigateToEditProfileAsync(SelectedUser, this);

            IsBusy = false;
        }
    }
}
