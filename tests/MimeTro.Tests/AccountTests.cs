/*
 * Signs up, in and out on the console phone through the shared AppFixture, checking that Home is
 * reached or the app's message is shown. Each test starts from the splash with a new email, and
 * the fixture's FillSignUp, SignUp and SignIn supply the form steps.
 */
using Xunit;

namespace MimeTro.Tests
{
    // Signing up, in and out, as a person does on the phone.
    [Collection("app")]
    public class AccountTests
    {
        readonly AppFixture app;
        readonly string email = AppFixture.NewEmail();

        public AccountTests(AppFixture app)
        {
            this.app = app;
            app.EnsureSignedOut();
        }

        [Fact]
        public void SigningUpWithTheTermsAcceptedGoesThroughTheOnboardingToHome()
        {
            // FillSignUp stops after ticking the terms, so this test itself checks the first adult
            // slide before Skip.
            app.FillSignUp(email, "secret1");

            app.Phone.WaitFor("Invite family members and make a Mob in this app", AppFixture.Patience);
            app.Phone.Tap("Skip");
            app.Phone.WaitFor("MESSAGE BOARD", AppFixture.Patience);
            Assert.NotNull(app.Phone.Find("DIARY"));
            Assert.NotNull(app.Phone.Find("Ann"));
        }

        [Fact]
        public void SigningUpWithAnEmailAlreadyInUseShowsTheAppsMessage()
        {
            app.SignUp(email, "secret1");
            app.EnsureSignedOut();

            app.FillSignUp(email, "other22");

            app.Phone.WaitFor("This email address is already signed up to MimeTro. You can login with it or sign up with a different email.", AppFixture.Patience);
            // The check ensures the refused sign-up never reaches Home.
            Assert.Null(app.Phone.Find("MESSAGE BOARD"));
        }

        [Fact]
        public void SigningInReachesHome()
        {
            app.SignUp(email, "secret1");
            app.EnsureSignedOut();

            app.SignIn(email, "secret1");

            app.Phone.WaitFor("MESSAGE BOARD", AppFixture.Patience);
            Assert.NotNull(app.Phone.Find("KIDS ZONE"));
        }

        [Fact]
        public void SigningInWithAWrongPasswordShowsTheMessage()
        {
            app.SignUp(email, "secret1");
            app.EnsureSignedOut();

            app.SignIn(email, "wrong-password");

            app.Phone.WaitFor("The username or password is incorrect.", AppFixture.Patience);
            Assert.Null(app.Phone.Find("MESSAGE BOARD"));
        }

        [Fact]
        public void LoggingOutReturnsToTheSplash()
        {
            app.SignUp(email, "secret1");

            app.Phone.Menu();
            app.Phone.Tap("LOGOUT");
            // PendingAlert is read straight away, so the question is expected as soon as LOGOUT is
            // tapped.
            Assert.Contains("Are you sure you want to logout?", app.Phone.PendingAlert);
            app.Phone.Answer("OK");

            Assert.True(app.Phone.WaitUntil(() => app.OnSplash, AppFixture.Patience), app.Phone.Screen());
        }
    }
}
