/*
 * Holds the bindable avatar and measurement strings for one user, read from the account manager's
 * Users dictionary. Configure stores the user id and loads at once. After the view has disappeared
 * once, every later appearance reloads from the same id, so changes made on the pushed edit page
 * show up on return. NavigateToEditVitalStats pushes an EditProfilePage configured for the given
 * user.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using XLabs.Forms.Mvvm;
using Flurl;
using System.Net.Http;

namespace MimeTro.Core
{
    public class KidsVitalStatsViewModel : BaseViewModel
    {
        readonly ILogger logger;
        readonly IAccountManager accountManager;

        /// <summary>
        /// Kept so that OnViewAppearing can reload the same user that Configure was given.
        /// </summary>
        int selectedUserID;

        ImageSource _avatarImage;
        public ImageSource AvatarImage
        { 
            get { return _avatarImage; }
            set { this.SetProperty(ref _avatarImage, value); }
        }

        string _height;
        public string Height
        { 
            get { return _height; }
            set { this.SetProperty(ref _height, value); }
        }

        string _shirt_size;
        public string ShirtSize
        { 
            get { return _shirt_size; }
            set { this.SetProperty(ref _shirt_size, value); }
        }

        string _pants_size;
        public string PantSize
        { 
            get { return _pants_size; }
            set { this.SetProperty(ref _pants_size, value); }
        }

        string _shoe_size;
        public string ShoeSize
        { 
            get { return _shoe_size; }
            set { this.SetProperty(ref _shoe_size, value); }
        }
        
        public KidsVitalStatsViewModel(IAccountManager accountManager)
        {
            logger = Logger.Create(this.GetType().Name);

            this.accountManager = accountManager;

            NavigateToEditVitalStats = StraightJacket.PrimaryUIAction<UserModel>(async (user) => await NavigateToEditVitalStatsAsync(user), false);
        }

        public void Configure (int userid)
        {
            selectedUserID = userid;
            LoadUser(userid);
        }

        void LoadUser (int userid)
        {
            try
            {
                // An unknown id leaves every property unchanged and raises no error.
                if (!accountManager.Users.ContainsKey(userid)) return;

                var user     = accountManager.Users[userid];

                SelectedUser = user.ToUserModel ();
                AvatarImage  = SelectedUser.AvatarImage;

                // With no profile, SelectedUser and the avatar are updated but the four
                // measurements keep their earlier values.
                if (user.profile == null) return;

                Height    = user.profile.height;
                ShirtSize = user.profile.shirt_size;
                PantSize  = user.profile.pants_size;
                ShoeSize  = user.profile.shoe_size;
            }
            catch (Exception ex)
            { 
                // Exceptions are logged and swallowed, so a failed load leaves partially updated
                // properties.
                logger.Error ("{0} {1}", ex.Message, ex.StackTrace);	
            }
        }

        /// <summary>
        /// Stays false until the first disappearance, so the first appearance does not repeat the
        /// load that Configure already did.
        /// </summary>
        bool shouldReloadData;

        public override void OnViewAppearing ()
        {
            base.OnViewAppearing ();
            // IsBusy wraps a synchronous load, so it is true only for the duration of this method.
            this.IsBusy = true;
            if (shouldReloadData)
            {
                LoadUser(selectedUserID);
            }
            this.IsBusy = false;
        }

        public override void OnViewDisappearing ()
        {
            shouldReloadData = true;
            base.OnViewDisappearing();
        }

        public Command NavigateToEditVitalStats { private set; get; }

        public UserModel SelectedUser
        {
            private set;
            get;
        }
          
        protected async Task NavigateToEditVitalStatsAsync (UserModel user)
        {
            // A null parameter, for example from a binding that has not resolved, does nothing.
            if (user == null) return;

            // The callback configures both the new view model and the page with the user's details
            // before the page is pushed onto the navigation stack.
            var page = ViewFactory.CreatePage<EditProfileViewModel, EditProfilePage> ((vm, pg) => {
                pg.Title = user.FirstName;
                pg.Configure (user.UserType, false, true);
                vm.Configure (user.UserID);
            }) as Page;
            await Navigation.PushAsync (page, true);
        }
    }
}
