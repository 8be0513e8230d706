/*
 * Logs debug and error messages from format strings with arguments, under a settable tag.
 */
using System.Net.Http;

using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MimeTro.Core {
    public interface ILogger {
        string Tag { get; set; }
        void Debug (string format, params object[] args);
        void Error (string format, params object[] args);
    }
}
