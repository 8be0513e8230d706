/*
 * Drives the fridge screen through the phone driver and checks each outcome twice: by what the
 * screen lists and by what the backend returns for the member's fridge. Each test gets a freshly
 * signed-up member from the constructor, so the backend fridge starts empty and Fridge() can
 * assert emptiness or a single item. Helpers open the fridge and the add menu and count or tap
 * items by exact text. A closed loopback port lets one test make a picture upload fail before
 * retrying it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using MimeTro.Core;
using Xunit;

namespace MimeTro.Tests
{
    // The mob's fridge: viewing it and posting notes, pictures and magnets, as a person does on the phone.
    [Collection("app")]
    public class FridgeTests
    {
        const string Hint = "Share a note, photo or fridge magnet with the mob";
        readonly AppFixture app;
        readonly string email = AppFixture.NewEmail();

        /// <summary>
        /// xUnit builds a new instance for each test, so every test signs out whatever the shared
        /// fixture left signed in and signs up an unused address; the tests then tap FRIDGE
        /// straight away, relying on the phone being signed in as that member.
        /// </summary>
        public FridgeTests(AppFixture app)
        {
            this.app = app;
            app.EnsureSignedOut();
            app.SignUp(email, "secret1");
        }

        // Home → FRIDGE, then the first-time hint once the fridge has swung in and takes taps.
        void OpenFridge()
        {
            app.Phone.Tap("FRIDGE");
            app.Phone.WaitFor(Hint, AppFixture.Patience);
        }

        // + → Note, Picture or Magnet.
        void Add(string what)
        {
            app.Phone.Tap("add");
            app.Phone.Tap(what);
        }

        /// <summary>
        /// Reads the member's fridge with a separate backend client, independent of the phone, so
        /// tests can prove that a refused or cancelled post stored nothing.
        /// </summary>
        JsonArray Fridge()
        {
            var me = app.Member().SignIn(email, "secret1");
            return me.Send("GET", "api/fridge/" + me.Id).AsArray();
        }

        // A loopback port nobody listens on: the phone has no way to the backend.
        static int ClosedPort()
        {
            // Port 0 makes the OS pick a free port; stopping the listener at once leaves that port
            // with nothing listening, so connections to it are refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Counts exact matches only; opening a preview adds a second item with the same text, so
        /// the count goes 1, then 2, then back to 1 as the preview opens and closes.
        /// </summary>
        int Shown(string text) => app.Phone.Items.Count(i => i.Text == text);

        // The preview is drawn after the fridge: the last item showing the same.
        void TapPreview(string text) => app.Phone.Tap(app.Phone.Items.Last(i => i.Text == text).Number);

        [Fact]
        public void TheFridgeShowsWhatTheMobPostedAndPreviewsAnItem()
        {
            var bobEmail = AppFixture.NewEmail();
            app.Member().SignIn(email, "secret1").Send("POST", "api/members/invite", new JsonObject { ["email"] = bobEmail });
            var bob = app.Member().SignUp(bobEmail);
            // The invitee switches to the first inactive mob in his list, the one he was invited
            // to, so his note and magnet land on the fridge the phone shows.
            bob.Send("POST", "api/mobsters/" + bob.Send("GET", "api/mobsters").AsArray().First(m => !(bool)m["active"])["id"] + "/change");
            bob.Send("POST", "api/fridge/" + bob.Id + "/note/add", new JsonObject { ["text"] = "Gone to the shops" });
            bob.Send("POST", "api/fridge/" + bob.Id + "/magnet/add", new JsonObject { ["id"] = 53 });

            OpenFridge();

            var magnet = app.Phone.Items.Single(i => i.Text.Contains("magnets/sun.jpg")).Text;
            app.Phone.Tap("Bob | Gone to the shops");
            Assert.Equal(2, Shown("Bob | Gone to the shops"));
            TapPreview("Bob | Gone to the shops");
            Assert.Equal(1, Shown("Bob | Gone to the shops"));
            app.Phone.Tap(magnet);
            Assert.Equal(2, Shown(magnet));
            TapPreview(magnet);
            Assert.Equal(1, Shown(magnet));
        }

        [Fact]
        public void PostingANoteShowsAddingNoteThenPutsItOnTheFridge()
        {
            OpenFridge();
            Add("add_note");
            app.Phone.WaitFor("Write a note");
            app.Phone.Type("text", "Milk is in the door");

            // Clicking and reading the HUD in the same UI-thread call catches it while the note is
            // being posted; the assertions after WaitFor expect it gone.
            var tick = (Xamarin.Forms.Button)app.Phone.Find("image add_dark");
            Assert.Equal("Adding note", app.Phone.Invoke(() => { tick.SendClicked(); return app.Phone.Hud; }));
            app.Phone.WaitFor("Ann | Milk is in the door", AppFixture.Patience);

            Assert.Null(app.Phone.Hud);
            Assert.Null(app.Phone.Find("Write a note"));
        }

        [Fact]
        public void ABlankNoteDoesNothingAProfaneOneShowsTheBannerAndCrossCancels()
        {
            OpenFridge();
            Add("add_note");
            app.Phone.Tap("image add_dark");
            Assert.NotNull(app.Phone.Find("Write a note"));

            app.Phone.Type("text", "this is stupid");
            app.Phone.Tap("image add_dark");
            app.Phone.WaitFor("Please keep it clean: that word is not allowed.", AppFixture.Patience);

            // Neither the blank nor the profane note reached the backend, so once the cross closes
            // the editor the fridge is still empty.
            app.Phone.Tap("image close_dark");
            Assert.Null(app.Phone.Find("Write a note"));
            Assert.Empty(Fridge());
        }

        [Fact]
        public void PostingAPictureFromTheLibraryPutsItOnTheFridgeAtItsSize()
        {
            // A real 40×30 JPEG, so the stored width and height can be compared with the file.
            var path = Path.Combine(Path.GetTempPath(), "mimetro-fridge-" + Guid.NewGuid().ToString("N") + ".jpg");
            using (var image = new Image<Rgb24>(40, 30))
                image.SaveAsJpeg(path);
            OpenFridge();

            Add("add_picture");
            app.Phone.Answer("Choose from library");
            app.Phone.Answer(path);
            app.Phone.WaitFor("Add a picture");
            app.Phone.Type("Add a caption", "Our cat");
            var live = Api.BaseUri;
            // Only the first tap goes to the closed port, making the upload fail; the finally
            // restores the live address even if the tap throws, since this setting outlives the
            // test.
            Api.Configure(live.Scheme, live.Host, ClosedPort());
            try { app.Phone.Tap("image add_dark"); }
            finally { Api.Configure(live.Scheme, live.Host, live.Port); }
            Assert.Contains("An error occurred while adding a picture, please try again", app.Phone.PendingAlert);
            app.Phone.Answer("Ok");
            app.Phone.Type("Add a caption", "Our cat");
            app.Phone.Tap("image add_dark");

            var item = app.Phone.Items.Single(i => i.Text.Contains("/content/pictures/")).Text;
            app.Phone.Tap(item);
            Assert.NotNull(app.Phone.Find("Our cat"));
            var stored = Fridge().Single();
            // The backend keeps the picture's own size, 40 by 30, along with the caption.
            Assert.Equal(("image", "Our cat", 40, 30), ((string)stored["type"], (string)stored["text"], (int)stored["image"][0]["width"], (int)stored["image"][0]["height"]));
            File.Delete(path);
        }

        [Fact]
        public void NoPictureTakenSaysTheSaveFailed()
        {
            OpenFridge();

            Add("add_picture");
            app.Phone.Answer("Take photo");
            // An empty answer to the camera returns no photo, which the app reports as a failed
            // save.
            app.Phone.Answer("");

            Assert.Contains("Failed to save photo.", app.Phone.PendingAlert);
            app.Phone.Answer("Ok");
            Assert.Empty(Fridge());
        }

        [Fact]
        public void StickingAMagnetPutsItOnTheFridge()
        {
            OpenFridge();

            Add("add_magnet");
            app.Phone.WaitFor("Add a magnet");
            Assert.Equal(3, app.Phone.Items.Count(i => i.Text.Contains("/content/magnets/")));
            app.Phone.Tap("magnets/star.jpg");

            Assert.Null(app.Phone.Find("Add a magnet"));
            Assert.Single(app.Phone.Items, i => i.Text.Contains("magnets/star.jpg"));
            // The single stored fridge item refers to the tapped magnet by its id.
            Assert.Equal(52, (int)Fridge().Single()["magnet_id"]);
        }
    }
}
