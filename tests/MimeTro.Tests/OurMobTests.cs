/*
 * These tests cover the Our Mob list and profile pages as the phone shows them, using data set up
 * over the HTTP API. Parent signs up a parent, runs an optional set-up step against the backend,
 * and only then signs the phone in, so Home loads everything at sign-in. ChildSignedIn instead
 * puts a child on the phone. The helpers wrap one phone action and a wait for the text that proves
 * the next page or form has opened. The map test changes location settings that the "app"
 * collection shares, and it resets them in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using MimeTro.Console;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Metadata.Profiles.Exif;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace MimeTro.Tests
{
    // Our Mob and the profiles: listing, adding and inviting members, viewing and editing profiles, passwords,
    // deleting accounts, vital stats and the map.
    [Collection("app")]
    public class OurMobTests
    {
        /// <summary>
        /// P is a short name for the fixture's wait limit, used by every wait in this class.
        /// </summary>
        static readonly TimeSpan P = AppFixture.Patience;
        readonly AppFixture app;
        readonly string email = AppFixture.NewEmail();

        public OurMobTests(AppFixture app)
        {
            this.app = app;
            app.EnsureSignedOut();
        }

        // A parent whose mob is set up through the backend first, then signed in on the phone (Home).
        Backend Parent(Action<Backend> setUp = null)
        {
            // The parent is signed up under this test's address, and that address later signs the
            // phone in.
            var bob = app.Member().SignUp(email);
            // The set-up step runs before the phone signs in, so Home shows what it adds as soon
            // as it loads.
            setUp?.Invoke(bob);
            app.SignIn(email, "secret1");
            app.Phone.WaitFor("MESSAGE BOARD", P);
            return bob;
        }

        /// <summary>
        /// Each child gets the password "kid1", and "Tom" as the first name unless another is
        /// given.
        /// </summary>
        static JsonNode Child(Backend parent, string username, string name = "Tom") =>
            parent.AddChild(name, username, "kid1");

        /// <summary>
        /// The favorites value "Bones" is what the tests wait for to know that the pet's page has
        /// opened.
        /// </summary>
        static void Pet(Backend parent) =>
            parent.Send("POST", "api/members/pet/add", new JsonObject { ["name"] = "Pluto", ["profile"] = new JsonObject { ["favorites"] = "Bones", ["what_we_love"] = "Wags" } });

        // A parent's new child Tom signs in on the phone and skips the onboarding to Home.
        void ChildSignedIn()
        {
            // A parent is signed up over the API only, and the child is the one signed in on the
            // phone. A child must get past the onboarding with Skip before Home appears.
            var username = Username();
            Child(app.Member().SignUp(email), username);
            app.SignIn(username, "kid1");
            app.Phone.WaitFor("Skip", P);
            app.Phone.Tap("Skip");
            app.Phone.WaitFor("MESSAGE BOARD", P);
        }

        /// <summary>
        /// "kid" plus the first 8 hex digits of a new GUID, for example "kid3f2a9c1d", so each call
        /// gives a username no earlier test has taken.
        /// </summary>
        static string Username() => "kid" + Guid.NewGuid().ToString("N").Substring(0, 8);

        void OurMob()
        {
            app.Phone.Tap("OUR MOB");
            // The add button appears only once the Our Mob list is showing.
            app.Phone.WaitFor("add.png", P);
        }

        /// <summary>
        /// The add button opens a choice; the answer picks the form, and the save button shows that
        /// the form is ready.
        /// </summary>
        void Add(string what)
        {
            app.Phone.Tap("add.png");
            app.Phone.Answer(what);
            app.Phone.WaitFor("save.png", P);
        }

        void Open(string name, string shown)
        {
            app.Phone.Tap(name);
            app.Phone.WaitFor(shown, P);
        }

        void Edit(string shown)
        {
            app.Phone.Tap("edit_pencil.png");
            app.Phone.WaitFor(shown, P);
        }

        // A button by its own text (a cell around buttons is shown with their texts too).
        void Press(string text) => app.Phone.Tap(app.Phone.Items.Last(i => i.Text == text).Number);

        void Save(string shownAfter)
        {
            app.Phone.Tap("save.png");
            app.Phone.WaitFor(shownAfter, P);
        }

        /// <summary>
        /// Unlike WaitFor, this returns whether the text showed up within the wait limit, so
        /// callers assert on it.
        /// </summary>
        bool Shows(string text) => app.Phone.WaitUntil(() => app.Phone.Find(text) != null, P);

        // A message is shown for a few seconds; the page takes the next tap once it has gone.
        void Gone(string text)
        {
            // The message must first appear; the assertion then fails if it is still on screen
            // when the wait limit runs out.
            app.Phone.WaitFor(text, P);
            Assert.True(app.Phone.WaitUntil(() => app.Phone.Find(text) == null, P));
        }

        // --- J7 Our Mob ---

        [Fact]
        public void OurMobListsEveryMemberAndItsHintRunsTheAdd()
        {
            Parent(bob =>
            {
                var tom = Child(bob, Username());
                // The status is set through the children API so the list can be checked for it
                // under Tom.
                bob.Send("POST", "api/children/" + (int)tom["id"] + "/status/update", new JsonObject { ["status"] = "Playing footy" });
                Pet(bob);
            });
            OurMob();

            // The parent, the child's status and the pet must all be listed.
            Assert.NotNull(app.Phone.Find("Bob"));
            Assert.NotNull(app.Phone.Find("Playing footy"));
            Assert.NotNull(app.Phone.Find("Pluto"));
            // The hint opens the same choice as the add button, which includes inviting an adult.
            app.Phone.Tap("Add more people to your mob");
            Assert.Contains("Invite Adult", app.Phone.PendingAlert);
            app.Phone.Answer("Cancel");
            // Tom's page opens, and two Backs lead out of it and past Our Mob, so Our Mob is
            // entered afresh below.
            Open("Tom", "Vital Stats");
            app.Phone.Back();
            app.Phone.Back();
            OurMob();
            // On the second visit the hint is no longer listed.
            Assert.Null(app.Phone.Find("Add more people to your mob"));
        }

        // --- J8 Invite an adult ---

        [Fact]
        public void InvitingAnAdultReturnsToOurMobAndTheInviteeJoinsTheMob()
        {
            var invitee = AppFixture.NewEmail();
            Parent();
            OurMob();
            Add("Invite Adult");

            app.Phone.Type("Email Address", invitee);
            app.Phone.Tap("save.png");

            // After the confirmation, the phone returns to the Our Mob list on its own, without a
            // Back.
            app.Phone.WaitFor("Great! We'll send the email invitation.", P);
            app.Phone.WaitFor("add.png", P);
            var carol = app.Member().SignUp(invitee, firstName: "Carol");
            // Carol belongs to two mobs: the one made when she signed up and the parent's mob she
            // was invited to.
            Assert.Equal(2, carol.Send("GET", "api/mobsters").AsArray().Count);
        }

        [Fact]
        public void InvitingAMalformedEmailShowsTheMessage()
        {
            Parent();
            OurMob();
            Add("Invite Adult");

            // "bob@" has no domain, so the address is refused.
            app.Phone.Type("Email Address", "bob@");
            app.Phone.Tap("save.png");

            app.Phone.WaitFor("Please enter a proper email address, something like this you@somewhere.com", P);
            // The email field is still showing, so the form stayed open.
            Assert.NotNull(app.Phone.Find("Email Address"));
        }

        // --- J9 Add a child ---

        [Fact]
        public void AddingAChildListsThemAndTheyCanSignIn()
        {
            var username = Username();
            Parent();
            OurMob();
            Add("Add Child");

            app.Phone.Type("First Name", "Tim");
            app.Phone.Type("Username", username);
            app.Phone.Type("Password", "kid1");
            app.Phone.Tap("save.png");

            app.Phone.WaitFor("Great! The account is ready, you can help Tim to log in.", P);
            app.Phone.WaitFor("add.png", P);
            // Shows retries until Tim is listed, because the list may fill in after the page is
            // back.
            Assert.True(Shows("Tim"));
            // A nonzero id means the child could sign in on a separate session with the password
            // typed on the phone.
            Assert.NotEqual(0, app.Member().SignIn(username, "kid1").Id);
        }

        [Fact]
        public void AddingAChildWithABlankFieldOrATakenUsernameShowsTheMessages()
        {
            var taken = Username();
            Parent(bob => Child(bob, taken));
            OurMob();
            Add("Add Child");

            app.Phone.Type("First Name", "Tim");
            app.Phone.Type("Username", taken);
            // The password is still blank, so the blank-field message comes first, before the
            // username is checked.
            app.Phone.Tap("save.png");
            // The page only takes the next tap once the message has gone, so the test waits for it
            // to clear.
            Gone("Please enter a name, username and any password you like (don't worry, you can change these details later!)");

            app.Phone.Type("Password", "kid1");
            app.Phone.Tap("save.png");
            // With the password filled in, the username already taken in the set-up step is
            // refused.
            app.Phone.WaitFor("Sorry, someone else has that username. Please try something else like SuperAwesomeKid", P);
            // The refusal is shown on the page, with no alert left open.
            Assert.Null(app.Phone.PendingAlert);
        }

        // --- J10 Add a pet ---

        [Fact]
        public void AddingAPetListsIt()
        {
            Parent();
            OurMob();
            Add("Add Pet");

            app.Phone.Type("Pet Name", "Rex");
            app.Phone.Type("Favourite Things", "Sticks");
            app.Phone.Type("What we love about our pet", "Naps");
            app.Phone.Tap("save.png");

            app.Phone.WaitFor("add.png", P);
            Open("Rex", "Sticks");
            Assert.NotNull(app.Phone.Find("Naps"));
        }

        [Fact]
        public void APetNeedsANameAndAChildMayOnlyAddAPet()
        {
            ChildSignedIn();
            OurMob();

            app.Phone.Tap("add.png");
            // A child's choice must not offer inviting an adult.
            Assert.DoesNotContain("Invite Adult", app.Phone.PendingAlert);
            app.Phone.Answer("Add Pet");
            app.Phone.WaitFor("Pet Name", P);
            // Saving with an empty pet name brings up the message that asks for a proper name.
            app.Phone.Tap("save.png");

            app.Phone.WaitFor("Please enter a proper name, something like Pluto", P);
        }

        // --- J11 View a profile ---

        [Fact]
        public void ProfilesShowTheirDetailsAndThePencilOnlyWhereEditingIsAllowed()
        {
            var carol = AppFixture.NewEmail();
            Parent(bob =>
            {
                // These profile fields are set over the API so the profile page can be checked for
                // each of them.
                bob.Send("POST", "api/members/" + bob.Id + "/update", new JsonObject { ["address"] = "Canberra ACT 2601, Australia", ["mobile"] = "0411 111 222", ["phone"] = "02 9999 0000", ["birth_date"] = "1980-05-02" });
                var tom = Child(bob, Username());
                // The child's school year and allergy notes sit inside the nested "profile"
                // object.
                bob.Send("POST", "api/members/" + (int)tom["id"] + "/update", new JsonObject { ["profile"] = new JsonObject { ["school_year"] = "Year 3", ["medical_info_allergies"] = "Peanuts" } });
                Pet(bob);
                bob.Send("POST", "api/members/invite", new JsonObject { ["email"] = carol });
                // Carol joins by invitation, so the parent can see her profile but has no right to
                // edit it.
                app.Member().SignUp(carol, firstName: "Carol");
            });

            // The avatar on Home opens the signed-in parent's own profile, shown once the mobile
            // number appears.
            Open("default_avatar.png", "0411 111 222");
            Assert.NotNull(app.Phone.Find("Canberra ACT 2601, Australia"));
            Assert.NotNull(app.Phone.Find("02 9999 0000"));
            Assert.NotNull(app.Phone.Find(email));
            // The birth date "1980-05-02" is shown as the weekday, the day, the full month name
            // and the year.
            Assert.NotNull(app.Phone.Find("Fri, 2 May 1980"));
            Assert.NotNull(app.Phone.Find("edit_pencil.png"));
            app.Phone.Tap("0411 111 222");
            Assert.Contains("Call", app.Phone.PendingAlert);
            app.Phone.Answer("Call");
            // Spaces are removed from the number, so "0411 111 222" opens as "tel:0411111222".
            Assert.Equal("tel:0411111222", app.Phone.LastOpenedUri?.ToString());
            app.Phone.Back();

            OurMob();
            // Housing Info appears only on a child's profile, so waiting for it confirms Tom's
            // page.
            Open("Tom", "Housing Info");
            Assert.NotNull(app.Phone.Find("Year 3"));
            Assert.NotNull(app.Phone.Find("Peanuts"));
            Assert.NotNull(app.Phone.Find("edit_pencil.png"));
            app.Phone.Back();
            Open("Pluto", "Bones");
            Assert.NotNull(app.Phone.Find("edit_pencil.png"));
            app.Phone.Back();
            Open("Carol", "First Name");
            // The parent gets a pencil for Tom and for Pluto, but none for Carol, another adult.
            Assert.Null(app.Phone.Find("edit_pencil.png"));
        }

        // --- J12 Edit a profile ---

        [Fact]
        public void EditingAnAdultsProfileShowsWhatWasEntered()
        {
            Parent();
            Open("default_avatar.png", "Email");
            Edit("Mobile");

            app.Phone.Type("First Name", "Robert");
            app.Phone.Type("Address", "Hobart TAS 7000, Australia");
            app.Phone.Type("Mobile", "0400 000 001");
            // The birthday is set with the date picker, which is then checked as "Thu, 7 March
            // 1985".
            app.Phone.Pick("Birthday", "1985-03-07");
            // The pencil returns once the profile is back in view mode after saving.
            Save("edit_pencil.png");

            Assert.NotNull(app.Phone.Find("Robert"));
            Assert.NotNull(app.Phone.Find("Hobart TAS 7000, Australia"));
            Assert.NotNull(app.Phone.Find("0400 000 001"));
            Assert.NotNull(app.Phone.Find("Thu, 7 March 1985"));
        }

        [Fact]
        public void AChildSignedInEditsTheirOwnStatus()
        {
            ChildSignedIn();
            // A child's own avatar opens their profile, which has the Vital Stats entry.
            Open("default_avatar.png", "Vital Stats");
            Edit("Status");

            app.Phone.Type("Status", "Playing footy");
            Save("Vital Stats");

            Assert.NotNull(app.Phone.Find("Playing footy"));
            app.Phone.Back();
            OurMob();
            // The new status also shows on the Our Mob list, though it may take a refresh to
            // appear.
            Assert.True(Shows("Playing footy"));
        }

        [Fact]
        public void ChoosingAPhotoUploadsItUprightAndAtMost400Pixels()
        {
            // A GUID in the file name keeps this temporary image apart from any other.
            var path = Path.Combine(Path.GetTempPath(), "mimetro-avatar-" + Guid.NewGuid().ToString("N") + ".jpg");
            // An 800 by 600 red image is stored sideways, with the EXIF orientation marking how it
            // must be turned to stand upright.
            using (var image = new Image<Rgb24>(800, 600, new Rgb24(200, 40, 40)))
            {
                image.Metadata.ExifProfile = new ExifProfile();
                image.Metadata.ExifProfile.SetValue(ExifTag.Orientation, (ushort)6); // taken turned a quarter right
                image.SaveAsJpeg(path);
            }
            var bob = Parent();
            Open("default_avatar.png", "Email");
            Edit("Mobile");

            // Tapping the avatar in the edit form offers the photo choices.
            app.Phone.Tap("default_avatar.png");
            app.Phone.Answer("Choose from library");
            app.Phone.Answer(path);

            Assert.True(Shows("content/pictures"), app.Phone.Screen());
            var picture = bob.Send("GET", "api/members/" + bob.Id)["picture"][0];
            // Turned upright, the 800 by 600 image becomes 600 by 800. Scaled so its longest side
            // is 400, it becomes 300 by 400.
            Assert.Equal((300, 400), ((int)picture["width"], (int)picture["height"]));
            app.Phone.Back();
            // The new picture's link stays in view after leaving the edit form and again after
            // leaving the profile.
            Assert.True(Shows("content/pictures"));
            app.Phone.Back();
            Assert.True(Shows("content/pictures"));
            File.Delete(path);
        }

        [Fact]
        public void NoPhotoGivesTheMessage()
        {
            Parent();
            Open("default_avatar.png", "Email");
            Edit("Mobile");

            app.Phone.Tap("default_avatar.png");
            app.Phone.Answer("Take photo");
            // An empty answer to the camera means no photo was taken.
            app.Phone.Answer("");

            Assert.Contains("Failed to save photo.", app.Phone.PendingAlert);
            app.Phone.Answer("Ok");
        }

        // --- J13 Change password ---

        [Fact]
        public void ChangingOwnPasswordLetsYouSignInWithIt()
        {
            Parent();
            Open("default_avatar.png", "Email");
            Edit("Mobile");
            // Press taps the button itself, since the cell around it shows the same text.
            Press("Change password");
            app.Phone.WaitFor("CHANGE PASSWORD", P);

            app.Phone.Type("Password", "DogPizza1");
            // The button's own text is tapped to submit the new password.
            app.Phone.Tap("CHANGE PASSWORD");

            app.Phone.WaitFor("Great! Don't forget your new password.", P);
            // Signing out and back in with the new password shows that the backend changed it.
            app.EnsureSignedOut();
            app.SignIn(email, "DogPizza1");
            app.Phone.WaitFor("MESSAGE BOARD", P);
        }

        [Fact]
        public void AParentSetsAChildsPasswordAndABlankOneIsRefused()
        {
            var username = Username();
            Parent(bob => Child(bob, username));
            OurMob();
            Open("Tom", "Vital Stats");
            Edit("Username");
            Press("Change password");
            app.Phone.WaitFor("CHANGE PASSWORD", P);

            // Submitting with a blank password gives the refusal, which must clear before the next
            // tap.
            app.Phone.Tap("CHANGE PASSWORD");
            Gone("That's not a good password, try something like SuperAwesome2015");
            app.Phone.Type("Password", "SuperAwesome2015");
            app.Phone.Tap("CHANGE PASSWORD");

            app.Phone.WaitFor("Great! Your new password is ready, you can help Tom to log in.", P);
            // The child can sign in with the password the parent set on the phone.
            Assert.NotEqual(0, app.Member().SignIn(username, "SuperAwesome2015").Id);
        }

        // --- J14 Delete an account ---

        [Fact]
        public void DeletingAPetReturnsToOurMobWithoutIt()
        {
            // Pet is passed as the set-up step, so the parent has Pluto before the phone signs in.
            Parent(Pet);
            OurMob();
            Open("Pluto", "Bones");
            Edit("What we love about our pet");

            Press("Delete account");
            // Deleting asks for confirmation first.
            Assert.Contains("Are you sure you want to delete this account?", app.Phone.PendingAlert);
            app.Phone.Answer("OK");

            app.Phone.WaitFor("add.png", P);
            // Back on Our Mob, the list may refresh after the page appears, so the test waits for
            // Pluto to go.
            Assert.True(app.Phone.WaitUntil(() => app.Phone.Find("Pluto") == null, P));
        }

        [Fact]
        public void DeletingOwnAccountReturnsToTheSplashAndSigningInFails()
        {
            Parent();
            Open("default_avatar.png", "Email");
            Edit("Mobile");

            Press("Delete account");
            app.Phone.Answer("OK");

            // Deleting one's own account signs the phone out back to the splash.
            Assert.True(app.Phone.WaitUntil(() => app.OnSplash, P), app.Phone.Screen());
            app.SignIn(email, "secret1");
            // The deleted account gets the same message as a wrong username or password.
            app.Phone.WaitFor("The username or password is incorrect.", P);
        }

        // --- J15 Vital stats ---

        [Fact]
        public void VitalStatsAreShownAndEdited()
        {
            Parent(bob => Child(bob, Username()));
            OurMob();
            Open("Tom", "Vital Stats");
            // Vital Stats is its own page, reached from the child's profile.
            Open("Vital Stats", "SHOE SIZE");
            Edit("Shoe Size");

            app.Phone.Type("Height", "120 cm");
            app.Phone.Type("Shirt Size", "8");
            app.Phone.Type("Pants Size", "7");
            app.Phone.Type("Shoe Size", "13");
            Save("SHOE SIZE");

            Assert.True(Shows("120 cm"));
            // The sizes are entered as free text and shown back just as typed.
            Assert.All(new[] { "8", "7", "13" }, v => Assert.NotNull(app.Phone.Find(v)));
        }

        // --- J16 Map ---

        [Fact]
        public void AnAddressOpensTheMapWithItsPinAndAnUnknownOneWithNone()
        {
            // The location setting is resolved from the IoC container and shared with the app, so
            // the fixed position set below is what the map sees.
            var gps = XLabs.Ioc.Resolver.Resolve<ConsoleSettings>();
            Parent(bob =>
            {
                var tom = Child(bob, Username());
                bob.Send("POST", "api/members/" + (int)tom["id"] + "/update", new JsonObject { ["profile"] = new JsonObject {
                    ["school_address"] = "Newtown Public School, Australia St, Newtown NSW 2042, Australia", ["medical_info_surgery"] = "Nowhere Lane 9, Atlantis" } });
            });
            (gps.Latitude, gps.Longitude) = (-33.8688, 151.2093);
            try
            {
                OurMob();
                Open("Tom", "Vital Stats");

                app.Phone.Tap("Newtown Public School, Australia St, Newtown NSW 2042, Australia");
                // An address that can be found opens a map titled "School Address", with a pin of
                // the same name.
                Assert.True(app.Phone.WaitUntil(() => app.Phone.Screen().Contains("pin School Address"), P), app.Phone.Screen());
                Assert.Equal("School Address", app.Phone.CurrentPage.Title);
                app.Phone.Back();
                // An address that cannot be found still opens a map, titled after its field, with
                // no pin and no alert.
                app.Phone.Tap("Nowhere Lane 9, Atlantis");

                Assert.True(app.Phone.WaitUntil(() => app.Phone.CurrentPage.Title == "Doctor Surgery", P));
                Assert.DoesNotContain("pin ", app.Phone.Screen());
                Assert.Null(app.Phone.PendingAlert);
            }
            finally
            {
                (gps.Latitude, gps.Longitude) = (null, null);
            }
        }
    }
}
