/*
 * Fetches app settings and resource lists from the API as JSON and keeps the settings in one
 * SettingsInfo. GetSettings runs the profanity, banner, role and about requests together. It
 * reports success only when all four collections end up non-empty. Each request goes through
 * GetJsonAsync, which passes an HTTP error to HandleAPIError and returns the default value. A
 * failed call then leaves that setting as it was.
 */
using System.Collections.Generic;
using System.Linq;

using Flurl.Http;
using Flurl;
using System.Net.Http;
using MimeTro.Core;
using System.Threading.Tasks;

namespace MimeTro.Core
{
    public class SettingsService : BaseService, ISettingsService
    {
        readonly ILogger logger = Logger.Create("SettingsService");

        public SettingsService()
        {
            Settings = new SettingsInfo();
        }

        public SettingsInfo Settings { get; private set; }

        public async Task<bool> GetSettings()
        {
            try
            {
                // Each loader writes a different Settings member, so running them together does
                // not make two of them assign the same field.
                await Task.WhenAll(GetProfanity(), GetBanners(), GetRoles(), GetAbout());
            }
            catch (FlurlHttpException fe)
            {
                logger.Error("{0}", await fe.GetResponseStringAsync());
            }
            // A category that failed or came back empty makes the result false, even though the
            // other categories were stored.
            if (Settings.About.Count < 1 || Settings.Banners.Count < 1 || Settings.Profanity.Count < 1 || Settings.Roles.Count < 1)
            {
                return false;
            }
            return true;
        }

        public async Task<List<ResourceCategory>> GetResources()
        {
            var resources = await GetJsonAsync<ResourceCategory[]>("resources/");
            // null when the request failed.
            return resources?.ToList();
        }

        public async Task<List<TipCategory>> GetHints()
        {
            var hints = await GetJsonAsync<TipCategory[]>("resources/hints");
            return hints?.ToList();
        }

        async Task GetProfanity()
        {
            var jsonData = await GetJsonAsync<Profanity>("settings/profanity");
            if (jsonData != null && !string.IsNullOrWhiteSpace(jsonData.text))
            {
                // Spacing is normalised before splitting. For example, "a, b,,c" yields a, b and c
                // because empty entries are dropped, and the pattern becomes "(a|b|c)".
                var raw = jsonData.text.Replace(", ", ",").Replace("  ", " ");
                Settings.Profanity = raw.Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
                Settings.ProfanityPattern = string.Format("({0})", string.Join("|", Settings.Profanity));
            }
        }

        async Task GetBanners()
        {
            var jsonData = await GetJsonAsync<Banner[]>("settings/banners");
            if (jsonData != null)
            {
                // Banner ids must be unique, because ToDictionary throws an ArgumentException on a
                // repeated key.
                Settings.Banners = jsonData.ToDictionary((key) => key.id, (value) => value.text);
            }
        }

        async Task GetRoles()
        {
            var jsonData = await GetJsonAsync<RoleGroup[]>("settings/roles");
            if (jsonData != null)
            {
                Settings.Roles = jsonData.ToDictionary((key) => key.id, (value) => value.roles);
            }
        }

        async Task GetAbout()
        {
            var jsonData = await GetJsonAsync<AboutItem[]>("settings/about");
            if (jsonData != null)
            {
                Settings.About = jsonData.ToList();
            }
        }

        /// <summary>
        /// Requests Api.UrlWithToken(pathSegment) and deserialises the response. On a
        /// FlurlHttpException it awaits HandleAPIError and returns default(T), which is null for
        /// the array types used here.
        /// </summary>
        async Task<T> GetJsonAsync<T>(string pathSegment)
        {
            try
            {
                var response = await Api.UrlWithToken(pathSegment).GetAsync();
                return await Api.DeserializeJson<T>(response);
            }
            catch (FlurlHttpException fe)
            {
                await HandleAPIError(logger, fe);
            }
            return default(T);
        }
    }
}
