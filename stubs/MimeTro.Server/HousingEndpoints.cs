// Stand-in for the MimeTro backend: housing arrangements of each child (weeks with days, repeating arrangements).
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using static MimeTro.Server.ServerApp;

namespace MimeTro.Server
{
    public static class HousingEndpoints
    {
        // The app's "no end" date for repeating arrangements.
        static readonly string EndOfTime = new DateTime(2060, 12, 31, 0, 0, 0, DateTimeKind.Utc).ToString("R", CultureInfo.InvariantCulture);

        public static void Map(RouteGroupBuilder api, Store s)
        {
            UserRec Child(HttpContext c, int id) => s.Member(Me(c), id, "children");

            WeekRec Week(HttpContext c, int id)
            {
                var w = s.Weeks.FirstOrDefault(x => x.Id == id) ?? throw new Fail("No such week.", 404);
                Child(c, w.ChildId);
                return w;
            }

            JsonNode DayJson(DayRec d) => new JsonObject { ["id"] = d.Id, ["day"] = d.Day, ["parent"] = s.UserJson(d.ParentId, FamilyOfUser(s, s.Weeks.First(w => w.Id == d.WeekId).ChildId)) };

            JsonNode WeekJson(WeekRec w) => new JsonObject
            {
                ["id"] = w.Id, ["start_at"] = w.StartAt, ["end_at"] = w.EndAt,
                ["days"] = new JsonArray(s.Days.Where(d => d.WeekId == w.Id).OrderBy(d => d.Day).Select(DayJson).ToArray())
            };

            JsonNode RecurringJson(RecurringRec r) => new JsonObject
            {
                ["id"] = r.Id, ["parent"] = s.UserJson(r.ParentId, FamilyOfUser(s, r.ChildId)), ["child"] = s.UserJson(r.ChildId, FamilyOfUser(s, r.ChildId)),
                ["start_date"] = r.Start, ["end_date"] = r.End, ["recurring_type"] = r.Type, ["recurring_end_date"] = r.RecurringEnd
            };

            int Parent(HttpContext c, JsonObject b) => s.Member(Me(c), b.Int("parent") ?? throw new Fail("A parent is required.")).Id;

            // --- weeks and days ---

            api.MapGet("/housing/{childid:int}/weeks", (HttpContext c, int childid) =>
                new JsonArray(s.Weeks.Where(w => w.ChildId == Child(c, childid).Id).Select(WeekJson).ToArray()));

            api.MapPost("/housing/{childid:int}/week/add", async (HttpContext c, int childid) =>
            {
                var b = await Body(c);
                var w = new WeekRec { Id = s.Next(), ChildId = Child(c, childid).Id, StartAt = b.Str("start_at"), EndAt = b.Str("end_at") };
                if (string.IsNullOrWhiteSpace(w.StartAt) || string.IsNullOrWhiteSpace(w.EndAt))
                    throw new Fail("A week needs start_at and end_at.");
                s.Weeks.Add(w);
                return WeekJson(w);
            });

            api.MapPost("/housing/{childid:int}/week/{weekid:int}/update", async (HttpContext c, int childid, int weekid) =>
            {
                var b = await Body(c);
                var w = Week(c, weekid);
                w.StartAt = b.Str("start_at") ?? w.StartAt;
                w.EndAt = b.Str("end_at") ?? w.EndAt;
                return WeekJson(w);
            });

            api.MapDelete("/housing/{childid:int}/week/{weekid:int}/remove", (HttpContext c, int childid, int weekid) =>
            {
                var w = Week(c, weekid);
                s.Weeks.Remove(w);
                s.Days.RemoveAll(d => d.WeekId == w.Id);
                return (object)true;
            });

            api.MapPost("/housing/week/{weekid:int}/day/add", async (HttpContext c, int weekid) =>
            {
                var b = await Body(c);
                var w = Week(c, weekid);
                var day = b.Int("day") ?? -1;
                if (day < 0 || day > 6)
                    throw new Fail("The day must be 0 (Sunday) to 6 (Saturday).");
                var d = new DayRec { Id = s.Next(), WeekId = w.Id, Day = day, ParentId = Parent(c, b) };
                s.Days.Add(d);
                return DayJson(d);
            });

            api.MapPost("/housing/week/{weekid:int}/day/{dayid:int}/update", async (HttpContext c, int weekid, int dayid) =>
            {
                var b = await Body(c);
                Week(c, weekid);
                var d = s.Days.FirstOrDefault(x => x.Id == dayid && x.WeekId == weekid) ?? throw new Fail("No such day.", 404);
                if (b.Int("day") is int day && day >= 0 && day <= 6)
                    d.Day = day;
                if (b.Int("parent") != null)
                    d.ParentId = Parent(c, b);
                return DayJson(d);
            });

            api.MapDelete("/housing/week/{weekid:int}/day/{dayid:int}/remove", (HttpContext c, int weekid, int dayid) =>
            {
                Week(c, weekid);
                if (s.Days.RemoveAll(d => d.Id == dayid && d.WeekId == weekid) == 0)
                    throw new Fail("No such day.", 404);
                return (object)true;
            });

            // --- repeating arrangements ---

            api.MapGet("/housing/{childid:int}/recurring", (HttpContext c, int childid) =>
                new JsonArray(s.Recurring.Where(r => r.ChildId == Child(c, childid).Id).Select(RecurringJson).ToArray()));

            api.MapPost("/housing/{childid:int}/recurring/add", async (HttpContext c, int childid) =>
            {
                var b = await Body(c);
                var child = Child(c, b.Int("child") ?? childid);
                var r = new RecurringRec
                {
                    Id = s.Next(), ParentId = Parent(c, b), ChildId = child.Id, Start = b.Str("start_date"),
                    Type = b.Int("recurring_type") ?? 0, RecurringEnd = b.Str("recurring_end_date") ?? EndOfTime
                };
                r.End = b.Str("end_date") ?? r.Start;
                if (string.IsNullOrWhiteSpace(r.Start))
                    throw new Fail("A start_date is required.");
                s.Recurring.Add(r);
                return RecurringJson(r);
            });

            // Parent and child stay as stored; only dates and repetition change.
            api.MapPost("/housing/{childid:int}/recurring/{id:int}/update", async (HttpContext c, int childid, int id) =>
            {
                var b = await Body(c);
                var r = s.Recurring.FirstOrDefault(x => x.Id == id && x.ChildId == Child(c, childid).Id) ?? throw new Fail("No such arrangement.", 404);
                r.Start = b.Str("start_date") ?? r.Start;
                r.End = b.Str("end_date") ?? r.End;
                r.Type = b.Int("recurring_type") ?? r.Type;
                r.RecurringEnd = b.Str("recurring_end_date") ?? r.RecurringEnd;
                // Ending before it starts leaves no days: the arrangement is gone.
                if (DateTime.Parse(r.RecurringEnd, CultureInfo.InvariantCulture) < DateTime.Parse(r.Start, CultureInfo.InvariantCulture))
                    s.Recurring.Remove(r);
                return RecurringJson(r);
            });

            api.MapDelete("/housing/{childid:int}/recurring/{id:int}/remove", (HttpContext c, int childid, int id) =>
            {
                if (s.Recurring.RemoveAll(r => r.Id == id && r.ChildId == Child(c, childid).Id) == 0)
                    throw new Fail("No such arrangement.", 404);
                return (object)true;
            });
        }

        // Children belong to one family; housing users are shown with that family's colours.
        static int FamilyOfUser(Store s, int userId) => s.Mobsters.FirstOrDefault(m => m.UserId == userId && m.Active)?.FamilyId ?? 0;
    }
}
