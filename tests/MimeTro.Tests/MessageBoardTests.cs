/*
 * These xUnit tests drive the message board on the phone as Ann, while Bob adds topics, messages
 * and removals over the HTTP API. The constructor signs the phone out and signs Ann up. Ann
 * invites Bob's address, Bob signs up, and Bob makes Ann's mob his active one, so both share one
 * board. StartTopic, Topics and Messages create and read data over the API for the assertions, and
 * OpenBoard and OpenConversation bring the phone to the board or to one topic first. The "app"
 * collection keeps these tests from running in parallel with others that use the same fixture.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace MimeTro.Tests
{
    // The message board: Ann on the phone, Bob of her mob through the backend stand-in.
    [Collection("app")]
    public class MessageBoardTests
    {
        readonly AppFixture app;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh address and fresh
        /// accounts for Ann and Bob.
        /// </summary>
        readonly string email = AppFixture.NewEmail();
        readonly Backend ann, bob;

        public MessageBoardTests(AppFixture app)
        {
            this.app = app;
            // The phone may still hold the session of the test that ran before, so it is signed
            // out before anyone signs up.
            app.EnsureSignedOut();
            ann = app.Member().SignUp(email, firstName: "Ann");
            var bobEmail = AppFixture.NewEmail();
            ann.Send("POST", "api/members/invite", new JsonObject { ["email"] = bobEmail });
            bob = app.Member().SignUp(bobEmail);
            // Right after signing up, Bob's own mob is the active one, so the first entry not
            // marked active is taken as Ann's mob, which he joined by her invitation.
            var annsMob = bob.Send("GET", "api/mobsters").AsArray().First(m => !(bool)m["active"]);
            // Switching Bob's active mob lets him name Ann as a participant and read the topics
            // she is in.
            bob.Send("POST", "api/mobsters/" + annsMob["id"] + "/change");
        }

        // Ann signs in on the phone and, once Home has refreshed, opens the message board.
        void OpenBoard()
        {
            app.SignIn(email, "secret1");
            app.Phone.WaitFor("MESSAGE BOARD", AppFixture.Patience);
            // The tap must land on a Home that has finished refreshing. The screen text is passed
            // as the failure message so a timeout shows what was on screen.
            Assert.True(app.Phone.WaitUntil(() => !app.Phone.Screen().Contains("(working...)"), AppFixture.Patience), app.Phone.Screen());
            app.Phone.Tap("MESSAGE BOARD");
            app.Phone.WaitFor("Message Board", AppFixture.Patience);
        }

        /// <summary>
        /// The participant ids go into the "participates" array, and the new topic's id is read
        /// from the response. With no ids, an empty array is sent.
        /// </summary>
        int StartTopic(Backend author, string subject, string message, params int[] participants) =>
            (int)author.Send("POST", "api/topics/add", new JsonObject { ["subject"] = subject, ["message"] = message, ["participates"] = new JsonArray(participants.Select(i => (JsonNode)i).ToArray()) })["id"];

        JsonArray Topics(Backend member) => member.Send("GET", "api/topics").AsArray();

        /// <summary>
        /// Every topic these tests start names Bob as a participant, so his session can read the
        /// messages of any of them.
        /// </summary>
        JsonArray Messages(int topic) => bob.Send("GET", "api/topics/" + topic + "/messages")["messages"].AsArray();

        // Opens the conversation on the board, as Ann.
        void OpenConversation(string subject)
        {
            OpenBoard();
            app.Phone.Tap(subject);
            // The camera icon appears only inside a conversation, so waiting for it confirms that
            // the topic opened.
            app.Phone.WaitFor("icon_camera.png", AppFixture.Patience);
        }

        // --- J28: list conversations ---

        [Fact]
        public void BoardListsOnlyTheConversationsAnnTakesPartInNewestChangeFirst()
        {
            var older = StartTopic(bob, "Holidays", "Where to?", bob.Id, ann.Id);
            StartTopic(bob, "Dinner", "Pizza tonight?", bob.Id, ann.Id);
            StartTopic(bob, "Bob alone", "Notes to self", bob.Id);
            // The pause of just over a second keeps the later message's time apart from the topic
            // creation times, so the order stays clear even if times are stored to the second.
            Thread.Sleep(1100);
            // A new message makes Holidays the most recently changed topic, although it was
            // started first, so it must be listed above Dinner.
            bob.Send("POST", "api/topics/" + older + "/message/add", new JsonObject { ["text"] = "The beach" });

            OpenBoard();

            app.Phone.WaitFor("Holidays", AppFixture.Patience);
            var screen = app.Phone.Screen();
            // Each list row shows the subject, then " | " and the relative age of its last change,
            // for example "Holidays | 3 seconds ago".
            Assert.Matches(@"Holidays \| \d+ seconds ago", screen);
            Assert.True(screen.IndexOf("Holidays") < screen.IndexOf("Dinner"), screen);
            // The topic whose only participant is Bob must not appear in Ann's list.
            Assert.DoesNotContain("Bob alone", screen);
        }

        [Fact]
        public void ConversationsThatArriveWhileOneIsOpenAreListedNewestFirst()
        {
            StartTopic(bob, "Park trip", "Sunday?", bob.Id, ann.Id);
            OpenConversation("Park trip");
            // Both topics arrive while Ann is inside Park trip, and the pause puts Dinner at least
            // a second after Football.
            StartTopic(bob, "Football", "Training at five", bob.Id, ann.Id);
            Thread.Sleep(1100);
            StartTopic(bob, "Dinner", "Pizza tonight?", bob.Id, ann.Id);

            app.Phone.Back();

            // Waiting for "Football |" waits for the list row with its age, not just for any text
            // that holds the subject.
            app.Phone.WaitFor("Football |", AppFixture.Patience);
            var screen = app.Phone.Screen();
            // The order checked is Dinner, then Football, then Park trip, newest first.
            Assert.True(screen.IndexOf("Dinner") < screen.IndexOf("Football") && screen.IndexOf("Football") < screen.IndexOf("Park trip"), screen);
        }

        // --- J29: start a conversation ---

        [Fact]
        public void StartingAConversationOpensItAndBobSeesIt()
        {
            // Ann gets a pet, so the test can check that pets are not offered as participants.
            ann.Send("POST", "api/members/pet/add", new JsonObject { ["name"] = "Rex" });
            OpenBoard();

            app.Phone.Tap("add.png");
            app.Phone.Type("Subject", "Weekend plans");
            app.Phone.Type("Message", "Who is driving?");
            app.Phone.Toggle("All");
            Assert.DoesNotContain("Rex", app.Phone.Screen());
            // A checked or unchecked row shows as "[x] Name" or "[ ] Name", so "] Ann" would mean
            // the author is offered as a participant of her own topic.
            Assert.DoesNotContain("] Ann", app.Phone.Screen());
            app.Phone.Toggle("Bob");
            app.Phone.Tap("save.png");

            // After saving, the phone goes straight into the new conversation, where the first
            // message appears under Ann's name.
            app.Phone.WaitFor("Ann | Who is driving?", AppFixture.Patience);
            Assert.Contains("==== Weekend plans ====", app.Phone.Screen());
            // Single also fails if more than one topic reached Bob.
            Assert.Equal("Weekend plans", (string)Topics(bob).Single()["subject"]);
        }

        [Fact]
        public void StartingWithProfanityOrABlankMessageSendsNothing()
        {
            OpenBoard();
            app.Phone.Tap("add.png");

            app.Phone.Type("Subject", "A stupid idea");
            app.Phone.Type("Message", "Hello");
            app.Phone.Tap("save.png");
            // The banner shows that the subject was rejected before it was sent.
            app.Phone.WaitFor("Please keep it clean", AppFixture.Patience);

            app.Phone.Type("Subject", "A good idea");
            // A message that is only a space counts as blank.
            app.Phone.Type("Message", " ");
            app.Phone.Tap("save.png");

            Assert.Contains("==== Add Conversation ====", app.Phone.Screen());
            // No topic exists for Ann, so neither attempt reached the backend.
            Assert.Empty(Topics(ann));
        }

        // --- J30: read and send (only the author may edit) ---

        [Fact]
        public void ReadingShowsTheAuthorsAndSentAndRefreshedMessagesAreAdded()
        {
            var topic = StartTopic(bob, "Football", "Training at five", bob.Id, ann.Id);
            OpenConversation("Football");
            Assert.NotNull(app.Phone.Find("Bob | Training at five"));
            // Ann did not start this topic, so she has no pencil to edit it.
            Assert.Null(app.Phone.Find("edit_pencil.png"));

            app.Phone.Type("text", "I will bring the ball");
            app.Phone.Tap("Send");
            app.Phone.WaitFor("Ann | I will bring the ball", AppFixture.Patience);
            // The text box is emptied once the send succeeds.
            Assert.Contains("text: ____", app.Phone.Screen());

            bob.Send("POST", "api/topics/" + topic + "/message/add", new JsonObject { ["text"] = "Great, thanks" });
            // Bob's message shows up without Ann doing anything, so the open conversation picks up
            // new messages on its own.
            app.Phone.WaitFor("Bob | Great, thanks", AppFixture.Patience);
            // Three messages: the opening one, Ann's and Bob's.
            Assert.Equal(3, Messages(topic).Count);
        }

        [Fact]
        public void AMessageTheBackendRefusesStaysInTheTextBox()
        {
            var topic = StartTopic(bob, "Football", "Training at five", bob.Id, ann.Id);
            OpenConversation("Football");
            // The topic is deleted behind the phone's back, so Ann's next send is refused by the
            // backend.
            bob.Send("DELETE", "api/topics/" + topic + "/remove");

            app.Phone.Type("text", "I will bring the ball");
            app.Phone.Tap("Send");

            Assert.True(app.Phone.WaitUntil(() => app.Phone.PendingAlert?.Contains("No such topic.") == true, AppFixture.Patience), app.Phone.Screen());
            app.Phone.Answer("OK");
            // After the alert is dismissed, the refused text is still in the box, so Ann can send
            // it again.
            Assert.Contains("text: I will bring the ball", app.Phone.Screen());
        }

        [Fact]
        public void SendingProfanityShowsTheBannerAndSendsNothing()
        {
            var topic = StartTopic(bob, "Football", "Training at five", bob.Id, ann.Id);
            OpenConversation("Football");

            app.Phone.Type("text", "what a bloody mess");
            app.Phone.Tap("Send");

            app.Phone.WaitFor("Please keep it clean", AppFixture.Patience);
            // Only the opening message exists, so the text was never sent.
            Assert.Single(Messages(topic));
        }

        // --- J31: send a picture ---

        void ChooseFromLibrary(string path)
        {
            // The camera icon offers a choice. The photo library then asks for a file, and the
            // path given as the answer is the file that gets picked. An empty answer picks
            // nothing.
            app.Phone.Tap("icon_camera.png");
            app.Phone.Answer("Choose from library");
            Assert.True(app.Phone.WaitUntil(() => app.Phone.PendingAlert?.Contains("Photo library") == true, AppFixture.Patience), app.Phone.Screen());
            app.Phone.Answer(path);
        }

        [Fact]
        public void ChoosingAPictureFromTheLibraryAddsAPictureMessage()
        {
            // The unique email in the file name keeps each test's file separate in the shared temp
            // folder.
            var path = Path.Combine(Path.GetTempPath(), "mimetro-tests-" + email + ".jpg");
            // A blank 64 by 48 JPEG is enough to make a picture message.
            using (var image = new Image<Rgb24>(64, 48))
                image.SaveAsJpeg(path);
            var topic = StartTopic(bob, "Photos", "Send me one", bob.Id, ann.Id);
            OpenConversation("Photos");

            ChooseFromLibrary(path);

            app.Phone.WaitFor("content/pictures/", AppFixture.Patience);
            // A picture message is shown as Ann's name followed by a link in angle brackets.
            Assert.Contains("Ann | <http", app.Phone.Screen());
            // The last message carries an "image" entry, so the picture reached the backend.
            Assert.NotNull(Messages(topic).Last()["image"]);
            File.Delete(path);
        }

        [Fact]
        public void ChoosingNoPictureSaysTheSaveFailed()
        {
            var topic = StartTopic(bob, "Photos", "Send me one", bob.Id, ann.Id);
            OpenConversation("Photos");

            ChooseFromLibrary("");

            // Choosing no file ends in a failed-save alert instead of a message.
            Assert.True(app.Phone.WaitUntil(() => app.Phone.PendingAlert?.Contains("Failed to save photo.") == true, AppFixture.Patience), app.Phone.Screen());
            app.Phone.Answer("Ok");
            // Only the opening message remains.
            Assert.Single(Messages(topic));
        }

        // --- J32: edit a conversation ---

        [Fact]
        public void TheAuthorEditsTheSubjectAndParticipants()
        {
            // Ann starts this topic herself, so the edit pencil is offered to her.
            StartTopic(ann, "Party", "Saturday?", ann.Id, bob.Id);
            OpenConversation("Party");

            app.Phone.Tap("edit_pencil.png");
            app.Phone.WaitFor("Edit Conversation", AppFixture.Patience);
            // The edit form changes only the subject and participants; it has no message field.
            Assert.DoesNotContain("Message:", app.Phone.Screen());
            Assert.Contains("[x] Bob", app.Phone.Screen());
            app.Phone.Type("Subject", "Garden party");
            // Bob starts checked, so toggling him removes him from the topic.
            app.Phone.Toggle("Bob");
            app.Phone.Tap("save.png");

            app.Phone.WaitFor("==== Garden party", AppFixture.Patience);
            app.Phone.Back();
            app.Phone.WaitFor("Garden party |", AppFixture.Patience);
            // Once removed, Bob no longer sees the topic at all.
            Assert.Empty(Topics(bob));
        }
    }
}
