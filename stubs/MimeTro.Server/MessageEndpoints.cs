// Stand-in for the MimeTro backend: message topics of a mob and their messages.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using static MimeTro.Server.ServerApp;

namespace MimeTro.Server
{
    public static class MessageEndpoints
    {
        public static void Map(RouteGroupBuilder api, Store s)
        {
            // A topic of the caller's active family that the caller takes part in.
            TopicRec Topic(HttpContext c, int id)
            {
                var me = Me(c);
                var t = s.Topics.FirstOrDefault(x => x.Id == id && x.FamilyId == s.FamilyOf(me));
                if (t == null || (t.AuthorId != me.Id && !t.Participants.Contains(me.Id)))
                    throw new Fail("No such topic.", 404);
                return t;
            }

            JsonArray Users(IEnumerable<int> ids, int familyId) => new JsonArray(ids.Select(i => s.UserJson(i, familyId)).ToArray());

            JsonNode MessageJson(MessageRec m, int familyId) => new JsonObject
            {
                ["id"] = m.Id, ["text"] = m.Text, ["image"] = Store.Pics(m.Image), ["added"] = m.Added, ["author"] = s.UserJson(m.AuthorId, familyId)
            };

            JsonNode TopicJson(TopicRec t, bool withMessages) => new JsonObject
            {
                ["id"] = t.Id, ["author"] = s.UserJson(t.AuthorId, t.FamilyId), ["subject"] = t.Subject, ["changed"] = t.Changed,
                ["participates"] = Users(t.Participants, t.FamilyId),
                ["allowed_participates"] = Users(t.Participants, t.FamilyId),
                ["messages"] = withMessages ? new JsonArray(s.Messages.Where(m => m.TopicId == t.Id).OrderBy(m => m.Id).Select(m => MessageJson(m, t.FamilyId)).ToArray()) : null
            };

            // The sent participant ids that are members of the family, in the order sent.
            List<int> Participants(HttpContext c, JsonNode ids)
            {
                var members = s.MembersOf(s.FamilyOf(Me(c))).Select(u => u.Id).ToList();
                return Ids(ids).Where(members.Contains).ToList();
            }

            MessageRec AddMessage(HttpContext c, TopicRec t, string text, List<Pic> image)
            {
                var m = new MessageRec { Id = s.Next(), TopicId = t.Id, AuthorId = Me(c).Id, Text = text, Image = image, Added = Store.Now() };
                s.Messages.Add(m);
                t.Changed = m.Added;
                return m;
            }

            api.MapGet("/topics", (HttpContext c) =>
            {
                var me = Me(c);
                var familyId = s.FamilyOf(me);
                return new JsonArray(s.Topics.Where(t => t.FamilyId == familyId && (t.AuthorId == me.Id || t.Participants.Contains(me.Id)))
                    .OrderByDescending(t => t.Changed).ThenByDescending(t => t.Id).Select(t => TopicJson(t, false)).ToArray());
            });

            api.MapGet("/topics/{id:int}", (HttpContext c, int id) => TopicJson(Topic(c, id), true));

            api.MapGet("/topics/{id:int}/messages", (HttpContext c, int id) => TopicJson(Topic(c, id), true));

            api.MapPost("/topics/add", async (HttpContext c) =>
            {
                var b = await Body(c);
                if (string.IsNullOrWhiteSpace(b.Str("subject")) || string.IsNullOrWhiteSpace(b.Str("message")))
                    throw new Fail("A topic needs a subject and a message.");
                var t = new TopicRec { Id = s.Next(), FamilyId = s.FamilyOf(Me(c)), AuthorId = Me(c).Id, Subject = b.Str("subject"), Participants = Participants(c, b["participates"]) };
                s.Topics.Add(t);
                AddMessage(c, t, b.Str("message"), null);
                return TopicJson(t, true);
            });

            api.MapPost("/topics/{id:int}/update", async (HttpContext c, int id) =>
            {
                var b = await Body(c);
                var t = Topic(c, id);
                t.Subject = string.IsNullOrWhiteSpace(b.Str("subject")) ? t.Subject : b.Str("subject");
                if (b["participates"] is JsonArray)
                    t.Participants = Participants(c, b["participates"]);
                t.Changed = Store.Now();
                return TopicJson(t, false);
            });

            api.MapDelete("/topics/{id:int}/remove", (HttpContext c, int id) =>
            {
                var t = Topic(c, id);
                s.Topics.Remove(t);
                s.Messages.RemoveAll(m => m.TopicId == t.Id);
                return (object)true;
            });

            api.MapPost("/topics/{id:int}/message/add", async (HttpContext c, int id) =>
            {
                var text = (await Body(c)).Str("text");
                var t = Topic(c, id);
                if (string.IsNullOrWhiteSpace(text))
                    throw new Fail("A message needs a text.");
                return MessageJson(AddMessage(c, t, text, null), t.FamilyId);
            });

            api.MapPost("/topics/{id:int}/picture/add", async (HttpContext c, int id) =>
            {
                var t = Topic(c, id);
                var upload = await Upload(c, s);
                return MessageJson(AddMessage(c, t, upload.Text ?? "", upload.Picture), t.FamilyId);
            });
        }
    }
}
