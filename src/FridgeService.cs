/*
 * Wraps the fridge endpoints for the logged-in user: list items, list available magnets, and add a
 * picture, a note or a magnet. The paths include AppContext.Current.User.UserID, so a user must be
 * set before any call except Magnets. Flurl failures go to HandleAPIError, after which the list
 * calls return null and the add calls return false.
 */
using System;
using System.Threading.Tasks;
using Flurl.Http;
using Flurl;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace MimeTro.Core
{

    public class FridgeService : BaseService, IFridgeService
    {
        readonly ILogger logger;

        public FridgeService()
        {
            logger = Logger.Create(GetType().Name);
        }

        public async Task<bool> AddPicture(byte[] image, string text)
        {
            try{
                // Only the URL string of the Flurl request is used; UploadImage adds the token
                // header itself.
                var endpoint = Api.UrlWithToken("fridge/{0}/picture/add", AppContext.Current.User.UserID);
                var response = await UploadImage (endpoint.Url, image, text);
    
                // HttpClient doesn't throw on error statuses, so a rejected upload returns false
                // without any alert.
                return response.IsSuccessStatusCode;
            }
            catch (FlurlHttpException ex) {
                await HandleAPIError(logger, ex);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException) {
                logger.Error("{0} {1}", ex.Message, ex.StackTrace);
            }
            return false;
        }

        public async Task<bool> AddNote(string text)
		{
			try
			{
                var endpoint = Api.UrlWithToken("fridge/{0}/note/add", AppContext.Current.User.UserID);
                // The body is posted as JSON with a single "text" field.
                var response = await endpoint.PostJsonAsync(new { text = text});
				return response.IsSuccessStatusCode;
			}
			catch (FlurlHttpException ex)
			{
				await HandleAPIError(logger, ex);
			}
			return false;
        }

        public async Task<bool> AddMagnet (int magnetid)
		{
			try
			{
                var endpoint = Api.UrlWithToken("fridge/{0}/magnet/add", AppContext.Current.User.UserID);
                // The magnet is sent under the key "id".
                var response = await endpoint.PostJsonAsync(new {id = magnetid});
				return response.IsSuccessStatusCode;
			}
			catch (FlurlHttpException ex)
			{
				await HandleAPIError(logger, ex);
			}
			return false;
		}

        public async Task<List<FridgeItem>> All()
		{
			try
			{
                var endpoint = Api.UrlWithToken("fridge/{0}", AppContext.Current.User.UserID);
				return await (await endpoint.GetAsync()).DeserializeJson<List<FridgeItem>>();
			}
			catch (FlurlHttpException ex)
			{
				await HandleAPIError(logger, ex);
			}
			return null;
		}

		public async Task<List<MagnetItem>> Magnets()
		{
			try
			{
				// This path has no user id, unlike the other fridge paths.
				return await (await Api.UrlWithToken("fridge/magnets").GetAsync()).DeserializeJson<List<MagnetItem>>();
			}
			catch (FlurlHttpException ex)
			{
				await HandleAPIError(logger, ex);
			}
			return null;
		}
	}

}
