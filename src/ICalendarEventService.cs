/*
 * Extends the generic calendar event service with a call that lists event categories and one that
 * adds an event and returns a CalendarEvent.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MimeTro.Core {
	public interface ICalendarEventService : IService<CalendarEvent> {
		Task<List<CalendarEventCategory>> Categories();
		Task<CalendarEvent> Add(CalendarEvent model);
	}
}
