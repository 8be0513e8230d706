/*
 * Shared base for the app's HTTP services: it uploads a JPEG as multipart form data and turns
 * Flurl request failures into alerts for the user. Subclasses call HandleAPIError from their catch
 * blocks. On a 401 or 403 it reports that the user is logged out and returns to the splash page;
 * any other failure goes to PoliteNetworkAlert. That method gets its text from the error body
 * through ExtractMessage. It drops an identical alert raised within about a second, using two
 * static fields that all service instances share.
 */
using System;
using System.Net;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using System.IO;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;

namespace MimeTro.Core
{
    public abstract class BaseService
    {
        readonly ILogger logger = Logger.Create ("BaseService");

        /// <summary>
        /// Ticks of the last alert shown; 0 means none has been shown yet.
        /// </summary>
        static long lastAlertTick = 0;
        static string lastAlertMessage = "";

        protected BaseService()
        {
        }

        public async Task<HttpResponseMessage> UploadImage(string uri, byte[] data, string text = "")
        {
            // A plain HttpClient is used here instead of a Flurl request, so the token header is
            // added by hand.
            using (HttpClient httpclient = new HttpClient ()) {

                httpclient.DefaultRequestHeaders.Add ("Token", AppContext.Current.Token);
                var multiPartContent = new MultipartFormDataContent ();

                if (!string.IsNullOrWhiteSpace (text))
                    multiPartContent.Add (new StringContent (text), "text");

                var fileContent = new StreamContent (new MemoryStream(data));
                fileContent.Headers.Add ("Content-Type", "image/jpeg");
                // The part is named "picture" with filename "picture.jpg"; the server reads the
                // image under that field name.
                fileContent.Headers.Add ("Content-Disposition", "form-data; name=\"picture\"; filename=\"picture.jpg\"");
                multiPartContent.Add (fileContent, "picture", "picture.jpg");

                return await httpclient.PostAsync (uri, multiPartContent);
            }
        }

        /// <summary>
        /// The logger parameter hides the field, so errors are logged under the calling service's
        /// name.
        /// </summary>
        public async Task HandleAPIError(ILogger logger, FlurlHttpException fex)
        {
            logger.Error("{0} {1}", fex.Message, await fex.GetResponseStringAsync());

            if  (fex.Call.Response !=null) {
                if  (fex.Call.Response.StatusCode==HttpStatusCode.Forbidden||fex.Call.Response.StatusCode==HttpStatusCode.Unauthorized) {
                    if (App.Instance.MainPage!=null) {

                        // While the context state is Unknown the alert is skipped, but the app
                        // still switches to the splash page.
                        if (AppContext.Current.State != AppContextState.Unknown) {
                            await App.Instance.MainPage.DisplayAlert("Network Error", "You are no longer logged in.", "OK");
                        }

                        App.Instance.SwitchSplashPage();
                    }
                }
                else {
                    await PoliteNetworkAlert(fex);
                }
            }  
            else {
                // A missing response, as when the connection fails, also ends here; ExtractMessage
                // then reports that the server can't be reached.
                await PoliteNetworkAlert(fex);
            }
        }

        public async Task PoliteNetworkAlert(FlurlHttpException fex)
        {
            string message = ExtractMessage (fex);
           
            // avoid repeat error spam
            if (message == lastAlertMessage) {
                // TicksPerSecond is 10,000,000. If the same message was last shown at tick T, a
                // repeat at T + 5,000,000 returns early and one at T + 12,000,000 is shown again.
                if (lastAlertTick + TimeSpan.TicksPerSecond > DateTime.Now.Ticks)
                    return;
            }

            if (App.Instance.MainPage!=null) {
                lastAlertMessage = message;
                // These are set before the dialog is awaited, so failures raised while it is open
                // are suppressed as repeats.
                lastAlertTick = DateTime.Now.Ticks;

                await App.Instance.MainPage.DisplayAlert("Network Error", message, "OK");
                // The tick is set again after the dialog closes, so the one-second window counts
                // from dismissal.
                lastAlertTick = DateTime.Now.Ticks;
            }

        }


        private string ExtractMessage (FlurlHttpException fex)
        {
            if (fex.Call.Response == null) {
                return "MimeTro is unable to connect to the server at this time.";
            }

            logger.Error ("Server response: {0}", fex.Call.Response.ToString());

            // The body is read by blocking on .Result because this method is synchronous.
            string errorResponse = fex.GetResponseStringAsync().Result;

            if (!string.IsNullOrEmpty(errorResponse) && errorResponse != "[]")
            {
                logger.Error ("Error response: {0}", errorResponse);

                try {
                    // The error body is expected to be JSON with a "message" field. Any parse
                    // failure is ignored and falls through to the generic message.
                    JsonError jsonError = JsonConvert.DeserializeObject<JsonError>(errorResponse);

                    if (!string.IsNullOrEmpty(jsonError.message))
                        return jsonError.message;
                } catch {}
            }
                
            logger.Error ("Unhandled error. Message: {0}", fex.Message);
            return string.Format("An unhandled error occured. {0}", fex.Message);
        }

        /// <summary>
        /// Shape of the server's error JSON; only message is read.
        /// </summary>
        struct JsonError
        {
            public bool exception;
            public string message;
        }
    }
}
