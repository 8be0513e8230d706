/*
 * Shared base for the app's view models: it builds navigation commands that push configured pages,
 * wraps async actions so they can be skipped while the view model is busy, drives a dismissible
 * banner, builds onboarding carousels and loads photos as byte arrays. Each navigation command
 * goes through StraightJacket.PrimaryUIAction into a protected Navigate...Async method. That
 * method asks the XLabs ViewFactory for a view model and page pair, configures both in a callback,
 * then pushes the page. HideBanner stays null until ConfigureBanner runs. Two static date helpers
 * clamp end dates and format recurrence ends against fixed limits.
 */
using MimeTro.Core;

using System;
using System.Linq;
using System.IO;

using Xamarin.Forms;
using XLabs.Platform.Services.Geolocation;
using System.Threading.Tasks;
using ExifLib;
using XLabs.Platform.Services.Media;

namespace MimeTro.Core
{
    public abstract class BaseViewModel : XLabs.Forms.Mvvm.ViewModel
    {
        /// <summary>
        /// Every navigation command is created here, so derived view models get them without extra
        /// setup. Each command passes its parameter unchanged to the matching Navigate...Async
        /// method.
        /// </summary>
        protected BaseViewModel()
        {
            NavigateToAddUser = StraightJacket.PrimaryUIAction<UserType>(async (userType) =>
                await NavigateToAddUserAsync(userType));

            NavigateToProfile = StraightJacket.PrimaryUIAction<UserModel>(async (user) =>
                await NavigateToProfileAsync(user));

            // Through this command fromProfile is always null; call NavigateToEditProfileAsync
            // directly to pass the ProfileViewModel that opened the editor.
            NavigateToEditProfile = StraightJacket.PrimaryUIAction<UserModel>(async (user) =>
                await NavigateToEditProfileAsync(user));

            NavigateToKidsProfile = StraightJacket.PrimaryUIAction<UserModel>(async (user) =>
                await NavigateToKidsProfileAsync(user));

            NavigateToMaps = StraightJacket.PrimaryUIAction<GeoPosition>(async (position) =>
                await NavigateToMapsAsync(position));

            NavigateToEditTopic = StraightJacket.PrimaryUIAction<Topic>(async (item) =>
                await NavigateToEditTopicAsync(item));

            NavigateToResources = StraightJacket.PrimaryUIAction<UserType>(async (userType) =>
                await NavigateToResourcesAsync(userType));
        }

        public Command NavigateToAddUser { get; private set; }
        public Command NavigateToProfile { get; private set; }
        public Command NavigateToEditProfile { get; private set; }
        public Command NavigateToKidsProfile { get; private set; }
        public Command NavigateToResources { get; private set; }
        public Command NavigateToMaps { get; private set; }
        public Command NavigateToEditTopic { get; private set; }

        /// <summary>
        /// Async command through the StraightJacket; when shouldConsiderBusy is set it does nothing while IsBusy.
        /// </summary>
        public Command PrimaryUIAction(Func<Task> action, bool shouldConsiderBusy = true)
        {
            // IsBusy is checked when the command executes, not when it is created, so the busy
            // state at tap time decides whether action runs.
            return StraightJacket.PrimaryUIAction(async () =>
            {
                if (!shouldConsiderBusy || !IsBusy)
                    await action();
            });
        }

        /// <summary>
        /// Generic counterpart of PrimaryUIAction: the command parameter reaches action as obj.
        /// With shouldConsiderBusy false, the action runs even while IsBusy.
        /// </summary>
        public Command<T> PrimaryUIAction<T>(Func<T, Task> action, bool shouldConsiderBusy = true)
        {
            return StraightJacket.PrimaryUIAction<T>(async (T obj) =>
            {
                if (!shouldConsiderBusy || !IsBusy)
                    await action(obj);
            });
        }

        bool _showBanner;
        public bool ShowBanner
        {
            get { return _showBanner; }
            set { SetProperty(ref _showBanner, value, "ShowBanner"); }
        }

        string _bannerText;
        public string BannerText
        {
            get { return _bannerText; }
            set { SetProperty(ref _bannerText, value, "BannerText"); }
        }

        public Command HideBanner { get; private set; }

        /// <summary>
        /// Reads this banner's visibility and text from AppContext and replaces HideBanner with a
        /// command bound to this banner. Calling it again rebinds HideBanner to the newer banner.
        /// </summary>
        public void ConfigureBanner(AppContextBanners banner)
        {
            ShowBanner = AppContext.Current.ShowBanner(banner);
            BannerText = banner.Text();
            HideBanner = StraightJacket.PrimaryUIAction(async () => await HideBannerAsync(banner));
        }

        /// <summary>
        /// Acts only while the banner is shown: it hides the banner first, then records with
        /// AppContext that it was presented. A second tap after hiding therefore does nothing and
        /// records nothing.
        /// </summary>
        protected virtual async Task HideBannerAsync(AppContextBanners banner)
        {
            if (ShowBanner)
            {
                ShowBanner = false;
                await AppContext.Current.PresentedBanner(banner);
            }
        }

        bool _showProfanity;
        public bool ShowProfanity
        {
            get { return _showProfanity; }
            set { SetProperty(ref _showProfanity, value, "ShowProfanity"); }
        }

        /// <summary>
        /// Read-only text taken from the profanity banner entry; ShowProfanity is not set anywhere
        /// in this class.
        /// </summary>
        public string ProfanityText
        {
            get { return AppContextBanners.ProfanityBannerID.Text(); }
        }

        protected async Task NavigateToAddUserAsync(UserType userType)
        {
            // The ViewFactory callback receives the new view model and page, and both are
            // configured before the push.
            var page = XLabs.Forms.Mvvm.ViewFactory.CreatePage<AddMobUserViewModel, AddMobUserPage>(
                (vm, pg) =>
                {
                    pg.Configure(userType);
                    vm.UserType = userType;
                }) as Page;

            await Navigation.PushAsync(page);
        }

        protected async Task NavigateToProfileAsync(UserModel user)
        {
            // A null user does nothing. The home profile-icon onboarding hint is marked presented
            // before the page is built.
            if (user == null) return;
            await AppContext.Current.PresentedOnboardingHint(AppContextHints.HomeFirstTimeBelowProfileIcon);

            // Editing is allowed for the signed-in user's own profile, for children when the
            // signed-in user is a parent, and for any pet. For example, a parent opening a child's
            // profile gets true, while a non-parent opening another adult's profile gets false.
            bool canEditProfile = AppContext.Current.User.UserID == user.UserID
                || (AppContext.Current.User.IsParent && user.UserType == UserType.Children)
                || (user.UserType == UserType.Pet);
            var page = XLabs.Forms.Mvvm.ViewFactory.CreatePage<ProfileViewModel, ProfilePage>(
                (vm, pg) =>
                {
                    pg.Configure(canEditProfile, user.UserType);
                    vm.Configure(user);
                }) as Page;

            await Navigation.PushAsync(page);
        }

        protected async Task NavigateToKidsProfileAsync(UserModel user)
        {
            if (user == null) return;
            // Favourites are editable only when the kid's profile belongs to the signed-in user.
            var canEditFavourite = AppContext.Current.User.UserID == user.UserID;

            var page = XLabs.Forms.Mvvm.ViewFactory.CreatePage<KidsZoneProfileViewModel, KidsZoneProfilePage>(
                (vm, pg) =>
                {
                    pg.Configure(user.FirstName, canEditFavourite);
                    vm.Configure(user.UserID);
                }) as Page;

            await Navigation.PushAsync(page);
        }

        protected async Task NavigateToResourcesAsync(UserType userType)
        {
            // Shows the status bar before pushing. Like NavigateToEditTopicAsync, this pushes on
            // App.Instance.Navigation rather than this view model's Navigation.
            App.Instance.Platform.SetStatusBarHidden(false);
            var page = XLabs.Forms.Mvvm.ViewFactory.CreatePage<ResourceViewModel, ResourcePage>(
                (vm, pg) =>
                {
                    vm.Configure(userType);
                    pg.Configure(userType, false);
                }) as Page;

            await App.Instance.Navigation.PushAsync(page);
        }

        protected void NavigateToFeedbackSync()
        {
            // Opens the feedback form through Device.OpenUri instead of pushing a page, so there
            // is nothing to await.
            var url = new Uri("https://feedback.example/forms/feedback/");
            Logger.Debug("NavigateToFeedbackSync", url.AbsoluteUri);
            Device.OpenUri(url);
        }

        protected async Task NavigateToEditProfileAsync(UserModel user, ProfileViewModel fromProfile = null)
        {
            if (user == null) return;
            // canEditStatus is true only for the signed-in user's own profile. fromProfile is
            // handed to the edit view model unchanged.
            var canEditStatus = AppContext.Current.User.UserID == user.UserID;
            var page = XLabs.Forms.Mvvm.ViewFactory.CreatePage<EditProfileViewModel, EditProfilePage>(
                (vm, pg) =>
                {
                    pg.Configure(user.UserType, canEditStatus, false);
                    vm.Configure(user.UserID, fromProfile);
                }) as Page;

            await Navigation.PushAsync(page);
        }

        protected async Task NavigateToMapsAsync(GeoPosition position)
        {
            // A null position does nothing. The map page title comes from the position's label.
            if (position == null) return;
            var page = XLabs.Forms.Mvvm.ViewFactory.CreatePage<MapViewModel, MapPage>(
                (vm, pg) =>
                {
                    pg.Title = position.Label;
                    vm.Configure(position);
                }) as Page;

            await Navigation.PushAsync(page);
        }

        protected async Task NavigateToEditTopicAsync(Topic item)
        {
            // A null item means a new topic: isNewTopic becomes true and the view model's
            // Configure receives null.
            var isNewTopic = item == null;
            var page = XLabs.Forms.Mvvm.ViewFactory.CreatePage<EditTopicViewModel, EditTopicPage>(
                (vm, pg) =>
                {
                    vm.Configure(item);
                    pg.Configure(isNewTopic);
                }) as Page;

            await App.Instance.Navigation.PushAsync(page);
        }

        /// <summary>
        /// Builds four onboarding slides for adults, and only the last has ShowContinue set. The
        /// carousel is returned without being pushed.
        /// </summary>
        protected ExtendedCarouselPage GetAdultOnboardingPages()
        {
            var onboardingItems = new OnboardingItemModel[]
            {
                new OnboardingItemModel { Colour = Colours.OnboardingBlue, Message = "Invite family members and make a Mob in this app", Icon = "onboarding_ourmob.png", Overlay = "onboard_overlay_blue.png" },
                new OnboardingItemModel { Colour = Colours.OnboardingPurple, Message = "Use Messages to talk to the whole mob", Icon = "onboarding_message.png", Overlay = "onboard_overlay_purple.png" },
                new OnboardingItemModel { Colour = Colours.OnboardingPeach, Message = "Share events and keep track of the kids in the Diary", Icon = "onboarding_diary.png", Overlay = "onboard_overlay_peach.png" },
                new OnboardingItemModel { Colour = Colours.OnboardingPurple, Message = "Stick photos on the fridge - and loads more!", Icon = "onboarding_fridge.png", Overlay = "onboard_overlay_purple.png", ShowContinue = true },
            };

            var carouselPage = new OnboardingCarouselPage();
            foreach (var item in onboardingItems)
            {
                var onboardingPage = new OnboardingDetailPage(item);
                carouselPage.Children.Add(onboardingPage);
            }
            return carouselPage;
        }

        /// <summary>
        /// Child variant with three slides, again with ShowContinue only on the last.
        /// </summary>
        protected ExtendedCarouselPage GetChildOnboardingPages()
        {
            var onboardingItems = new OnboardingItemModel[]
            {
                new OnboardingItemModel { Colour = Colours.OnboardingPurple, Message = "Use messages to talk to your mob", Icon = "onboarding_message.png", Overlay = "onboard_overlay_purple.png" },
                new OnboardingItemModel { Colour = Colours.OnboardingPeach, Message = "Tell everyone your favourite things and wishes", Icon = "onboarding_games.png", Overlay = "onboard_overlay_peach.png" },
                new OnboardingItemModel { Colour = Colours.OnboardingPurple, Message = "Stick photos on the fridge - and loads more!", Icon = "onboarding_fridge.png", Overlay = "onboard_overlay_purple.png", ShowContinue = true },
            };

            var carouselPage = new OnboardingCarouselPage();
            foreach (var item in onboardingItems)
            {
                var onboardingPage = new OnboardingDetailPage(item);
                carouselPage.Children.Add(onboardingPage);
            }
            return carouselPage;
        }

        /// <summary>
        /// Returns photo bytes from the camera or gallery, scaled and rotated by the platform when
        /// it can. It returns null when no file comes back or anything throws. The EXIF orientation
        /// is captured before the media file is disposed, because the rotation step needs it
        /// afterwards.
        /// </summary>
        protected async Task<byte[]> GetSelectedMedia(bool useCamera)
        {
            try
            {
                // The same options go to both pickers, so photo taking and photo selection share
                // the rear-camera and 400-pixel settings.
                var cameraOptions = new CameraMediaStorageOptions { DefaultCamera = CameraDevice.Rear, MaxPixelDimension = 400 };

                MediaFile src = null;
                // Stays Undefined when the file carries no EXIF data.
                ExifOrientation orientation = ExifOrientation.Undefined;
                if (useCamera) src = await App.Instance.MediaPicker.TakePhotoAsync(cameraOptions);
                else src = await App.Instance.MediaPicker.SelectPhotoAsync(cameraOptions);
                if (src != null)
                {
                    if (src.Exif != null)
                    {
                        Logger.Debug("BaseViewModel", "GetSelectedMedia Orientation:{0}", src.Exif.Orientation);
                        orientation = src.Exif.Orientation;
                        Logger.Debug("BaseViewModel", "GetSelectedMedia Width:{0} Height:{1}", src.Exif.Width, src.Exif.Height);
                    }
                    byte[] data;
                    // The stream is read to the end and disposed before src itself is disposed.
                    using (var source = src.Source)
                        data = ReadFully(source);
                    Logger.Debug("BaseViewModel", "GetSelectedMedia {0} bytes | {1}", data.Length, src.Path);
                    src.Dispose();
                    // If the platform returns null, the unscaled original bytes are returned
                    // instead.
                    var trans = App.Instance.Platform.ScaleAndRotateImage(data, orientation);
                    if (trans != null)
                    {
                        Logger.Debug("BaseViewModel", "GetSelectedMedia {0} bytes", trans.Length);
                        return trans;
                    }
                    return data;
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the caller sees null, the same as when no
                // file is picked.
                Logger.Error("BaseViewModel", "GetSelectedMedia {0}:{1}", e.Message, e.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Copies a stream to its end in 16 KB chunks, and a Read returning 0 ends the loop. For
        /// example, if each Read fills the buffer, a 40,000-byte stream takes reads of 16,384,
        /// 16,384 and 7,232 bytes, then a fourth read returns 0.
        /// </summary>
        static byte[] ReadFully(Stream input)
        {
            var buffer = new byte[16 * 1024];
            using (var ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The factory lambda wraps the same array in a fresh MemoryStream each time the image
        /// source asks for a stream, so changing data later changes what is shown.
        /// </summary>
        protected StreamImageSource ConvertToStreamImageSource(byte[] data)
        {
            return (StreamImageSource)ImageSource.FromStream(() => new MemoryStream(data));
        }

        /// <summary>
        /// Clamps to the limit in maxEndDate. For example, an end date 18 months ahead is cut back
        /// to 13 months ahead, while one 6 months ahead is kept.
        /// </summary>
        protected static DateTime MaxEndDate(DateTime endDate)
        {
            return maxEndDate < endDate ? maxEndDate : endDate;
        }

        /// <summary>
        /// Dates at or after EndOfTime mean no end and read "None". Other dates show weekday, day
        /// and month, and add the year only when it differs from the current year.
        /// </summary>
        protected static string FormatEndRecurring(DateTime endRecurringDate)
        {
            if (endRecurringDate >= EndOfTime) return "None";
            if (endRecurringDate.Year != DateTime.Today.Year)
                return endRecurringDate.ToString("ddd, d MMMM yyyy");
            return endRecurringDate.ToString("ddd, d MMMM");
        }

        /// <summary>
        /// Computed once, from DateTime.Today, when the type initialises, so a long-running process
        /// keeps the limit taken on its start day.
        /// </summary>
        static readonly DateTime maxEndDate = DateTime.Today.AddMonths(13);
        public static readonly DateTime EndOfTime = new DateTime(2060, 12, 31);

        /// <summary>
        /// Onboarding carousel with no navigation bar and a half-transparent white pager. Back
        /// presses are consumed.
        /// </summary>
        class OnboardingCarouselPage : ExtendedCarouselPage
        {
            public OnboardingCarouselPage()
            {
                Title = string.Empty;
                // The bottom pager padding takes the iOS, Android and Windows Phone values of
                // Device.OnPlatform in that order.
                PagerPadding = new Thickness(0, 0, 0, Device.OnPlatform(80d, 160d, 120d));
                SelectedPagerItemColor = Color.White;
                PagerItemColor = Color.FromRgba(255, 255, 255, 127);
                NavigationPage.SetHasNavigationBar(this, false);
            }

            protected override bool OnBackButtonPressed()
            {
                // Returning true marks the back press as handled, so the carousel is not popped by
                // the back button.
                return true;
            }
        }
    }
}
