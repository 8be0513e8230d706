using System;
using System.Net;
using System.Threading.Tasks;
using Flurl.Http;
using Flurl;
using Newtonsoft.Json;

namespace MimeTro.Core
{
    public class SecurityService : BaseService, ISecurityService
    {
        readonly ILogger logger;

        public SecurityService()
        {
            logger = Logger.Create(GetType().Name);
        }

        public async Task Login(string username, string password, Action<Exception, User> callback)
        {
            try
            {
                var response = await Api.Url("security/login").PostJsonAsync(new { username = username, password = password });
                var user = await response.DeserializeJson<User>();
                callback(user != null ? null : new Exception(string.Empty), user);
            }
            catch (FlurlHttpException ex)
            {
                logger.Error("Login {0}", ex.Message);
                var message = "MimeTro is unable to connect to the server at this time.";
                if (ex.Call.Response != null)
                {
                    try
                    {
                        var error = JsonConvert.DeserializeAnonymousType(await ex.GetResponseStringAsync(), new { message = "" });
                        message = error != null ? error.message : null;
                    }
                    catch (Exception)
                    {
                        message = null;
                    }
                }
                callback(new Exception(message ?? string.Empty), null);
            }
            catch (Exception ex)
            {
                logger.Error("Login {0} {1}", ex.Message, ex.StackTrace);
                callback(ex, null);
            }
        }

        public async Task<bool> CheckToken()
        {
            try
            {
                var response = await Api.UrlWithToken("security/check").AllowAnyHttpStatus().GetAsync();
                return response.IsSuccessStatusCode;
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return false;
        }

        public async Task<User> Register(string firstName, string lastName, string email, string password, string role)
        {
            try
            {
                var body = new { first_name = firstName, last_name = lastName, email = email, password = password, role = role };
                return await (await Api.Url("security/register").PostJsonAsync(body)).DeserializeJson<User>();
            }
            catch (FlurlHttpException ex)
            {
                // AppContext.Register tells the person that the email is already signed up
                if (ex.Call.HttpStatus == HttpStatusCode.BadRequest && (await ex.GetResponseStringAsync() ?? "").Contains("email address is already in use"))
                    throw;

                await HandleAPIError(logger, ex);
            }
            return null;
        }

        public async Task<bool> ResetPassword(string email)
        {
            try
            {
                var response = await Api.Url("security/reset").AllowAnyHttpStatus().PostJsonAsync(new { email = email });
                return response.IsSuccessStatusCode;
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return false;
        }

        public async Task<bool> Logout()
        {
            try
            {
                var response = await Api.UrlWithToken("security/logout").AllowAnyHttpStatus().PostAsync(null);
                return response.IsSuccessStatusCode;
            }
            catch (FlurlHttpException ex)
            {
                await HandleAPIError(logger, ex);
            }
            return false;
        }

        public async Task<bool> RegisterDevice(string uid, string platform)
        {
            try
            {
                var response = await Api.UrlWithToken("security/device/add").PostJsonAsync(new { uid = uid, platform = platform });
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
