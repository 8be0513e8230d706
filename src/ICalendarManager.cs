/*
 * Keeps events keyed by integer id, event categories and housing arrangements. Fetch methods take
 * an optional force flag and housing is fetched for a list of children. Async calls add, update
 * and delete events and recurring housing, or save custom week days.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MimeTro.Core {
	public interface ICalendarManager {
		Dictionary<int, CalendarEvent> Events { get; }
		List<CalendarEventCategory> Categories { get; }
		List<HousingArrangement> Housing { get; }
		void Clear();
		Task Load();
		Task FetchEvents(bool force = false);
		Task FetchCategories ();
		Task FetchHousing (List<User> children, bool force = false);
		Task<CalendarEvent> AddEvent(CalendarEvent model);
		Task<CalendarEvent> UpdateEvent(CalendarEvent model);
		Task DeleteEvent(int eventID);
		Task SaveChangedCustomWeekDays (List<HousingArrangement> list);
		Task<HousingArrangement> AddHousingRecurring(HousingArrangement model);
		Task<HousingArrangement> UpdateHousingRecurring(HousingArrangement model);
		Task DeleteHousingRecurring (int childID, int recurringID);
	}
}
