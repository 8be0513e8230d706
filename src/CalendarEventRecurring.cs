/*
 * Lists the calendar event recurrence choices, numbered zero to four, starting from Never.
 */
namespace MimeTro.Core {
	public enum CalendarEventRecurring {
		Never = 0,
		EveryDay = 1,
		EveryWeek = 2,
		Fortnightly = 3,
		EveryMonth = 4,
	}
}
