/*
 * Builds request URLs for the server's "api/" and "content/" paths from one configured base
 * address. It attaches the current user's token as a "Token" header and turns HTTP responses into
 * typed objects from JSON. Configure must run before any other member, because each URL starts
 * from BaseUri. Services chain these calls: they send a token-bearing request, then
 * DeserializeJson reads the reply.
 */
using System;
using Flurl.Http;
using Flurl;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Text;

namespace MimeTro.Core
{
    public static class Api
    {
        public static Uri BaseUri { get; private set; }

        public static void Configure(string scheme, string host, int portNumber = 80)
        {
            // For a bare host, UriBuilder's Uri has an AbsoluteUri ending in "/", so Url and
            // ContentUrl can append path text without adding a separator.
            BaseUri = new UriBuilder(scheme, host, portNumber).Uri;
        }

        public static Url Url(string segment)
        {
            // A segment of "events/" becomes "<base>/api/events/". The string converts implicitly
            // to a Flurl Url.
            return String.Format("{0}api/{1}", BaseUri.AbsoluteUri, segment);
        }

        public static IFlurlRequest UrlWithToken(string segment)
        {
            return Url(segment).WithUserToken();
        }

        public static IFlurlRequest UrlWithToken(string segmentFormat, params object[] args)
        {
            // segmentFormat is a composite format string, so "events/{0}" with 5 gives "events/5".
            return UrlWithToken (String.Format (segmentFormat, args));
        }

        public static IFlurlRequest WithUserToken(this Url url)
        {
            // The token is read when the request is built, so a token set later affects only
            // requests built after that.
            return url.WithHeader("Token", AppContext.Current.Token);
        }

        public static string ContentUrl(string segment)
        {
            // An empty or blank segment gives null rather than a URL to the bare content path.
            if (string.IsNullOrWhiteSpace(segment))
                return null;

            return (BaseUri.AbsoluteUri).AppendPathSegments ("content", segment);
        }

        public static async Task<T> DeserializeJson<T>(this HttpResponseMessage response)
        {
            try
            {
                Logger.Debug("Api", "DeserializeJson {0} \t\t {1}", response.RequestMessage.Method, response.RequestMessage.RequestUri);

                var json = await response.Content.ReadAsStringAsync();

                // An empty body or a bare "[]" counts as no data, so a list result comes back as
                // default(T), which is null, rather than as an empty list.
                if (!string.IsNullOrEmpty(json) && json != "[]")
                {
                    Logger.Debug("Api", "DeserializeJson BYTES:{0} \t JSON:{1}", 
                        System.Text.Encoding.UTF8.GetByteCount(json), 
                        json);
                    return JsonConvert.DeserializeObject<T>(json);
                }
            }
            catch(Exception ex)
            {
                // Any failure, including malformed JSON, is only logged, so callers get default(T)
                // and cannot tell an error from an empty reply.
                Logger.Debug ("Api", "DeserializeJson {0}:{1}", ex.Message, ex.StackTrace);
            }

            return default(T);
        }

        public static string ErrorMessage { get; set; }
    }
}
