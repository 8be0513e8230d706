using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace MimeTro.Tests
{
    // Who each child stays with, in the diary's housing calendar, as Ann uses it on the phone; Bob, who joined her mob by
    // invitation, calls the backend stand-in directly.
    [Collection("app")]
    public class HousingTests
    {
        readonly AppFixture app;
        readonly DateTime month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1);
        readonly string annEmail = AppFixture.NewEmail(), bobEmail = AppFixture.NewEmail();
        readonly Backend ann, bob;
        readonly int kim;

        public HousingTests(AppFixture app)
        {
            this.app = app;
            app.EnsureSignedOut();
            ann = app.Member().SignUp(annEmail, firstName: "Ann");
            ann.Send("POST", "api/members/invite", new JsonObject { ["email"] = bobEmail });
            kim = AddChild("Kim");
            bob = app.Member().SignUp(bobEmail);
            var invited = bob.Send("GET", "api/mobsters").AsArray().First(m => !(bool)m["active"]);
            bob.Send("POST", "api/mobsters/" + invited["id"] + "/change");
        }

        int AddChild(string name) =>
            (int)ann.Send("POST", "api/children/add", new JsonObject { ["name"] = name, ["username"] = AppFixture.NewEmail().Split('@')[0], ["password"] = "secret1" })["id"];

        // The date of the given day of next month, as the backend keeps it.
        string R(int day) => month.AddDays(day - 1).ToString("R");

        // A single day with the member, in a week of its own.
        void Day(Backend who, int day)
        {
            var date = month.AddDays(day - 1);
            var week = who.Send("POST", "api/housing/" + kim + "/week/add", new JsonObject { ["start_at"] = date.AddDays(-(int)date.DayOfWeek).ToString("R"), ["end_at"] = date.ToString("R") });
            who.Send("POST", "api/housing/week/" + week["id"] + "/day/add", new JsonObject { ["day"] = (int)date.DayOfWeek, ["parent"] = who.Id });
        }

        void Weekly(Backend who, int from, int until) =>
            who.Send("POST", "api/housing/" + kim + "/recurring/add", new JsonObject { ["parent"] = who.Id, ["start_date"] = R(from), ["end_date"] = R(from), ["recurring_type"] = 7, ["recurring_end_date"] = R(until) });

        JsonArray Recurring() => ann.Send("GET", "api/housing/" + kim + "/recurring").AsArray();

        // The parents each day of the child's weeks is with.
        int[] DayParents() => ann.Send("GET", "api/housing/" + kim + "/weeks").AsArray().SelectMany(w => w["days"].AsArray()).Select(d => (int)d["parent"]["id"]).ToArray();

        // Signs in (as Ann unless told) → DIARY → Housing Events, on next month.
        void OpenHousing(string email = null)
        {
            app.SignIn(email ?? annEmail, "secret1");
            if (email != null && app.Phone.WaitUntil(() => app.Phone.Find("Choose a Mob") != null, AppFixture.Patience))
                app.Phone.Tap(app.Phone.Items.Last(i => i.Text.StartsWith("Other")).Number);
            app.Phone.WaitFor("DIARY", AppFixture.Patience);
            app.Phone.Tap("DIARY");
            app.Phone.Tap("Housing Events");
            app.Phone.WaitFor("Show when", AppFixture.Patience);
            app.Phone.Tap(">");
        }

        // Diary → the pencil → Edit Housing, on next month.
        void EditHousing()
        {
            app.Phone.Tap("edit_pencil.png");
            app.Phone.WaitFor("Currently assigning housing dates for", AppFixture.Patience);
            app.Phone.Tap(">");
        }

        // The days of the month shown with the mark: • a housing day, * a repeating one.
        int[] Marked(string mark = "•") => app.Phone.Items.Select(i => Regex.Match(i.Text ?? "", @"^\[?(\d+)(•?\*?)\]?$"))
            .Where(m => m.Success && m.Groups[2].Value.Contains(mark)).Select(m => int.Parse(m.Groups[1].Value)).ToArray();

        void TapDay(int day) => app.Phone.Tap(app.Phone.Items.First(i => Regex.IsMatch(i.Text ?? "", @"^\[?" + day + @"•?\*?\]?$")).Number);

        void TapAvatar(int index) => app.Phone.Tap(app.Phone.Items.Where(i => i.Text.Contains("avatar")).ElementAt(index).Number);

        string Long(int day) => month.AddDays(day - 1).ToString("dddd, d MMMM");

        // --- J24: view housing ---

        [Fact]
        public void HousingEventsShowTheDaysTheChildStaysWithTheAdultTappedTo()
        {
            AddChild("Lee");
            Day(bob, 12);
            Weekly(bob, 3, 17);

            OpenHousing();
            Assert.NotNull(app.Phone.Find("Kim"));
            Assert.NotNull(app.Phone.Find("Me"));
            Assert.Empty(Marked());

            TapAvatar(1);
            app.Phone.WaitFor("Bob");
            Assert.Equal(new[] { 3, 10, 12, 17 }, Marked());
            Assert.Equal(new[] { 3, 10, 17 }, Marked("*"));

            TapAvatar(0);
            app.Phone.WaitFor("Lee");
            Assert.Empty(Marked());
        }

        // --- J25: edit single days ---

        [Fact]
        public void TickingTheTappedDaysShowsThemInBothAdultsDiaries()
        {
            Day(bob, 9);
            OpenHousing();
            EditHousing();
            Assert.Empty(Marked());

            TapDay(10);
            TapDay(9);
            Assert.Contains("Kim is assigned to Bob on " + Long(9) + ", would you like to change it?", app.Phone.PendingAlert);
            app.Phone.Answer("Yes");
            Assert.Equal(new[] { 9, 10 }, Marked());
            app.Phone.Tap("save.png");

            app.Phone.WaitFor("Show when", AppFixture.Patience);
            Assert.Equal(new[] { 9, 10 }, Marked());
            Assert.Equal(new[] { ann.Id, ann.Id }, DayParents());

            app.EnsureSignedOut();
            OpenHousing(bobEmail);  // Bob chooses the mob he joined, listed after his own
            TapAvatar(1);
            app.Phone.WaitFor("Ann");
            Assert.Equal(new[] { 9, 10 }, Marked());
        }

        [Fact]
        public void TappingOnesOwnDayAsksAndYesFreesIt()
        {
            Day(ann, 9);
            OpenHousing();
            EditHousing();
            Assert.Equal(new[] { 9 }, Marked());

            TapDay(9);
            Assert.Contains("Kim is already assigned and staying with you on " + Long(9) + ". Would you like to change this?", app.Phone.PendingAlert);
            app.Phone.Answer("Yes");
            Assert.Empty(Marked());
            app.Phone.Tap("save.png");

            app.Phone.WaitFor("Show when", AppFixture.Patience);
            Assert.Empty(Marked());
            Assert.Empty(DayParents());
        }
    }
}
