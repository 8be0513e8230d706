/*
 * Declares housing recurrence options, numbered differently from CalendarEventRecurring, and a
 * none, add, remove or update change status.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MimeTro.Core.Helpers;

namespace MimeTro.Core {
	public enum HousingRecurringType {
		Never = 0,
		EveryDay = 1,
		EveryWeek = 7,
		Fortnightly = 14,
		EveryMonth = 32,
	}

	public enum HousingStatus {
		None,
		Add,
		Remove,
		Update,
	}
}
