/*
 * Drives the app on a console phone through account jobs beyond plain sign-up: a child signing in
 * by username, the forgotten-password flow, choosing between mobs, the onboarding reached from the
 * menu, and the sign-up checks. AccountJobsTests uses the shared "app" collection fixture, so
 * every test runs against one server and one phone. xUnit builds a new instance for each test, and
 * its constructor first returns the phone to the splash. Helpers mix phone steps with direct
 * backend calls through Backend to set up a second member. AppRestartTests builds its own server,
 * phone and data folder for each test, so it can stop and relaunch them without touching the
 * shared fixture.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using MimeTro.Console;
using MimeTro.Server;
using Xamarin.Forms.Platform.Console;
using Xunit;

namespace MimeTro.Tests
{
    // A child's sign in, forgotten passwords, choosing a mob, the onboarding from the menu and the sign-up checks.
    [Collection("app")]
    public class AccountJobsTests
    {
        /// <summary>
        /// The shared fixture: state left on its server or phone by one test is still there for the
        /// next.
        /// </summary>
        readonly AppFixture app;
        /// <summary>
        /// A new address for each test instance, so sign-ups never clash with accounts that earlier
        /// tests left on the shared server.
        /// </summary>
        readonly string email = AppFixture.NewEmail();

        public AccountJobsTests(AppFixture app)
        {
            this.app = app;
            // Earlier tests may leave the shared phone on any page; starting from the splash lets
            // each test begin with LOGIN or SIGN UP.
            app.EnsureSignedOut();
        }

        ConsolePlatform Phone => app.Phone;

        // The person on the phone signed up, invited into Bob's mob "Other", then signed in again: on Choose a Mob.
        Backend SignInToTwoMobs()
        {
            app.SignUp(email, "secret1");
            // Bob signs up through the backend rather than the phone; the tests later find his mob
            // as "Other".
            var bob = app.Member().SignUp(AppFixture.NewEmail());
            // Send throws InvalidOperationException on any non-success reply, so a refused invite
            // stops the test here.
            bob.Send("POST", "api/members/invite", new JsonObject { ["email"] = email });
            app.EnsureSignedOut();
            // The phone user now belongs to two mobs, so the next wait expects Choose a Mob rather
            // than Home.
            app.SignIn(email, "secret1");
            Phone.WaitFor("Choose a Mob", AppFixture.Patience);
            // Bob is returned so that a test can keep acting as the other member, as
            // AFailedSwitchOfMobSaysSo does when it removes the phone user.
            return bob;
        }

        // The onboarding slides, one swipe apart, then Continue on the last: Home.
        void SwipeThroughToHome(params string[] slides)
        {
            for (var i = 0; i < slides.Length; i++)
            {
                // The first slide is already showing, so n slides take n-1 swipes: three slides
                // give swipes before the second and third only.
                if (i > 0)
                    Phone.Swipe();
                Phone.WaitFor(slides[i], AppFixture.Patience);
            }
            Phone.Tap("Continue");
            // Throughout these tests, "MESSAGE BOARD" is the mark that Home is showing.
            Phone.WaitFor("MESSAGE BOARD", AppFixture.Patience);
        }

        // On Choose a Mob: the mob, then its Our Mob, until the member is listed.
        void ChooseThenOpenOurMob(string mob, string member)
        {
            Phone.Tap(mob);
            Phone.WaitFor("MESSAGE BOARD", AppFixture.Patience);
            Phone.Tap("OUR MOB");
            Phone.WaitFor(member, AppFixture.Patience);
        }

        void OpenForgotPassword(string name)
        {
            // The name typed into the login field carries over to the Forgotten Password form, as
            // the check on "Email address" in AForgottenPasswordIsReplacedByTheOneEmailed shows.
            Phone.Tap("LOGIN");
            Phone.Type("Email or username", name);
            Phone.Tap("FORGOT PASSWORD?");
            Phone.WaitFor("Forgotten Password", AppFixture.Patience);
        }

        [Fact]
        public void AChildSignsInByUsernameThroughTheChildOnboardingToHome()
        {
            // A unique username: "kid" plus the first 8 hex characters of a new GUID in "N"
            // format, 11 characters in all.
            var username = "kid" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Only the parent's account and the child are made through the backend; the child then
            // signs in on the phone by username, not email.
            app.Member().SignUp(email).AddChild("Tim", username, "kid123");

            app.SignIn(username, "kid123");

            SwipeThroughToHome("Use messages to talk to your mob", "Tell everyone your favourite things and wishes", "Stick photos on the fridge - and loads more!");
            Assert.NotNull(Phone.Find("Tim"));
            // The invite line is expected only among the adult slides, so its absence shows the
            // child onboarding was used.
            Assert.Null(Phone.Find("Invite other adults or add the kids"));
        }

        [Fact]
        public void SigningInWithoutAPasswordAsksForBoth()
        {
            // An empty password gets the same message whatever username is given.
            app.SignIn("someone", "");

            Phone.WaitFor("Please enter a valid username and password.", AppFixture.Patience);
        }

        [Fact]
        public void AForgottenPasswordIsReplacedByTheOneEmailed()
        {
            var member = app.Member().SignUp(email, "secret1");
            OpenForgotPassword(email);
            Assert.Equal(email, Phone.Items.Single(i => i.Text == "Email address").Value);

            var console = System.Console.Out;
            // The new password is read from console output. Console.Out is redirected only for the
            // SEND tap and put back in finally, so a throwing tap cannot leave later tests writing
            // to the StringWriter.
            var mail = new StringWriter();
            System.Console.SetOut(mail);
            try { Phone.Tap("SEND"); }
            finally { System.Console.SetOut(console); }

            Phone.WaitFor("Thanks, please check your email for your new password.", AppFixture.Patience);
            // SEND disappears once a reset succeeds, so it cannot be sent twice.
            Assert.DoesNotContain(Phone.Items, i => i.Text == "SEND");
            // Takes the first run of non-space characters after " is " on the "Email to <address>:
            // " line. Regex.Escape makes the dots in the address match literally.
            var password = Regex.Match(mail.ToString(), "Email to " + Regex.Escape(email) + ": .* is (\\S+)").Groups[1].Value;
            // The old password must now be refused: Backend.SignIn throws
            // InvalidOperationException when the server rejects it.
            Assert.Throws<InvalidOperationException>(() => app.Member().SignIn(email, "secret1"));
            // Back on the login form, the email is still entered, so only the new password is
            // typed.
            Phone.Back();
            Phone.Type("Password", password);
            Phone.Tap("LOG IN");
            Phone.WaitFor("MESSAGE BOARD", AppFixture.Patience);
        }

        [Fact]
        public void ForgotPasswordRefusesMalformedAndUnknownEmailsThenAsksToTryLater()
        {
            // The name given here does not matter, because the Email address field is retyped
            // straight after.
            OpenForgotPassword("nobody");
            Phone.Type("Email address", "nobody@");
            Phone.Tap("SEND");
            Phone.WaitFor("That's not a proper email address, try something like you@somewhere.com", AppFixture.Patience);

            Phone.Type("Email address", email);
            Phone.Tap("SEND");
            Phone.WaitFor("That's not an email address we recognise, please try again.", AppFixture.Patience);
            // After the unknown-address reply, three more SENDs bring the try-later message; SEND
            // is then gone, so there is no further attempt.
            for (var i = 0; i < 3; i++)
                Phone.Tap("SEND");
            Phone.WaitFor("Sorry, please try again later.", AppFixture.Patience);
            Assert.DoesNotContain(Phone.Items, i => i.Text == "SEND");
        }

        [Fact]
        public void APersonInTwoMobsChoosesOneAtSignIn()
        {
            SignInToTwoMobs();
            // The phone user's own mob, "Testers", comes from AppFixture.SignUp and is listed
            // beside Bob's "Other".
            Assert.NotNull(Phone.Find("Testers"));
            Assert.Contains("Joined", Phone.Screen());

            ChooseThenOpenOurMob("Other", "Bob");

            // Ann is the first name AppFixture.SignUp gives the phone user, so she appears among
            // Other's members after the invite.
            Assert.NotNull(Phone.Find("Ann"));
        }

        [Fact]
        public void GoingBackFromChooseAMobLetsYouLogInAgain()
        {
            SignInToTwoMobs();

            // Back from Choose a Mob returns to the login form with the fields kept, so LOG IN
            // alone is expected to reach Home.
            Phone.Back();
            Phone.Tap("LOG IN");

            Phone.WaitFor("MESSAGE BOARD", AppFixture.Patience);
        }

        [Fact]
        public void ChangeMobInTheMenuSwitchesToTheOtherMob()
        {
            SignInToTwoMobs();
            Phone.Tap("Other");
            Phone.WaitFor("MESSAGE BOARD", AppFixture.Patience);
            Phone.Menu();
            Phone.Tap("CHANGE MOB");
            Phone.WaitFor("Choose a Mob", AppFixture.Patience);
            // Closing Choose a Mob without picking returns Home on the mob already chosen.
            Phone.Tap("header_close.png");
            Phone.WaitFor("MESSAGE BOARD", AppFixture.Patience);

            Phone.Menu();
            Phone.Tap("CHANGE MOB");
            ChooseThenOpenOurMob("Testers", "Ann");

            // Bob belongs only to Other, so his absence shows Our Mob now lists Testers.
            Assert.Null(Phone.Find("Bob"));
        }

        [Fact]
        public void ChangeMobIsOnlyInTheMenuOfAPersonInMoreThanOneMob()
        {
            app.SignUp(email, "secret1");

            Phone.Menu();

            // Waiting for LOGOUT makes sure the menu is open; without it, the Null check could
            // pass only because the menu had not been drawn yet.
            Phone.WaitFor("LOGOUT", AppFixture.Patience);
            Assert.Null(Phone.Find("CHANGE MOB"));
        }

        [Fact]
        public void AFailedSwitchOfMobSaysSo()
        {
            var bob = SignInToTwoMobs();
            // Bob looks up the phone user's member record in his mob by email, to get the id the
            // remove call needs.
            var me = bob.Send("GET", "api/members").AsArray().Single(m => (string)m["email"] == email);
            // The membership is removed while the phone still shows Other on Choose a Mob, so
            // tapping it must fail.
            bob.Send("DELETE", "api/members/" + (int)me["id"] + "/remove");

            Phone.Tap("Other");

            // The first alert is answered whatever it says; only the second is checked for the
            // apology. Screen() is the failure message, so a timeout shows what the phone
            // displayed.
            Phone.WaitUntil(() => Phone.PendingAlert != null, AppFixture.Patience);
            Phone.Answer("OK");
            Assert.True(Phone.WaitUntil(() => Phone.PendingAlert?.Contains("I'm sorry. I'm afraid I can't do that.") == true, AppFixture.Patience), Phone.Screen());
            Phone.Answer("OK");
            Phone.Tap("header_close.png");
            Phone.WaitFor("MESSAGE BOARD", AppFixture.Patience);
        }

        [Fact]
        public void OnboardingFromTheMenuShowsTheAdultSlidesThenHome()
        {
            app.SignUp(email, "secret1");

            Phone.Menu();
            Phone.Tap("ONBOARDING");

            SwipeThroughToHome("Invite family members and make a Mob in this app", "Use Messages to talk to the whole mob",
                "Share events and keep track of the kids in the Diary", "Stick photos on the fridge - and loads more!");
        }

        [Fact]
        public void AnInvitedEmailThatSignsUpJoinsTheMobThatInvitedIt()
        {
            // The invite is sent before the email has any account.
            app.Member().SignUp(AppFixture.NewEmail()).Send("POST", "api/members/invite", new JsonObject { ["email"] = email });

            // Signing up with the invited email gives the phone user both Testers and the inviting
            // mob, hence Choose a Mob at the next sign-in.
            app.SignUp(email, "secret1");

            app.EnsureSignedOut();
            app.SignIn(email, "secret1");
            Phone.WaitFor("Choose a Mob", AppFixture.Patience);
            ChooseThenOpenOurMob("Other", "Bob");
        }

        [Fact]
        public void SignUpAsksForEveryFieldAndAProperEmail()
        {
            Phone.Tap("SIGN UP");
            Phone.Type("First Name", "Ann");
            Phone.Type("Email", email);
            Phone.Type("Password", "secret1");
            Phone.Tap("NEXT");
            // Every field but the mob name is filled, so the missing mob name alone brings this
            // message.
            Phone.WaitFor("Please enter a name, email, password and a name for your mob.", AppFixture.Patience);

            Phone.Type("Name your mob", "Testers");
            // Now every field is filled, but the email has no dot after the @, which brings the
            // email message instead.
            Phone.Type("Email", "ann@somewhere");
            Phone.Tap("NEXT");
            Phone.WaitFor("Please enter a proper email address, something like this you@somewhere.com", AppFixture.Patience);
        }
    }

    // Quitting and starting the app again, and the backend restarted or stopped under it: a server and phone of its own.
    public sealed class AppRestartTests : IDisposable
    {
        /// <summary>
        /// A folder of its own, passed to each launch, so the app's saved state outlives a relaunch
        /// through Start.
        /// </summary>
        readonly string data = Path.Combine(Path.GetTempPath(), "mimetro-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The address is kept so that RestartServer can start the new server on the same URL the
        /// app was launched with.
        /// </summary>
        readonly string url;
        WebApplication server;
        ConsolePlatform phone;

        public AppRestartTests()
        {
            // Port 0 lets the operating system pick a free port; the address actually bound is
            // read back on the next line.
            server = ServerApp.StartAsync("http://127.0.0.1:0").GetAwaiter().GetResult();
            url = server.Urls.First();
            Start();
            // Ann signs up through the terms and Skip, so each test starts signed in on Home.
            phone.Tap("SIGN UP");
            phone.Type("First Name", "Ann");
            phone.Type("Email", AppFixture.NewEmail());
            phone.Type("Password", "secret1");
            phone.Type("Name your mob", "Testers");
            phone.Tap("NEXT");
            phone.WaitFor("Terms & Conditions", AppFixture.Patience);
            phone.Tap("terms.png");
            phone.WaitFor("Skip", AppFixture.Patience);
            phone.Tap("Skip");
            phone.WaitFor("MESSAGE BOARD", AppFixture.Patience);
        }

        // The app started again (or for the first time) on the same data folder.
        void Start()
        {
            // The null-conditional covers the first call from the constructor, when no phone
            // exists yet.
            phone?.Dispose();
            phone = Startup.Launch(ConsoleSettings.Parse(new[] { "--api", url, "--data", data }));
        }

        // A fresh backend on the same address: it knows nobody.
        void RestartServer(bool start = true)
        {
            server?.StopAsync().GetAwaiter().GetResult();
            // With start false the field becomes null, so a later call skips StopAsync; Dispose
            // relies on this after ACallToAStoppedBackendSaysItCannotConnect.
            server = start ? ServerApp.StartAsync(url).GetAwaiter().GetResult() : null;
        }

        bool OnSplash() => phone.Find("LOGIN") != null && phone.Find("SIGN UP") != null;

        [Fact]
        public void StartingAgainGoesStraightHomeUnlessTheBackendForgotTheToken()
        {
            Start();
            phone.WaitFor("MESSAGE BOARD", AppFixture.Patience);
            Assert.NotNull(phone.Find("Ann"));

            // The new server holds no accounts, so the token the app saved is refused and the
            // relaunch must land on the splash.
            RestartServer();
            Start();
            Assert.True(phone.WaitUntil(OnSplash, AppFixture.Patience), phone.Screen());
        }

        [Fact]
        public void ASessionTheBackendForgotEndsOnTheSplash()
        {
            RestartServer();

            phone.Tap("MESSAGE BOARD");

            Assert.True(phone.WaitUntil(() => phone.PendingAlert?.Contains("You are no longer logged in.") == true, AppFixture.Patience), phone.Screen());
            // Both texts are checked in the one alert: the session message and "Network Error".
            Assert.Contains("Network Error", phone.PendingAlert);
            phone.Answer("OK");
            Assert.True(phone.WaitUntil(OnSplash, AppFixture.Patience), phone.Screen());
        }

        [Fact]
        public void ACallToAStoppedBackendSaysItCannotConnect()
        {
            RestartServer(false);

            phone.Tap("MESSAGE BOARD");

            Assert.True(phone.WaitUntil(() => phone.PendingAlert?.Contains("MimeTro is unable to connect to the server at this time.") == true, AppFixture.Patience), phone.Screen());
            phone.Answer("OK");
        }

        public void Dispose()
        {
            phone.Dispose();
            RestartServer(false);
            // An IOException while deleting the folder is ignored, so leftover files never fail a
            // test that has already passed.
            try { Directory.Delete(data, true); } catch (IOException) { }
        }
    }
}
