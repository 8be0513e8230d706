/*
 * Defines the app session contract and its supporting enums: session states, bit flags for
 * onboarding hints and banners already shown, and data modules that can be queued for fetching.
 * IAppContext exposes the token, current user and settings, and handles login, registration and
 * logout. It moves between states through ChangeState and tracks hints and banners through paired
 * Show and Presented methods.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using ExifLib;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Forms;

using MimeTro.Core.Helpers;

namespace MimeTro.Core {
	public enum AppContextState {
		Unknown,
		CheckToken,
		TokenValid,
		Authenticated,
		SelectMobster,
        ChangeMobster,
		Ready,
        Sleep,
        Resume
	}

    /// <summary>
    /// Each hint owns one bit, so PresentedHints can hold several at once. For example,
    /// HomeFirstTimeBelowProfileIcon | ProfileFirstTimeBelowEditIcon is 1 | 4 = 5.
    /// </summary>
    [Flags]
    public enum AppContextHints {
        None = 0,
        HomeFirstTimeBelowProfileIcon       = 1 << 0,
        HomeFirstTimeAboveOurMobIcon        = 1 << 1,
        ProfileFirstTimeBelowEditIcon       = 1 << 2,
        ProfileFirstTimeBelowTickIcon       = 1 << 3,
        OurMobFirstTimeBelowAddIcon         = 1 << 4,
        OurMobInviteAdultBelowEmail         = 1 << 5,
        HomeReturnShareMessages             = 1 << 6,
        HomeReturnSetupDiaryEvents          = 1 << 7,
        ResourcesFirstTimeBelowIcon         = 1 << 8,
        FridgeFirstTimeAddIcon              = 1 << 9,
        DiaryFirstTimeAddIcon               = 1 << 10,
        DiaryFirstTimeAboveTabs             = 1 << 11,
        DiaryHousingUserIcons               = 1 << 12,
        DiaryHousingEditIcon                = 1 << 13,
        DiaryEditHousingTickIcon            = 1 << 14,
        DiaryEditHousingChildIcon           = 1 << 15,
        KidsZoneAddFavouriteIcon            = 1 << 16
        // NEXT WILL BE (1 << 17) == 131072

    }

    /// <summary>
    /// Uses the same one-bit-per-value scheme as the hints and is read back through
    /// PresentedBanners.
    /// </summary>
    [Flags]
    public enum AppContextBanners {
        None = 0,
        AddEventBannerID            = 1 << 0,
        EditTopicsBannerID          = 1 << 1,
        FavouritesBannerID          = 1 << 2,
        FridgeBannerID              = 1 << 3,
        KidsUpdateBannerID          = 1 << 4,
        MessagesBannerID            = 1 << 5,
        ProfanityBannerID           = 1 << 6,
        ResourcesBannerID           = 1 << 7,
        OnlyKidsBannerID            = 1 << 8,
        WishlistBannerID            = 1 << 9
        // NEXT WILL BE (1 << 10) == 1024
    }

	/// <summary>
	/// These are plain sequential values, not flags, so several modules are passed as a list to
	/// QueueModules.
	/// </summary>
	public enum AppContextModules {
		Settings,
		Members,
		Resources,
		DiaryEvents,
		DiaryHousing,
		DiaryCategories,
		MessageTopics,
		FridgeMagnets,
		FridgeItems
	}

	public interface IAppContext {
		string Token { get; }
		int UserID { get; }
		UserModel User { get; }
		SettingsInfo Settings { get; }
		AppContextState State { get; }
        bool IsMobster { get; }
        bool IsFetchQueueNone { get; }

		Task Configure();
		/// <summary>
		/// Reports the outcome as an Exception object rather than a bool, unlike Register and
		/// Logout.
		/// </summary>
		Task<Exception> Login(string username, string password);
		Task<bool> Register(string firstname, string lastname, string email, string password, string role);
		Task<bool> ResetPassword(string email);
		Task<bool> Logout();
		Task<bool> RegisterDevice();
		Task Clear(bool clearAll = true);
		UserModel GetUserModel(int id);
		List<CalendarEventCategory> CalendarEventCategories { get; }
        /// <summary>
        /// The module list may be omitted, in which case null is passed.
        /// </summary>
        void QueueModules(List<AppContextModules> modules = null);
		Task<bool> TryProcessQueue(CancellationToken token);
		Task ChangeState(AppContextState nextState);
        AppContextHints PresentedHints { get; }
        /// <summary>
        /// A hint is checked with ShowOnboardingHint and reported with PresentedOnboardingHint,
        /// both taking a single flag value. Banners use the same pair.
        /// </summary>
        bool ShowOnboardingHint(AppContextHints hint);
        Task PresentedOnboardingHint (AppContextHints hint);
        AppContextBanners PresentedBanners { get; }
        bool ShowBanner(AppContextBanners banner);
        Task PresentedBanner(AppContextBanners banner);
        Task ProcessNotification(Dictionary<string, string> data);
	}
}
