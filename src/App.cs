/*
 * Sets up the application object and decides which page is the root. The constructor stores itself
 * in a static field, pairs every page with its view model in the XLabs view factory, and then
 * shows a splash page inside a navigation page. SwitchMainPage later replaces that root with a
 * hamburger master page. Navigation and ShowHamburger check whichever root is current to reach its
 * navigation stack or its menu. Platform services are resolved on first use and kept in fields,
 * and the lifecycle callbacks log each event and pass sleep and resume on to the shared app
 * context.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Platform.Services.Media;
using XLabs.Ioc;

namespace MimeTro.Core
{
    public class App : Application
    {
        /// <summary>
        /// Set only by the constructor, so Instance returns null until an App has been constructed,
        /// and a second App would replace the first.
        /// </summary>
        private static App instance;
        private IAnalyticsService analytics;
        private IMediaPicker mediaPicker;
        private IPlatformStyles platform;

        public App()
        {
            // Assigned before Configure and SwitchSplashPage, so code that runs while the splash
            // page and its view model are being built can already reach App.Instance.
            instance = this;
            // Registration has to come first, because the view factory can only build the splash
            // page once SplashPage is paired with SplashViewModel.
            Configure();
            SwitchSplashPage();
        }

        public static App Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Being async void, callers cannot await this or catch its exceptions. The hamburger page
        /// is built between ShowLoading and EndLoading, and it becomes MainPage only after
        /// EndLoading has completed.
        /// </summary>
        public async void SwitchMainPage()
        {
            await StraightJacket.ShowLoading();
            var hamburger = new HamburgerMasterPage();
            await StraightJacket.EndLoading();
            MainPage = hamburger;
        }

        public void SwitchSplashPage()
        {
            // CreatePage builds the SplashViewModel and SplashPage pair. The `as Page` cast turns
            // its result into something NavigationPage accepts.
            var splash = new NavigationPage(ViewFactory.CreatePage<SplashViewModel, SplashPage>() as Page);
            splash.BarTextColor = Color.White;
            splash.BarBackgroundColor = Color.White;
            MainPage = splash;
        }

        /// <summary>
        /// Pass false to close the menu. This does nothing while the splash stack is the root,
        /// because MainPage is then a plain NavigationPage rather than a HamburgerMasterPage.
        /// </summary>
        public void ShowHamburger(bool isPresented = true)
        {
            var hamburger = MainPage as HamburgerMasterPage;
            if(hamburger != null)
            {
                hamburger.IsPresented = isPresented;
            }
        }

        static void Configure()
        {
            // With caching off, every CreatePage call builds a fresh page and view model instead
            // of reusing an earlier pair.
            ViewFactory.EnableCache = false;

            // Each Register call pairs a page type with its view model type, which
            // CreatePage<TViewModel, TPage> relies on when it builds them.
            ViewFactory.Register<SplashPage, SplashViewModel>();
            ViewFactory.Register<ChooseMobsterPage, ChooseMobsterViewModel>();
            ViewFactory.Register<OnboardingPage, OnboardingViewModel>();
            ViewFactory.Register<LoginPage, LoginViewModel>();
            ViewFactory.Register<ForgotPasswordPage, ForgotPasswordViewModel>();
            ViewFactory.Register<RegisterPage, RegisterViewModel>();
            ViewFactory.Register<RegisterTermsPage, RegisterTermsViewModel>();
            ViewFactory.Register<HamburgerMenuPage, HamburgerMenuViewModel>();
            ViewFactory.Register<HomePage, HomeViewModel>();
            ViewFactory.Register<TopicPage, TopicViewModel>();
            ViewFactory.Register<EditTopicPage, EditTopicViewModel>();
            ViewFactory.Register<MessagePage, MessageViewModel>();
            ViewFactory.Register<FridgePage, FridgeViewModel>();
            ViewFactory.Register<ResourcePage, ResourceViewModel>();
            ViewFactory.Register<AboutPage, AboutViewModel>();
            ViewFactory.Register<DiaryPage, DiaryViewModel>();
            ViewFactory.Register<EditDiaryEventPage, EditDiaryEventViewModel>();
            ViewFactory.Register<EditHousingPage, EditHousingViewModel>();
            ViewFactory.Register<EditRepeatingEventPage, EditRepeatingEventViewModel>();
			ViewFactory.Register<EndRepeatPage, EndRepeatViewModel>();
			ViewFactory.Register<OurMobPage, OurMobViewModel>();
            ViewFactory.Register<AddMobUserPage, AddMobUserViewModel>();
            ViewFactory.Register<ProfilePage, ProfileViewModel>();
            ViewFactory.Register<EditProfilePage, EditProfileViewModel>();
            ViewFactory.Register<ChangePasswordPage, ChangePasswordViewModel>();
            ViewFactory.Register<KidsVitalStatsPage, KidsVitalStatsViewModel>();
            ViewFactory.Register<KidsZonePage, KidsZoneViewModel>();
            ViewFactory.Register<KidsZoneProfilePage, KidsZoneProfileViewModel>();
            ViewFactory.Register<EditFavouriteThingPage, EditFavouriteThingViewModel>();
            ViewFactory.Register<EditWishPage, EditWishViewModel>();
            ViewFactory.Register<MapPage, MapViewModel>();
        }

        public IAnalyticsService Analytics
        {
            get
            {
                // The service is resolved lazily on the first read and cached. If Resolve returns
                // null, the null-coalescing check lets the next read try again.
                return analytics ?? (analytics = Resolver.Resolve<IAnalyticsService>());
            }
        }

        public IMediaPicker MediaPicker
        {
            get
            {
                return mediaPicker ?? (mediaPicker = Resolver.Resolve<IMediaPicker>());
            }
        }

        public IPlatformStyles Platform
        {
            get
            {
                return platform ?? (platform = Resolver.Resolve<IPlatformStyles>());
            }
        }

        /// <summary>
        /// This is the stack that view models push pages onto. While the menu is the root, it is
        /// the hamburger's detail page. Otherwise it is the root navigation page, such as the
        /// splash stack. It is null when the detail is not a ColouredNavigationPage.
        /// </summary>
        public NavigationPage Navigation
        {
            get
            {
                if(MainPage is HamburgerMasterPage)
                {
                    return ((HamburgerMasterPage)MainPage).Detail as ColouredNavigationPage;
                }

                return MainPage as NavigationPage;
            }
        }

		protected override void OnStart()
		{
			// Handle when your app starts
			Logger.Debug("App", "OnStart");
		}

		protected override void OnSleep()
		{
			// Handle when your app sleeps
			Logger.Debug("App", "OnSleep");

            // The shared context is told about sleep after logging, so it can react before the app
            // is suspended.
            AppContext.Current.ChangeState(AppContextState.Sleep);
		}

		protected override void OnResume()
		{
			// Handle when your app resumes
			Logger.Debug("App", "OnResume");

            // This mirrors OnSleep so the shared context learns that the app is active again.
            AppContext.Current.ChangeState(AppContextState.Resume);
		}
	}
}
