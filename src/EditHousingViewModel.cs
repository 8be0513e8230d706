/*
 * A view model for editing which adult a child stays with on each day of a monthly calendar. The
 * constructor fills the parent and child lists and takes the current user as the selected adult.
 * After that, setting SelectedMonth or SelectedChildID reloads the data. The reload merges the
 * manager's stored arrangements with the pending edits held in Housing, then rebuilds
 * SelectedHousingDates and a per-date index of recurring arrangements. Date taps go through
 * ValidateCustomDate to SelectCustomDate, and weekday taps go to SelectStandardDay. Both record
 * changes as HousingArrangement entries with Add, Remove, Update or None statuses in Housing, and
 * Save later sends those entries to the manager.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

#endregion

namespace MimeTro.Core
{
	public class EditHousingViewModel : BaseViewModel
	{
		#region Fields

		/// <summary>
		/// logger writes under this type's name; manager supplies the stored Housing list and the
		/// save call; accountManager resolves IDs through Accounts and Users.
		/// </summary>
		private readonly ILogger logger;
		private readonly ICalendarManager manager;
		private readonly IAccountManager accountManager;

		//=> Section Fields
		private bool shouldReloadData;

		/// <summary>
		/// Set only by LoadAvatars, and only when the current user is a parent; otherwise it stays
		/// 0 and LoadHousingData returns early on every call.
		/// </summary>
		private int _selectedAdultID;
		private int _selectedChildID;
		private DateTime _selectedMonth;
		/// <summary>
		/// The first day of the run of consecutive selected dates that ends at the last date
		/// SelectCustomDate added; it is reset to default(DateTime) when a pending entry is
		/// removed, and AddRepeatingEvent passes it on.
		/// </summary>
		private DateTime _lastSelectedDate;
		private List<DateTime> _selectedHousingDates;
		private Color _selectedHousingColour;
		private string _selectedChildName;

		#endregion Fields


		/// <summary>
		/// Maps each date produced by a recurring arrangement in the shown month to every recurring
		/// arrangement on it, for all adults and children; it is cleared and rebuilt by each
		/// reload.
		/// </summary>
		private Dictionary<DateTime, List<HousingArrangement>> housingDictionary;


		public EditHousingViewModel(ICalendarManager manager, IAccountManager accountManager)
		{
			// LoadAvatars must run before SelectedMonth is set so the adult ID is known; the
			// reload that setting the month triggers still does nothing until a positive child ID
			// arrives, normally through Configure.
			logger = Logger.Create(GetType().Name);
			this.manager = manager;
			this.accountManager = accountManager;

			Housing = new List<HousingArrangement>();
			housingDictionary = new Dictionary<DateTime, List<HousingArrangement>>();

			AddRepeatingEvent = StraightJacket.PrimaryUIAction(async () =>
			{
				// _lastSelectedDate is passed as it is, so the page receives default(DateTime)
				// after a removal has cleared it.
				await ShowRepeatingEventAsync(null, _lastSelectedDate);
			});
			Save = StraightJacket.PrimaryUIAction(async () =>
			{
				await SaveAsync();
			});

			//=> Section Data
			Parents = new List<UserModel>();
			Children = new List<UserModel>();

			//=> Load Data
			LoadAvatars();

			// Getting TODAY's data
			SelectedMonth = DateTime.Today;

			// Each hint is shown only to parent users for whom AppContext still reports it as
			// unseen; OnViewDisappearing marks both hints as presented.
			ShowTickIconHint = AppContext.Current.User.IsParent && AppContext.Current.ShowOnboardingHint(AppContextHints.DiaryEditHousingTickIcon);
			TickIconHintText = AppContextHints.DiaryEditHousingTickIcon.Text();

			ShowChildIconHint = AppContext.Current.User.IsParent && AppContext.Current.ShowOnboardingHint(AppContextHints.DiaryEditHousingChildIcon);
			ChildIconHintText = AppContextHints.DiaryEditHousingChildIcon.Text();
		}

		#region Properties

		public bool ShowTickIconHint { get; private set; }
		public string TickIconHintText { get; private set; }

		public bool ShowChildIconHint { get; private set; }
		public string ChildIconHintText { get; private set; }

		public Command AddRepeatingEvent { get; private set; }
		public Command Save { get; private set; }

		//=> Section Logic
		public int SelectedChildID
		{
			get { return _selectedChildID; }
			set
			{
				// LoadHousingData runs on every set, whether or not the value changed.
				SetProperty(ref _selectedChildID, value);
				LoadHousingData();
			}
		}

		public DateTime SelectedMonth
		{
			get { return _selectedMonth; }
			set
			{
				SetProperty(ref _selectedMonth, value);
				LoadHousingData();
			}
		}

		public List<DateTime> SelectedHousingDates
		{
			get { return _selectedHousingDates; }
			set { SetProperty(ref _selectedHousingDates, value); }
		}

		public Color SelectedHousingColour
		{
			get { return _selectedHousingColour; }
			set { SetProperty(ref _selectedHousingColour, value); }
		}

		public string SelectedChildName
		{
			get { return _selectedChildName; }
			set { SetProperty(ref _selectedChildName, value); }
		}


		//=> Section Data
		public List<HousingArrangement> Housing { get; private set; }
		public List<UserModel> Parents { get; set; }
		public List<UserModel> Children { get; set; }

		#endregion Properties

		/// <summary>
		/// An unknown child ID is ignored and changes nothing. The colour and name are set before
		/// SelectedChildID so they are already in place when that setter's reload publishes
		/// SelectedHousingDates.
		/// </summary>
		public void Configure(int childID)
		{
			if (!accountManager.Accounts.ContainsKey(childID))
			{
				return;
			}
			var user = accountManager.Accounts[childID];
			SelectedHousingColour = user.BorderColour;
			SelectedChildName = user.FirstName;
			SelectedChildID = childID;
			logger.Debug("Configure childID={0} {1}", childID, user.FirstName);
		}

		/// <summary>
		/// The reload happens only once after ShowRepeatingEventAsync has set the flag; errors are
		/// logged, and IsBusy is cleared either way.
		/// </summary>
		public override void OnViewAppearing()
		{
			base.OnViewAppearing();
			IsBusy = true;

			try
			{
				if (shouldReloadData)
				{
					shouldReloadData = false;
					LoadHousingData();
				}
			}
			catch (Exception ex)
			{
				logger.Error("{0} {1}", ex.Message, ex.StackTrace);
			}
			IsBusy = false;
		}

		/// <summary>
		/// Async void: each hint is flagged off before it is recorded as presented, and the base
		/// call runs only after both awaits finish.
		/// </summary>
		public async override void OnViewDisappearing()
		{
			if (ShowTickIconHint)
			{
				ShowTickIconHint = false;
				await AppContext.Current.PresentedOnboardingHint(AppContextHints.DiaryEditHousingTickIcon);
			}

			if (ShowChildIconHint)
			{
				ShowChildIconHint = false;
				await AppContext.Current.PresentedOnboardingHint(AppContextHints.DiaryEditHousingChildIcon);
			}
			base.OnViewDisappearing();
		}

		private void LoadHousingData()
		{
			LoadHousingData(_selectedAdultID, _selectedChildID, _selectedMonth.Year, _selectedMonth.Month);
		}

		private void LoadHousingData(int adultID, int childID, int year, int month)
		{
			// Example: a user who is not a parent leaves the adult ID at 0, so no housing is ever
			// loaded.
			if (adultID <= 0 || childID <= 0)
			{
				return;
			}

			IsBusy = true;
			try
			{
				// Special Occasions
				List<HousingArrangement> specialOccurences = manager.Housing.Where(x => x.Adult != null && x.Adult.id == adultID && x.Child.id == childID).ToList();
				logger.Debug("#LoadHousingData {0} {1} {2}", adultID, childID, specialOccurences.Count);

				// All Fixed (Standard) Days
				var fixedWeekDays = manager.Housing.Where(x => x.Child.id == childID && x.WeekID.HasValue && !x.DayID.HasValue).ToList();
				specialOccurences.AddRange(fixedWeekDays);

				// May Already exist since it is loaded above, so they take the place of the stored entries of their days (echo accoss the weeks, may not show unchanged entries, works for current week though)
				// Current Week Entries
				var currentWeekEntries = Housing.Where(x => x.StatusStandardDay != HousingStatus.None || x.StatusWeekDay != HousingStatus.None).ToList();
				if (currentWeekEntries.Any())
				{
					specialOccurences.RemoveAll(x => currentWeekEntries.Any(c => c.HousingDate == x.HousingDate));
					specialOccurences.AddRange(currentWeekEntries);
				}
				Housing.Clear();
				Housing.AddRange(specialOccurences);

				housingDictionary.Clear();

				// Recurring
				var repeatingDates = new List<DateTime>();
				// Every recurring arrangement goes into the dictionary, but only the selected
				// adult and child pair adds its dates to the highlighted list.
				foreach (var occurence in manager.Housing.Where(x => x.IsRecurring))
				{
					logger.Debug("#LoadHousingData {0} {1} - {2} {3}", occurence.RecurringID.Value, occurence.HousingDate, occurence.Recurring, occurence.RecurringEndDate);
					List<DateTime> repeatOccurences;
					if (occurence.TryParseRepeatOccurences(year, month, out repeatOccurences))
					{
						if (occurence.Adult.id == adultID && occurence.Child.id == childID)
						{
							logger.Debug("#LoadHousingData {0} staying with {1}", occurence.Child.first_name, occurence.Adult.first_name);
							repeatingDates.AddRange(repeatOccurences);
						}
						foreach (var dt in repeatOccurences)
						{
							TryAddHousingDictionary(dt, occurence);
						}
					}
				}

				// Standard-day entries and entries marked Remove add no dates; the others add the
				// date part of their HousingDate.
				var specialDates = specialOccurences.Where(x => x.IsStandardDay == false && x.StatusWeekDay != HousingStatus.Remove).Select(x => x.HousingDate.Date).ToList();
				repeatingDates.AddRange(specialDates);

				// Output to Console for Analysis
				foreach (var d in repeatingDates)
				{
					logger.Debug("#LoadHousingData {0}", d);
				}

				// Update UI
				SelectedHousingDates = repeatingDates;
			}
			catch (Exception ex)
			{
				logger.Error("{0} {1}", ex.Message, ex.StackTrace);
			}
			IsBusy = false;
		}

		/// <summary>
		/// Appends without checking for duplicates, so the same arrangement added twice for one
		/// date appears twice in that date's list.
		/// </summary>
		private void TryAddHousingDictionary(DateTime dt, HousingArrangement item)
		{
			if (housingDictionary.ContainsKey(dt))
			{
				housingDictionary[dt].Add(item);
				return;
			}
			housingDictionary.Add(dt, new List<HousingArrangement> { item });
		}

		/// <summary>
		/// The key must match exactly, time of day included; true only for a recurring arrangement
		/// of the selected adult and child.
		/// </summary>
		public bool IsHousingRecurring(DateTime dt)
		{
			if (housingDictionary.ContainsKey(dt))
			{
				if (housingDictionary[dt].Any(x => x.IsRecurring && x.Adult.id == _selectedAdultID && x.Child.id == _selectedChildID))
				{
					return true;
				}
			}
			return false;
		}

		private void LoadAvatars()
		{
			// Parents is filled before the parent check, so it is populated even for a user who is
			// not a parent, while Children is not.
			List<UserModel> parents = accountManager.Accounts.Where(x => x.Value.UserType == UserType.Parent).Select(x => x.Value).ToList();
			Parents.AddRange(parents);
			UserModel user = AppContext.Current.User;
			if (user.UserType != UserType.Parent)
			{
				logger.Error("LoadAvatars fail! User is not a parent!");
				return;
			}
			_selectedAdultID = user.UserID;
			List<UserModel> children = accountManager.Accounts.Where(x => x.Value.UserType == UserType.Children).Select(x => x.Value).ToList();
			Children.AddRange(children);
		}

		public async Task ValidateCustomDate(DateTime date)
		{
			// A copy taken before any change; if the date has entries but none is a recurring one
			// for this child, the copy is assigned back before the normal tap handling runs.
			var previousList = SelectedHousingDates.ToList();

			// Recurring not to display show repeating event
			// Sole, not in UI
			// Weekly not to display?
			if (housingDictionary.ContainsKey(date))
			{
				var list = housingDictionary[date];
			
				logger.Debug("#ValidateCustomDate found {0} housing arrangements for {1}", list.Count, date);
				foreach (var item in list)
				{
					logger.Debug("#ValidateCustomDate RecurringID:{0} {1} for {2} staying with {3}", item.RecurringID.Value, item.Recurring, item.Child.first_name, item.Adult.first_name);

				}
				// A recurring arrangement for this child takes over the tap: the current adult
				// gets the repeating-event page, another adult gets an explanatory alert, and no
				// selection change is made either way.
				var model = list.FirstOrDefault(x => x.IsRecurring && x.Child.id == _selectedChildID);
				if (model != null)
				{
					logger.Debug("#ValidateCustomDate RecurringID:{0} {1}", model.RecurringID.Value, model.Recurring);
					if (model.Adult.id == _selectedAdultID)
					{
						await ShowRepeatingEventAsync(model, date);
					}
					else
					{
						// The message uses the arrangement's own HousingDate, which can differ
						// from the tapped date.
						string confirmationMessage = string.Format("{0} is assigned to {1} on {2} {3}.", model.Child.first_name, model.Adult.first_name, model.HousingDate.ToString("dddd, d MMMM"), model.Recurring.Label().ToLower());
						await App.Instance.Navigation.DisplayAlert("", confirmationMessage, "OK");
					}
					return;
				}
				else
				{
					SelectedHousingDates = previousList;
				}
			}

			await SelectCustomDate(date);
		}

		private async Task SelectCustomDate(DateTime date)
		{
			try
			{
				User adult = accountManager.Users[_selectedAdultID];
				User child = accountManager.Users[_selectedChildID];
				var list = SelectedHousingDates.ToList();

				// Determine the Start of the Week in relation to the selected date
				int iDay = Convert.ToInt32(date.DayOfWeek);
				DateTime startWeek = date.AddDays(-iDay);

				// Check if this is a remove (canceled)
				// Then dispose the selected date
				var existInThisWeek = Housing.SingleOrDefault(x => x.Child.id == child.id && x.HousingDate.Date == date);
				if (existInThisWeek != null)
				{
					// None becomes a Remove clone; Remove is undone by a None clone and reselects
					// the date. Any other status (Add or Update) is simply dropped. Every path
					// except the undo removes the original and deselects the date.
					if (existInThisWeek.StatusWeekDay == HousingStatus.None)
					{
						// Cancel - add a removal instance
						Housing.Add(existInThisWeek.CloneWeekDay(HousingStatus.Remove));
					}
					else if (existInThisWeek.StatusWeekDay == HousingStatus.Remove)
					{
						// Undo cancel - add a normal
						Housing.Add(existInThisWeek.CloneWeekDay(HousingStatus.None));
						Housing.Remove(existInThisWeek);
						list.Add(date);
						SelectedHousingDates = list;
						return;
					}
					// Remove from UI
					Housing.Remove(existInThisWeek);
					SelectedHousingDates = RemoveTheseDates(list, new List<DateTime> { date });
					_lastSelectedDate = default(DateTime);
					return;
				}

				// A stored entry on this date for this child, with any adult, is a reassignment:
				// on Yes an Update clone takes the current adult and the date is selected; on
				// Cancel nothing changes.
				var existItem = manager.Housing.SingleOrDefault(x => x.Child.id == child.id && x.HousingDate.Date == date);
				// Catch existing since this is a modify request
				if (existItem != null)
				{
					string confirmationMessage = string.Format("{0} is assigned to {1} on {2}, would you like to change it?", existItem.Child.first_name, existItem.Adult.first_name, existItem.HousingDate.ToString("dddd, d MMMM"));
					if (await App.Instance.Navigation.DisplayAlert("", confirmationMessage, "Yes", "Cancel"))
					{
						var housingItem = existItem.CloneWeekDay(HousingStatus.Update);
						housingItem.Adult = adult;
						Housing.Add(housingItem);
						list.Add(date);
					}
					SelectedHousingDates = list;
					return;
				}

				var item = new HousingArrangement
				{
					Adult = adult,
					Child = child,
					Day = date.DayOfWeek,
					HousingDate = date,
					StartWeek = startWeek,
					EndWeek = startWeek.AddDays(7),
					StatusWeekDay = HousingStatus.Add
				};

				// A new entry joins the WeekID of the first pending entry for this child in the
				// same week.
				var weeks = Housing.Where(x => x.Child.id == child.id && x.StartWeek.Date == startWeek).ToList();
				if (weeks.Any())
				{
					item.WeekID = weeks.First().WeekID;
					foreach (var w in weeks)
					{
						logger.Debug("SelectCustomDate {0} {1} {2} {3}", w.WeekID, w.DayID, w.Day, w.HousingDate);
					}
				}
				// Stop duplicates
				// Older than today is disregarded since it will be a close to Previous Date selection not to trigger this logic.
				else if (list.Any(x => x == date))
				{
					// The date is already highlighted and no pending week exists. Confirming adds
					// the new entry with no Adult and deselects the date.
					string confirmationMessage = string.Format("{0} is already assigned and staying with you on {1}. Would you like to change this?", child.first_name, date.ToString("dddd, d MMMM"));
					if (await App.Instance.Navigation.DisplayAlert("", confirmationMessage, "Yes", "Cancel"))
					{
						item.Adult = null;
						Housing.Add(item);
						list = RemoveTheseDates(list, new List<DateTime> { date });
					}
					SelectedHousingDates = list;
					return;
				}

				// Walks back past selected days to find the start of the run. Example: with the
				// 8th and 9th selected and the 10th tapped, the loop checks the 9th, the 8th and
				// then the 7th, so the hint becomes the 8th.
				DateTime currentDT = date.Date;

				// Current Week - but Previous
				// Historical Date will determine for the current Week
				do
				{
					currentDT = currentDT.AddDays(-1);
				}
				while (list.Contains(currentDT));

				// Hinted
				_lastSelectedDate = currentDT.AddDays(1);

				Housing.Add(item);
				list.Add(date);


				// For each pending standard day, that weekday is located in this week. Example:
				// startWeek Sunday the 7th and a Friday standard day give the 12th. If no pending
				// non-standard entry exists on that exact date, an Add entry is created for it
				// with the new entry's WeekID. Because the new entry is already in Housing, its
				// own date is not duplicated.
				var standardDays = Housing.Where(x => x.IsStandardDay).ToList();
				foreach (var standardDay in standardDays)
				{
					var standardDT = startWeek.AddDays(Convert.ToInt32(standardDay.Day)).Date;
					var missing = !Housing.Any(x => x.IsStandardDay == false && x.HousingDate == standardDT);
					if (missing) {
						// Create an instance because it is not Unique for the STandardDay
						var standardItem = new HousingArrangement
						{
							Adult = adult,
							Child = child,
							Day = standardDT.DayOfWeek,
							HousingDate = standardDT,
							StartWeek = startWeek,
							WeekID = item.WeekID,
							StatusWeekDay = HousingStatus.Add
						};
						Housing.Add(standardItem);
					}
				}

				// Update UI, add the new entry
				SelectedHousingDates = list;
			}
			catch (Exception ex)
			{
				logger.Error("{0} {1}", ex.Message, ex.StackTrace);
			}
		}

		private bool IsChildAvailable(int childID, DateTime date)
		{
			// True when Housing has no entry for the child on that exact date and time.
			return Housing.None(x => x.Child.id == childID && x.HousingDate == date);
		}

		/// <summary>
		/// Toggles a weekly standard day for the selected child. The dates are every occurrence of
		/// the weekday that ExpandStandardDates returns for the selected month.
		/// </summary>
		public async Task SelectStandardDay(DayOfWeek day)
		{
			try
			{
				User adult = accountManager.Users[_selectedAdultID];
				User child = accountManager.Users[_selectedChildID];
				var list = SelectedHousingDates.ToList();

				// Set the entered day to Standard and Match all instances for this year and month.
				var dates = day.ExpandStandardDates(_selectedMonth.Year, _selectedMonth.Month);

				// Check if this is a remove (canceled)
				// Then dispose the given standard day
				var existInThisWeek = Housing.SingleOrDefault(x => x.Child.id == child.id && x.IsStandardDay && x.Day == day);
				if (existInThisWeek != null)
				{
					// None adds a Remove clone of the standard day and turns each matching
					// per-date entry into a Remove clone. It then falls through to drop the
					// original and deselect all the dates. Remove restores None clones and
					// reselects the dates. Any other status only drops the standard entry and
					// deselects.
					if (existInThisWeek.StatusStandardDay == HousingStatus.None)
					{
						// Cancel add a removal instance
						Housing.Add(existInThisWeek.CloneStandardDay(HousingStatus.Remove));
					
						// Dispose all
						foreach (var dt in dates)
						{
							var existingItem = Housing.SingleOrDefault(x => x.Child.id == child.id && x.HousingDate.Date == dt);
							if (existingItem != null)
							{
								Housing.Add(existingItem.CloneWeekDay(HousingStatus.Remove));
								Housing.Remove(existingItem);
							}
						}
					}
					else if (existInThisWeek.StatusStandardDay == HousingStatus.Remove)
					{
						// Undo cancel - add a normal
						Housing.Add(existInThisWeek.CloneStandardDay(HousingStatus.None));
						Housing.Remove(existInThisWeek);
						// Dispose all
						foreach (var dt in dates)
						{
							var existingItem = Housing.SingleOrDefault(x => x.Child.id == child.id && x.HousingDate.Date == dt);
							if (existingItem != null)
							{
								Housing.Add(existingItem.CloneWeekDay(HousingStatus.None));
								Housing.Remove(existingItem);
							}
						}
						list.AddRange(dates);
						SelectedHousingDates = list;
						return;
					}
					// Remove from UI day and everything else
					Housing.Remove(existInThisWeek);
					SelectedHousingDates = RemoveTheseDates(list, dates);
					return;
				}

				// A stored standard day for this child and weekday, with any adult, is a
				// reassignment; on Yes an Update clone takes the current adult.
				var existItem = manager.Housing.SingleOrDefault(x => x.Child.id == child.id && x.IsStandardDay && x.Day == day);
				// Catch existing since this is a modify request
				if (existItem != null)
				{
					string confirmationMessage = string.Format("{0} is assigned to {1} every {2}, would you like to change it?", existItem.Child.first_name, existItem.Adult.first_name, existItem.Day);
					if (await App.Instance.Navigation.DisplayAlert("", confirmationMessage, "Yes", "Cancel"))
					{
						var housingItem = existItem.CloneStandardDay(HousingStatus.Update);
						housingItem.Adult = adult;
						Housing.Add(housingItem);
						list.AddRange(dates);
					}
					SelectedHousingDates = list;
					return;
				}

				// A standard-day entry has no HousingDate of its own; the dates it covers are
				// added to the selection below.
				var item = new HousingArrangement
				{
					Adult = adult,
					Child = child,
					Day = day,
					DayID = 0,
					StatusStandardDay = HousingStatus.Add
				};

				Housing.Add(item);

				foreach (var dt in dates)
				{
					var startWeek = dt.AddDays(-Convert.ToInt32(dt.DayOfWeek));
					// A per-date Add entry is created only for weeks that already have stored
					// entries for this child but none on this date; it shares the first of those
					// entries' WeekID.
					var oldDates = manager.Housing.Where(x => x.Child.id == child.id &&
					                                          x.StartWeek.Date == startWeek).ToList();
					if (oldDates.Any() && oldDates.None(x => x.HousingDate.Date == dt.Date))
					{
						var housing = new HousingArrangement
						{
							Adult = adult,
							Child = child,
							Day = dt.DayOfWeek,
							HousingDate = dt,
							StartWeek = startWeek,
							EndWeek = startWeek.AddDays(7),
							WeekID = oldDates.First().WeekID,
							StatusWeekDay = HousingStatus.Add
						};
						Housing.Add(housing);
					}
				}
				list.AddRange(dates);
				SelectedHousingDates = list;
			}
			catch (Exception ex)
			{
				logger.Error("{0} {1}", ex.Message, ex.StackTrace);
			}
		}

		/// <summary>
		/// Works on a copy so the caller's list is untouched and the setter gets a new reference;
		/// List.Remove drops only the first match of each date.
		/// </summary>
		private static List<DateTime> RemoveTheseDates(List<DateTime> originalList, List<DateTime> datesToRemove)
		{
			var temp = originalList.ToList();
			foreach (var dt in datesToRemove)
			{
				temp.Remove(dt);
			}
			return temp;
		}

		private async Task SaveAsync()
		{
			// Busy means a load, save or navigation is running, so a second tap is ignored.
			if (IsBusy == true)
			{
				return;
			}
			IsBusy = true;
			try
			{
				if (Housing.Any())
				{
					// Only entries whose StatusWeekDay is not None are sent. When Housing is empty
					// nothing is sent, but the page is still closed.
					var custom = Housing.Where(x => x.StatusWeekDay != HousingStatus.None).ToList();
					await manager.SaveChangedCustomWeekDays(custom);
				}
			}
			catch (Exception ex)
			{
				logger.Error("{0} {1}", ex.Message, ex.StackTrace);
				// On failure the user sees an alert and stays on the page with the pending edits
				// intact.
				await App.Instance.Navigation.DisplayAlert("", "Failed to process command.", "OK");
				IsBusy = false;
				return;
			}
			IsBusy = false;
			await Navigation.PopAsync(true);
		}

		private async Task ShowRepeatingEventAsync(HousingArrangement model, DateTime? selectedDate)
		{
			if (IsBusy == true)
			{
				return;
			}

			IsBusy = true;
			// Set before navigating so that OnViewAppearing reloads once this page shows again.
			shouldReloadData = true;
			var isNew = model == null;
			// With no model, a blank arrangement for the selected adult and child is opened as
			// new.
			if (isNew)
			{
				model = new HousingArrangement
				{
					Adult = accountManager.Users[_selectedAdultID],
					Child = accountManager.Users[_selectedChildID],
				};
			}
			await Navigation.PushAsync(ViewFactory.CreatePage<EditRepeatingEventViewModel, EditRepeatingEventPage>(
				(vm, pg) =>
					vm.Configure(isNew, model, selectedDate.HasValue ? selectedDate.Value : DateTime.Today)) as Page);
			IsBusy = false;
		}
	}
}
