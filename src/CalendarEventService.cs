/*
 * Wraps the server's calendar event endpoints: list all, fetch one, list categories, add, update
 * and remove. Every call except Remove sends a token-bearing request through Api and deserializes
 * the JSON reply. On a Flurl failure those calls raise an alert through HandleAPIError and return
 * null. Add and Update post the same flattened body, in which the category and participants are
 * sent as ids only.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Flurl.Http;
using Flurl;
using System.Linq;
using System.IO;

namespace MimeTro.Core
{
	public class CalendarEventService : BaseService, ICalendarEventService
	{
		private readonly ILogger logger;

		public CalendarEventService()
		{
			logger = Logger.Create(GetType().Name);
		}

		public async Task<List<CalendarEvent>> All()
		{
			try
			{
				// Null also comes back when the server sends an empty body or "[]", not only on
				// error.
				return await (await Api.UrlWithToken("events/").GetAsync()).DeserializeJson<List<CalendarEvent>>();
			}
			catch (FlurlHttpException ex)
			{
				await HandleAPIError(logger, ex);
			}

			return null;
		}

        public async Task<CalendarEvent> Get(int id)
        {
            try
            {
                return await (await Api.UrlWithToken("events/{0}", id).GetAsync()).DeserializeJson<CalendarEvent>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }

            return null;
        }

		public async Task<CalendarEvent> Update (CalendarEvent model)
		{
			try
			{
				// A null model returns null without sending any request.
				if (model==null)
					return null;

				// Participants are sent as an int array of their ids; with no list, null is sent
				// rather than an empty array.
				int[] participates = model.participates != null ? (from row in model.participates select row.id).ToArray () : null;

				// The category is sent as its id, or 0 when none is set.
				var body = new {
					title = model.title,
					description = model.description,
					start_date = model.start_date,
					end_date = model.end_date,
					location = model.location,
					recurring = model.recurring,
					end_recurring = model.end_recurring,
					category = model.category!=null?model.category.id:0,
					participates = participates
				};

				return await (await Api.UrlWithToken("events/{0}/update", model.id).PostJsonAsync(body)).DeserializeJson<CalendarEvent>();
			}
			catch (FlurlHttpException ex)
			{
				await HandleAPIError(logger, ex);
			}

			return null;
		}

		public async Task<bool> Remove (int id)
		{
			// AllowAnyHttpStatus stops Flurl from throwing on error statuses, so a failed removal
			// shows only as false, with no alert.
			var response = await Api.UrlWithToken("events/{0}/remove", id).AllowAnyHttpStatus ().DeleteAsync();
			return response.IsSuccessStatusCode;
		}

		public async Task<List<CalendarEventCategory>> Categories()
		{
			try
			{
				return await (await Api.UrlWithToken("events/categories").GetAsync()).DeserializeJson<List<CalendarEventCategory>>();
			}
			catch (FlurlHttpException ex)
			{
				await HandleAPIError(logger, ex);
			}

			return null;
		}

		public async Task<CalendarEvent> Add(CalendarEvent model)
		{
			try
			{
				// The body is built exactly as in Update, so the server gets the same shape for
				// both calls.
				int[] participates = model.participates != null ? (from row in model.participates select row.id).ToArray () : null;

				var body = new {
					title = model.title,
					description = model.description,
					start_date = model.start_date,
					end_date = model.end_date,
					location = model.location,
					recurring = model.recurring,
					end_recurring = model.end_recurring,
                    category = model.category != null ? model.category.id : 0,
					participates = participates
				};

				return await (await Api.UrlWithToken("events/add").PostJsonAsync(body)).DeserializeJson<CalendarEvent>();
			}
			catch (FlurlHttpException ex)
			{
				await HandleAPIError(logger, ex);
			}

			return null;
		}
	}
}
