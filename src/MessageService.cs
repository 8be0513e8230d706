using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flurl.Http;
using Flurl;

namespace MimeTro.Core
{
    /// <summary>
    /// Every call catches FlurlHttpException, passes it to HandleAPIError, and returns null or
    /// false. Callers check for null or false and do not need their own try/catch.
    /// </summary>
    public class MessageService : BaseService, IMessageService
    {
        readonly ILogger logger;

        public MessageService()
        {
            logger = Logger.Create(GetType().Name);
        }

        public async Task<List<Topic>> All()
        {
            try
            {
                return await (await Api.UrlWithToken("topics/").GetAsync()).DeserializeJson<List<Topic>>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<Topic> Get(int id)
        {
            try
            {
                return await (await Api.UrlWithToken("topics/{0}", id).GetAsync()).DeserializeJson<Topic>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<Topic> Update(Topic model)
        {
            if (model == null)
                return null;

            // The server takes participant ids rather than objects. A null list is sent as null,
            // not as an empty array.
            int[] participates = model.participates != null ? (from row in model.participates select row.id).ToArray() : null;
            // After a successful update the topic is read again, so the caller gets server state.
            // The result is null if either request fails.
            if (await Update(model.id, model.subject, participates))
                return await Get(model.id);

            return null;
        }

        public async Task<bool> Remove(int id)
        {
            try
            {
                var response = await Api.UrlWithToken("topics/{0}/remove", id).DeleteAsync();
                // Callers cannot tell a non-success status from a caught error; both give false.
                return response.IsSuccessStatusCode;
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return false;
        }

        public async Task<Topic> Add(string subject, string message, int[] participates)
        {
            try
            {
                var body = new { subject = subject, message = message, participates = participates };
                return await (await Api.UrlWithToken("topics/add").PostJsonAsync(body)).DeserializeJson<Topic>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<bool> Update(int id, string subject, int[] participates)
        {
            try
            {
                var body = new { subject = subject, participates = participates };
                var response = await Api.UrlWithToken("topics/{0}/update", id).PostJsonAsync(body);
                return response.IsSuccessStatusCode;
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return false;
        }

        public async Task<Topic> GetMessages(int id)
        {
            try
            {
                return await (await Api.UrlWithToken("topics/{0}/messages", id).GetAsync()).DeserializeJson<Topic>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<Message> Add(int id, string text, byte[] image)
        {
            try
            {
                // With an image, the text travels with the upload to the picture endpoint. A
                // non-success status is logged and yields null.
                if (image != null)
                {
                    var endpoint = Api.UrlWithToken("topics/{0}/picture/add", id);
                    var response = await UploadImage(endpoint.Url, image, text);
                    if (response.IsSuccessStatusCode)
                        return await response.DeserializeJson<Message>();

                    logger.Error("Add picture {0} {1}", id, response.StatusCode);
                    return null;
                }

                return await (await Api.UrlWithToken("topics/{0}/message/add", id).PostJsonAsync(new { text = text })).DeserializeJson<Message>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }
    }
}
