/*
 * Tests the diary's Special Events calendar on the console phone: browsing months, day marks for
 * single, multi-day and repeating events, and adding, editing and deleting. Each test instance
 * signs up Bob with a child, Kim, through the backend. Most tests post events directly with Post
 * and then view them on the phone, and dates are built from the first of next month so they lie in
 * the future. Marked reads the marked day numbers from the screen, and Events reads what a member
 * can see from the backend. WhileTheBackendIsDown has its own server, which it stops to test
 * failure handling.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using MimeTro.Console;
using MimeTro.Server;
using Xamarin.Forms.Platform.Console;
using Xunit;

namespace MimeTro.Tests
{
    // The diary's special events: browsing the month, adding, editing and deleting, as a person does on the phone.
    [Collection("app")]
    public class DiaryEventTests
    {
        readonly AppFixture app;
        readonly Backend bob;
        readonly string email = AppFixture.NewEmail();
        /// <summary>
        /// A unique child username: "k" plus 10 hex characters of a GUID.
        /// </summary>
        readonly string kid = "k" + Guid.NewGuid().ToString("N").Substring(0, 10);
        readonly int kidId;
        // The first of next month: every day of it is still to come.
        readonly DateTime next = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1);

        // Bob, with a child in his mob.
        public DiaryEventTests(AppFixture app)
        {
            this.app = app;
            app.EnsureSignedOut();
            bob = app.Member().SignUp(email);
            // Kim's id is kept to check, after an add from the phone, that she is among the
            // participants.
            kidId = (int)bob.AddChild("Kim", kid, "secret1")["id"];
        }

        // Bob signs in on the phone and opens the diary.
        void OpenDiary()
        {
            // Bob was signed up through the backend, so the phone only signs in.
            app.SignIn(email, "secret1");
            app.Phone.WaitFor("DIARY", AppFixture.Patience);
            app.Phone.Tap("DIARY");
            app.Phone.WaitFor("Special Events", AppFixture.Patience);
        }

        /// <summary>
        /// Converts a local time to UTC and formats it with the "R" (RFC 1123) pattern, the form
        /// these tests post as start and end dates.
        /// </summary>
        static string Utc(DateTime local) => local.ToUniversalTime().ToString("R");

        void Post(string title, DateTime start, DateTime end, int recurring = 0) =>
            bob.Send("POST", "api/events/add", new JsonObject
            {
                ["title"] = title, ["start_date"] = Utc(start), ["end_date"] = Utc(end), ["recurring"] = recurring,
                ["participates"] = new JsonArray(bob.Id)
            });

        /// <summary>
        /// The heading "MMMM yyyy" of the expected month is the sign that the month changed.
        /// </summary>
        void Arrow(string arrow, DateTime month)
        {
            app.Phone.Tap(arrow);
            app.Phone.WaitFor(month.ToString("MMMM yyyy"), AppFixture.Patience);
        }

        /// <summary>
        /// Days whose text holds a bullet count as marked; brackets, bullets and stars are trimmed
        /// before int.Parse, so a text like "[8•]" gives 8. The result is sorted ascending.
        /// </summary>
        int[] Marked() => app.Phone.Items.Where(i => i.Text != null && i.Text.Contains('•'))
            .Select(i => int.Parse(i.Text.Trim('[', ']', '•', '*'))).OrderBy(d => d).ToArray();

        /// <summary>
        /// First throws when no tappable item's trimmed text equals the day, so a missing day fails
        /// the test there.
        /// </summary>
        void TapDay(int day) => app.Phone.Tap(app.Phone.Items.First(i => i.Kind == "tap" && i.Text != null && i.Text.Trim('[', ']', '•', '*') == day.ToString()).Number);

        string Title => app.Phone.CurrentPage.Title;

        JsonArray Events(Backend member) => member.Send("GET", "api/events/").AsArray();

        [Fact]
        public void BrowsingShowsTheMonthsEventDaysAndTheTappedDaysEvents()
        {
            // The Dentist is on day 8 of next month (the first plus seven days), from 10:00 to
            // 11:00.
            Post("Dentist", next.AddDays(7).AddHours(10), next.AddDays(7).AddHours(11));
            OpenDiary();

            // The diary opens on the current month, so a single ">" reaches next month.
            Arrow(">", next);
            Assert.Equal(new[] { 8 }, Marked());
            TapDay(8);
            app.Phone.WaitFor("Dentist", AppFixture.Patience);
            Assert.NotNull(app.Phone.Find("10:00 - 11:00, " + next.AddDays(7).ToString("dddd d, MMMM")));

            // Back one month to the current month, which holds no posted events, so nothing is
            // marked.
            Arrow("<", next.AddMonths(-1));
            Assert.Empty(Marked());
            app.Phone.Tap("Housing Events");
            Assert.True(app.Phone.WaitUntil(() => Title == "Diary: Housing", AppFixture.Patience));
            app.Phone.Tap("Special Events");
            Assert.True(app.Phone.WaitUntil(() => Title == "Diary: Events", AppFixture.Patience));
        }

        [Fact]
        public void EachRepeatKindShowsItsOccurrencesInAMonthUpToItsEndDate()
        {
            var month = next.AddMonths(1);
            // All three start two months ahead. Daily runs from day 1 to day 3, giving marks 1, 2
            // and 3. Fortnightly runs from day 5 to day 28, giving 5 and 19, since the next would
            // be 33.
            Post("Daily", month.AddHours(9), month.AddDays(2).AddHours(10), 1);
            Post("Fortnightly", month.AddDays(4).AddHours(9), month.AddDays(27).AddHours(10), 3);
            // Monthly starts on day 10 and ends on day 5 of the following month, so it marks 10
            // here and nothing the month after, as that month's day 10 is past the end.
            Post("Monthly", month.AddDays(9).AddHours(9), month.AddMonths(1).AddDays(4).AddHours(10), 4);
            OpenDiary();

            Arrow(">", next);
            Assert.Empty(Marked());
            Arrow(">", month);
            Assert.Equal(new[] { 1, 2, 3, 5, 10, 19 }, Marked());
            Arrow(">", month.AddMonths(1));
            Assert.Empty(Marked());
        }

        [Fact]
        public void AnEventOverTheTurnOfTheMonthShowsOnItsDaysInBothMonths()
        {
            var month = next.AddMonths(1);
            // Camp starts at 18:00 two days before the month begins and ends at 10:00 on its day
            // 2, so it marks the last two days of the month before and days 1 and 2.
            Post("Camp", month.AddDays(-2).AddHours(18), month.AddDays(1).AddHours(10));
            OpenDiary();

            Arrow(">", next);
            Assert.Equal(new[] { month.AddDays(-2).Day, month.AddDays(-1).Day }, Marked());
            Arrow(">", month);
            Assert.Equal(new[] { 1, 2 }, Marked());
        }

        [Fact]
        public void AddingAWeeklyEventForOneInviteeShowsItOnEachOccurrenceUntilTheEndRepeat()
        {
            OpenDiary();
            Arrow(">", next);
            TapDay(3);
            app.Phone.Tap("add.png");
            app.Phone.WaitFor("Repeat", AppFixture.Patience);
            Assert.Equal("Add Event", Title);
            app.Phone.Type("Title", "Swimming");
            app.Phone.Pick("Category", "Sport");
            app.Phone.Type("Location", "Pool");
            app.Phone.Pick("Start Time", "10:00");
            // End Time follows the start by one hour unless set.
            Assert.Equal("11:00", app.Phone.Items.First(i => i.Text == "End Time").Value);
            app.Phone.Pick("Repeat", "Every Week");
            // The repeat ends on day 17 of next month, so a weekly event from day 3 gives 3, 10
            // and 17.
            app.Phone.Pick("End Repeat", next.AddDays(16).ToString("yyyy-MM-dd"));
            // Toggling All and then Kim leaves Bob and Kim as participants, which the check on
            // participates confirms.
            app.Phone.Toggle("All");
            app.Phone.Toggle("Kim");
            app.Phone.Tap("save.png");

            app.Phone.WaitFor("Special Events", AppFixture.Patience);
            app.Phone.WaitFor("Swimming", AppFixture.Patience);
            Assert.Equal(new[] { 3, 10, 17 }, Marked());
            // Kim signs in through the backend and sees exactly one event, which shows the event
            // was shared with her.
            var seen = Events(app.Member().SignIn(kid, "secret1")).Single();
            Assert.Equal("Sport", (string)seen["category"]["name"]);
            Assert.Equal(new[] { bob.Id, kidId }, seen["participates"].AsArray().Select(p => (int)p["id"]));
        }

        [Fact]
        public void AddDoesNothingOnADayInThePast()
        {
            OpenDiary();
            // Two months back from next month is the month before the current one, so its day 1 is
            // in the past.
            Arrow("<", next.AddMonths(-2));
            TapDay(1);
            app.Phone.Tap("add.png");

            // A one-second wait in which the title never changes shows that add opened no page.
            Assert.False(app.Phone.WaitUntil(() => Title != "Diary: Events", TimeSpan.FromSeconds(1)));
        }

        [Fact]
        public void AProfaneWordShowsTheBannerAndSavesNothing()
        {
            OpenDiary();
            Arrow(">", next);
            TapDay(3);
            app.Phone.Tap("add.png");
            app.Phone.WaitFor("Repeat", AppFixture.Patience);
            app.Phone.Type("Title", "Stupid meeting");
            app.Phone.Tap("save.png");

            app.Phone.WaitFor("Please keep it clean: that word is not allowed.", AppFixture.Patience);
            Assert.Equal("Add Event", Title);
            // The check on Events shows the backend holds nothing for Bob, not just that the phone
            // stayed on Add Event.
            Assert.Empty(Events(bob));
        }

        [Fact]
        public void EditingAnEventShowsTheChangeAndDeletingRemovesIt()
        {
            Post("Dentist", next.AddDays(7).AddHours(10), next.AddDays(7).AddHours(11));
            OpenDiary();
            Arrow(">", next);
            TapDay(8);
            app.Phone.Tap("edit_pencil_grey.png");
            app.Phone.WaitFor("Delete Event", AppFixture.Patience);
            Assert.Equal("Edit Event", Title);
            Assert.Equal("Dentist", app.Phone.Items.First(i => i.Text == "Title").Value);

            app.Phone.Type("Title", "Orthodontist");
            // Only the start is picked; the expected 15:00 - 16:00 shows the end moved with it,
            // keeping the hour's length.
            app.Phone.Pick("Start Time", "15:00");
            app.Phone.Tap("save.png");
            app.Phone.WaitFor("Orthodontist", AppFixture.Patience);
            Assert.NotNull(app.Phone.Find("15:00 - 16:00, " + next.AddDays(7).ToString("dddd d, MMMM")));

            app.Phone.Tap("edit_pencil_grey.png");
            app.Phone.Tap("Delete Event");
            Assert.Contains("Are you sure you want to delete this event?", app.Phone.PendingAlert);
            app.Phone.Answer("Yes");
            app.Phone.WaitFor("Special Events", AppFixture.Patience);
            // The event's title must vanish, and the Empty checks confirm that neither the
            // calendar marks nor the backend keep it.
            Assert.True(app.Phone.WaitUntil(() => app.Phone.Find("Orthodontist") == null, AppFixture.Patience));
            Assert.Empty(Marked());
            Assert.Empty(Events(bob));
        }

        [Fact]
        public void AnsweringNoToTheDeleteQuestionKeepsTheEvent()
        {
            Post("Dentist", next.AddDays(7).AddHours(10), next.AddDays(7).AddHours(11));
            OpenDiary();
            Arrow(">", next);
            TapDay(8);
            app.Phone.Tap("edit_pencil_grey.png");
            app.Phone.Tap("Delete Event");
            app.Phone.Answer("No");

            Assert.Equal("Edit Event", Title);
            // Answering No leaves the backend with exactly one event.
            Assert.Single(Events(bob));
        }

        // Bob's event open to edit, on a phone with a backend of its own that can be stopped.
        public sealed class WhileTheBackendIsDown : IDisposable
        {
            readonly string data = Path.Combine(Path.GetTempPath(), "mimetro-tests-" + Guid.NewGuid().ToString("N"));
            /// <summary>
            /// The field initializer starts this server before the constructor runs, so the
            /// constructor can sign Bob up on it.
            /// </summary>
            readonly WebApplication server = ServerApp.StartAsync("http://127.0.0.1:0").GetAwaiter().GetResult();
            readonly ConsolePlatform phone;

            public WhileTheBackendIsDown()
            {
                var email = AppFixture.NewEmail();
                var bob = new Backend(server.Urls.First()).SignUp(email);
                // The same day as next.AddDays(7) in the outer class: day 8 of next month.
                var day = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1).AddDays(7);
                bob.Send("POST", "api/events/add", new JsonObject { ["title"] = "Dentist", ["start_date"] = Utc(day.AddHours(10)), ["end_date"] = Utc(day.AddHours(11)), ["participates"] = new JsonArray(bob.Id) });
                phone = Startup.Launch(ConsoleSettings.Parse(new[] { "--api", server.Urls.First(), "--data", data }));
                phone.Tap("LOGIN");
                phone.Type("Email or username", email);
                phone.Type("Password", "secret1");
                phone.Tap("LOG IN");
                phone.WaitFor("DIARY", AppFixture.Patience);
                phone.Tap("DIARY");
                // Diary opens on the current month, so ">" moves to the month that holds the
                // event.
                phone.Tap(">");
                phone.Tap(phone.Items.First(i => i.Kind == "tap" && i.Text?.Trim('[', ']', '•') == "8").Number);
                phone.Tap("edit_pencil_grey.png");
                phone.WaitFor("Delete Event", AppFixture.Patience);
            }

            [Fact]
            public void AFailedDeleteSaysSoAndDeleteCanBeTappedAgain()
            {
                // Stopping the server before the delete makes the backend call fail after the Yes
                // answer.
                server.StopAsync().GetAwaiter().GetResult();
                phone.Tap("Delete Event");
                phone.Answer("Yes");

                Assert.True(phone.WaitUntil(() => phone.PendingAlert?.Contains("Failed to process command.") == true, AppFixture.Patience), phone.Screen());
                phone.Answer("OK");
                // Tapping Delete Event again must bring the question back, so a failed delete
                // still leaves the page usable.
                phone.Tap("Delete Event");
                Assert.Contains("Are you sure you want to delete this event?", phone.PendingAlert);
                phone.Answer("No");
            }

            public void Dispose()
            {
                phone.Dispose();
                server.StopAsync().GetAwaiter().GetResult();
                // An IOException while deleting the data folder is ignored, as in the other
                // disposals.
                try { Directory.Delete(data, true); } catch (IOException) { }
            }
        }
    }
}
