/*
 * Wraps the backend's housing arrangement endpoints: weeks and recurring arrangements per child,
 * and days per week. Each method builds a tokened URL from a path template and ids, sends one
 * request and reads the JSON reply into the model type. A FlurlHttpException goes to
 * HandleAPIError and gives null, or false for deletes; other exceptions reach the caller. Create
 * and update calls send only a chosen set of fields, never the whole model.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Flurl.Http;
using Flurl;

namespace MimeTro.Core
{
    public class HousingArrangementService : BaseService, IHousingArrangementService
    {
        /// <summary>
        /// Tagged with the class name, so its lines read [HousingArrangementService].
        /// </summary>
        readonly ILogger logger;

        public HousingArrangementService()
        {
            logger = Logger.Create(GetType().Name);
        }

        public async Task<List<ArrangementWeek>> GetWeeks(int childid)
        {
            try
            {
                // The inner await sends the GET and the outer one reads the reply body into the
                // list.
                return await (await Api.UrlWithToken("housing/{0}/weeks", childid).GetAsync()).DeserializeJson<List<ArrangementWeek>>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            // After a handled HTTP error the caller gets null, not an empty list.
            return null;
        }

        public async Task<ArrangementWeek> CreateWeek(int childid, ArrangementWeek model)
        {
            try
            {
                // Only the start and end go in the body; the child is named in the URL.
                var body = new { start_at = model.start_at, end_at = model.end_at };
                return await (await Api.UrlWithToken("housing/{0}/week/add", childid).PostJsonAsync(body)).DeserializeJson<ArrangementWeek>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<ArrangementWeek> UpdateWeek(int childid, ArrangementWeek model)
        {
            try
            {
                // Sends the same two fields as CreateWeek, so start and end are all an update of a
                // week can change here.
                var body = new { start_at = model.start_at, end_at = model.end_at };
                // The week's own id picks the record in the URL, so model.id must be set.
                return await (await Api.UrlWithToken("housing/{0}/week/{1}/update", childid, model.id).PostJsonAsync(body)).DeserializeJson<ArrangementWeek>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<bool> DeleteWeek(int childid, int weekid)
        {
            try
            {
                var response = await Api.UrlWithToken("housing/{0}/week/{1}/remove", childid, weekid).DeleteAsync();
                // Returns whether the status was a success; a FlurlHttpException instead ends in
                // false below.
                return response.IsSuccessStatusCode;
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return false;
        }

        public async Task<ArrangementDay> CreateDay(int weekid, ArrangementDay model)
        {
            try
            {
                // A day with no parent is sent with parent 0 rather than null.
                var body = new { day = model.day, parent = model.parent != null ? model.parent.id : 0 };
                return await (await Api.UrlWithToken("housing/week/{0}/day/add", weekid).PostJsonAsync(body)).DeserializeJson<ArrangementDay>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<ArrangementDay> UpdateDay(int weekid, ArrangementDay model)
        {
            try
            {
                var body = new { day = model.day, parent = model.parent != null ? model.parent.id : 0 };
                // Same body as CreateDay, sent to the day's own id under its week.
                return await (await Api.UrlWithToken("housing/week/{0}/day/{1}/update", weekid, model.id).PostJsonAsync(body)).DeserializeJson<ArrangementDay>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<bool> DeleteDay(int weekid, int dayid)
        {
            try
            {
                // Days are removed by week and day ids alone, without the child.
                var response = await Api.UrlWithToken("housing/week/{0}/day/{1}/remove", weekid, dayid).DeleteAsync();
                return response.IsSuccessStatusCode;
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return false;
        }

        public async Task<List<HousingRecurring>> GetRecurring(int childid)
        {
            try
            {
                return await (await Api.UrlWithToken("housing/{0}/recurring", childid).GetAsync()).DeserializeJson<List<HousingRecurring>>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<HousingRecurring> CreateRecurring(int childid, HousingRecurring model)
        {
            try
            {
                // Child falls back to the childid argument when the model has none, while a
                // missing parent becomes 0: model.child null with childid 7 sends child 7.
                var body = new
                {
                    parent = model.parent != null ? model.parent.id : 0,
                    child = model.child != null ? model.child.id : childid,
                    start_date = model.start_date,
                    end_date = model.end_date,
                    recurring_type = model.recurring_type,
                    recurring_end_date = model.recurring_end_date
                };
                return await (await Api.UrlWithToken("housing/{0}/recurring/add", childid).PostJsonAsync(body)).DeserializeJson<HousingRecurring>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<HousingRecurring> UpdateRecurring(int childid, HousingRecurring model)
        {
            try
            {
                // the stored parent and child stay as they are
                var body = new
                {
                    start_date = model.start_date,
                    end_date = model.end_date,
                    recurring_type = model.recurring_type,
                    recurring_end_date = model.recurring_end_date
                };
                return await (await Api.UrlWithToken("housing/{0}/recurring/{1}/update", childid, model.id).PostJsonAsync(body)).DeserializeJson<HousingRecurring>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<bool> DeleteRecurring(int childid, int recurringid)
        {
            try
            {
                var response = await Api.UrlWithToken("housing/{0}/recurring/{1}/remove", childid, recurringid).DeleteAsync();
                return response.IsSuccessStatusCode;
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return false;
        }
    }
}
