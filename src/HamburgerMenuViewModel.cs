/*
 * Supplies the side menu's commands. They open onboarding, kids resources, feedback, the mob
 * chooser (pushed modally) and about pages, and log out. Each command wraps a method through
 * StraightJacket.PrimaryUIAction. About is the only one that takes a parameter, a string key. The
 * pages are pushed onto App.Instance.Navigation and read the current user and settings from
 * AppContext.Current.
 */
using System;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Linq;
using System.Net.Http;

namespace MimeTro.Core
{
    public class HamburgerMenuViewModel : BaseViewModel
    {
        public HamburgerMenuViewModel()
        {
            NavigateToOnboarding = StraightJacket.PrimaryUIAction(async () => await NavigateToOnboardingAsync(), suppressIsBusy: false);
            NavigateToKidsResources = StraightJacket.PrimaryUIAction(async () => await NavigateToResourcesAsync(UserType.Children), suppressIsBusy: false);
            NavigateToFeedback = StraightJacket.PrimaryUIAction(() => NavigateToFeedbackSync());
            Logout = StraightJacket.PrimaryUIAction(async () => await LogoutAsync(), suppressIsBusy: false);
            ChangeMob = StraightJacket.PrimaryUIAction(async () => await Navigation.PushModalAsync<ChooseMobsterViewModel>(animated: true), suppressIsBusy: false);
            // The string parameter is an about entry's id, looked up in the app settings by
            // NavigateToAboutAsync.
            NavigateToAbout = StraightJacket.PrimaryUIAction<string>(async (item) => await NavigateToAboutAsync(item), suppressIsBusy: false);
        }
       
        public Command NavigateToOnboarding { get; private set; }
        public Command NavigateToKidsResources { get; private set; }
        public Command NavigateToFeedback { get; private set; }
        public Command Logout { get; private set; }
        public Command ChangeMob { get; private set; }
        public Command NavigateToAbout { get; private set; }

        /// <summary>
        /// Nothing happens unless the user confirms. On confirmation it records the event, logs out
        /// through AppContext, then switches the app to the splash page.
        /// </summary>
        static async Task LogoutAsync()
        {
            var result = await App.Instance.MainPage.DisplayAlert("", "Are you sure you want to logout?", "OK", "Cancel");
            if (!result) return;

            App.Instance.Analytics.TrackEvent("home.hamburger", "logout");
            await AppContext.Current.Logout();
            if (!result) await AppContext.Current.Clear(clearAll: true);
            App.Instance.SwitchSplashPage();
        }

        async Task NavigateToOnboardingAsync()
        {
            // Children and adults get different onboarding page sets, chosen by the current user's
            // IsChild flag.
            var page = AppContext.Current.User.IsChild ? GetChildOnboardingPages() : GetAdultOnboardingPages();
            // Runs on every appearance of the onboarding page, so the status bar is hidden again
            // if the user returns to it.
            page.Appearing += (sender, e) =>
                                {
                                    App.Instance.Platform.SetStatusBarHidden(true);
                                };
            await App.Instance.Navigation.PushAsync(page);
        }

        /// <summary>
        /// Returns without navigating when settings, the about list or a matching entry is absent.
        /// SingleOrDefault throws if two entries share the key, and that exception is left to the
        /// caller.
        /// </summary>
        async Task NavigateToAboutAsync(string key)
        {
            if (AppContext.Current.Settings == null || AppContext.Current.Settings.About == null)
                return;

            var model = AppContext.Current.Settings.About.SingleOrDefault(x => x.id == key);
            if (model == null)
                return;

            var page = ViewFactory.CreatePage<AboutViewModel, AboutPage>(
                confViewModel: (vm, pg) =>
                {
                    vm.Configure(model);
                }) as Page;

            // The menu is hidden before the about page is pushed.
            App.Instance.ShowHamburger(false);
            await App.Instance.Navigation.PushAsync(page);
        }
    }
}
