// Stand-in for the MimeTro backend: settings (profanity, banners, roles, about), resources and hints from the seed data.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;

namespace MimeTro.Server
{
    public static class SettingsEndpoints
    {
        public static void Map(RouteGroupBuilder api, Store s)
        {
            foreach (var name in new[] { "profanity", "banners", "roles", "about" })
                api.MapGet("/settings/" + name, () => s.Seed[name]);
            api.MapGet("/resources", () => s.Seed["resources"]);
            api.MapGet("/resources/hints", () => s.Seed["hints"]);
        }
    }
}
