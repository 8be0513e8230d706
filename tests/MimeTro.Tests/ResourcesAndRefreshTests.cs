/*
 * These tests cover Resources, the About pages, Feedback, the menu, the device token sent at
 * sign-in, push notifications, the refresh after sleep and resume, and the one-time hints and
 * banners. Most sign up on the phone with app.SignUp. OtherMember brings in a second adult over
 * the HTTP API who joins the person's mob, so their additions show up on the phone. Notifications
 * are played into the phone with Phone.Execute, and the managers resolved from the IoC container
 * are then read through OnPhone. The Android test switches the platform and restores iOS in a
 * finally block.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using MimeTro.Core;
using XLabs.Ioc;
using Xunit;
using AppContext = MimeTro.Core.AppContext;

namespace MimeTro.Tests
{
    // Resources, About, Feedback, the menu, push notifications, the background refresh and the hints and banners.
    [Collection("app")]
    public class ResourcesAndRefreshTests
    {
        /// <summary>
        /// Each account in these tests, children included, shares this password.
        /// </summary>
        const string Password = "secret1";
        readonly AppFixture app;
        readonly string email = AppFixture.NewEmail();

        public ResourcesAndRefreshTests(AppFixture app)
        {
            this.app = app;
            app.EnsureSignedOut();
        }

        // The person's own session on another phone.
        Backend Me() => app.Member().SignIn(email, Password);

        // Another adult who signed up alone, then joined the person's mob and made it their active one.
        Backend OtherMember()
        {
            var otherEmail = AppFixture.NewEmail();
            // The other adult signs up first, so their own mob is active, and the mob reached
            // through the invitation is the first one not marked active.
            var other = app.Member().SignUp(otherEmail);
            Me().Send("POST", "api/members/invite", new JsonObject { ["email"] = otherEmail });
            var mob = other.Send("GET", "api/mobsters").AsArray().First(m => !(bool)m["active"]);
            // Switching to the person's mob puts the other adult's notes, events, children and
            // topics there.
            other.Send("POST", "api/mobsters/" + (int)mob["id"] + "/change");
            return other;
        }

        /// <summary>
        /// The read runs through Phone.Invoke and its value is returned, so manager state is read
        /// the same way the phone reaches it.
        /// </summary>
        T OnPhone<T>(Func<T> read) => app.Phone.Invoke(read);

        [Fact]
        public void ResourcesShowTipsInACarouselAndCallOrOpenLinks()
        {
            app.SignUp(email, Password);
            app.Phone.Tap("RESOURCES");

            app.Phone.WaitFor("Plan the week", AppFixture.Patience);
            app.Phone.Tap("Plan the week");
            // Tapping a tip opens the carousel on that tip's page, here page 2 of 2, and
            // Swipe(false) moves to the other page.
            Assert.Contains("Quick Tips page 2/2", app.Phone.Screen());
            Assert.NotNull(app.Phone.Find("Use the diary to show where the children stay."));
            app.Phone.Swipe(false);
            Assert.NotNull(app.Phone.Find("Invite the other adults and add your children and pets."));
            app.Phone.Back();

            app.Phone.Tap("Useful Links");
            app.Phone.Tap("resources_phone.png");
            Assert.Contains("1300 000 010", app.Phone.PendingAlert);
            app.Phone.Answer("Call");
            // Spaces are removed from the number, so "1300 000 010" opens as a tel: URI with the
            // digits only.
            Assert.Equal("tel:1300000010", app.Phone.LastOpenedUri.ToString());
            app.Phone.Tap("resources_arrow.png");
            Assert.Equal("https://www.example.org/family", app.Phone.LastOpenedUri.ToString());

            app.Phone.Tap("resources_parent.png");
            // The parent icon opens the Kids Resources page inside the app instead of a link.
            Assert.Equal("Kids Resources", app.Phone.CurrentPage.Title);
            Assert.NotNull(app.Phone.Find("Wishes"));
        }

        [Fact]
        public void KidsResourcesAreInTheMenuOfParentsOnly()
        {
            // The child's username is "c" plus characters 1 to 10 of the test's unique email, so
            // it differs for each test. The email must be at least 11 characters, or Substring
            // throws.
            var child = "c" + email.Substring(1, 10);
            app.SignUp(email, Password);
            Me().AddChild("Cody", child, Password);
            app.Phone.Menu();
            app.Phone.Tap("KIDS RESOURCES");
            app.Phone.WaitFor("Wishes", AppFixture.Patience);
            Assert.Equal("Kids Resources", app.Phone.CurrentPage.Title);
            // Signing out lets the same phone sign in as the child next.
            app.EnsureSignedOut();

            app.SignIn(child, Password);
            app.Phone.WaitFor("Skip", AppFixture.Patience);
            app.Phone.Tap("Skip");
            app.Phone.WaitFor("RESOURCES", AppFixture.Patience);
            app.Phone.Menu();
            // The child's menu opens and offers FEEDBACK, but not KIDS RESOURCES.
            Assert.NotNull(app.Phone.Find("FEEDBACK"));
            Assert.Null(app.Phone.Find("KIDS RESOURCES"));
            // The second Menu call closes the menu before the RESOURCES tap.
            app.Phone.Menu();
            app.Phone.Tap("RESOURCES");
            app.Phone.WaitFor("Wishes", AppFixture.Patience);
            // A child's Resources page has no icon that leads to Kids Resources.
            Assert.Null(app.Phone.Find("resources_children.png"));
        }

        [Fact]
        public void MenuLogosOpenTheAboutPageWithItsPhoneAndWebsite()
        {
            app.SignUp(email, Password);

            app.Phone.Menu();
            app.Phone.Tap("stepfamilies.png");
            app.Phone.WaitFor("Support and information for stepfamilies and blended families.", AppFixture.Patience);
            Assert.Equal("Stepfamilies", app.Phone.CurrentPage.Title);
            app.Phone.Tap("1300 000 001");
            Assert.Contains("1300 000 001", app.Phone.PendingAlert);
            app.Phone.Answer("Call");
            // As on the Resources page, the number opens with its spaces removed.
            Assert.Equal("tel:1300000001", app.Phone.LastOpenedUri.ToString());
            app.Phone.Tap("https://www.example.org/stepfamilies");
            Assert.Equal("https://www.example.org/stepfamilies", app.Phone.LastOpenedUri.ToString());

            app.Phone.Back();
            app.Phone.Menu();
            app.Phone.Tap("lanmenia.png");
            // The second logo opens a different About page.
            app.Phone.WaitFor("The makers of MimeTro.", AppFixture.Patience);
        }

        [Fact]
        public void FeedbackOpensTheFeedbackAddress()
        {
            app.SignUp(email, Password);

            app.Phone.Menu();
            app.Phone.Tap("FEEDBACK");

            // Feedback opens the external address at once, with no page of its own.
            Assert.Equal("https://feedback.example/forms/feedback/", app.Phone.LastOpenedUri.ToString());
        }

        [Fact]
        public void SigningUpOrInSendsThePhonesDeviceTokenToTheBackend()
        {
            app.SignUp(email, Password);

            // The backend stores one device row under the phone's token, tied to the signed-in
            // user and marked "ios", the platform the tests run as.
            var device = app.Store.Devices.SingleOrDefault(d => d.Uid == AppSettings.UserDeviceToken);
            Assert.Equal(AppSettings.UserID, device.UserId);
            Assert.Equal("ios", device.Platform);

            var otherEmail = AppFixture.NewEmail();
            var other = app.Member().SignUp(otherEmail);
            app.EnsureSignedOut();
            app.SignIn(otherEmail, Password);
            app.Phone.WaitFor("MESSAGE BOARD", AppFixture.Patience);
            // After signing in as someone else, the same token now points to the other user.
            // SingleOrDefault throws if the token appears on two rows, so it also proves that no
            // second row was added.
            Assert.Equal(other.Id, app.Store.Devices.SingleOrDefault(d => d.Uid == AppSettings.UserDeviceToken).UserId);
        }

        [Fact]
        public void EachNotificationRefreshesWhatItNamesAtOnce()
        {
            app.SignUp(email, Password);
            var other = OtherMember();
            // The other adult's child is added after the mob switch, so it belongs to the person's
            // mob.
            var child = other.AddChild("Cody", "c" + email.Substring(1, 10), Password);
            var childId = (int)child["id"];
            other.Send("POST", "api/fridge/" + other.Id + "/note/add", new JsonObject { ["text"] = "Milk is in the door" });
            other.Send("POST", "api/events/add", new JsonObject { ["title"] = "Swimming", ["start_date"] = "2026-12-20T10:00:00Z", ["end_date"] = "2026-12-20T11:00:00Z" });
            other.Send("POST", "api/children/" + childId + "/wish/add", new JsonObject { ["category"] = "Toys", ["text"] = "A kite" });
            // Only the person is named as a participant, so the topic and its message reach the
            // phone.
            var topic = (int)other.Send("POST", "api/topics/add", new JsonObject { ["subject"] = "Weekend", ["message"] = "Who drives?", ["participates"] = new JsonArray(AppSettings.UserID) })["id"];
            other.Send("POST", "api/topics/" + topic + "/message/add", new JsonObject { ["text"] = "I can on Saturday" });

            var fridge = Resolver.Resolve<IFridgeManager>();
            var calendar = Resolver.Resolve<ICalendarManager>();
            var accounts = Resolver.Resolve<IAccountManager>();
            var messages = Resolver.Resolve<IMessagesManager>();
            // Each command names one kind of notification, and some carry an id. The assertion
            // after each one does not wait, so the phone must already hold the named item when
            // Execute returns.
            app.Phone.Execute("notify mimetro.new_fridge_item");
            Assert.True(OnPhone(() => fridge.Fridge.Any(f => f.text == "Milk is in the door")));
            app.Phone.Execute("notify mimetro.new_event");
            Assert.True(OnPhone(() => calendar.Events.Values.Any(e => e.title == "Swimming")));
            app.Phone.Execute("notify mimetro.new_member_by_invitation user_id=" + other.Id);
            Assert.True(OnPhone(() => accounts.Accounts.ContainsKey(other.Id)));
            app.Phone.Execute("notify mimetro.new_wish child_id=" + childId);
            // The wish notification names the child, and the wish then shows in that child's data.
            Assert.True(OnPhone(() => accounts.Users[childId].wishes.Any(w => w.text == "A kite")));
            app.Phone.Execute("notify mimetro.new_message topic_id=" + topic);
            Assert.True(OnPhone(() => messages.Topics.Single(t => t.id == topic).messages.Any(m => m.text == "I can on Saturday")));
            // Handling the notifications leaves the phone on Home.
            Assert.NotNull(app.Phone.Find("MESSAGE BOARD"));
        }

        [Fact]
        public void AfterSleepAndResumeHomeBringsWhatOthersAddedMeanwhile()
        {
            app.SignUp(email, Password);
            var other = OtherMember();
            app.Phone.Tap("RESOURCES");
            // The phone sleeps on the Resources page while the other adult adds a note.
            app.Phone.Sleep();
            other.Send("POST", "api/fridge/" + other.Id + "/note/add", new JsonObject { ["text"] = "Bins go out tonight" });
            app.Phone.Resume();

            // Going Back to Home after the resume is what brings in the new data.
            app.Phone.Back();

            app.Phone.WaitFor("MESSAGE BOARD", AppFixture.Patience);
            // Both the note and the other adult's user model must be loaded before the wait limit
            // runs out.
            Assert.True(app.Phone.WaitUntil(() => Resolver.Resolve<IFridgeManager>().Fridge.Any(f => f.text == "Bins go out tonight")
                && AppContext.Current.GetUserModel(other.Id) != null, AppFixture.Patience));
        }

        [Fact]
        public void OnAndroidResumingOnHomeBringsWhatOthersAddedMeanwhile()
        {
            app.SignUp(email, Password);
            var other = OtherMember();
            // The platform is switched to Android, and the finally block sets it back to iOS
            // because other tests expect iOS, such as the "ios" device check.
            Xamarin.Forms.Device.RuntimePlatform = Xamarin.Forms.Device.Android;
            try
            {
                // Here the phone sleeps and resumes on Home itself, with no navigation in between.
                app.Phone.Sleep();
                other.Send("POST", "api/fridge/" + other.Id + "/note/add", new JsonObject { ["text"] = "Bins go out tonight" });
                app.Phone.Resume();

                Assert.True(app.Phone.WaitUntil(() => Resolver.Resolve<IFridgeManager>().Fridge.Any(f => f.text == "Bins go out tonight"), AppFixture.Patience));
                app.Phone.Tap("FRIDGE");
                // The note is also shown on the Fridge page.
                app.Phone.WaitFor("Bins go out tonight", AppFixture.Patience);
            }
            finally { Xamarin.Forms.Device.RuntimePlatform = Xamarin.Forms.Device.iOS; }
        }

        [Fact]
        public void ResourcesHintShowsOnceThenThePrivacyBannerUntilTapped()
        {
            const string Hint = "Swap between Adult and Child tips", Banner = "These links leave MimeTro; nothing about you is shared.";
            app.SignUp(email, Password);
            app.Phone.Tap("RESOURCES");
            // On the first visit only the hint shows, not the banner.
            app.Phone.WaitFor(Hint, AppFixture.Patience);
            Assert.Null(app.Phone.Find(Banner));
            app.Phone.Back();

            app.Phone.Tap("RESOURCES");
            // On the second visit the privacy banner shows, and it stays until tapped.
            app.Phone.WaitFor(Banner, AppFixture.Patience);
            app.Phone.Tap(Banner);
            Assert.Null(app.Phone.Find(Banner));
            Assert.Null(app.Phone.Find(Hint));
            app.EnsureSignedOut();

            // After signing out and back in, neither the hint nor the banner comes back.
            app.SignIn(email, Password);
            app.Phone.WaitFor("RESOURCES", AppFixture.Patience);
            app.Phone.Tap("RESOURCES");
            app.Phone.WaitFor("Plan the week", AppFixture.Patience);
            Assert.Null(app.Phone.Find(Banner));
            Assert.Null(app.Phone.Find(Hint));
        }

        [Fact]
        public void HomeHintGoesOnceThePersonActsOnIt()
        {
            app.SignUp(email, Password);
            // Right after signing up, Home shows the profile hint.
            Assert.NotNull(app.Phone.Find("Edit your profile"));

            app.Phone.Tap("Edit your profile");
            app.Phone.Back();

            app.Phone.WaitFor("MESSAGE BOARD", AppFixture.Patience);
            // Once the hint has been tapped and Home is shown again, the hint is gone.
            Assert.Null(app.Phone.Find("Edit your profile"));
        }
    }
}
