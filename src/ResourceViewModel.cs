/*
 * View model for the resources screen, holding two lists for a user type, links and quick tips,
 * filled from the settings manager. The constructor loads both for the signed-in user's type. Each
 * appearance fetches fresh data and merges it into the same collections by ID, replacing matching
 * entries and appending new ones. Tapping a tip opens a carousel of the tips in its group,
 * starting at the tapped one. A first-visit hint is shown instead of the resources banner, and is
 * marked presented when a parent leaves the page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;

namespace MimeTro.Core
{
    public class ResourceViewModel : BaseViewModel
    {
        readonly ILogger logger;
        readonly ISettingsManager settingsManager;

        public ResourceViewModel(ISettingsManager settingsManager)
        {
            logger = Logger.Create(GetType().Name);
            this.settingsManager = settingsManager;

            ItemClick = StraightJacket.PrimaryUIAction<ResourceItemModel>(async (model) => await ItemClickProcessor(model));

            Links = new ObservableCollection<ResourceItemModel>();
            QuickTips = new ObservableCollection<ResourceItemModel>();

            // Must run after the collections exist, because Configure clears and fills them.
            // NavigateToResourcesAsync in the base class calls Configure again with its own user
            // type.
            Configure(AppContext.Current.User.UserType);

            ShowHint = AppContext.Current.ShowOnboardingHint(AppContextHints.ResourcesFirstTimeBelowIcon);
            HintText = AppContextHints.ResourcesFirstTimeBelowIcon.Text();
            // The banner is configured only when the hint is hidden, so at most one of them shows.
            // Otherwise HideBanner stays null.
            if (!ShowHint) ConfigureBanner(AppContextBanners.ResourcesBannerID);
        }

        public bool ShowHint { get; private set; }
        public string HintText { get; private set; }
        public Command ItemClick { get; private set; }

        public ObservableCollection<ResourceItemModel> QuickTips { get; private set; }
        public ObservableCollection<ResourceItemModel> Links { get; private set; }

        public UserType ResourceUserType { get; set; }

        /// <summary>
        /// Clearing first drops entries left from the previous user type. Errors are logged, and
        /// whatever had loaded by then stays.
        /// </summary>
        public void Configure(UserType userType)
        {
            try
            {
                ResourceUserType = userType;
                Links.Clear();
                LoadResourcesForUserType(ResourceUserType);

                QuickTips.Clear();
                LoadQuickTipsForUserType(ResourceUserType);
            }
            catch (Exception e)
            {
                logger.Error("{0} {1}", e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Merges by ID: an unseen ID is appended, and a known one is replaced at the same index.
        /// If the source lists an ID twice, the later item replaces the earlier one.
        /// </summary>
        void LoadResourcesForUserType(UserType userType)
        {
            foreach (var item in settingsManager.ResourcesForUserType(userType))
            {
                if (Links.None(x => x.ID == item.ID))
                {
                    Links.Add(item);
                }
                else
                {
                    var existing = Links.Single(x => x.ID == item.ID);
                    var index = Links.IndexOf(existing);
                    Links[index] = item;
                }
            }
        }

        /// <summary>
        /// Same merge as LoadResourcesForUserType, applied to QuickTips.
        /// </summary>
        void LoadQuickTipsForUserType(UserType userType)
        {
            foreach (var item in settingsManager.HintsForUserType(userType))
            {
                if (QuickTips.None(x => x.ID == item.ID))
                {
                    QuickTips.Add(item);
                }
                else
                {
                    var existing = QuickTips.Single(x => x.ID == item.ID);
                    var index = QuickTips.IndexOf(existing);
                    QuickTips[index] = item;
                }
            }
        }

        public override async void OnViewAppearing()
        {
            base.OnViewAppearing();
            if (IsBusy)
            {
                // Prevent this getting called multiple times
                return;
            }

            IsBusy = true;
            try
            {
                // Resources are fetched before hints, then both lists are merged without clearing.
                // Items no longer returned therefore stay until Configure runs again.
                await settingsManager.FetchResources();
                await settingsManager.FetchHints();
                LoadResourcesForUserType(ResourceUserType);
                LoadQuickTipsForUserType(ResourceUserType);
            }
            catch (Exception e)
            {
                logger.Error("{0} {1}", e.Message, e.StackTrace);
            }
            // Reset outside the try, so a failed fetch still clears IsBusy.
            IsBusy = false;
        }

        public override async void OnViewDisappearing()
        {
            // Only a parent records the hint as presented. For other users ShowHint stays true and
            // nothing is recorded.
            if(ShowHint && AppContext.Current.User.IsParent)
            {
                ShowHint = false;
                await AppContext.Current.PresentedOnboardingHint(AppContextHints.ResourcesFirstTimeBelowIcon);
            }
            base.OnViewDisappearing();
        }

        async System.Threading.Tasks.Task ItemClickProcessor(ResourceItemModel model)
        {
            logger.Debug("ItemClickProcessor {0} {1}", model.ID, model.Title);
            App.Instance.Analytics.TrackEvent("resource", "tap-tips");
            var carouselPage = new ExtendedCarouselPage()
            {
                Title = "Quick Tips",
                PagerPadding = new Thickness(0d, 0d, 0d, 20d),
                SelectedPagerItemColor = Color.FromRgb(72, 72, 72),
                PagerItemColor = Color.FromRgb(195, 195, 195),
            };
            // Only tips sharing the tapped tip's GroupName become slides, in QuickTips order. The
            // carousel opens on the tapped tip when its ID is among them.
            foreach (var item in QuickTips.Where(x => x.GroupName == model.GroupName))
            {
                var detailPage = new ResourceTipDetailPage(item.Title, item.Description);
                carouselPage.Children.Add(detailPage);
                if (item.ID == model.ID)
                {
                    carouselPage.CurrentPage = detailPage;
                }
            }
            await Navigation.PushAsync(carouselPage);
        }

    }
}
