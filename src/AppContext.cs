/*
 * Holds the signed-in user's token and id, the lifecycle State and the hints and banners already
 * shown, and drives the account, messages, calendar, fridge and settings managers. Configure
 * starts from a stored token and Login from fresh credentials; both load mobsters and then call
 * LoadUser, while Register goes straight to LoadUser. LoadUser reads cached data, optionally
 * fetches fresh data, and queues every module for background refresh. TryProcessQueue then
 * refreshes one queued module per call, ChangeState and ProcessNotification start reloads for
 * mobster switches, resume and push notifications, and Clear and Logout reset the managers and
 * flush the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Flurl.Http;
using XLabs.Caching;
using XLabs.Ioc;

namespace MimeTro.Core
{
    public class AppContext : IAppContext
    {
        #region Variables
        private readonly ILogger logger;
        private readonly IAccountManager accountManager;
        private readonly IMessagesManager messagesManager;
        private readonly ICalendarManager calendarManager;
        private readonly ISettingsManager settingsManager;
        private readonly IFridgeManager fridgeManager;
        private readonly ISecurityService securityService;
        private readonly IAsyncSimpleCache cache;
        /// <summary>
        /// Modules waiting for a background refresh; QueueModules fills it, each TryProcessQueue
        /// call removes one, and Clear empties it.
        /// </summary>
        private readonly Queue<AppContextModules> fetchQueue;
        /// <summary>
        /// Set by LoadMobsters when the mobster count equals the count stored by the previous load,
        /// and it then keeps State at Ready instead of SelectMobster.
        /// </summary>
        private bool disableMobsterSelection;
        private static IAppContext context;
        #endregion
        #region Constructors
        public AppContext(IAccountManager accountManager, IMessagesManager messagesManager,
            ICalendarManager calendarManager, IFridgeManager fridgeManager, ISettingsManager settingsManager,
            ISecurityService securityService, IAsyncSimpleCache cache)
        {
            logger = Logger.Create(GetType().Name);
            this.accountManager = accountManager;
            this.messagesManager = messagesManager;
            this.calendarManager = calendarManager;
            this.fridgeManager = fridgeManager;
            this.settingsManager = settingsManager;
            this.securityService = securityService;
            this.cache = cache;
            this.fetchQueue = new Queue<AppContextModules>();
        }
        #endregion
        #region Properties
        public static IAppContext Current
        {
            // The first read resolves IAppContext through the XLabs resolver and keeps it in the
            // static field, so later reads return the same object.
            get { return context ?? (context = Resolver.Resolve<IAppContext>()); }
        }

        public string Token { get; private set; }
        public int UserID { get; private set; }
        public UserModel User
        {
            // Looked up afresh on every read, and null whenever UserID has no entry in the account
            // manager's Accounts.
            get { return GetUserModel(UserID); }
        }

        public SettingsInfo Settings
        {
            get { return settingsManager.Settings; }
        }

        public List<CalendarEventCategory> CalendarEventCategories
        {
            get { return calendarManager.Categories; }
        }

        public AppContextState State { get; private set; }
        public bool IsMobster { get; private set; }
        public AppContextHints PresentedHints { get; private set; }
        public AppContextBanners PresentedBanners { get; private set; }
        public bool IsValid
        {
            // Requires both a token and a loaded account model for UserID.
            get { return !String.IsNullOrEmpty(Token) && User != null; }
        }

        public bool IsFetchQueueNone
        {
            get { return fetchQueue.None(); }
        }
        #endregion
        #region Load
        public async Task Configure()
        {
            try
            {
                logger.Debug("Configure...");
                State = AppContextState.CheckToken;
                if (await CheckToken())
                {
                    State = AppContextState.TokenValid;
                    await LoadMobsters();
                    // State is already SelectMobster or Ready before LoadUser runs, and stays that
                    // way if a user model loads.
                    State = IsMobster && !disableMobsterSelection ? AppContextState.SelectMobster : AppContextState.Ready;
                    // Passing false means only cached data and preloads are used here; members,
                    // categories and settings are fetched later through the background queue.
                    await LoadUser(false);
                    if (User != null)
                        return;
                }

                // Reached when the token check fails or no account model matched the stored user
                // id, and wipes identity, managers and cache.
                await Clear();
                State = AppContextState.Unknown;
            }
            catch (Exception e)
            {
                // Exceptions are logged only, so State may be left at whatever step was reached.
                logger.Error("Configure {0} {1}", e.Message, e.StackTrace);
            }
        }

        private async Task<int> LoadMobsters()
        {
            await accountManager.FetchMobsters();
            var mobsters = accountManager.Mobsters.ToList();
            foreach (var mobster in mobsters)
            {
                logger.Debug("{0} {1}", mobster.family.id, mobster.family.name);
            }

            // The stored count from the last load is compared with the new count before being
            // overwritten. For example, a stored 2 and 3 mobsters now gives false, so a user with
            // more than one mobster is sent to SelectMobster, while a stored 3 and 3 now gives
            // true and State goes straight to Ready.
            disableMobsterSelection = AppSettings.UserMobsterCount == mobsters.Count; 
            AppSettings.UserMobsterCount = mobsters.Count;
            // More than one mobster is what makes the user a mobster user.
            IsMobster = mobsters.Count > 1;
            return mobsters.Count;
        }

        private async Task LoadUser(bool fetch)
        {
            try
            {
                await accountManager.Load();
                if (fetch)
                    await accountManager.FetchUsers();

                var userID = AppSettings.UserID;
                // Everything below needs the stored user id to be in Accounts; otherwise UserID is
                // not set from settings here and User reads as null for the caller.
                if (!accountManager.Accounts.None() && accountManager.Accounts.ContainsKey(userID))
                {
                    UserID = userID;
                    PresentedHints = AppSettings.HintsForUser(userID);
                    PresentedBanners = AppSettings.BannersForUser(userID);

                    // preload
                    await Task.WhenAll(new[]
                    {
                        settingsManager.Load(),
                        calendarManager.Load(),
                        messagesManager.Load()
                    });

                    // Categories and settings are fetched directly only for a fresh sign-in,
                    // registration or mobster switch.
                    if (fetch)
                    {
                        // load more
                        await Task.WhenAll(new[]
                        {
                            calendarManager.FetchCategories(),
                            settingsManager.FetchSettings()
                        });
                    }

                    // queue background refresh
                    QueueModules(null);
                }
            }
            catch (Exception e)
            {
                // Failures are swallowed, so callers detect them only by User being null.
                logger.Error("{0} {1}", e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Called only by Clear when clearAll is true; the mobster switch path skips it so Token,
        /// UserID and the stored settings survive.
        /// </summary>
        private void ClearProperties()
        {
            Token = null;
            UserID = 0;
            IsMobster = false;
            disableMobsterSelection = false;
            AppSettings.Clear();
        }

        /// <summary>
        /// Passing false keeps identity and AppSettings but still empties the queue, hints,
        /// banners, the account, calendar, messages and fridge managers, and the whole cache. State
        /// is left unchanged.
        /// </summary>
        public async Task Clear(bool clearAll = true)
        {
            try
            {
                if (clearAll)
                    ClearProperties();

                fetchQueue.Clear();
                PresentedHints = AppContextHints.None;
                PresentedBanners = AppContextBanners.None;
                accountManager.Clear();
                calendarManager.Clear();
                messagesManager.Clear();
                fridgeManager.Clear();
                await cache.FlushAllAsync();
            }
            catch (Exception e)
            {
                logger.Error("ClearProperties {0} {1}", e.Message, e.StackTrace);
            }
        }

        #endregion
        #region Security
        public async Task<Exception> Login(string username, string password)
        {
            Exception exception = null;
            try
            {
                User user = null;
                // The callback records both the error and the user, and the code below acts only
                // on the user.
                await securityService.Login(username, password, (ex, u) =>
                {
                    exception = ex;
                    user = u;
                });

                // The token is stored before mobsters and members are loaded, since those service
                // calls run after it.
                if (user != null)
                {
                    AppSettings.SaveUserTokenValues(user.id, user.token);
                    Token = user.token;
                    await LoadMobsters();
                    State = IsMobster && !disableMobsterSelection ? AppContextState.SelectMobster : AppContextState.Ready;
                    // Passing true fetches members, categories and settings now, because this is a
                    // fresh sign-in.
                    await LoadUser(true);
                    if (User != null)
                    {
                        // Device registration is attempted only once an account model has loaded.
                        await RegisterDevice();
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("{0} {1}", e.Message, e.StackTrace);
            }

            State = AppContextState.Unknown;
            // Null means success. On any failure the callback's exception is returned, or one with
            // an empty message if there was none, so callers always get a non-null value to show.
            // For example, a callback of (null, null) returns new Exception("").
            return exception ?? new Exception(string.Empty);
        }

        public async Task<bool> Register(string firstname, string lastname, string email, string password, string role)
        {
            try
            {
                // Reset first so a message from an earlier attempt does not linger.
                Api.ErrorMessage = null;
                var user = await securityService.Register(firstname, lastname, email, password, role);
                if (user != null)
                {
                    AppSettings.SaveUserTokenValues(user.id, user.token);
                    Token = user.token;
                    State = AppContextState.Ready;
                    await LoadUser(true);
                    if (User != null)
                    {
                        await RegisterDevice();
                    }
                    // Returns true whenever the service created the user, even if the account
                    // model failed to load afterwards.
                    return true;
                }
            }
            catch (FlurlHttpException e)
            {
                // Only a completed call with status 400 whose body contains the duplicate-email
                // phrase gets a friendly message; other Flurl failures return false with
                // ErrorMessage null, and other exception types reach the caller.
                if (e.Call.Completed && e.Call.HttpStatus.HasValue)
                {
                    if ((int)e.Call.HttpStatus.Value == 400 && (await e.GetResponseStringAsync() ?? "").Contains("email address is already in use"))
                    {
                        Api.ErrorMessage = "This email address is already signed up to MimeTro. You can login with it or sign up with a different email.";
                    }
                }
            }

            return false;
        }

        public async Task<bool> ResetPassword(string email)
        {
            return await securityService.ResetPassword(email);
        }

        public async Task<bool> Logout()
        {
            await securityService.Logout();
            // State is set afterwards because Clear never changes it.
            await Clear();
            // reset it!
            State = AppContextState.Unknown;
            return true;
        }

        private async Task<bool> CheckToken()
        {
            try
            {
                logger.Debug("Check token...");
                // Without an app instance the check fails before reading any stored values.
                if (App.Instance == null)
                    return false;

                UserID = AppSettings.UserID;
                Token = AppSettings.UserToken;
                // Stops early only when both the stored id is 0 and the token is blank; if either
                // one is present, the service still checks the token.
                if (UserID == 0 && String.IsNullOrWhiteSpace(Token))
                    return false;

                logger.Debug("Check token... user {0}", UserID);
                // Token and UserID have already been copied from settings at this point, even if
                // the check then fails.
                var valid = await securityService.CheckToken();
                if (!valid)
                    logger.Error("Check token... user {0} FAILED!", UserID);

                return valid;
            }
            catch (Exception e)
            {
                logger.Error("{0} {1}", e.Message, e.StackTrace);
            }

            return false;
        }
        #endregion
        #region Device Registration
        public async Task<bool> RegisterDevice()
        {
            // handle push notifications if token is valid
            if (String.IsNullOrEmpty(AppSettings.UserToken))
                return false;

            // A push registration needs both the stored sign-in token and the device token saved
            // in AppSettings.
            var uid = AppSettings.UserDeviceToken;
            if (String.IsNullOrWhiteSpace(uid))
                return false;

            // The platform name is sent in lower case.
            var platform = App.Instance.Platform.PlatformName.ToLower();
            logger.Debug("RegisterDevice {0} UID={1}", platform, uid);
            var registered = await securityService.RegisterDevice(uid, platform);
            if (registered)
                logger.Debug("Registered device! UID {0}", uid);
            else
                logger.Debug("Failed to register device UID {0}", uid);
            return registered;
        }
        #endregion
        #region Account Manager
        public UserModel GetUserModel(int id)
        {
            // Returns null for an unknown id instead of throwing.
            if (!accountManager.Accounts.ContainsKey(id))
                return null;

            return accountManager.Accounts[id];
        }
        #endregion
        #region Background Queue
        public void QueueModules(List<AppContextModules> modules)
        {
            // Null means every AppContextModules value, taken in the order of their underlying
            // values. Nothing stops a module from being queued more than once.
            modules = modules ?? Enum.GetValues(typeof(AppContextModules)).Cast<AppContextModules>().ToList();
            foreach (var module in modules)
                fetchQueue.Enqueue(module);
        }

        /// <summary>
        /// Refreshes one module per call and reports whether more remain, so a caller loops until
        /// false. For example, with three modules queued the calls return true, true, false, and
        /// then false while the queue stays empty.
        /// </summary>
        public async Task<bool> TryProcessQueue(CancellationToken token)
        {
            if (fetchQueue == null || fetchQueue.None())
                return false;

            // The module is dequeued before its fetch runs, so if the fetch throws, that module is
            // lost from the queue and the exception reaches the caller.
            var module = fetchQueue.Dequeue();
            logger.Debug("TryProcessQueue... Dequeue... {0}", module);
            switch (module)
            {
                case AppContextModules.Settings:
                    await settingsManager.FetchSettings();
                    break;

                case AppContextModules.Members:
                    await accountManager.FetchUsers();
                    break;

                case AppContextModules.Resources:
                    await settingsManager.FetchResources();
                    break;

                case AppContextModules.DiaryEvents:
                    await calendarManager.FetchEvents(true);
                    break;
                    
                case AppContextModules.DiaryHousing:
                    // Uses whichever children the account manager holds at this moment, so it sees
                    // fresher data when Members ran earlier in the queue.
                    await calendarManager.FetchHousing(accountManager.Children.ToList(), true);
                    break;

                case AppContextModules.DiaryCategories:
                    await calendarManager.FetchCategories();
                    break;

                case AppContextModules.MessageTopics:
                    await messagesManager.FetchTopics(true);
                    break;

                case AppContextModules.FridgeMagnets:
                    await fridgeManager.FetchMagnets();
                    break;

                case AppContextModules.FridgeItems:
                    await fridgeManager.FetchFridgeItems();
                    break;
            }

            logger.Debug("TryProcessQueue... Dequeue... {0} done! ({1} remaining)", module, fetchQueue.Count);
            return fetchQueue.Count > 0;
        }
        #endregion
        #region App State
        public async Task ChangeState(AppContextState nextState)
        {
            logger.Debug("ChangeState {0} -> {1}", State, nextState);
            // Leaving ChangeMobster for Ready clears everything but identity and then reloads
            // mobsters and fetches members for the newly chosen mobster.
            if (State == AppContextState.ChangeMobster && nextState == AppContextState.Ready)
            {
                // change mobster!
                await Clear(false);
                await LoadMobsters();
                await LoadUser(true);
            }
            else if (State == AppContextState.Sleep && nextState == AppContextState.Resume)
            {
                // On resume every module is queued only if the queue is empty, so an unfinished
                // refresh is not queued twice.
                if (fetchQueue.None())
                    QueueModules(null);
            }

            // Every transition, including the ones handled above, ends with State set to the
            // requested value.
            State = nextState;
            logger.Debug("ChangeState {0}", State);
        }
        #endregion
        #region Banners & Hints
        public bool ShowOnboardingHint(AppContextHints hint)
        {
            // A hint is shown until its flag bit has been added to PresentedHints.
            return !PresentedHints.HasFlag(hint);
        }

        public async Task PresentedOnboardingHint(AppContextHints hint)
        {
            // The flag is ORed into the current set and stored per user, so LoadUser restores it
            // on the next start.
            PresentedHints |= hint;
            AppSettings.SetHintsForUser(UserID, PresentedHints);
        }

        public bool ShowBanner(AppContextBanners banner)
        {
            // Also requires at least one banner in the settings, read through Current rather than
            // this instance.
            return !PresentedBanners.HasFlag(banner) && Current.Settings.Banners.Any();
        }

        public async Task PresentedBanner(AppContextBanners banner)
        {
            PresentedBanners |= banner;
            AppSettings.SetBannersForUser(UserID, PresentedBanners);
        }
        #endregion
        #region Notifications
        public async Task ProcessNotification(Dictionary<string, string> data)
        {
            logger.Debug("ProcessNotification");
            if (data != null && data.ContainsKey("type"))
            {
                // The prefix is removed and the value trimmed before matching. For example,
                // "mimetro.new_wish" becomes "new_wish" and leads to GetChild with the parsed
                // child_id.
                var type = data["type"].Replace("mimetro.", "").Trim();
                int user_id, topic_id, child_id;

                switch (type)
                {
                    case "new_event":
                    case "updated_event":
                    case "removed_event":
                        await calendarManager.FetchEvents(true);
                        break;

                    case "new_member_event":
                    case "new_member_by_invitation":
                        // A missing or non-numeric id skips the refresh, and unknown types fall
                        // through without any action.
                        if (data.ContainsKey("user_id") && int.TryParse(data["user_id"], out user_id))
                            await accountManager.GetUser(user_id);
                        break;

                    case "child_status_updated":
                    case "new_favorite_thing":
                    case "new_wish":
                        if (data.ContainsKey("child_id") && int.TryParse(data["child_id"], out child_id))
                            await accountManager.GetChild(child_id);
                        break;

                    case "new_fridge_item":
                        await fridgeManager.FetchFridgeItems();
                        break;

                    case "new_message":
                    case "new_topic":
                        if (data.ContainsKey("topic_id") && int.TryParse(data["topic_id"], out topic_id))
                        {
                            await messagesManager.FetchMessages(topic_id);
                        }
                        break;
                }
            }
        }
        #endregion
    }
}
