/*
 * Backs a screen that creates or edits a diary event. Configure must run first: it fills Members
 * from the account manager, leaving out the current user, then either copies a stored event from
 * the calendar manager into the properties or sets the start date for a new one. ToggleAllMembers
 * and ToggleUser then shape Participants. The two commands save or delete through the calendar
 * manager, and IsBusy makes a second tap return at once while one call runs. The property setters
 * chain together: StartDate can push EndDate forward, and StartTime always resets EndTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MimeTro.Core
{
	public class EditDiaryEventViewModel: BaseViewModel
	{

	    private readonly ILogger logger;
		readonly ICalendarManager calendarManager;
		readonly IAccountManager accountManager;
		public EditDiaryEventViewModel(ICalendarManager calendarManager,IAccountManager accountManager)
		{
		    logger = Logger.Create(GetType().Name);
			this.calendarManager = calendarManager;
			this.accountManager = accountManager;
			// Both commands only forward to the async methods below, which do their own IsBusy
			// check.
			this.UpdateDiaryEvent = StraightJacket.PrimaryUIAction(async () => {
				await UpdateDiaryEventAsync();
			});

			this.Delete = StraightJacket.PrimaryUIAction(async () => {
				await DeleteAsync();
			});

			// When true, saving sends every entry of Members rather than Participants, so a new
			// event is shared with all members until the user narrows it.
			AllMembers= true;
			
			this.Participants= new Dictionary<int,UserModel>();
			this.Members= new Dictionary<int,UserModel>();

			MinDate = DateTime.Today;

			StartDate = DateTime.Today;
			EndDate = DateTime.Today;
			AllDay = false;

			// Takes the whole current hour, and the setter then puts EndTime one hour later; at
			// 14:35 this gives 14:00 to 15:00.
			StartTime = TimeSpan.FromHours(DateTime.Now.Hour);

			Repeat = "Never";

			CanRemoveEvent = true;
		}

		public Command UpdateDiaryEvent { get; private set; }

		public Command Delete { get; private set; }

		public bool AllMembers { get; set;}

		public Dictionary<int,UserModel> Participants { get; set; }

		public Dictionary<int,UserModel> Members { get; set; }

		public bool IsNew { get; private set;}

		public int EventID { get; set;}
		public string Title { get; set;}
		public string Description { get; set;}

		public string Category { get; set;}
		public string Location { get; set;}

		public string Repeat { get; set;}
		public bool CanRemoveEvent { get; set;}

        private DateTime _minDate;
        public DateTime MinDate
        {
            get
            {
                return _minDate;
            }
            set
            {
                this.SetProperty(ref _minDate, value);

            }
        }

        private DateTime _startDate;
		public DateTime StartDate
		{
			get
			{
				return _startDate;
			}
			set 
			{
				this.SetProperty(ref _startDate, value);
				// Compares the old end with the new start and moves the end up when it is earlier.
				// Setting the start to the 10th while the end is the 8th makes the end the 10th.
				// In the constructor _endDate is still DateTime.MinValue, so the first StartDate
				// also sets EndDate.
				if (_endDate < _startDate) {
					EndDate = value;
				}
			}
		}
		private DateTime _endDate;
		public DateTime EndDate
		{
			get
			{
				return _endDate;
			}
			set 
			{
				this.SetProperty(ref _endDate, value);
			}
		}
		public bool AllDay { get; set;}
		private TimeSpan _startTime;
		public TimeSpan StartTime
		{
			get
			{
				return _startTime;
			}
			set 
			{
				this.SetProperty(ref _startTime, value);
				// Every StartTime write overwrites EndTime, so EndTime must be set after
				// StartTime. TimeSpan does not wrap: 23:00 gives an EndTime of 1.00:00, which on
				// save becomes midnight of the next day.
				EndTime = value.Add(TimeSpan.FromHours(1));
			}
		}
		private TimeSpan _endTime;
		public TimeSpan EndTime
		{
			get
			{
				return _endTime;
			}
			set 
			{

				this.SetProperty(ref _endTime, value);
			}
		}



		public  void Configure(DiaryEventItemModel model,DateTime selectedDate) 
		{
		    try
		    {
                
		        // Dictionary.Add throws on a duplicate key, so a second Configure call on the same
		        // instance ends in the catch below.
		        foreach (var account in accountManager.Accounts.Where(x => x.Key != AppContext.Current.UserID))
		        {
		            Members.Add(account.Key, account.Value);
		        }

                IsNew = model == null;
		        if (!IsNew)
		        {
		            LoadEventDetails(model.EventID);
		        }
		        else
		        {

		            // Only a date after today replaces the constructor default. Today or a past
		            // date keeps today, which also matches MinDate.
		            if (selectedDate > DateTime.Today)
		            {
		                StartDate = selectedDate;
		            }

		        }
		    }
		    catch (Exception ex)
		    {
                // Errors are logged and swallowed, so the screen keeps whatever fields were filled
                // before the failure.
                logger.Error("{0} {1}",ex.Message,ex.StackTrace);
		    }
		}

		private void LoadEventDetails(int eventID) 
		{

			// For an unknown ID the fields keep their defaults, while IsNew stays false.
			if (!calendarManager.Events.TryGetValue (eventID, out var selectedEvent)) {
				return;
			}	

			this.EventID= selectedEvent.id;
			this.Title= selectedEvent.title;
			// A description equal to the title is left null, so it is not shown twice.
			if (selectedEvent.title != selectedEvent.description) {
				this.Description = selectedEvent.description;
			}
			this.Location= selectedEvent.location;

			if (selectedEvent.category != null) {
				this.Category= selectedEvent.category.name;
			}

			if (selectedEvent.start_date.TryParse(out var startDate)) {
				this.StartDate= startDate;
			}

			if (selectedEvent.end_date.TryParse(out var endDate)) {
				this.EndDate= endDate;
			}


			// The times are the time-of-day parts of the loaded dates. EndTime is assigned after
			// StartTime, which replaces the one-hour default that the StartTime setter put there.
			this.StartTime= this.StartDate.Subtract(this.StartDate.Date);
			this.EndTime= this.EndDate.Subtract(this.EndDate.Date);

			// The event counts as all-day only when both times are exactly midnight.
			this.AllDay= (this.StartTime.TotalMinutes <= 0 && this.EndTime.TotalMinutes <= 0);

		    // The stored integer is parsed back through its string. Enum.Parse accepts numeric
		    // text, so a number with no named member falls to the default case and is shown as
		    // digits. The three spaced labels are turned back into enum names on save by removing
		    // the spaces.
		    CalendarEventRecurring recurring =
                (CalendarEventRecurring) Enum.Parse(typeof(CalendarEventRecurring), selectedEvent.recurring.ToString());
		    switch (recurring)
		    {
		        case CalendarEventRecurring.EveryDay:
		            this.Repeat = "Every Day";
		            break;

		        case CalendarEventRecurring.EveryWeek:
                    this.Repeat = "Every Week";
                    break;
		        case CalendarEventRecurring.EveryMonth:
                    this.Repeat = "Every Month";
                    break;
                default:
                    this.Repeat = recurring.ToString();
                    break;
            }
			if (selectedEvent.participates != null) {
				var participateUserIDs = selectedEvent.participates.Select (x => x.id).ToArray ();

				// Participants is filled only when at least one member is missing from the event.
				// If every member takes part, AllMembers stays true and Participants stays empty.
				if (this.Members.Count (x => !participateUserIDs.Contains (x.Key)) > 0) {
					foreach (var member in selectedEvent.participates) {
						if (this.Members.ContainsKey (member.id)) {
							this.Participants.Add (member.id, this.Members [member.id]);
						} 
					}

					if (this.Participants.Any()) {
						this.AllMembers = false;
					}
				}
			}

		}



		async Task DeleteAsync() 
		{

			if (IsBusy) {
				return;
			}

			IsBusy = true;

			try
			{
				// Answering "No" does nothing. The page is popped only after the delete call
				// returns.
				if (await App.Instance.MainPage.DisplayAlert ("", "Are you sure you want to delete this event?", "Yes", "No")) {
					await calendarManager.DeleteEvent(this.EventID);
					await this.Navigation.PopAsync (true);
				}
			}
			catch (Exception ex)
			{
				logger.Error("{0} {1}",ex.Message,ex.StackTrace);
				await App.Instance.MainPage.DisplayAlert("", "Failed to process command.", "OK");
			}


			// This runs after the catch as well, so a failed delete still clears the flag.
			IsBusy = false;
		}
		async Task UpdateDiaryEventAsync() 
		{
			if (IsBusy) {
				return;
			}

			IsBusy = true;
		    try
		    {

		        if (Title.ContainsProfanity() || Description.ContainsProfanity() || Location.ContainsProfanity())
		        {
		            this.ShowProfanity = true;
                    // The return below skips the IsBusy reset at the end of the method, so it is
                    // cleared here.
                    IsBusy = false;
		            return;
		        }

		        // The category is matched by name, ignoring case. No match gives a null category,
		        // and more than one match makes SingleOrDefault throw into the catch.
		        var selectedCategory = AppContext.Current.CalendarEventCategories.SingleOrDefault(x => x.name.Equals(Category, StringComparison.OrdinalIgnoreCase));

		        List<int> selectedMembers;

		        if (!AllMembers)
		        {
		            selectedMembers = Participants.Select(x => x.Key).ToList();
		        }
		        else
		        {

		            selectedMembers = Members.Select(x => x.Key).ToList();
		        }

		        // Members never holds the current user, so the user is always added, and added
		        // first.
		        selectedMembers.Insert(0, AppContext.Current.User.UserID);

		        var participates = selectedMembers.Select(x => new User() {id = x}).ToList();


		        // All-day events use the dates as they stand and ignore the time pickers.
		        var selectedStartDate = !AllDay ? StartDate.Date.Add(StartTime) : StartDate;
		        var selectedEndDate = !AllDay ? EndDate.Date.Add(EndTime) : EndDate;

		        logger.Debug("UpdateDiaryEventAsync {0} (LOCAL)", selectedStartDate);
		        // Both ends are converted from local time to UTC and then sent as RFC 1123 strings
		        // using the "R" format.
		        selectedStartDate = selectedStartDate.ToUniversalTime();
                selectedEndDate = selectedEndDate.ToUniversalTime();
                logger.Debug("UpdateDiaryEventAsync {0} (UTC)", selectedStartDate);

                var model = new CalendarEvent
                {
                    id = EventID,
                    title = Title,
                    description = Description,
                    location = Location,
                    start_date = selectedStartDate.ToString("R"),
                    end_date = selectedEndDate.ToString("R"),
                    participates = participates.ToArray(),
                    category = selectedCategory,
                };

		        CalendarEventRecurring recurring;
		        // Removing spaces turns "Every Week" into "EveryWeek". Text that does not parse
		        // leaves recurring at the model's default.
		        if (!string.IsNullOrWhiteSpace(Repeat) &&
                    Enum.TryParse(Repeat.Trim().Replace(" ", ""), out recurring))
		        {
		            model.recurring = (int)recurring;
		        }

		        CalendarEvent response = null;

                // A positive EventID means an existing event, so it is updated. Zero or below
                // creates a new one.
                if ( EventID > 0)
                {
                    response = await calendarManager.UpdateEvent(model);
                }
                else
                {
                    response = await calendarManager.AddEvent(model);
                }

                // A null response keeps the page open and shows no message.
                if (response != null)
                {
                    await Navigation.PopAsync(true);
                }
            }
		    catch (Exception ex)
		    {
                logger.Error("{0} {1}",ex.Message,ex.StackTrace);
                await App.Instance.MainPage.DisplayAlert("", "Failed to process command.", "OK");
		    }


			IsBusy = false;
		}

		/// <summary>
		/// Turning this off leaves Participants empty, ready for ToggleUser. Turning it on copies
		/// every member into Participants.
		/// </summary>
		public void ToggleAllMembers(bool showAllMembers) 
		{
			this.AllMembers= showAllMembers;
			this.Participants.Clear();

			if (this.AllMembers) {
				foreach (var member in this.Members) {
					this.Participants.Add(member.Key, member.Value);
				}
			}
		}

		/// <summary>
		/// Repeating a selection or deselection changes nothing. Selecting an ID that is not in
		/// Members makes the indexer throw KeyNotFoundException.
		/// </summary>
		public void ToggleUser(int userid,bool selected ) 
		{
			if (selected && !this.Participants.ContainsKey(userid)) {
				var user= this.Members[userid];

				this.Participants.Add(user.UserID,user);
			} else if (!selected && this.Participants.ContainsKey(userid)) {
				this.Participants.Remove(userid);
			}

		}

	}
}
