/*
 * Runs the kids zone from both sides. The constructor signs up a parent and creates a child login,
 * and the phone then signs in as the parent, who may only view, or as the child, who adds and
 * edits favourite things and wishes. Data is seeded and checked through a backend client for each
 * role, with Saved reading the child's record as the parent sees it. Pictures come from one shared
 * JPEG chosen from the library, and the Pictures property counts content URLs in the screen dump.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xamarin.Forms;
using Xunit;

namespace MimeTro.Tests
{
    // The kids zone: a parent views a child's zone; the child adds favourite things (with pictures) and wishes.
    [Collection("app")]
    public class KidsZoneTests
    {
        /// <summary>
        /// Created once on first use and shared by every test in the class, since a library pick
        /// needs only a readable file path.
        /// </summary>
        static readonly Lazy<string> Jpeg = new Lazy<string>(() =>
        {
            var path = Path.Combine(Path.GetTempPath(), "mimetro-kid-" + Guid.NewGuid().ToString("N") + ".jpg");
            using (var image = new Image<Rgb24>(16, 12)) image.SaveAsJpeg(path);
            return path;
        });

        readonly AppFixture app;
        readonly string parentEmail = AppFixture.NewEmail();
        readonly string username = "kid" + Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly Backend parent, child;

        /// <summary>
        /// The parent signs up through the backend only, so the phone stays signed out until a test
        /// signs in; the child client signs in with the credentials just created.
        /// </summary>
        public KidsZoneTests(AppFixture app)
        {
            this.app = app;
            app.EnsureSignedOut();
            parent = app.Member().SignUp(parentEmail);
            parent.AddChild("Tim", username, "kidpass");
            child = app.Member().SignIn(username, "kidpass");
        }

        /// <summary>
        /// The child's record as the parent reads it, returning the named list, such as favorites
        /// or wishes.
        /// </summary>
        JsonArray Saved(string what) => (JsonArray)parent.Send("GET", "api/children/" + child.Id)[what];

        // Home → KIDS ZONE → the child's name.
        void OpenZone()
        {
            app.Phone.WaitFor("KIDS ZONE", AppFixture.Patience);
            app.Phone.Tap("KIDS ZONE");
            app.Phone.Tap("Tim");
            app.Phone.WaitFor("Wishlist", AppFixture.Patience);
        }

        // The child signs in by username, skips the onboarding and opens their own zone.
        void OpenOwnZone()
        {
            app.SignIn(username, "kidpass");
            // A child's sign-in goes through onboarding, which is skipped before the zone opens.
            app.Phone.WaitFor("Skip", AppFixture.Patience);
            app.Phone.Tap("Skip");
            OpenZone();
        }

        void AddPicture()
        {
            app.Phone.Tap("image circle_add.png");
            app.Phone.Answer("Choose from library");
            app.Phone.Answer(Jpeg.Value);
        }

        /// <summary>
        /// n occurrences of "/content/" split the dump into n + 1 parts, e.g. one picture URL gives
        /// 2 parts and a count of 1; any content URL on screen is counted.
        /// </summary>
        int Pictures => app.Phone.Screen().Split("/content/").Length - 1;

        // J34

        [Fact]
        public void AParentOpensAChildsZoneAndViewsTheirFavouritesAndWishesWithoutEditing()
        {
            child.Send("POST", "api/children/" + child.Id + "/favorite/add", new JsonObject { ["category"] = "Music", ["text"] = "Guitar songs", ["pictures"] = new JsonArray() });
            child.Send("POST", "api/children/" + child.Id + "/wish/add", new JsonObject { ["category"] = "My birthday wishes", ["text"] = "A red bike" });

            app.SignIn(parentEmail, "secret1");
            OpenZone();

            app.Phone.WaitFor("Guitar songs", AppFixture.Patience);
            // Neither the add nor the edit button is offered to the parent.
            Assert.Null(app.Phone.Find("add.png"));
            Assert.Null(app.Phone.Find("edit_pencil_grey.png"));
            app.Phone.Tap("Wishlist");
            app.Phone.WaitFor("A red bike", AppFixture.Patience);
            Assert.Null(app.Phone.Find("Add a wish"));
        }

        // J35

        [Fact]
        public void AChildAddsAFavouriteWithAPictureThenEditsItsTextWithTheCategoryFixed()
        {
            OpenOwnZone();

            app.Phone.Tap("add.png");
            app.Phone.Pick("Category", "Music");
            app.Phone.Type("Your favourite thing", "Guitar songs");
            AddPicture();
            Assert.Equal(1, Pictures);
            app.Phone.Tap("image save.png");
            app.Phone.WaitFor("Guitar songs", AppFixture.Patience);
            Assert.NotNull(app.Phone.Find("<cat_music.png>"));
            Assert.Equal(1, Pictures);

            app.Phone.Tap("image edit_pencil_grey.png");
            app.Phone.WaitFor("Your favourite thing", AppFixture.Patience);
            // The category is locked while editing, so picking another throws.
            Assert.Throws<InvalidOperationException>(() => app.Phone.Pick("Category", "Food"));
            app.Phone.Type("Your favourite thing", "Drum songs");
            app.Phone.Tap("image save.png");

            app.Phone.WaitFor("Drum songs", AppFixture.Patience);
            Assert.NotNull(app.Phone.Find("Music"));
            Assert.Equal(1, Pictures);

            // its picture removed elsewhere: the zone drops it when it shows again
            child.Send("POST", "api/children/" + child.Id + "/favorite/" + (int)Saved("favorites")[0]["id"] + "/update", new JsonObject { ["pictures"] = new JsonArray() });
            // Tells the app the child's favourites changed; opening and closing the add form
            // brings the zone back on screen without the removed picture, and the screen dump
            // becomes the failure message.
            app.Phone.Execute("notify mimetro.new_favorite_thing child_id=" + child.Id);
            app.Phone.Tap("add.png");
            app.Phone.Tap("header_close.png");
            Assert.True(app.Phone.WaitUntil(() => Pictures == 0, AppFixture.Patience), app.Phone.Screen());
        }

        [Fact]
        public void AddingOffersOnlyUnusedCategoriesAndTakesAtMostThreePictures()
        {
            child.Send("POST", "api/children/" + child.Id + "/favorite/add", new JsonObject { ["category"] = "Music", ["text"] = "Guitar songs", ["pictures"] = new JsonArray() });
            OpenOwnZone();

            app.Phone.Tap("add.png");
            var picker = (Picker)app.Phone.WaitFor("Category", AppFixture.Patience);
            // The picker's items are read on the UI thread through Invoke.
            var offered = app.Phone.Invoke(() => picker.Items.ToList());
            Assert.DoesNotContain("Music", offered);
            Assert.Contains("Colour", offered);

            AddPicture();
            AddPicture();
            // After two pictures the add button remains; the third hides it.
            Assert.NotNull(app.Phone.Find("image circle_add.png"));
            AddPicture();
            Assert.Equal(3, Pictures);
            Assert.Null(app.Phone.Find("image circle_add.png"));
        }

        [Fact]
        public void ABlankFavouriteIsNotSavedAndNoPictureFailsToSavePhoto()
        {
            OpenOwnZone();
            app.Phone.Tap("add.png");

            // Saving an empty favourite leaves the form open and stores nothing.
            app.Phone.Tap("image save.png");
            Assert.NotNull(app.Phone.Find("Your favourite thing"));
            Assert.Empty(Saved("favorites"));

            app.Phone.Tap("image circle_add.png");
            app.Phone.Answer("Choose from library");
            // An empty answer means no file was chosen; the alert may arrive later, so the test
            // polls for it.
            app.Phone.Answer("");
            Assert.True(app.Phone.WaitUntil(() => app.Phone.PendingAlert?.Contains("Failed to save photo.") == true, AppFixture.Patience), app.Phone.Screen());
            app.Phone.Answer("Ok");
            Assert.Equal(0, Pictures);
        }

        // J36

        [Fact]
        public void AChildAddsAWishThatIsListedUnderItsCategory()
        {
            OpenOwnZone();
            app.Phone.Tap("Wishlist");

            app.Phone.Tap("Add a wish");
            app.Phone.WaitFor("When I grow up I wish", AppFixture.Patience);
            app.Phone.Type("My wish", "Be a pilot");
            app.Phone.Tap("image save.png");

            app.Phone.WaitFor("Be a pilot", AppFixture.Patience);
            var screen = app.Phone.Screen();
            // The wish must sit between its category heading and the next heading, which places it
            // under that category.
            Assert.InRange(screen.IndexOf("Be a pilot"), screen.IndexOf("When I grow up I wish"), screen.IndexOf("If I could wish for super powers"));
        }

        [Fact]
        public void ABlankWishOrThePlaceholderIsNotSaved()
        {
            OpenOwnZone();
            app.Phone.Tap("Wishlist");
            app.Phone.Tap("Add a wish");

            // Saving empty and then with only spaces are both refused: the form stays open, the
            // Wishlist tab is not found behind it, and nothing is stored.
            app.Phone.Tap("image save.png");
            app.Phone.Type("My wish", "  ");
            app.Phone.Tap("image save.png");

            Assert.NotNull(app.Phone.Find("When I grow up I wish"));
            Assert.Null(app.Phone.Find("Wishlist"));
            Assert.Empty(Saved("wishes"));
        }
    }
}
