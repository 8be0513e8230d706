/*
 * Keeps in-memory calendar events, event categories and housing arrangements, and mirrors each
 * collection to an async key-value cache under its own key. The Load methods fill only empty
 * collections from the cache and do not touch any expiry. The Fetch methods call the event or
 * housing service only when forced or when the matching CacheExpiry reports expired. A non-null
 * result replaces the whole collection, stamps the time and writes the collection back to the
 * cache. Add, update and delete calls go to the service first and change the local copy only when
 * the service succeeds. Expiry timestamps live only in memory, so freshly loaded cache data still
 * counts as expired until a Fetch succeeds.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics;
using Newtonsoft.Json;
using System.IO;
using XLabs.Caching;
using System.Linq;

namespace MimeTro.Core
{
	public class CalendarManager : ICalendarManager
	{
		private readonly ICalendarEventService eventService;
		private readonly IHousingArrangementService housingService;
		private readonly IAsyncSimpleCache cache;

		private readonly CacheExpiry eventExpiry;
		private readonly CacheExpiry housingExpiry;
		private readonly CacheExpiry categoryExpiry;

		private readonly ILogger logger = Logger.Create("CalendarManager");

		public CalendarManager (ICalendarEventService eventService, IHousingArrangementService housingService,
			IAsyncSimpleCache cache)
		{
			this.eventService = eventService;
			this.housingService = housingService;
			this.cache = cache;

			// Each expiry pairs a cache key with a freshness window: events 30 minutes, housing 60
			// minutes, categories one day.
			eventExpiry = new CacheExpiry ("app.events", TimeSpan.FromMinutes (30));
			housingExpiry = new CacheExpiry ("app.housing", TimeSpan.FromMinutes (60));
			categoryExpiry = new CacheExpiry ("app.eventcategories", TimeSpan.FromDays (1));

			// The collections start empty, so the Any() guards in the Load*Cache methods treat
			// them as not yet loaded.
			Events = new Dictionary<int, CalendarEvent> ();
			Categories = new List<CalendarEventCategory> ();
			Housing = new List<HousingArrangement> ();
		}

		public Dictionary<int, CalendarEvent> Events { get; private set; }

		public List<CalendarEventCategory> Categories { get; private set; }

		public List<HousingArrangement> Housing { get; private set; }

		/// <summary>
		/// Nulling every LastUpdated makes the next Fetch of each kind go to its service. The cache
		/// entries themselves stay, so a following Load restores the old data.
		/// </summary>
		public void Clear ()
		{
			logger.Debug ("Clear");
			Categories.Clear ();
			Events.Clear ();
			Housing.Clear ();

			eventExpiry.LastUpdated = null;
			categoryExpiry.LastUpdated = null;
			housingExpiry.LastUpdated = null;
		}

		/// <summary>
		/// The cache is read one collection at a time in a fixed order. No service is called, so
		/// afterwards every collection still reads as expired.
		/// </summary>
		public async Task Load ()
		{
			logger.Debug ("Loading...");
			await LoadCategoriesCache ();
			await LoadEventsCache ();
			await LoadHousingCache ();
			logger.Debug ("Loading done");
		}

		/// <summary>
		/// Unlike the other Fetch methods, this one takes no force flag and first fills Categories
		/// from the cache if they are empty.
		/// </summary>
		public async Task FetchCategories ()
		{
			await LoadCategoriesCache ();
			if (!categoryExpiry.IsExpired)
				return;

			var results = await eventService.Categories ();
			// A null result leaves the categories and the timestamp untouched, so the next call
			// tries the service again.
			if (results != null) {
				categoryExpiry.LastUpdated = DateTime.Now;
				logger.Debug ("FetchCategories categories={0}", results.Count);
				Categories.Clear ();
				Categories.AddRange (results);

				await SaveCategoryChanges ();
			}
		}

		public async Task FetchEvents (bool force)
		{
			if (!force && !eventExpiry.IsExpired)
				return;

			logger.Debug ("FetchEvents ...");
			var results = await eventService.All ();
			if (results != null) {
				eventExpiry.LastUpdated = DateTime.Now;
				logger.Debug ("FetchEvents events={0}", results.Count);
				Events.Clear ();
				// A duplicate id in the results makes Add throw. Events is then left cleared and
				// partly filled, with the timestamp already set and nothing saved.
				foreach (var result in results) {
					Events.Add (result.id, result);
				}

				await SaveEventChanges ();
			}
		}

		/// <summary>
		/// For each child, recurring arrangements are turned into entries with ToHousing. Weeks are
		/// expanded into one entry per day, or into one placeholder entry for a week with no days.
		/// </summary>
		public async Task FetchHousing (List<User> children, bool force)
		{
			if (!force && !housingExpiry.IsExpired)
				return;

			var arrangements = new List<HousingArrangement> ();
			// Set by any non-null recurring response, even an empty one. Example: if recurring
			// returns an empty list and weeks returns null, Housing is still cleared and stamped.
			// If recurring returns null and weeks yields nothing, nothing changes.
			var fetched = false;
			foreach (var child in children) {
				
				logger.Debug ("FetchHousing... ");
				var recurring = await housingService.GetRecurring (child.id);
				if (recurring != null) {
					fetched = true;
					logger.Debug ("FetchHousing childid={0} recurring={1}", child.id, recurring.Count);
					var housingRecurring = recurring.Select (x => x.ToHousing ());

					if (housingRecurring.Any ()) {
						arrangements.AddRange (housingRecurring);
					}
				}


				var weeks = await housingService.GetWeeks (child.id);
				if (weeks != null && weeks.Any ()) {
					logger.Debug ("FetchHousing childid={0} weeks={1}", child.id, weeks.Count);
					// This uses the week overload, which returns an empty list when the week's
					// dates fail to parse or its days are null.
					var housingWeeks = weeks.SelectMany (x => ConvertToHousingArrangement (x, child));

					if (housingWeeks.Any ()) {
						arrangements.AddRange (housingWeeks);
					}
				}
			}

			// An empty children list skips the loop, so neither condition holds and Housing keeps
			// its current data.
			if (arrangements.Any () || fetched) {
				housingExpiry.LastUpdated = DateTime.Now;
				Housing.Clear ();
				Housing.AddRange (arrangements);

				await SaveHousingChanges ();
			}
		}

		public async Task<CalendarEvent> AddEvent (CalendarEvent model)
		{
			// A blank description falls back to the title before the model is sent.
			if (string.IsNullOrWhiteSpace (model.description))
				model.description = model.title;

			// A missing author becomes a bare User that carries only the current user's id.
			if (model.author == null) {
				model.author = new User { id = AppContext.Current.User.UserID };
			}
			// The event the service returns, not the model passed in, is inserted by its id and
			// cached. On failure null is returned and nothing local changes.
			CalendarEvent result = await eventService.Add (model);
			if (result != null) {
				await SaveEventChanges (result);
			}
			return result;
		}

		public async Task<CalendarEvent> UpdateEvent (CalendarEvent model)
		{
			if (string.IsNullOrWhiteSpace (model.description))
				model.description = model.title;

			// Unlike AddEvent, the author is not filled in here.
			var result = await eventService.Update (model);
			if (result != null) {
				await SaveEventChanges (result);
			}
			return result;
		}

		public async Task DeleteEvent (int eventID)
		{
			var deleteService = await eventService.Remove (eventID);
			// The && short-circuits, so the local entry is removed only after the service reports
			// success. The cache is rewritten either way.
			var deleteLocal = deleteService && Events.Remove (eventID);
			logger.Debug ("#DeleteEvent Delete event #{0} - Service: {1}; Local: {2}",
				eventID, deleteService ? "Success" : "Failed", deleteLocal ? "Success" : "Failed");

			await SaveEventChanges ();
		}

		/// <summary>
		/// Routes each item by its ids and status. An existing day (both WeekID and DayID above 0)
		/// is removed or updated. A known week with status Add gets a new day. Every other item
		/// resolves or creates its week through GetWeek, then gets a new day.
		/// </summary>
		public async Task SaveChangedCustomWeekDays (List<HousingArrangement> list)
		{
			if (list == null || list.None ())
				return;

			HousingArrangement newDayArrangement;
			HousingArrangement updatedDayArrangement;
			HousingArrangement deletedDayArrangement;

			int weekID;

			foreach (var data in list) {
				// A null WeekID or DayID compares false here. Example: WeekID 4 with no DayID and
				// status Update skips both of the first branches and lands in the GetWeek branch.
				if (data.WeekID > 0 && data.DayID > 0) {
					if (data.StatusWeekDay == HousingStatus.Remove) {
						deletedDayArrangement = await DeleteDay (data);
						if (deletedDayArrangement != null) {
							// This removes the exact local object that DeleteDay found.
							Housing.Remove (deletedDayArrangement);
						}

						// After deleting a single week arrangement, remove the week id as well
						var noRecordsWithSameWeek = Housing.None (x => x.WeekID == data.WeekID);
						// If DeleteDay failed, the local entry still carries the WeekID, so the
						// week is kept. The result of DeleteWeek is not checked.
						if (noRecordsWithSameWeek) {
							await housingService.DeleteWeek (data.Child.id, data.WeekID.Value);
						}
					} else if (data.StatusWeekDay == HousingStatus.Update) {
						updatedDayArrangement = await UpdateDay (data);

						if (updatedDayArrangement != null) {
							// SingleOrDefault throws if more than one local entry has the same
							// week and day ids. If none matches, the updated day is not added
							// locally.
							HousingArrangement oldDayArrangement = Housing.SingleOrDefault (x => x.WeekID == data.WeekID && x.DayID == data.DayID);
							if (oldDayArrangement != null) {
								Housing.Remove (oldDayArrangement);
								Housing.Add (updatedDayArrangement);
							}
						}
					}
				} else if (data.WeekID > 0 && data.StatusWeekDay == HousingStatus.Add) {
					newDayArrangement = await CreateDay (data);
					if (newDayArrangement != null) {
						Housing.Add (newDayArrangement);
					}
				} else {
					// GetWeek returns 0 when no week could be found or created, and the item is
					// then skipped. On success the caller's object gets the new WeekID.
					weekID = await GetWeek (data);
					if (weekID > 0) {
						data.WeekID = weekID;
						newDayArrangement = await CreateDay (data);
						if (newDayArrangement != null) {
							Housing.Add (newDayArrangement);
						}
					}
				}
			}

			// The cache is written once after all items, even when every service call failed.
			await SaveHousingChanges ();
		}

		private async Task<int> GetWeek (HousingArrangement data)
		{
			// find week id
			var existingWeek = Housing.FirstOrDefault (x => x.Child.id == data.Child.id && x.StartWeek.Date == data.StartWeek);
			// A matching entry without a WeekID leads to creating a new week.
			if (existingWeek != null && existingWeek.WeekID.HasValue) {
				return existingWeek.WeekID.Value;
			} else {
				// create week
				var week = await CreateWeek (data);
				if (week != null) {
					// This placeholder lets later items for the same child and start week reuse
					// the new week instead of creating another.
					Housing.Add (new HousingArrangement {
						Child = data.Child,
						WeekID = week.id,
						StartWeek = data.StartWeek,
						EndWeek = data.EndWeek
					});
					return week.id;
				}
			}

			return 0;
		}

		private async Task<ArrangementWeek> CreateWeek (HousingArrangement data)
		{
			var startWeek = data.StartWeek.Date;
			// The week runs from midnight of StartWeek to one minute before midnight seven days
			// later, so a Monday start ends at 23:59 the following Sunday. data.EndWeek is only
			// logged on failure.
			var endWeek = startWeek.AddDays (7).AddMinutes (-1);
			var newWeek = new ArrangementWeek { start_at = startWeek.ToString ("R"), end_at = endWeek.ToString ("R") };
			var week = await housingService.CreateWeek (data.Child.id, newWeek);
			if (week != null) {
				logger.Debug ("#CreateWeek {0} {1} {2}", week.id, week.start_at, week.end_at);
				return week;
			} else {
				logger.Debug ("#CreateWeek {0} {1} FAILED!", data.StartWeek, data.EndWeek);
			}

			return null;
		}

		private async Task<HousingArrangement> DeleteDay (HousingArrangement data)
		{
			// The caller guarantees that both ids are present, because the .Value calls throw
			// otherwise.
			var deleted = await housingService.DeleteDay (data.WeekID.Value, data.DayID.Value);
			logger.Debug ("#DeleteDay {0} {1} {2}", data.WeekID, data.DayID, !deleted ? "FAILED!" : "");
			if (!deleted)
				return null;
			
			// The local copy is returned, not service data, so the caller can remove that object.
			// It is null when there is no local copy, and SingleOrDefault throws on duplicates.
			return Housing.SingleOrDefault (x => x.WeekID == data.WeekID && x.DayID == data.DayID);
		}

		private async Task<HousingArrangement> CreateDay (HousingArrangement data)
		{
			// Without an Adult, nothing is sent and null is returned.
			if (data.Adult == null)
				return null;

			// DayOfWeek is sent as its number, Sunday 0 through Saturday 6. data.WeekID must
			// already be set.
			var newDay = new ArrangementDay { day = Convert.ToInt32 (data.Day), parent = data.Adult };
			var result = await housingService.CreateDay (data.WeekID.Value, newDay);
			if (result != null) {
				logger.Debug ("#CreateDay {0} {1}", result.id, result.day);
				// The caller's week bounds are reused, so HousingDate becomes StartWeek plus the
				// day number, for example day 3 gives StartWeek plus three days.
				return ConvertToHousingArrangement (result, data.Child, data.StartWeek, data.EndWeek, data.WeekID.Value);
			} else {
				logger.Debug ("#CreateDay {0} {1} FAILED!", data.WeekID, data.Day);
			}

			return null;
		}

		private async Task<HousingArrangement> UpdateDay (HousingArrangement data)
		{
			// Unlike CreateDay, there is no Adult check here, and DayID must have a value.
			var updatedDay = new ArrangementDay { id = data.DayID.Value, day = Convert.ToInt32 (data.Day), parent = data.Adult };
			var result = await housingService.UpdateDay (data.WeekID.Value, updatedDay);
			if (result != null) {
				logger.Debug ("#UpdateDay {0} {1}", result.id, result.day);
				return ConvertToHousingArrangement (result, data.Child, data.StartWeek, data.EndWeek, data.WeekID.Value);
			}

			return null;
		}

		#region Cache Methods

		private async Task LoadEventsCache ()
		{
			// Data already in memory is never overwritten by the cache.
			if (Events.Any ())
				return;

			try {
				var data = await cache.GetAsync<Dictionary<int, CalendarEvent>> (eventExpiry.Key);
				if (data == null)
					return;

				foreach (var item in data) {
					Events.Add (item.Key, item.Value);
				}

			} catch (Exception ex) {
				// Any exception from the cache read is logged and swallowed, leaving the
				// collection as it was.
				logger.Error ("{0} {1}", ex.Message, ex.StackTrace);
			}

		}

		private async Task LoadCategoriesCache ()
		{
			if (Categories.Any ())
				return;

			try {
				var data = await cache.GetAsync<List<CalendarEventCategory>> (categoryExpiry.Key);
				if (data == null)
					return;

				Categories.AddRange (data);

			} catch (Exception ex) {
				logger.Error ("{0} {1}", ex.Message, ex.StackTrace);
			}
		}

		private async Task LoadHousingCache ()
		{
			if (Housing.Any ())
				return;
			
			try {
				var data = await cache.GetAsync<List<HousingArrangement>> (housingExpiry.Key);
				if (data == null)
					return;
				
				Housing.AddRange (data);
			} catch (Exception ex) {
				logger.Error ("{0} {1}", ex.Message, ex.StackTrace);
			}
		}

		private async Task SaveEventChanges (CalendarEvent data)
		{
			CalendarEvent changed;
			// Inserts or replaces by id, then rewrites the whole dictionary.
			if (Events.TryGetValue (data.id, out changed)) {
				Events [data.id] = data;
			} else {
				Events.Add (data.id, data);
			}

			await SaveEventChanges ();
		}

		private async Task SaveEventChanges ()
		{
			logger.Debug ("SaveEventChanges {0}", Events.Count);
			// Only the collection is stored. The expiry timestamp is not stored, so it is lost
			// when the process ends.
			await cache.SetAsync (eventExpiry.Key, Events);
		}

		private async Task SaveCategoryChanges ()
		{
			logger.Debug ("SaveCategoryChanges {0}", Categories.Count);
			await cache.SetAsync (categoryExpiry.Key, Categories);
		}

		private async Task SaveHousingChanges (HousingArrangement data)
		{
			// RecurringID is nullable, and null == null holds. A result without a RecurringID
			// therefore replaces the first entry that also lacks one, such as a week or day entry.
			var index = Housing.FindIndex (x => x.RecurringID == data.RecurringID);
			if (index >= 0) {
				Housing [index] = data;
			} else {
				Housing.Add (data);
			}

			await SaveHousingChanges ();
		}

		private async Task SaveHousingChanges ()
		{
			logger.Debug ("SaveHousingChanges {0}", Housing.Count);
			await cache.SetAsync (housingExpiry.Key, Housing);
		}

		#endregion

		#region Convert Service Models

		private static List<HousingArrangement> ConvertToHousingArrangement (ArrangementWeek arrangementWeek, User child)
		{
			DateTime startWeek;
			DateTime endWeek;

			var list = new List<HousingArrangement> ();
			// Returns an empty list when the week or its days are null, or when either date fails
			// to parse.
			if (arrangementWeek != null && arrangementWeek.days != null && DateTime.TryParse (arrangementWeek.start_at, out startWeek) && DateTime.TryParse (arrangementWeek.end_at, out endWeek)) {
				if (arrangementWeek.days.Length > 0) {
					var items = arrangementWeek.days.Select (day => ConvertToHousingArrangement (day, child, startWeek, endWeek, arrangementWeek.id));
					list.AddRange (items);
				} else {
					// A week with no days becomes one entry that holds only the child, the week id
					// and the bounds, so GetWeek can still find the week.
					list.Add (new HousingArrangement {
						Child = child,
						WeekID = arrangementWeek.id,
						StartWeek = startWeek,
						EndWeek = endWeek
					});
				}
			}

			return list;
		}

		/// <summary>
		/// No week id or dates are set, and the key is built with no start week.
		/// </summary>
		private static HousingArrangement ConvertToHousingArrangement (ArrangementDay arrangementDay, User child)
		{
			return new HousingArrangement {
				Adult = arrangementDay.parent,
				Child = child,
				DayID = arrangementDay.id,
				Day = (DayOfWeek)Enum.Parse (typeof (DayOfWeek), arrangementDay.day.ToString ()),
				Key = GenerateHousingKey (arrangementDay.parent.id, child.id, null, arrangementDay.day)
			};
		}

		private static HousingArrangement ConvertToHousingArrangement (ArrangementDay arrangementDay, User child, DateTime startWeek, DateTime endWeek, int weekID)
		{
			return new HousingArrangement {
				Adult = arrangementDay.parent,
				Child = child,
				DayID = arrangementDay.id,
				Day = (DayOfWeek)Enum.Parse (typeof (DayOfWeek), arrangementDay.day.ToString ()),
				WeekID = weekID,
				HousingDate = startWeek.AddDays (arrangementDay.day),
				StartWeek = startWeek,
				EndWeek = endWeek,
				Key = GenerateHousingKey (arrangementDay.parent.id, child.id, startWeek, arrangementDay.day)
			};
		}

		/// <summary>
		/// Example: adult 5, child 9, no start week and day 2 give "5-9_00010101_2", because a
		/// missing start week is formatted from DateTime.MinValue.
		/// </summary>
		private static string GenerateHousingKey (int adultID, int childID, DateTime? startWeek, int day)
		{
			var pair = string.Format ("{0}-{1}", adultID, childID);
			var startWeekVal = startWeek.HasValue ? startWeek.Value : DateTime.MinValue;
			return string.Format ("{0}_{1}_{2}", pair, startWeekVal.ToString ("yyyyMMdd"), day);
		}

		#endregion

		/// <summary>
		/// A null string throws on ToLower. The substring checks run in order, so "Every weekday"
		/// gives EveryWeek before "day" is tested, and text with no match gives Never.
		/// </summary>
		public static CalendarEventRecurring ParseCalendarEventRecurring (string recurring)
		{
			recurring = recurring.ToLower ();

			if (recurring.IndexOf ("month") >= 0)
				return CalendarEventRecurring.EveryMonth;

			if (recurring.IndexOf ("fortnight") >= 0)
				return CalendarEventRecurring.Fortnightly;

			if (recurring.IndexOf ("week") >= 0)
				return CalendarEventRecurring.EveryWeek;

			if (recurring.IndexOf ("day") >= 0)
				return CalendarEventRecurring.EveryDay;

			return CalendarEventRecurring.Never;
		}

		public async Task<HousingArrangement> AddHousingRecurring (HousingArrangement model)
		{
			// A missing HousingEndDate falls back to the start date, and a missing
			// RecurringEndDate is sent as null.
			var data = new HousingRecurring {
				parent = model.Adult,
				child = model.Child,
				start_date = model.HousingDate.ToString ("R"),
				end_date = model.HousingEndDate.HasValue ? model.HousingEndDate.Value.ToString ("R") : model.HousingDate.ToString ("R"),
				recurring_type = (int)model.Recurring,
				recurring_end_date = model.RecurringEndDate.HasValue ? model.RecurringEndDate.Value.ToString ("R") : null
			};

			var result = await housingService.CreateRecurring (model.Child.id, data);
			if (result != null) {
				var housing = result.ToHousing ();
				// The converted result is inserted or replaced locally by RecurringID and cached.
				// Null means the service call failed and nothing local changed.
				await SaveHousingChanges (housing);
				return housing;
			}

			return null;
		}

		public async Task<HousingArrangement> UpdateHousingRecurring (HousingArrangement model)
		{
			// The body sends id 0 when there is no RecurringID and omits parent and child. The
			// child id goes only in the call.
			var data = new HousingRecurring {
				id = model.RecurringID.HasValue ? model.RecurringID.Value : 0,
				start_date = model.HousingDate.ToString ("R"),
				end_date = model.HousingEndDate.HasValue ? model.HousingEndDate.Value.ToString ("R") : model.HousingDate.ToString ("R"),
				recurring_type = (int)model.Recurring,
				recurring_end_date = model.RecurringEndDate.HasValue ? model.RecurringEndDate.Value.ToString ("R") : null
			};

			var result = await housingService.UpdateRecurring (model.Child.id, data);
			if (result != null) {
				var housing = result.ToHousing ();
				await SaveHousingChanges (housing);
				return housing;
			}

			return null;
		}

		public async Task DeleteHousingRecurring (int childID, int recurringID)
		{
			var deleted = await housingService.DeleteRecurring (childID, recurringID);
			logger.Debug ("#DeleteHousingRecurring Delete housing #{0} - {1}",
				recurringID, deleted ? "Success" : "Failed");

			// Only the first entry with this RecurringID is removed, only after the service
			// succeeds, and the cache is rewritten either way.
			var index = Housing.FindIndex (x => x.RecurringID.HasValue && x.RecurringID.Value == recurringID);
			if (deleted && index >= 0)
				Housing.RemoveAt (index);

			await SaveHousingChanges ();
		}
	}
}
