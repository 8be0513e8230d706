/*
 * Wraps the backend's member endpoints: family members, mobsters, children with their status,
 * wishes and favourites, and uploads of avatars and favourite pictures. Each method builds a
 * tokened URL from a path template, sends one request and reads the JSON reply into the model
 * type, or reports success as a bool. A FlurlHttpException is passed to HandleAPIError and turns
 * into null or false, except that AddChild keeps a bad request away from it. Image uploads go
 * through the base's UploadImage and check the status themselves.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Flurl.Http;
using Flurl;

namespace MimeTro.Core
{
    public class MemberService : BaseService, IMemberService
    {
        readonly ILogger logger;

        public MemberService()
        {
            logger = Logger.Create(GetType().Name);
        }

        public async Task<List<User>> All()
        {
            try
            {
                // The first await sends the GET, the second parses the body into a list of User.
                return await (await Api.UrlWithToken("members/").GetAsync()).DeserializeJson<List<User>>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<User> Get(int id)
        {
            try
            {
                return await (await Api.UrlWithToken("members/{0}", id).GetAsync()).DeserializeJson<User>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<User> Update(User model)
        {
            try
            {
                // A null model returns null at once, before any request and without logging.
                if (model == null)
                    return null;

                // null fields leave the stored values as they are
                var body = new
                {
                    id = model.id,
                    first_name = model.first_name,
                    last_name = model.last_name,
                    username = model.username,
                    password = model.password,
                    email = model.email,
                    phone = model.phone,
                    mobile = model.mobile,
                    address = model.address,
                    birth_date = model.birth_date,
                    role = model.role,
                    status = model.status,
                    profile = model.profile
                };

                // The member is picked by model.id in the URL, and the same id also goes in the
                // body.
                return await (await Api.UrlWithToken("members/{0}/update", model.id).PostJsonAsync(body)).DeserializeJson<User>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<bool> Remove(int id)
        {
            try
            {
                var response = await Api.UrlWithToken("members/{0}/remove", id).DeleteAsync();
                // Success is judged by the status alone; the reply body is not read.
                return response.IsSuccessStatusCode;
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return false;
        }

        public async Task<bool> Invite(string email)
        {
            try
            {
                // The email is the only field sent; nothing here checks the address.
                var response = await Api.UrlWithToken("members/invite").PostJsonAsync(new { email = email });
                return response.IsSuccessStatusCode;
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return false;
        }

        public async Task<bool> AddPet(string name, UserProfile profile)
        {
            try
            {
                // With no profile the body's profile is null; otherwise only favorites and
                // what_we_love are sent, not the whole profile.
                var body = new
                {
                    name = name,
                    profile = profile != null ? new { favorites = profile.favorites, what_we_love = profile.what_we_love } : null
                };
                var response = await Api.UrlWithToken("members/pet/add").PostJsonAsync(body);
                return response.IsSuccessStatusCode;
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return false;
        }

        public async Task<User> UpdateAvatar(int id, byte[] image)
        {
            try
            {
                // The tokened endpoint's Url string is handed to UploadImage together with the raw
                // bytes.
                var endpoint = Api.UrlWithToken("members/{0}/picture/add", id);
                var response = await UploadImage(endpoint.Url, image);
                // The status is checked here: a failing one is logged with the id and the status
                // code, and the method returns null.
                if (response.IsSuccessStatusCode)
                    return await response.DeserializeJson<User>();

                logger.Error("UpdateAvatar {0} {1}", id, response.StatusCode);
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<List<Mobster>> Mobsters()
        {
            try
            {
                // Mobsters come from their own endpoint and type, apart from members.
                return await (await Api.UrlWithToken("mobsters/").GetAsync()).DeserializeJson<List<Mobster>>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<User> ChangeMobster(int id)
        {
            try
            {
                // Posts with no body, so the id in the URL is all that is sent; the reply is read
                // as a User.
                return await (await Api.UrlWithToken("mobsters/{0}/change", id).PostAsync(null)).DeserializeJson<User>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<List<User>> Children()
        {
            try
            {
                // Children are listed as User records, the same type as members.
                return await (await Api.UrlWithToken("children/").GetAsync()).DeserializeJson<List<User>>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<User> AddChild(string name, string username, string password)
        {
            try
            {
                var body = new { name = name, username = username, password = password };
                return await (await Api.UrlWithToken("children/add").PostJsonAsync(body)).DeserializeJson<User>();
            }
            catch (FlurlHttpException ex)
            {
                // AddMobUserViewModel tells the person that the username is taken
                if (ex.Call.HttpStatus != System.Net.HttpStatusCode.BadRequest)
                    await HandleAPIError(logger, ex);
            }
            // A bad request still returns null, only without passing through HandleAPIError.
            return null;
        }

        public async Task<User> GetChild(int id)
        {
            try
            {
                // A child is fetched from the children path rather than members, though it reads
                // into the same User type.
                return await (await Api.UrlWithToken("children/{0}", id).GetAsync()).DeserializeJson<User>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<bool> UpdateStatus(int id, string status)
        {
            try
            {
                // The status goes as a plain string; no value is checked here.
                var response = await Api.UrlWithToken("children/{0}/status/update", id).PostJsonAsync(new { status = status });
                return response.IsSuccessStatusCode;
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return false;
        }

        public async Task<Wish> AddWish(int id, string category, string text)
        {
            try
            {
                var body = new { category = category, text = text };
                return await (await Api.UrlWithToken("children/{0}/wish/add", id).PostJsonAsync(body)).DeserializeJson<Wish>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<bool> CompleteWish(int id, int wishid)
        {
            try
            {
                // Completing a wish sends no body; the child and wish ids in the URL are enough.
                var response = await Api.UrlWithToken("children/{0}/wish/{1}/complete", id, wishid).PostAsync(null);
                return response.IsSuccessStatusCode;
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return false;
        }

        public async Task<FavouriteThing> AddFavourite(int id, string category, string text, string[] imageIDs)
        {
            try
            {
                // The imageIDs array is sent under the name pictures.
                var body = new { category = category, text = text, pictures = imageIDs };
                return await (await Api.UrlWithToken("children/{0}/favorite/add", id).PostJsonAsync(body)).DeserializeJson<FavouriteThing>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<FavouriteThingImage> UploadFavouriteImage(int id, byte[] image)
        {
            try
            {
                var endpoint = Api.UrlWithToken("children/{0}/favorite/picture/add", id);
                // Same upload path as UpdateAvatar, but a successful reply is read as the uploaded
                // picture.
                var response = await UploadImage(endpoint.Url, image);
                if (response.IsSuccessStatusCode)
                    return await response.DeserializeJson<FavouriteThingImage>();

                logger.Error("UploadFavouriteImage {0} {1}", id, response.StatusCode);
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<FavouriteThing> UpdateFavourite(int id, int favid, string text, string[] imageIDs)
        {
            try
            {
                // Only the text and pictures are sent; the category given at creation is not.
                var body = new { text = text, pictures = imageIDs };
                return await (await Api.UrlWithToken("children/{0}/favorite/{1}/update", id, favid).PostJsonAsync(body)).DeserializeJson<FavouriteThing>();
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<bool> RemoveFavourite(int id, int favid)
        {
            try
            {
                // Removal uses DELETE and reports only whether the status was a success.
                var response = await Api.UrlWithToken("children/{0}/favorite/{1}/remove", id, favid).DeleteAsync();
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
