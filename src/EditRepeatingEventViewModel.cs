/*
 * Edits a repeating housing arrangement, in which a child stays with an adult on recurring dates.
 * Configure loads the model and expands every recurring and one-off arrangement in
 * calendarManager.Housing into a date-keyed dictionary. SaveAsync expands the edited series the
 * same way and refuses to save if the same child clashes on any date, then adds or updates through
 * the calendar manager. Delete either splits the series around SelectedDate to drop one
 * occurrence, or ends it the day before that date. The class implements IEndRepeatViewModel, so
 * EndRepeatViewModel reads StartDate and writes EndRecurring here; Configure must run before Save
 * or Delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using MimeTro.Core;

namespace MimeTro.Core
{
    public class EditRepeatingEventViewModel : BaseViewModel, IEndRepeatViewModel
    {
        private readonly ILogger logger;
        private readonly ICalendarManager calendarManager;
        /// <summary>
        /// Maps a date to every arrangement on it, from expanded recurring occurrences and one-off
        /// dates; cleared and rebuilt by each Configure call and read only by SaveAsync's clash
        /// check.
        /// </summary>
        private Dictionary<DateTime, List<HousingArrangement>> housingDictionary;

        public bool IsNew { get; private set; }

        /// <summary>
        /// Label of the chosen repeat type. SaveAsync trims it, removes spaces and parses it
        /// case-insensitively as HousingRecurringType, so a label such as "Every Month" becomes
        /// EveryMonth. The default "Never" is rejected on save.
        /// </summary>
        public string Repeat { get; set; } = "Never";

        private DateTime startDate = DateTime.Today;
        public DateTime StartDate
        {
            get { return startDate; }
            set
            {
                // Keeps the end on or after the start by pulling EndRecurring forward whenever the
                // new start passes it.
                SetProperty(ref startDate, value);

                if (endRecurring < startDate)
                {
                    //Default to the same day, otherwise there'll 
                    //be a crash on the morning picker
                    EndRecurring = startDate;
                }
            }
        }

        private DateTime endRecurring = DateTime.Today;
        public DateTime EndRecurring
        {
            get { return endRecurring; }
            set { SetProperty(ref endRecurring, value); }
        }

        /// <summary>
        /// Derived from EndRecurring through FormatEndRecurring; the setter only logs the attempted
        /// value, so a binding that writes it changes nothing.
        /// </summary>
        public string EndRecurringMessage
        {
            get { return FormatEndRecurring(EndRecurring.Date); }
            set { logger.Debug("#EndRecurringMessage Trying to set: {0}", value); }
        }

        public DateTime MinDate
        {
            get { return DateTime.Today; }
        }

        /// <summary>
        /// Copied from the model's RecurringID in Configure; it stays 0 for a model without one,
        /// and SaveAsync then adds a new series instead of updating.
        /// </summary>
        public int HousingID { get; private set; }

        public HousingArrangement Model { get; private set; }

        /// <summary>
        /// The calendar day the page was opened for; both delete paths cut the series at this date.
        /// </summary>
        public DateTime SelectedDate { get; private set; }

        public Command Save { get; private set; }

        public Command Delete { get; private set; }

        public EditRepeatingEventViewModel(ICalendarManager calendarManager)
        {
            logger = Logger.Create(this.GetType().Name);
            this.calendarManager = calendarManager;

            // The commands only start the async work; re-entry is stopped by the IsBusy checks
            // inside the operations they call.
            Save = StraightJacket.PrimaryUIAction(async () => {
                await SaveAsync();
            }, false);

            Delete = StraightJacket.PrimaryUIAction(async () => {
                await DeleteAsync();
            }, false);

            housingDictionary = new Dictionary<DateTime, List<HousingArrangement>>();
        }

        /// <summary>
        /// For a model already in a series, loads its start date, its end date (today when unset)
        /// and its repeat label. Otherwise the series starts on the selected date and the end
        /// defaults to today, with the StartDate setter lifting it if needed. It then rebuilds
        /// housingDictionary from every arrangement the calendar manager holds.
        /// </summary>
        public void Configure(bool isNew, HousingArrangement model, DateTime selectedDate)
        {
            IsNew = isNew;
            Model = model;

            SelectedDate = selectedDate;

            if (model.RecurringID != null)
            {
                HousingID = model.RecurringID.Value;
                StartDate = model.HousingDate;
                EndRecurring = model.RecurringEndDate ?? DateTime.Today;
                Repeat = model.Recurring.Label();
            }
            else
            {
                StartDate = selectedDate;
            }

            // Build dictionary of housing assignments, including recurring

            housingDictionary.Clear();

            logger.Debug("#Configure ----- ----- ");

            // Each recurring arrangement is expanded one month at a time; the model supplies that
            // month's occurrence dates, and the arrangement is appended to the list of each date.
            foreach (var recurring in 
                calendarManager.Housing.Where(x => x.IsRecurring))
            {
                logger.Debug("#Configure key:{0} - {1} {2}", 
                             recurring.HousingDate, recurring.Recurring, recurring.RecurringEndDate);

                // Only the year and month of date are used. AddMonths clamps the day, so a series
                // starting on the 31st steps to the 28th, 29th or 30th in shorter months, and each
                // month up to MaxEndDate of the end date is still visited.
                for (var date = recurring.HousingDate; date <= MaxEndDate(recurring.RecurringEndDate.Value); date = date.AddMonths(1))
                {
                    List<DateTime> arrangements;

                    if (recurring.TryParseRepeatOccurences(date.Year, date.Month, out arrangements))
                    {
                        foreach (var arrangement in arrangements)
                        {
                            logger.Debug("#Configure key:{0} child:{1}", arrangement, recurring.Child.id);

                            if (housingDictionary.ContainsKey(arrangement))
                            {
                                housingDictionary[arrangement].Add(recurring);
                            }
                            else
                            {
                                housingDictionary.Add(arrangement, 
                                                      new List<HousingArrangement>() {recurring});
                            }
                        }
                    }
                }
            }

            logger.Debug("#Configure ----- ----- ");

            // One-off arrangements are keyed by their date part and appended after any recurring
            // entries on the same day.
            foreach (var arrangement in calendarManager.Housing.Where(x => !x.IsRecurring))
            {
                DateTime key = arrangement.HousingDate.Date;

                logger.Debug("#Configure key:{0} child:{1}", key, arrangement.Child.id);

                if (housingDictionary.ContainsKey(key))
                {
                    logger.Debug("#Configure key:{0} ##### \t\t {1} {2}", 
                                 key, arrangement.WeekID.Value, arrangement.StartWeek.Date);

                    housingDictionary[key].Add(arrangement);
                }
                else
                {
                    housingDictionary.Add(key, 
                                          new List<HousingArrangement>() {arrangement});
                }
            }

            logger.Debug("#Configure ----- ----- ");
        }

        /// <summary>
        /// Rejects the "Never" repeat value and fixes the model's dates. It then lists every
        /// occurrence of the edited series and stops with an alert at the first clash. Otherwise it
        /// updates or adds the series and pops the page when the manager returns a result.
        /// </summary>
        async Task SaveAsync(object sender = null, EventArgs e = null)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                HousingRecurringType recurring;

                // If the label does not parse, Model.Recurring keeps its current value and saving
                // goes on with it.
                if (Enum.TryParse(Repeat.Trim().Replace(" ", ""), true, out recurring))
                {
                    if (recurring == HousingRecurringType.Never)
                    {
                        await App.Instance.Navigation.DisplayAlert("", "Select a different repeat value.", "OK");

                        IsBusy = false;
                        return;
                    }

                    Model.Recurring = recurring;
                }

                // Update start and end date based on umbrella start date
                if (Model.HousingDate == DateTime.MinValue || Model.HousingDate >= DateTime.Today)
                {
                    Model.HousingDate = startDate;
                    Model.HousingEndDate = startDate;
                }

                Model.RecurringEndDate = endRecurring;

                // Same month-by-month expansion as in Configure, but over the picked start and
                // end, giving every date the saved series would cover.
                var occurrences = new List<DateTime>();

                for (var date = startDate.Date; date <= MaxEndDate(endRecurring); date = date.AddMonths(1))
                {
                    List<DateTime> dates;

                    if (Model.TryParseRepeatOccurences(date.Year, date.Month, out dates))
                    {
                        occurrences.AddRange(dates);
                    }
                }

                foreach (var assignmentDate in occurrences)
                {
                    // A clash is an arrangement for the same child on the same date. For a new
                    // series any such entry blocks the save. When editing, only a recurring entry
                    // from a different series blocks it, so the series' own occurrences and
                    // one-off entries do not.
                    if (housingDictionary.ContainsKey(assignmentDate))
                    {
                        var dup = 
                            housingDictionary[assignmentDate].FirstOrDefault(x => x.Child.id == Model.Child.id);

                        if (dup != null && ((IsNew == true) || ( dup.IsRecurring && dup.RecurringID != Model.RecurringID)))
                        {
                            var message = GetMessageForHousingArrangement(dup, assignmentDate);
                            await App.Instance.Navigation.DisplayAlert("", message, "OK");
                            IsBusy = false;
                            return;
                        }
                    }
                }

                HousingArrangement arrangement;

                // An update needs both an existing edit and a known series id; a non-new model
                // with HousingID 0 is added as a new series.
                if (IsNew == false && HousingID > 0)
                {
                    arrangement = await calendarManager.UpdateHousingRecurring(Model);
                }
                else
                {
                    arrangement = await calendarManager.AddHousingRecurring(Model);
                }

                // A null result keeps the page open. Exceptions are only logged, and IsBusy is
                // reset after the catch on every path that reaches it.
                if (arrangement != null)
                {
                    await Navigation.PopAsync();
                }
            }
            catch (Exception error)
            {
                logger.Error("#SaveAsync", "{0} {1}", error.Message, error.StackTrace);
            }

            IsBusy = false;
        }

        /// <summary>
        /// Builds the clash alert. It says whether the child already stays with this adult or with
        /// another named adult on that day, and for a recurring clash it adds the repeat type in
        /// lower case, the start date and the end date with year.
        /// </summary>
        String GetMessageForHousingArrangement(HousingArrangement housing, DateTime selectedDate)
        {
            var childName = housing.Child.first_name;
            var selectDateString = selectedDate.ToString("dddd, d MMMM");

            var message = string.Empty;

            if (housing.Adult.id == Model.Adult.id)
            {
                message = $"{childName} is already assigned and staying with you on {selectDateString}";
            }
            else
            {
                message = $"{childName} is assigned to {housing.Adult.first_name} on {selectDateString}";
            }

            if (housing.IsRecurring)
            {
                var recurringType = housing.Recurring.Label().ToLower();
                var startDate = housing.HousingDate.ToString("dddd, d MMMM");
                var endOccurence = housing.RecurringEndDate.Value.ToString("dddd, d MMMM yyyy");
                message += $", repeating {recurringType}.\n\nStarts: {startDate}\nEnd Repeat: {endOccurence}";
            }
            else
            {
                message += ".";
            }

            return message;
        }

        /// <summary>
        /// Opens the end-repeat page configured with this view model, so its picker writes
        /// EndRecurring straight back here. IsBusy clears once the push completes, not when that
        /// page closes.
        /// </summary>
        public async Task NavigateToEndRepeatAsync()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            var page = XLabs.Forms.Mvvm.ViewFactory.CreatePage<EndRepeatViewModel, EndRepeatPage>(
                (vm, pg) =>
                {
                    vm.Configure(this);
                }
                ) as Page;

            await Navigation.PushAsync(page);

            IsBusy = false;
        }

        /// <summary>
        /// Cancel or dismissing the sheet matches neither button, so nothing happens. This method
        /// has no IsBusy check of its own; both delete paths check it.
        /// </summary>
        async Task DeleteAsync(object sender = null, EventArgs e = null)
        {
            var buttons = new string[] {"Delete only this event", "Delete all future events"};
            var action = await App.Instance.MainPage.DisplayActionSheet("You're deleting an event. \n\nDo you want to delete this and all future occurences of this event, or only the selected occurence?", "Cancel", null, buttons);

            if (action == buttons[0])
            {
                await DeleteInstance();
            }
            else if (action == buttons[1])
            {
                await DeleteAllFutureEvents();
            }
        }

        /// <summary>
        /// The first part keeps RecurringID, so updating it rewrites the existing series to end
        /// before SelectedDate. A second part, present only when occurrences remain after the
        /// removed one, is added as a new series. The page pops only when every call returned a
        /// result.
        /// </summary>
        async Task DeleteInstance()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var selectedArrangement = SplitRecurring(Model, SelectedDate);

                var beforeItem = await calendarManager.UpdateHousingRecurring(selectedArrangement[0]);

                if (selectedArrangement.Length > 1)
                {
                    var afterItem = await calendarManager.AddHousingRecurring(selectedArrangement[1]);

                    if (beforeItem != null && afterItem != null)
                    {
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    if (beforeItem != null)
                    {
                        await Navigation.PopAsync();
                    }
                }

            }
            catch (Exception error)
            {
                logger.Error("#SaveAsync", "{0} {1}", error.Message, error.StackTrace);
            }

            IsBusy = false;
        }

        /// <summary>
        /// Splits the series into the part before selectedDate and, when anything remains, a part
        /// that starts at the next occurrence. The next occurrence is found by adding the
        /// HousingRecurringType's numeric value as days, so a type whose value is 7 moves one week
        /// ahead; monthly series use AddMonths instead.
        /// </summary>
        HousingArrangement[] SplitRecurring(HousingArrangement model, DateTime selectedDate)
        {
            var before = new HousingArrangement()
            {
                Adult = model.Adult,
                Child = model.Child,
                RecurringID = model.RecurringID,
                Recurring = model.Recurring,
                HousingDate = model.HousingDate,
                RecurringEndDate = selectedDate.AddDays(-1)
            };

            var afterDate = selectedDate.AddDays((int)model.Recurring);

            if (model.Recurring == HousingRecurringType.EveryMonth)
            {
                //Because: http://stackoverflow.com/a/10488505/823643
                afterDate = selectedDate.AddMonths(1);
            }

            //Check if we are not creating the same arrangement where
            //the recurring end date is before, or the same as the new
            //arrangement's date

            if (afterDate >= model.RecurringEndDate)
            {
                // Reached, for example, by a weekly series whose end falls exactly one week after
                // selectedDate: afterDate equals the end, so only the earlier part is returned. A
                // null end never reaches here, because the lifted comparison with null is false.
                return new HousingArrangement[] { before };
            }

            // Has no RecurringID, so AddHousingRecurring stores it as a separate series that
            // continues after the removed occurrence.
            var after = new HousingArrangement()
            {
                Adult = model.Adult,
                Child = model.Child,
                Recurring = model.Recurring,
                HousingDate = afterDate,
                RecurringEndDate = model.RecurringEndDate
            };

            return new HousingArrangement[] { before, after };
        }

        /// <summary>
        /// Keeps every occurrence before SelectedDate by setting Model's end to the day before it
        /// and updating the existing series in place.
        /// </summary>
        async Task DeleteAllFutureEvents()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                Model.RecurringEndDate = SelectedDate.AddDays(-1);
                var arrangement = await calendarManager.UpdateHousingRecurring(Model);

                if (arrangement != null)
                {
                    await Navigation.PopAsync();
                }
            }
            catch (Exception error)
            {
                logger.Error("#SaveAsync", "{0} {1}", error.Message, error.StackTrace);
            }

            IsBusy = false;
        }
    }
}
