/*
 * Covers viewing and editing the housing calendar for next month. The constructor builds a mob of
 * two adults sharing one child, helpers seed single days and weekly repeats through the backend,
 * and the phone is driven to the diary or its edit screen. Results are read back from the day
 * numbers the calendar marks and from the backend's weeks and recurring arrangements, with dates
 * compared as strings in the backend's format. The calendar helpers assume next month is showing,
 * so OpenHousing and EditHousing each step forward one month.
 */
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
        /// <summary>
        /// The first day of next month, so every day the tests use, 3 to 24, lies after today.
        /// </summary>
        readonly DateTime month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1);
        readonly string annEmail = AppFixture.NewEmail(), bobEmail = AppFixture.NewEmail();
        readonly Backend ann, bob;
        readonly int kim;

        /// <summary>
        /// The child is added before the invitee signs up; the invitee then switches to the first
        /// inactive mob in his list, the one he was invited to, so both adults see the same child.
        /// </summary>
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

        /// <summary>
        /// The username is the local part of a fresh address, so it is unused on each run.
        /// </summary>
        int AddChild(string name) =>
            (int)ann.AddChild(name, AppFixture.NewEmail().Split('@')[0], "secret1")["id"];

        // The date of the given day of next month, as the backend keeps it.
        string R(int day) => month.AddDays(day - 1).ToString("R");

        // A single day with the member, in a week of its own.
        void Day(Backend who, int day)
        {
            // The week runs from the Sunday on or before the date (DayOfWeek counts Sunday as 0)
            // to the date itself, e.g. a Wednesday gives the Sunday three days earlier; the day is
            // then added to that week by its weekday index.
            var date = month.AddDays(day - 1);
            var week = who.Send("POST", "api/housing/" + kim + "/week/add", new JsonObject { ["start_at"] = date.AddDays(-(int)date.DayOfWeek).ToString("R"), ["end_at"] = date.ToString("R") });
            who.Send("POST", "api/housing/week/" + week["id"] + "/day/add", new JsonObject { ["day"] = (int)date.DayOfWeek, ["parent"] = who.Id });
        }

        /// <summary>
        /// A one-day arrangement, start and end on the same day, repeating until the given day; the
        /// tests expect it to mark every seventh day, e.g. from 3 until 17 gives 3, 10 and 17.
        /// </summary>
        void Weekly(Backend who, int from, int until) =>
            who.Send("POST", "api/housing/" + kim + "/recurring/add", new JsonObject { ["parent"] = who.Id, ["start_date"] = R(from), ["end_date"] = R(from), ["recurring_type"] = 7, ["recurring_end_date"] = R(until) });

        JsonArray Recurring() => ann.Send("GET", "api/housing/" + kim + "/recurring").AsArray();

        // The parents each day of the child's weeks is with.
        int[] DayParents() => ann.Send("GET", "api/housing/" + kim + "/weeks").AsArray().SelectMany(w => w["days"].AsArray()).Select(d => (int)d["parent"]["id"]).ToArray();

        // Signs in (as Ann unless told; Bob chooses the mob he joined, listed after his own) → DIARY → Housing Events, on next month.
        void OpenHousing(string email = null)
        {
            app.SignIn(email ?? annEmail, "secret1");
            // WaitUntil runs only when an email is given, so the first member's sign-in never
            // waits for a mob chooser.
            if (email != null && app.Phone.WaitUntil(() => app.Phone.Find("Choose a Mob") != null, AppFixture.Patience))
                app.Phone.Tap(app.Phone.Items.Last(i => i.Text.StartsWith("Other")).Number);
            app.Phone.WaitFor("DIARY", AppFixture.Patience);
            app.Phone.Tap("DIARY");
            app.Phone.Tap("Housing Events");
            app.Phone.WaitFor("Show when", AppFixture.Patience);
            // Steps one month forward to next month, where every seeded day lies.
            app.Phone.Tap(">");
        }

        // Diary → the pencil → Edit Housing, on next month.
        void EditHousing()
        {
            app.Phone.Tap("edit_pencil.png");
            app.Phone.WaitFor("Currently assigning housing dates for", AppFixture.Patience);
            // The edit screen needs its own step forward to reach next month.
            app.Phone.Tap(">");
        }

        // The days of the month shown with the mark: • a housing day, * a repeating one.
        int[] Marked(string mark = "•") => app.Phone.Items.Select(i => Regex.Match(i.Text ?? "", @"^\[?(\d+)(•?\*?)\]?$"))
            .Where(m => m.Success && m.Groups[2].Value.Contains(mark)).Select(m => int.Parse(m.Groups[1].Value)).ToArray();

        /// <summary>
        /// The day number is anchored between optional brackets and marks, so day 1 does not match
        /// 10 to 19.
        /// </summary>
        void TapDay(int day) => app.Phone.Tap(app.Phone.Items.First(i => Regex.IsMatch(i.Text ?? "", @"^\[?" + day + @"•?\*?\]?$")).Number);

        /// <summary>
        /// Avatars are taken in screen order; the tests use index 1 for the other adult and index 0
        /// for the second child.
        /// </summary>
        void TapAvatar(int index) => app.Phone.Tap(app.Phone.Items.Where(i => i.Text.Contains("avatar")).ElementAt(index).Number);

        /// <summary>
        /// Matches the day wording in the app's conflict alerts; Iso below is the form the date
        /// pickers take.
        /// </summary>
        string Long(int day) => month.AddDays(day - 1).ToString("dddd, d MMMM");

        string Iso(int day) => month.AddDays(day - 1).ToString("yyyy-MM-dd");

        // Edit Housing → Add Repeating Event, starting on the day.
        void AddRepeating(int start)
        {
            app.Phone.Tap("Add Repeating Event");
            app.Phone.Pick("Starts", Iso(start));
        }

        /// <summary>
        /// Waits for the edit screen by default; pass "Show when" where saving returns to the
        /// diary.
        /// </summary>
        void Save(string waitFor = "Currently assigning housing dates for")
        {
            app.Phone.Tap("save.png");
            app.Phone.WaitFor(waitFor, AppFixture.Patience);
        }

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
            // Nothing is seeded for the signed-in member, so nothing is marked until the other
            // adult's avatar is chosen.
            Assert.Empty(Marked());

            TapAvatar(1);
            app.Phone.WaitFor("Bob");
            // • marks every housing day, repeating ones included, so the single day 12 shows only
            // here, while * picks out the repeat's 3, 10 and 17.
            Assert.Equal(new[] { 3, 10, 12, 17 }, Marked());
            Assert.Equal(new[] { 3, 10, 17 }, Marked("*"));

            TapAvatar(0);
            app.Phone.WaitFor("Lee");
            Assert.Empty(Marked());
        }

        [Fact]
        public void ReturningToTheDiaryShowsTheDaysSavedMeanwhile()
        {
            OpenHousing();
            Assert.Empty(Marked());
            // Saved through the backend while the diary is open; leaving for the edit screen and
            // coming back is what brings it onto the calendar.
            Day(ann, 12);

            app.Phone.Tap("edit_pencil.png");
            app.Phone.WaitFor("Currently assigning housing dates for", AppFixture.Patience);
            app.Phone.Back();
            app.Phone.WaitFor("Show when", AppFixture.Patience);
            Assert.Equal(new[] { 12 }, Marked());
        }

        // --- J25: edit single days ---

        [Fact]
        public void TickingTheTappedDaysShowsThemInBothAdultsDiaries()
        {
            Day(bob, 9);
            OpenHousing();
            EditHousing();
            Assert.Empty(Marked());

            // Day 10 is free and is taken at once; day 9 belongs to the other adult, so the app
            // asks before reassigning it.
            TapDay(10);
            TapDay(9);
            Assert.Contains("Kim is assigned to Bob on " + Long(9) + ", would you like to change it?", app.Phone.PendingAlert);
            app.Phone.Answer("Yes");
            Assert.Equal(new[] { 9, 10 }, Marked());
            Save("Show when");

            Assert.Equal(new[] { 9, 10 }, Marked());
            // Both saved days now name the signed-in member, including day 9, which was the other
            // adult's.
            Assert.Equal(new[] { ann.Id, ann.Id }, DayParents());

            app.EnsureSignedOut();
            OpenHousing(bobEmail);
            TapAvatar(1);
            app.Phone.WaitFor("Ann");
            Assert.Equal(new[] { 9, 10 }, Marked());
        }

        [Fact]
        public void TappingOnesOwnSavedDayFreesItAndASecondTapBringsItBack()
        {
            Day(ann, 9);
            OpenHousing();
            EditHousing();
            Assert.Equal(new[] { 9 }, Marked());

            // One's own saved day is freed at once, with no confirmation.
            TapDay(9);
            Assert.Null(app.Phone.PendingAlert);
            Assert.Empty(Marked());
            // Moving a month away and back keeps the unsaved removal.
            app.Phone.Tap(">");
            app.Phone.Tap("<");
            Assert.Empty(Marked());
            TapDay(9);
            Assert.Equal(new[] { 9 }, Marked());
            // A third tap frees it again, so saving leaves no housing days in the backend.
            TapDay(9);
            Save("Show when");
            Assert.Empty(Marked());
            Assert.Empty(DayParents());
        }

        // --- J26: repeating arrangements with End Repeat ---

        [Fact]
        public void ARepeatingArrangementIsMarkedUpToItsEndRepeatAndOpensAgainToEdit()
        {
            OpenHousing();
            EditHousing();
            AddRepeating(3);
            app.Phone.Pick("Repeat", "Every Week");
            // Until End Repeat is set, its row shows the start date, day 3, in short weekday form.
            Assert.Contains("End Repeat | " + month.AddDays(2).ToString("ddd, d MMMM"), app.Phone.Screen());
            app.Phone.Tap("End Repeat");
            Assert.Equal("On date", app.Phone.Items.Single(i => i.Text == "End Repeat").Value);
            app.Phone.Pick("Date", Iso(17));
            app.Phone.Back();
            Save();

            Assert.Equal(new[] { 3, 10, 17 }, Marked("*"));
            Assert.Equal(R(17), (string)Recurring().Single()["recurring_end_date"]);

            // Tapping a repeated day opens the existing arrangement, and its End Repeat still
            // holds day 17.
            TapDay(10);
            app.Phone.WaitFor("Delete Event", AppFixture.Patience);
            app.Phone.Tap("End Repeat");
            Assert.Equal(Iso(17), app.Phone.Items.Single(i => i.Text == "Date").Value);
        }

        [Fact]
        public void SavingARepeatIsRefusedForNeverAndOverTheOtherAdultsDays()
        {
            // The other adult holds day 9 and a weekly repeat on 4, 11 and 18.
            Day(bob, 9);
            Weekly(bob, 4, 18);
            OpenHousing();
            EditHousing();
            AddRepeating(9);

            app.Phone.Tap("save.png");
            Assert.Contains("Select a different repeat value.", app.Phone.PendingAlert);
            app.Phone.Answer("OK");

            // Every day from 9 clashes first with the other adult's single day 9.
            app.Phone.Pick("Repeat", "Every Day");
            app.Phone.Tap("save.png");
            Assert.Contains("Kim is assigned to Bob on " + Long(9) + ".", app.Phone.PendingAlert);
            app.Phone.Answer("OK");

            // Starting on 11, the clash is with the weekly repeat, and the alert gives that
            // repeat's own start, day 4.
            app.Phone.Pick("Starts", Iso(11));
            app.Phone.Tap("save.png");
            Assert.Contains("Kim is assigned to Bob on " + Long(11) + ", repeating every week.", app.Phone.PendingAlert);
            Assert.Contains("Starts: " + Long(4), app.Phone.PendingAlert);
            app.Phone.Answer("OK");
            // None of the refused saves stored anything: only the other adult's repeat remains.
            Assert.Single(Recurring());
        }

        // --- J27: deleting a repeating arrangement ---

        [Fact]
        public void DeletingOnlyThisEventFreesThatDayAndKeepsTheOthers()
        {
            Weekly(ann, 3, 24);
            OpenHousing();
            EditHousing();
            Assert.Equal(new[] { 3, 10, 17, 24 }, Marked("*"));

            TapDay(10);
            app.Phone.Tap("Delete Event");
            app.Phone.Answer("Delete only this event");
            app.Phone.WaitFor("Currently assigning housing dates for", AppFixture.Patience);

            Assert.Equal(new[] { 3, 17, 24 }, Marked("*"));
            // Deleting one occurrence splits the arrangement: the first part ends the day before
            // it (3 to 9), the second runs from the next occurrence (17 to 24); sorting by start
            // date keeps the check independent of the backend's order.
            Assert.Equal(new[] { R(3) + " - " + R(9), R(17) + " - " + R(24) },
                Recurring().Select(r => r["start_date"] + " - " + r["recurring_end_date"]).OrderBy(x => DateTime.Parse(x.Split(" - ")[0])));
        }

        [Fact]
        public void DeletingAllFutureEventsEndsTheRepeatTheDayBefore()
        {
            Weekly(ann, 3, 24);
            OpenHousing();
            EditHousing();

            TapDay(17);
            app.Phone.Tap("Delete Event");
            app.Phone.Answer("Delete all future events");
            app.Phone.WaitFor("Currently assigning housing dates for", AppFixture.Patience);

            Assert.Equal(new[] { 3, 10 }, Marked("*"));
            // Deleting from 17 onward sets the repeat end to 16, leaving 3 and 10.
            Assert.Equal(R(16), (string)Recurring().Single()["recurring_end_date"]);

            // Deleting all future events from the first occurrence removes the arrangement
            // entirely.
            TapDay(3);
            app.Phone.Tap("Delete Event");
            app.Phone.Answer("Delete all future events");
            app.Phone.WaitFor("Currently assigning housing dates for", AppFixture.Patience);
            Assert.Empty(Recurring());
        }
    }
}
