using System;
using System.Collections.Generic;
using System.Linq;
using MimeTro.Core;
using Xamarin.Forms.Platform.Console;
using AppContext = MimeTro.Core.AppContext;

namespace MimeTro.Console
{
    /// <summary>
    /// The platform head's push registration and notification handler: the device token the registration keeps,
    /// and the "notify" command that hands a notification's data to the app.
    /// </summary>
    public static class PushNotifications
    {
        /// <summary>Keeps this device's token in the settings (the app sends it after sign in or sign up) and adds "notify".</summary>
        public static void Register(ConsolePlatform phone)
        {
            if (string.IsNullOrEmpty(AppSettings.UserDeviceToken))
                AppSettings.UserDeviceToken = Guid.NewGuid().ToString("N");
            phone.Commands["notify"] = async line => await AppContext.Current.ProcessNotification(Parse(line));
        }

        /// <summary>"mimetro.new_message topic_id=3" → { type: mimetro.new_message, topic_id: 3 }.</summary>
        public static Dictionary<string, string> Parse(string line)
        {
            var words = (line ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].Contains("="))
                throw new ArgumentException("notify TYPE [key=value ...]  (e.g. notify mimetro.new_message topic_id=3)");
            var data = words.Skip(1).Select(w => w.Split(new[] { '=' }, 2)).ToDictionary(kv => kv[0], kv => kv.Length > 1 ? kv[1] : "");
            data["type"] = words[0];
            return data;
        }
    }
}
