// Stand-in for the MimeTro backend: the mob's fridge (notes, pictures, magnets) and the magnet catalogue.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using static MimeTro.Server.ServerApp;

namespace MimeTro.Server
{
    public static class FridgeEndpoints
    {
        public static void Map(RouteGroupBuilder api, Store s)
        {
            // {uid} is the caller's id; the fridge is the one of the caller's active family.
            object Add(HttpContext c, string type, string text, int magnetId, List<Pic> image)
            {
                s.Fridge.Add(new FridgeRec { Id = s.Next(), FamilyId = s.FamilyOf(Me(c)), AuthorId = Me(c).Id, Added = Store.Now(), Type = type, Text = text, MagnetId = magnetId, Image = image });
                return true;
            }

            api.MapGet("/fridge/magnets", () => s.Seed["magnets"]);

            api.MapGet("/fridge/{uid:int}", (HttpContext c, int uid) =>
            {
                var familyId = s.FamilyOf(Me(c));
                return new JsonArray(s.Fridge.Where(f => f.FamilyId == familyId).OrderByDescending(f => f.Id).Select(f => (JsonNode)new JsonObject
                {
                    ["id"] = f.Id, ["added"] = f.Added, ["type"] = f.Type, ["text"] = f.Text, ["magnet_id"] = f.MagnetId,
                    ["author"] = s.UserJson(f.AuthorId, familyId), ["image"] = Store.Pics(f.Image)
                }).ToArray());
            });

            api.MapPost("/fridge/{uid:int}/note/add", async (HttpContext c, int uid) =>
            {
                var text = (await Body(c)).Str("text");
                if (string.IsNullOrWhiteSpace(text))
                    throw new Fail("A note needs a text.");
                return Add(c, "note", text, 0, null);
            });

            api.MapPost("/fridge/{uid:int}/magnet/add", async (HttpContext c, int uid) =>
            {
                var id = (await Body(c)).Int("id");
                var magnet = s.Seed["magnets"].AsArray().FirstOrDefault(m => IdOf(m) == id) ?? throw new Fail("No such magnet.");
                var image = magnet["image"].AsArray().Select(p => new Pic((string)p["uri"], (int)p["width"], (int)p["height"])).ToList();
                return Add(c, "magnet", null, id.Value, image);
            });

            api.MapPost("/fridge/{uid:int}/picture/add", async (HttpContext c, int uid) =>
            {
                var upload = await Upload(c, s);
                return Add(c, "image", upload.Text, 0, upload.Picture);
            });
        }
    }
}
