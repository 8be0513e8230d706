// Stand-in for the MimeTro backend: members of a mob, memberships (mobsters) and the children's zone.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using static MimeTro.Server.ServerApp;

namespace MimeTro.Server
{
    public static class MemberEndpoints
    {
        static readonly string[] DateFormats = { "yyyy-MM-dd", "MM/dd/yyyy" };

        public static void Map(RouteGroupBuilder api, Store s)
        {
            JsonArray List(HttpContext c, string type = null)
            {
                var familyId = s.FamilyOf(Me(c));
                return new JsonArray(s.MembersOf(familyId).Where(u => type == null || u.Type == type).Select(u => (JsonNode)s.UserJson(u, familyId)).ToArray());
            }
            JsonObject One(HttpContext c, int id, string type = null) => s.UserJson(s.Member(Me(c), id, type), s.FamilyOf(Me(c)));

            // --- members ---

            api.MapGet("/members", (HttpContext c) => List(c));

            api.MapGet("/members/{id:int}", (HttpContext c, int id) => One(c, id));

            api.MapPost("/members/{id:int}/update", async (HttpContext c, int id) =>
            {
                var b = await Body(c);
                var u = s.Member(Me(c), id);
                foreach (var f in Store.TextFields)
                {
                    var v = b.Str(f);
                    if (v == null)
                        continue;
                    if ((f == "email" || f == "username") && v.Trim() != "" && s.NameTaken(v, u))
                        throw new Fail(f == "email" ? "This email address is already in use." : "Sorry, someone else has that username.");
                    u[f] = v;
                }
                if (!string.IsNullOrWhiteSpace(b.Str("password")))
                    u.Password = b.Str("password");
                var birth = b.Str("birth_date");
                if (!string.IsNullOrWhiteSpace(birth))
                    u.Birth = DateTime.TryParseExact(birth, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d
                        : DateTime.Parse(birth, CultureInfo.InvariantCulture).Date;
                if (b["profile"] is JsonObject profile)
                    foreach (var f in Store.ProfileFields)
                        if (profile.Str(f) is string v)
                            u.Profile[f] = v;
                return One(c, id);
            });

            api.MapDelete("/members/{id:int}/remove", (HttpContext c, int id) =>
            {
                var u = s.Member(Me(c), id);
                var familyId = s.FamilyOf(Me(c));
                var removed = s.Mobsters.First(m => m.UserId == u.Id && m.FamilyId == familyId);
                s.Mobsters.Remove(removed);
                var other = s.Mobsters.FirstOrDefault(m => m.UserId == u.Id);
                if (other == null)
                    u.Deleted = true;
                else if (removed.Active)
                    other.Active = true;
                return (object)true;
            });

            api.MapPost("/members/invite", async (HttpContext c) =>
            {
                var email = (await Body(c)).Str("email")?.Trim();
                if (string.IsNullOrWhiteSpace(email))
                    throw new Fail("An email address is required.");
                var familyId = s.FamilyOf(Me(c));
                var u = s.Users.FirstOrDefault(x => !x.Deleted && string.Equals(x["email"], email, StringComparison.OrdinalIgnoreCase));
                if (u == null)
                {
                    if (!s.Invites.TryGetValue(email, out var families))
                        s.Invites[email] = families = new List<int>();
                    families.Add(familyId);
                }
                else if (!s.Mobsters.Any(m => m.UserId == u.Id && m.FamilyId == familyId))
                    s.Join(u, familyId, s.Active(u) == null);
                // No mail server here: the invitation is written out as it would be sent.
                Console.WriteLine("Email to {0}: {1} invites you to join the {2} mob on MimeTro. {3} with this email address to join.",
                    email, Me(c)["first_name"], s.Families.First(f => f.Id == familyId).Name, u == null ? "Sign up" : "Log in");
                return (object)true;
            });

            api.MapPost("/members/pet/add", async (HttpContext c) =>
            {
                var b = await Body(c);
                if (string.IsNullOrWhiteSpace(b.Str("name")))
                    throw new Fail("A name is required.");
                var pet = new UserRec { Id = s.Next(), Type = "pet" };
                pet["first_name"] = b.Str("name");
                if (b["profile"] is JsonObject profile)
                    foreach (var f in Store.ProfileFields)
                        if (profile.Str(f) is string v)
                            pet.Profile[f] = v;
                s.Users.Add(pet);
                s.Join(pet, s.FamilyOf(Me(c)), true);
                return (object)true;
            });

            api.MapPost("/members/{id:int}/picture/add", async (HttpContext c, int id) =>
            {
                var u = s.Member(Me(c), id);
                u.Picture = (await Upload(c, s)).Picture;
                return One(c, id);
            });

            // --- memberships ---

            api.MapGet("/mobsters", (HttpContext c) =>
                new JsonArray(s.Mobsters.Where(m => m.UserId == Me(c).Id).Select(s.MobsterJson).ToArray()));

            api.MapPost("/mobsters/{id:int}/change", (HttpContext c, int id) =>
            {
                var me = Me(c);
                var mob = s.Mobsters.FirstOrDefault(m => m.Id == id && m.UserId == me.Id) ?? throw new Fail("That mob is not one of yours.", 404);
                s.Mobsters.Where(m => m.UserId == me.Id).ToList().ForEach(m => m.Active = m == mob);
                return s.UserJson(me, mob.FamilyId);
            });

            // --- children ---

            api.MapGet("/children", (HttpContext c) => List(c, "children"));

            api.MapPost("/children/add", async (HttpContext c) =>
            {
                var b = await Body(c);
                var username = b.Str("username")?.Trim();
                if (string.IsNullOrWhiteSpace(b.Str("name")) || string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(b.Str("password")))
                    throw new Fail("Name, username and password are required.");
                if (s.NameTaken(username))
                    throw new Fail("Sorry, someone else has that username.");
                var child = new UserRec { Id = s.Next(), Type = "children", Password = b.Str("password") };
                child["first_name"] = b.Str("name");
                child["username"] = username;
                s.Users.Add(child);
                var familyId = s.FamilyOf(Me(c));
                s.Join(child, familyId, true);
                return s.UserJson(child, familyId);
            });

            api.MapGet("/children/{id:int}", (HttpContext c, int id) => One(c, id, "children"));

            api.MapPost("/children/{id:int}/status/update", async (HttpContext c, int id) =>
            {
                var status = (await Body(c)).Str("status");
                s.Member(Me(c), id, "children")["status"] = status;
                return (object)true;
            });

            api.MapPost("/children/{id:int}/wish/add", async (HttpContext c, int id) =>
            {
                var b = await Body(c);
                var child = s.Member(Me(c), id, "children");
                if (string.IsNullOrWhiteSpace(b.Str("category")) || string.IsNullOrWhiteSpace(b.Str("text")))
                    throw new Fail("A wish needs a category and a text.");
                var wish = new WishRec { Id = s.Next(), ChildId = child.Id, Category = b.Str("category"), Text = b.Str("text") };
                s.Wishes.Add(wish);
                return s.WishJson(wish);
            });

            api.MapPost("/children/{id:int}/wish/{wishid:int}/complete", (HttpContext c, int id, int wishid) =>
            {
                s.Member(Me(c), id, "children");
                var wish = s.Wishes.FirstOrDefault(w => w.Id == wishid && w.ChildId == id) ?? throw new Fail("No such wish.", 404);
                wish.Completed = true;
                return (object)true;
            });

            api.MapPost("/children/{id:int}/favorite/picture/add", async (HttpContext c, int id) =>
            {
                s.Member(Me(c), id, "children");
                var image = new FavouriteImageRec { Id = s.Next(), ChildId = id, Picture = (await Upload(c, s)).Picture };
                s.FavouriteImages.Add(image);
                return s.FavouriteImageJson(image);
            });

            api.MapPost("/children/{id:int}/favorite/add", async (HttpContext c, int id) =>
            {
                var b = await Body(c);
                s.Member(Me(c), id, "children");
                if (string.IsNullOrWhiteSpace(b.Str("category")))
                    throw new Fail("A favourite thing needs a category.");
                var fav = new FavouriteRec { Id = s.Next(), ChildId = id, Category = b.Str("category"), Text = b.Str("text"), Images = ChildImages(s, id, b["pictures"]) };
                s.Favourites.Add(fav);
                return s.FavouriteJson(fav);
            });

            api.MapPost("/children/{id:int}/favorite/{favid:int}/update", async (HttpContext c, int id, int favid) =>
            {
                var b = await Body(c);
                s.Member(Me(c), id, "children");
                var fav = s.Favourites.FirstOrDefault(f => f.Id == favid && f.ChildId == id) ?? throw new Fail("No such favourite thing.", 404);
                fav.Text = b.Str("text") ?? fav.Text;
                fav.Category = b.Str("category") ?? fav.Category;
                if (b["pictures"] is JsonArray)
                    fav.Images = ChildImages(s, id, b["pictures"]);
                return s.FavouriteJson(fav);
            });

            api.MapDelete("/children/{id:int}/favorite/{favid:int}/remove", (HttpContext c, int id, int favid) =>
            {
                s.Member(Me(c), id, "children");
                if (s.Favourites.RemoveAll(f => f.Id == favid && f.ChildId == id) == 0)
                    throw new Fail("No such favourite thing.", 404);
                return (object)true;
            });
        }

        // The sent picture ids that are favourite pictures of this child.
        static List<int> ChildImages(Store s, int childId, JsonNode pictures) =>
            Ids(pictures).Where(i => s.FavouriteImages.Any(x => x.Id == i && x.ChildId == childId)).ToList();
    }
}
