using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using MimeTro.Console;
using MimeTro.Server;
using Xamarin.Forms.Platform.Console;
using Xunit;

// The app keeps static state (App.Instance, AppContext.Current, Resolver, CrossSettings): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MimeTro.Tests
{
    // The backend stand-in on a free loopback port and the app on a console phone, started the way the console start does.
    public sealed class AppFixture : IDisposable
    {
        /// <summary>
        /// One wait limit for every screen change in the tests; it is sized for the slowest step,
        /// not the typical one.
        /// </summary>
        public static readonly TimeSpan Patience = TimeSpan.FromSeconds(15);
        readonly WebApplication server;
        /// <summary>
        /// A data folder of its own for each fixture, so the app starts with no stored sign-in; it
        /// is deleted in Dispose.
        /// </summary>
        readonly string data = Path.Combine(Path.GetTempPath(), "mimetro-tests-" + Guid.NewGuid().ToString("N"));

        public AppFixture()
        {
            // Port 0 lets the OS pick a free port; after start, server.Urls holds the address
            // actually bound, which the phone and Backend use.
            server = ServerApp.StartAsync("http://127.0.0.1:0").GetAwaiter().GetResult();
            Phone = Startup.Launch(ConsoleSettings.Parse(new[] { "--api", server.Urls.First(), "--data", data }));
        }

        public ConsolePlatform Phone { get; }

        // Another member, calling the backend stand-in directly.
        public Backend Member() => new Backend(server.Urls.First());

        // What the backend stand-in holds.
        public Store Store => (Store)server.Services.GetService(typeof(Store));

        /// <summary>
        /// "t" plus 12 hex digits of a new Guid, so every call gives a different address.
        /// </summary>
        public static string NewEmail() => "t" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";

        /// <summary>
        /// The splash is recognised only by LOGIN and SIGN UP both showing.
        /// </summary>
        public bool OnSplash => Phone.Items.Any(i => i.Text == "LOGIN") && Phone.Items.Any(i => i.Text == "SIGN UP");

        // Back to the splash as a person would: answer what is asked, close open pages, or menu → LOGOUT → OK.
        public void EnsureSignedOut()
        {
            // At most 8 steps, so a screen none of the branches can leave ends the loop, and the
            // wait below then fails after Patience.
            for (var i = 0; i < 8 && !OnSplash; i++)
            {
                var alert = Phone.PendingAlert;
                if (alert != null) Phone.Answer(alert.Contains("logout") ? "OK" : "1");
                else if (Phone.Find("LOGOUT") != null) Phone.Tap("LOGOUT");
                else if (Phone.Screen().Contains("= menu")) Phone.Menu();
                else if (!Phone.WaitUntil(() => OnSplash, TimeSpan.FromSeconds(1))) Phone.Back();
            }
            Phone.WaitFor("SIGN UP", Patience);
        }

        // Splash → SIGN UP → the form → NEXT → tick the terms.
        public void FillSignUp(string email, string password)
        {
            Phone.Tap("SIGN UP");
            Phone.Type("First Name", "Ann");
            Phone.Type("Email", email);
            Phone.Type("Password", password);
            Phone.Type("Name your mob", "Testers");
            Phone.Tap("NEXT");
            Phone.WaitFor("Terms & Conditions", Patience);
            // Ticking the terms is the last step; callers wait for whatever the app shows next.
            Phone.Tap("terms.png");
        }

        // A new account, through sign-up and the onboarding, ending on Home.
        public void SignUp(string email, string password)
        {
            FillSignUp(email, password);
            Phone.WaitFor("Skip", Patience);
            Phone.Tap("Skip");
            Phone.WaitFor("MESSAGE BOARD", Patience);
        }

        // Splash → LOGIN → email and password → LOG IN.
        public void SignIn(string email, string password)
        {
            Phone.Tap("LOGIN");
            Phone.Type("Email or username", email);
            Phone.Type("Password", password);
            Phone.Tap("LOG IN");
        }

        public void Dispose()
        {
            Phone.Dispose();
            server.StopAsync().GetAwaiter().GetResult();
            // DirectoryNotFoundException is an IOException, so a folder that is already gone or
            // still in use never fails the run.
            try { Directory.Delete(data, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// The "app" collection creates one AppFixture and shares it with every test class marked
    /// [Collection("app")].
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
