// Stand-in for the MimeTro backend: the mob's diary events and the event categories.
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using static MimeTro.Server.ServerApp;

namespace MimeTro.Server
{
    public static class EventEndpoints
    {
        public static void Map(RouteGroupBuilder api, Store s)
        {
            EventRec Event(HttpContext c, int id) =>
                s.Events.FirstOrDefault(e => e.Id == id && e.FamilyId == s.FamilyOf(Me(c))) ?? throw new Fail("No such event.", 404);

            JsonNode EventJson(EventRec e) => new JsonObject
            {
                ["id"] = e.Id, ["author"] = s.UserJson(e.AuthorId, e.FamilyId), ["start_date"] = e.Start, ["end_date"] = e.End,
                ["title"] = e.Title, ["description"] = e.Description, ["location"] = e.Location,
                ["participates"] = new JsonArray(e.Participates.Select(i => s.UserJson(i, e.FamilyId)).ToArray()),
                ["recurring"] = e.Recurring, ["end_recurring"] = e.EndRecurring,
                ["category"] = s.Seed["event_categories"].AsArray().FirstOrDefault(x => IdOf(x) == e.Category)?.DeepClone(),
                ["created"] = e.Created
            };

            // Fields present in the body replace the stored ones (an update may send only some).
            EventRec Apply(HttpContext c, EventRec e, JsonObject b)
            {
                if (b.Has("title")) e.Title = b.Str("title");
                if (b.Has("description")) e.Description = b.Str("description");
                if (b.Has("start_date")) e.Start = b.Str("start_date");
                if (b.Has("end_date")) e.End = b.Str("end_date");
                if (b.Has("location")) e.Location = b.Str("location");
                if (b.Has("recurring")) e.Recurring = b.Int("recurring") ?? 0;
                if (b.Has("end_recurring")) e.EndRecurring = b.Str("end_recurring");
                if (b.Has("category")) e.Category = b.Int("category") ?? 0;
                if (b.Has("participates"))
                {
                    var members = s.MembersOf(e.FamilyId).Select(u => u.Id).ToList();
                    e.Participates = Ids(b["participates"]).Where(members.Contains).ToList();
                }
                if (string.IsNullOrWhiteSpace(e.Title) || string.IsNullOrWhiteSpace(e.Start))
                    throw new Fail("An event needs a title and a start date.");
                return e;
            }

            api.MapGet("/events", (HttpContext c) =>
            {
                var familyId = s.FamilyOf(Me(c));
                return new JsonArray(s.Events.Where(e => e.FamilyId == familyId).Select(EventJson).ToArray());
            });

            api.MapGet("/events/categories", () => s.Seed["event_categories"]);

            api.MapGet("/events/{id:int}", (HttpContext c, int id) => EventJson(Event(c, id)));

            api.MapPost("/events/add", async (HttpContext c) =>
            {
                var b = await Body(c);
                var e = Apply(c, new EventRec { Id = s.Next(), FamilyId = s.FamilyOf(Me(c)), AuthorId = Me(c).Id, Created = Store.Now() }, b);
                s.Events.Add(e);
                return EventJson(e);
            });

            api.MapPost("/events/{id:int}/update", async (HttpContext c, int id) =>
            {
                var b = await Body(c);
                return EventJson(Apply(c, Event(c, id), b));
            });

            api.MapDelete("/events/{id:int}/remove", (HttpContext c, int id) =>
            {
                s.Events.Remove(Event(c, id));
                return (object)true;
            });
        }
    }
}
