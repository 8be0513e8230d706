/*
 * Drives a diary screen with two modes: a month calendar of events, and a month view of housing
 * arrangements between one selected parent and one selected child. Account lists fill the parent
 * and child pickers. The calendar manager supplies raw events and housing, and each month load
 * expands recurring entries into concrete days, grouped in dictionaries keyed by day. Month loads
 * publish the highlighted days through SelectedEventDates or SelectedHousingDates, while
 * SelectedDate pulls one day's events into the Events collection. Selection setters, mode switches
 * and month changes start reloads, and the page appear and disappear hooks refetch data and retire
 * onboarding hints.
 */
namespace MimeTro.Core
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Helpers;
    using MvvmHelpers;
    using Xamarin.Forms;
    using XLabs.Forms.Mvvm;

    /// <summary>
    /// Keeps the last loaded month for each mode, so repeated month notifications for that same
    /// month can be skipped instead of rebuilding.
    /// </summary>
    public class DiaryViewModel : BaseViewModel
    {
        private readonly ICalendarManager calendarManager;
        private readonly IAccountManager accountManager;
        private ILogger logger = Logger.Create("DiaryViewModel");
        /// <summary>
        /// Set once the page has disappeared, so the next appearance rebuilds the month from
        /// refetched data; the first appearance relies on the constructor's load.
        /// </summary>
        private bool shouldReloadData;
        private DateTime _selectedEventDate;
        /// <summary>
        /// First day of the month last loaded for events; DateTime.MinValue until the first load,
        /// which LoadEventsOrHousingForMonth treats as today's month.
        /// </summary>
        private DateTime _selectedEventMonthYear;
        /// <summary>
        /// First day of the month last loaded for housing; written only after both a parent and a
        /// child are selected.
        /// </summary>
        private DateTime _selectedHousingMonthYear;
        private List<DateTime> _selectedEventDates;
        private List<DateTime> _selectedHousingDates;
        private Color _selectedHousingColour;
        private UserModel _selectedParent;
        private UserModel _selectedChild;
        private bool _enableHousing;
        /// <summary>
        /// Events per calendar day with the time stripped, cleared and rebuilt on every event month
        /// load; one event can sit under many days.
        /// </summary>
        private Dictionary<DateTime, List<DiaryEventItemModel>> calendarEventsDictionary;
        /// <summary>
        /// Holds only recurring housing arrangements, keyed by occurrence values exactly as the
        /// item's expansion returns them, for IsHousingRecurring to look up.
        /// </summary>
        private Dictionary<DateTime, List<HousingArrangement>> housingDictionary;

        public DiaryViewModel(ICalendarManager calendarManager, IAccountManager accountManager)
        {
            this.calendarManager = calendarManager;
            this.accountManager = accountManager;

            this.calendarEventsDictionary = new Dictionary<DateTime, List<DiaryEventItemModel>>();
            this.housingDictionary = new Dictionary<DateTime, List<HousingArrangement>>();
            this.Events = new ObservableCollection<DiaryEventItemModel>();
            this.Parents = new List<UserModel>();
            this.Children = new List<UserModel>();

            // Editing is enabled only when the selected date is today or later; the SelectedDate
            // setter re-evaluates this through ChangeCanExecute.
            this.NavigateToEditDiaryEvent = StraightJacket.PrimaryUIAction<DiaryEventItemModel>(
                async item => await this.NavigateToEditDiaryEventAsync(item),
                item => this.SelectedDate.Date.CompareTo(DateTime.Today.Date) >= 0
                );
            this.NavigateToEditHousing = StraightJacket.PrimaryUIAction<UserModel>(
                async item => await this.NavigateToEditHousingAsync(item),
                false
                );

            // Avatars load first because they set the selected parent and child, which housing
            // loads need. The month load runs before SelectedDate so that its setter can fill
            // Events from the freshly built dictionary.
            this.LoadAvatars();
            this.LoadEventsOrHousingForMonth();
            this.SelectedDate = DateTime.Today;

            // configure onboarding.
            this.ShowAddIconHint = AppContext.Current.ShowOnboardingHint( AppContextHints.DiaryFirstTimeAddIcon );
            this.AddIconHintText = AppContextHints.DiaryFirstTimeAddIcon.Text();
            this.ShowTabsHint = AppContext.Current.ShowOnboardingHint( AppContextHints.DiaryFirstTimeAboveTabs );
            this.TabsHintText = AppContextHints.DiaryFirstTimeAboveTabs.Text();
            // Housing hints go only to parents, and each hint only while ShowOnboardingHint still
            // reports it as due.
            this.ShowEditIconHint = AppContext.Current.User.IsParent && AppContext.Current.ShowOnboardingHint( AppContextHints.DiaryHousingEditIcon );
            this.EditIconHintText = AppContextHints.DiaryHousingEditIcon.Text();
            this.ShowUserIconHint = AppContext.Current.User.IsParent && AppContext.Current.ShowOnboardingHint( AppContextHints.DiaryHousingUserIcons );
            this.UserIconHintText = AppContextHints.DiaryHousingUserIcons.Text();

            // The add-event banner is set up only when the tabs hint is not showing.
            if( ! this.ShowTabsHint )
            {
                this.ConfigureBanner( AppContextBanners.AddEventBannerID );
            }
        }

        public bool ShowAddIconHint { get; private set; }
        public string AddIconHintText { get; private set; }
        public bool ShowTabsHint { get; private set; }
        public string TabsHintText { get; private set; }
        public bool ShowEditIconHint { get; private set; }
        public string EditIconHintText { get; private set; }
        public bool ShowUserIconHint { get; private set; }
        public string UserIconHintText { get; private set; }

        public Command NavigateToEditDiaryEvent { get; private set; }
        public Command NavigateToEditHousing { get; private set; }
        public List<UserModel> Parents { get; set; }
        public List<UserModel> Children { get; set; }
        public ObservableCollection<DiaryEventItemModel> Events { get; private set; }
        public ObservableCollection<HousingArrangement> Housing { get; private set; }

        public DateTime SelectedDate
        {
            get { return this._selectedEventDate; }
            set
            {
                this.SetProperty(ref this._selectedEventDate, value);
                // Each new date re-checks whether editing is allowed and refills Events from the
                // already loaded month dictionary, without loading another month.
                this.NavigateToEditDiaryEvent.ChangeCanExecute();
                this.LoadEventsData();
            }
        }
        public List<DateTime> SelectedEventDates
        {
            get { return this._selectedEventDates; }
            set { this.SetProperty(ref this._selectedEventDates, value); }
        }
        public List<DateTime> SelectedHousingDates
        {
            get { return this._selectedHousingDates; }
            set { this.SetProperty(ref this._selectedHousingDates, value); }
        }
        public Color SelectedHousingColour
        {
            get { return this._selectedHousingColour; }
            set { this.SetProperty(ref this._selectedHousingColour, value); }
        }
        public UserModel SelectedParent
        {
            get { return this._selectedParent; }
            set
            {
                // Null and re-selecting the same user ID are ignored, which skips a housing
                // reload; otherwise housing reloads for the month already shown.
                if (value == null ||
                    (this._selectedParent != null && this._selectedParent.UserID == value.UserID))
                {
                    return;
                }

                this.SetProperty(ref this._selectedParent, value);
                this.LoadHousingForMonth(this._selectedHousingMonthYear.Year, this._selectedHousingMonthYear.Month);
            }
        }
        public UserModel SelectedChild
        {
            get { return this._selectedChild; }
            set
            {
                if (value == null ||
                    (this._selectedChild != null && this._selectedChild.UserID == value.UserID))
                {
                    return;
                }

                this.SetProperty(ref this._selectedChild, value);
                // The housing highlight colour follows the newly chosen child's border colour.
                this.SelectedHousingColour = value.BorderColour;
                this.LoadHousingForMonth(this._selectedHousingMonthYear.Year, this._selectedHousingMonthYear.Month);
            }
        }
        public bool EnableHousing
        {
            get { return this._enableHousing; }
            set
            {
                // Only a real change switches mode. The load passes checkDates, so the target
                // mode's month is not rebuilt if it is already loaded; a housing view never loaded
                // still counts as a different month and loads.
                if (this._enableHousing == value)
                {
                    return;
                }

                this.SetProperty(ref this._enableHousing, value);
                this.LoadEventsOrHousingForMonth(true);
            }
        }

        /// <summary>
        /// Both flags read the same field, so switching EnableHousing flips them together.
        /// </summary>
        public bool IsHousingVisible { get { return this._enableHousing; } }
        public bool IsEventsVisible { get { return !this._enableHousing; } }

        private void LoadEventsOrHousingForMonth(bool checkDates = false)
        {
            this.logger.Debug("LoadEventsOrHousingForMonth");

            if (this.EnableHousing)
            {
                // MinValue means this mode has never loaded, so today's month is used.
                var date = this._selectedHousingMonthYear == DateTime.MinValue ? DateTime.Today : this._selectedHousingMonthYear;
                this.LoadHousingForMonth(date.Year, date.Month, checkDates);
                return;
            }

            var month = this._selectedEventMonthYear == DateTime.MinValue ? DateTime.Today : this._selectedEventMonthYear;
            this.LoadEventsForMonth(month.Year, month.Month, checkDates);
        }

        private void LoadEventsData()
        {
            try
            {
                // Events is cleared first, so a day with no dictionary key leaves it empty, as
                // does a date outside the loaded month.
                this.Events.Clear();

                if (this.calendarEventsDictionary == null)
                {
                    return;
                }

                if (this.calendarEventsDictionary.ContainsKey(SelectedDate.Date))
                {
                    foreach (var item in this.calendarEventsDictionary[SelectedDate.Date])
                    {
                        this.Events.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, leaving Events with whatever was added before
                // the error.
                this.logger.Error("{0} {1}", ex.Message, ex.StackTrace);
            }
        }

        private void LoadEventsForMonth(int year, int month, bool checkDate = false)
        {
            try
            {
                // With checkDate set, a request for the month already loaded returns early; only
                // year and month are compared.
                if (checkDate && this._selectedEventMonthYear.Year == year && this._selectedEventMonthYear.Month == month)
                {
                    return;
                }

                this._selectedEventMonthYear = new DateTime(year, month, 1);
                var firstOfMonth = new DateTime(year, month, 1);
                // The window runs from the 1st at midnight to the last day at 23:59:59, e.g. a
                // 30-day month ends at the 30th 23:59:59.
                var lastOfMonth = new DateTime(year, month, DateTime.DaysInMonth(year, month), 23, 59, 59);

                // Every event from the manager is converted on each load, not just this month's;
                // the per-recurrence parsers do the filtering.
                var events = this.calendarManager.Events.Select(x => Create(x.Value)).ToList();
                this.calendarEventsDictionary.Clear();

                this.logger.Debug("LoadEventsForMonth {0}; {1} events", this._selectedEventMonthYear.ToString("Y"), events.Count);

                foreach (var item in events)
                {
                    // Recurrence values without a case here add nothing to the month.
                    switch (item.Recurring)
                    {
                        // only add if this specific date is found
                        case CalendarEventRecurring.Never:
                            List<DateTime> specificResults;
                            if (TryParseNoRepeat(item, firstOfMonth, lastOfMonth, out specificResults))
                            {
                                foreach (var result in specificResults)
                                {
                                    this.TryAddEventsDictionary(result.Date, item);
                                }
                            }
                            break;

                        // add only if there's an occurence this day
                        case CalendarEventRecurring.EveryDay:
                        case CalendarEventRecurring.EveryWeek:
                        case CalendarEventRecurring.Fortnightly:
                            List<DateTime> results;
                            if (TryParseRepeatOccurences(item, firstOfMonth, lastOfMonth, out results))
                            {
                                foreach (var result in results)
                                {
                                    this.TryAddEventsDictionary(result.Date, item);
                                }
                            }
                            break;

                        // add only if it is the same day of the month.
                        case CalendarEventRecurring.EveryMonth:
                            List<DateTime> monthlyResults;
                            if (TryParseRepeatMonth(item, firstOfMonth, lastOfMonth, out monthlyResults))
                            {
                                foreach (var result in monthlyResults)
                                {
                                    this.TryAddEventsDictionary(result.Date, item);
                                }
                            }
                            break;
                    }
                }

                // Each dictionary key is a day with at least one event and becomes the calendar
                // highlight list; Events itself is not refreshed here.
                var selectedDays = this.calendarEventsDictionary.Select(x => x.Key.Date).ToList();
                this.SelectedEventDates = selectedDays;
            }
            catch (Exception ex)
            {
                this.logger.Error("{0} {1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Appends to the day's list, creating it on first use, so several events on one day share
        /// one key.
        /// </summary>
        private void TryAddEventsDictionary(DateTime dt, DiaryEventItemModel item)
        {
            if (this.calendarEventsDictionary.ContainsKey(dt))
            {
                this.calendarEventsDictionary[dt].Add(item);
            }
            else
            {
                this.calendarEventsDictionary.Add(dt, new List<DiaryEventItemModel>() { item });
            }
        }

        /// <summary>
        /// Returns false with an empty list when the event lies wholly before the window start or
        /// after its end.
        /// </summary>
        private static bool TryParseNoRepeat(DiaryEventItemModel item, DateTime start, DateTime end, out List<DateTime> result)
        {
            result = new List<DateTime>();

            // outside the range of the dates.
            if (item.EndDate.Date < start.Date || item.StartDate.Date > end.Date)
            {
                return false;
            }

            // Walks one day at a time from the event's own start day while within both the window
            // end and the event end. An event from the 10th 09:00 to the 12th 17:00 yields the
            // 10th, 11th and 12th, because midnight of the 12th is not after 17:00.
            for (DateTime current = item.StartDate.Date; current <= end && current <= item.EndDate; current = current.AddDays(1))
            {
                result.Add(current);
            }

            return result.Any();
        }

        private static bool TryParseRepeatOccurences(DiaryEventItemModel item, DateTime firstOfMonth, DateTime lastOfMonth, out List<DateTime> result)
        {
            // Daily, weekly and fortnightly expansion is left to the item itself over the same
            // window.
            return item.TryParseRepeatOccurences(firstOfMonth, lastOfMonth, out result);
        }

        private static bool TryParseRepeatMonth(DiaryEventItemModel item, DateTime firstOfMonth, DateTime lastOfMonth, out List<DateTime> result)
        {
            result = new List<DateTime>();

            // Offset of the start day from the 1st: an event first held on the 15th gives 14, so
            // the occurrence is firstOfMonth plus 14 days.
            var day = item.StartDate.Day - 1;
            var nextMonthOccurence = firstOfMonth.AddDays(day);

            // Days past the month's end clamp to its last day: a 31st event in a 30-day month
            // reaches the next month's 1st at midnight, which is after the 30th 23:59:59, so the
            // 30th is used.
            if (nextMonthOccurence <= lastOfMonth)
            {
                result.Add(nextMonthOccurence);
            }
            else
            {
                result.Add(lastOfMonth);
            }

            // Drops the occurrence if it falls outside the event's start and end days, so months
            // before the series begins or after it ends report false.
            result.RemoveAll(x => x.Date < item.StartDate.Date || x.Date > item.EndDate.Date);
            return result.Any();
        }

        private void TryAddHousingDictionary(DateTime dt, HousingArrangement item)
        {
            if (this.housingDictionary.ContainsKey(dt))
            {
                this.housingDictionary[dt].Add(item);
            }
            else
            {
                this.housingDictionary.Add(dt, new List<HousingArrangement>() { item });
            }
        }

        public bool IsHousingRecurring(DateTime dt)
        {
            // True when the day holds a recurring arrangement for the selected pair; dt must equal
            // a stored key exactly, time included. Keys exist only after a housing load, which
            // needs both selections, and the setters reject null, so the selection fields are set
            // whenever a key is found.
            if (this.housingDictionary.ContainsKey(dt) &&
                this.housingDictionary[dt].Any(x => x.IsRecurring && x.Adult.id == this._selectedParent.UserID && x.Child.id == this._selectedChild.UserID))
            {
                return true;
            }

            return false;
        }

        private void LoadHousingForMonth(int year, int month, bool checkDate = false)
        {
            try
            {
                // Same early return as for events: a repeat of the loaded month with checkDate set
                // does nothing.
                if (checkDate && this._selectedHousingMonthYear.Year == year && this._selectedHousingMonthYear.Month == month)
                {
                    return;
                }

                // if one of the required dates are null - get out.
                if (this._selectedChild == null || this._selectedParent == null)
                {
                    return;
                }

                this._selectedHousingMonthYear = new DateTime(year, month, 1);
                this.logger.Debug("LoadHousingForMonth {0} {1} staying with {2}",
                    this._selectedHousingMonthYear.ToString("Y"), this._selectedChild.FirstName, this._selectedParent.FirstName);

                // remove all events that don't match the current selection.
                var housingOnly = this.calendarManager.Housing.Where(x => x.Adult != null &&
                    x.Adult.id == this._selectedParent.UserID &&
                    x.Child.id == this._selectedChild.UserID).ToList();

                var results = new List<DateTime>();
                this.housingDictionary.Clear();

                // #1: Check for recurring events
                foreach (var item in housingOnly.Where(x => x.IsRecurring).ToList())
                {
                    this.logger.Debug("#LoadHousingData {0} {1} - {2} {3}",
                        item.RecurringID.Value, item.HousingDate, item.Recurring, item.RecurringEndDate);

                    List<DateTime> recurringResults;
                    if (item.TryParseRepeatOccurences(year, month, out recurringResults))
                    {
                        results.AddRange(recurringResults);

                        foreach (var result in recurringResults)
                        {
                            this.TryAddHousingDictionary(result, item);
                        }
                    }
                }

                // #2 - get all ranges that are outside a single day.
                var rangeResults = housingOnly.Where(x => !x.IsRecurring && !x.IsStandardDay)
                    .Select(x => x.HousingDate.Date).ToList();
                results.AddRange(rangeResults);

                // #3: get the standard days, and work them through
                var standardDays = housingOnly.Where(x => x.IsStandardDay).ToList();

                foreach (var standardDay in standardDays.SelectMany(x => x.ExpandStandardDates(year, month)).ToList())
                {
                    // Steps back by DayOfWeek to that week's Sunday: a Wednesday, value 3, moves
                    // back three days.
                    var startWeek = standardDay.AddDays(-Convert.ToInt32(standardDay.DayOfWeek));
                    // A standard day is kept only when None finds no non-standard arrangement
                    // whose StartWeek falls on that Sunday, so one such arrangement replaces the
                    // standard pattern for every day of its week.
                    var noMatchingWeek = housingOnly.None(x => x.IsStandardDay == false && x.StartWeek.Date == startWeek);
                    if (noMatchingWeek)
                    {
                        results.Add(standardDay);
                    }
                }

                // results now contains the housing dates.
                this.SelectedHousingDates = results;
            }
            catch (Exception ex)
            {
                this.logger.Error("{0} {1}", ex.Message, ex.StackTrace);
            }
        }

        private void LoadAvatars()
        {
            var accounts = this.accountManager.Accounts.Select(x => x.Value).ToList();

            var currentUser = AppContext.Current.User;
            // populate configured users for creating calendar events.
            if (accounts.Any(x => x.UserType == UserType.Parent))
            {
                foreach (var item in accounts.Where(x => x.UserType == UserType.Parent))
                {
                    // The current parent's entry is relabelled Me by writing FirstName on the
                    // account model itself.
                    if (item.UserID == AppContext.Current.User.UserID)
                    {
                        item.FirstName = "Me";
                    }
                    this.Parents.Add(item);
                }

                // Backing fields are written directly, so no housing load runs here; the current
                // user is chosen when of the matching type, otherwise the first listed.
                this._selectedParent = currentUser.UserType == UserType.Parent ? currentUser : this.Parents.First();
            }

            // With no child accounts the selected child stays null, and every housing load returns
            // early.
            if (accounts.Any(x => x.UserType == UserType.Children))
            {
                this.Children.AddRange(accounts.Where(x => x.UserType == UserType.Children));
                this._selectedChild = currentUser.UserType == UserType.Children ? currentUser : this.Children.First();
                this._selectedHousingColour = this._selectedChild.BorderColour;
            }
        }

        public void Configure(int childID)
        {
            // SingleOrDefault throws if two children share the ID. An unknown ID leaves the
            // selection alone, and a new child goes through the setter, which reloads housing.
            var match = this.Children.SingleOrDefault(x => x.UserID == childID);
            if (match == null) { return; }
            this.SelectedChild = match;
        }

        protected async Task NavigateToEditDiaryEventAsync(DiaryEventItemModel item)
        {
            // Category names and the current SelectedDate are handed to the edit page before it is
            // pushed with animation.
            var categories = AppContext.Current.CalendarEventCategories.Select(x => x.name).ToArray();

            var page = ViewFactory.CreatePage<EditDiaryEventViewModel, EditDiaryEventPage>(
                (vm, pg) =>
                {
                    vm.Configure(item, this.SelectedDate);
                    pg.Configure(categories);
                }) as Page;

            await this.Navigation.PushAsync(page, true);
        }

        protected async Task NavigateToEditHousingAsync(UserModel child)
        {
            // A null child does nothing; otherwise only the child's UserID goes to the housing
            // editor.
            if (child == null) { return; }

            var page = ViewFactory.CreatePage<EditHousingViewModel, EditHousingPage>(
                (vm, pg) =>
                {
                    vm.Configure(child.UserID);
                }) as Page;

            await this.Navigation.PushAsync(page, true);
        }

        public void NextChild()
        {
            // set first.
            if (this._selectedChild == null)
            {
                this.SelectedChild = this.Children.First();
                return;
            }

            // Moves to the next child by ID and wraps: with three children and the third selected,
            // index 2 becomes 3, which wraps to 0. An ID not in the list gives -1, so the first
            // child is chosen. With a single child the setter sees the same ID and does nothing.
            var current = this.Children.FindIndex(x => x.UserID == this._selectedChild.UserID);
            current++;

            if (current >= this.Children.Count)
            {
                current = 0;
            }

            this.SelectedChild = this.Children[current];
        }

        public void NextParent()
        {
            // set first.
            if (this._selectedParent == null)
            {
                this.SelectedParent = this.Parents.First();
                return;
            }

            // Same cycling as NextChild, over Parents and the selected parent.
            var current = this.Parents.FindIndex(x => x.UserID == this._selectedParent.UserID);
            current++;

            if (current >= this.Parents.Count)
            {
                current = 0;
            }

            this.SelectedParent = this.Parents[current];
        }

        public void MonthChanged(DateTime date)
        {
            // called from an event. Must be on UI thread.
            if (this.EnableHousing)
            {
                this.LoadHousingForMonth(date.Year, date.Month, true);
            }
            else
            {
                this.LoadEventsForMonth(date.Year, date.Month, true);
            }
        }

        /// <summary>
        /// Called when the Page.OnAppearing method is called
        /// </summary>
        public override async void OnViewAppearing()
        {
            base.OnViewAppearing();
            // IsBusy is cleared in the finally block once fetching ends, whether or not it failed.
            this.IsBusy = true;
            await AppContext.Current.PresentedOnboardingHint(AppContextHints.HomeReturnSetupDiaryEvents);

            try
            {
                await this.calendarManager.FetchEvents();
                // Housing is fetched only when the account manager lists children.
                if (this.accountManager.Children.Any())
                {
                    await this.calendarManager.FetchHousing(this.accountManager.Children);
                }

                // Rebuilds only after an earlier disappearance. The forced load ignores the month
                // check, and LoadEventsData then refills the selected day from the rebuilt
                // dictionary.
                if (this.shouldReloadData)
                {
                    this.LoadEventsOrHousingForMonth();
                    this.LoadEventsData();
                }
            }
            catch (Exception ex)
            {
                this.logger.Error("{0} {1}", ex.Message, ex.StackTrace);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Called when the Page.OnDisappearing method is called
        /// </summary>
        public override async void OnViewDisappearing()
        {
            // Returning from the pushed edit pages therefore rebuilds the month from the refetched
            // data.
            this.shouldReloadData = true;
            // Each hint showing this time is cleared and recorded as presented through AppContext;
            // the housing hints count only if the housing view was visible.
            if (this.ShowAddIconHint) { this.ShowAddIconHint = false;
                await AppContext.Current.PresentedOnboardingHint( AppContextHints.DiaryFirstTimeAddIcon ); }
            if (this.ShowTabsHint) { this.ShowTabsHint = false;
                await AppContext.Current.PresentedOnboardingHint( AppContextHints.DiaryFirstTimeAboveTabs ); }
            if (this.ShowEditIconHint && this.IsHousingVisible) { this.ShowEditIconHint = false;
                await AppContext.Current.PresentedOnboardingHint( AppContextHints.DiaryHousingEditIcon ); }
            if (this.ShowUserIconHint && this.IsHousingVisible) { this.ShowUserIconHint = false;
                await AppContext.Current.PresentedOnboardingHint( AppContextHints.DiaryHousingUserIcons ); }

            base.OnViewDisappearing();
        }

        private async Task HideBannerAsync()
        {
            // Hides the banner and records it as presented; an already hidden banner causes no
            // call.
            if (this.ShowBanner)
            {
                this.ShowBanner = false;
                await AppContext.Current.PresentedBanner( AppContextBanners.AddEventBannerID );
            }
        }

        private static DiaryEventItemModel Create(CalendarEvent model)
        {
            var invitees = new List<UserModel>();

            if (model.participates != null)
            {
                // Participants are resolved to user models, and OfType drops any lookup that
                // returned null.
                var users = model.participates.Select(x => AppContext.Current.GetUserModel(x.id)).OfType<UserModel>();
                invitees.AddRange(users);
            }


            // Height starts from the default and grows with the description and the location.
            var layoutHeightRequest = DiaryEventItemModel.DefaultLayoutHeightRequest;

            if (!string.IsNullOrWhiteSpace(model.description))
            {
                // 30 chars seems to be about the width of the container
                var result = Math.Abs((model.description.Length / 30.0)) + 1;
                // A 45-character description gives 45 / 30.0 + 1 = 2.5 lines, adding 2.5 * 20 + 40
                // = 90.
                layoutHeightRequest += result * 20 + 40;
            }

            if (!string.IsNullOrWhiteSpace(model.location))
            {
                // A location adds a fixed 40.
                layoutHeightRequest += 40;
            }


            // The recurrence below is mapped by enum member name, so Enum.Parse throws if
            // model.recurring has no same-named CalendarEventRecurring member; that exception
            // reaches LoadEventsForMonth's catch.
            var item = new DiaryEventItemModel
            {
                EventID = model.id,
                Author = model.author,
                Title = model.title,
                Location = model.location,
                Invitees = invitees,
                LayoutHeightRequest = layoutHeightRequest
            };

            // ensures clarity in the interface.
            item.Recurring = (CalendarEventRecurring)Enum.Parse(typeof(CalendarEventRecurring), model.recurring.ToString());

            // if it's the same thing as the title, don't show twice.
            if (model.title != model.description)
            {
                item.Description = model.description;
            }

            if (model.category != null)
            {
                item.CategoryID = model.category.id;
                item.CategoryName = model.category.name;

                var resolutionWidth = 256;
                item.CategoryImage = model.category.icon.GetImageUri(resolutionWidth);
            }

            DateTime startDate, endDate;
            // Start, end and summary are set only when both strings parse; otherwise they keep
            // their defaults.
            if (model.start_date.TryParse(out startDate) && model.end_date.TryParse(out endDate))
            {
                item.StartDate = startDate;
                item.EndDate = endDate;

                // The summary is an optional time range followed by a day part.
                var result = string.Empty;

                // only show time if it's a single day.
                if ((endDate.Day == startDate.Day && endDate.Hour > startDate.Hour) || endDate.Hour != startDate.Hour) 
                {
                    // The test holds whenever the hours differ, since its first clause already
                    // implies that: 09:00 to 17:00 gets the time range, 09:00 to 09:30 does not.
                    result += string.Format( "{0} - {1}, ", startDate.ToString( "t" ), endDate.ToString( "t" ) );
                }

                // multi day
                if (startDate.Month == endDate.Month && endDate.Subtract(startDate).TotalHours >= 24)
                {
                    // Same month and at least 24 hours gives short day names with one month name.
                    result += string.Format("{0} - {1}, {2}", startDate.ToString("ddd d"), endDate.ToString("ddd d"), startDate.ToString("MMMM"));
                }
                else if (endDate.Subtract(startDate).TotalDays > 1)
                {
                    // Spans over a day that cross months name the month on each end.
                    result += string.Format("{0} - {1}", startDate.ToString("ddd d, MMMM"), endDate.ToString("ddd d, MMMM"));
                }
                else
                {
                    // Anything shorter, such as an 8-hour event, shows the full single day.
                    result += string.Format("{0}", startDate.ToString("dddd d, MMMM"));
                }

                item.DateSummary = result;
            }

            return item;
        }
    }
}
