/*
 * Backs the page for starting a new conversation topic or editing an existing one's subject and
 * participant list. Configure runs first. It copies the topic's id and subject if one is given. It
 * fills Members from the account list, leaving out the current user and Pet accounts. It then
 * seeds Participants from the topic's allowed participants. ToggleAllMembers and ToggleUser change
 * Participants afterwards, and the AddTopic command runs AddTopicAsync. That method checks the
 * fields and builds the participant ID list. It then either updates the topic and pops this page,
 * or creates the topic and replaces this page with its conversation.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using XLabs.Caching;
using System.Collections.Generic;
using System.Threading.Tasks;
using XLabs.Forms.Mvvm;

namespace MimeTro.Core
{
    public class EditTopicViewModel : BaseViewModel
    {
        readonly ILogger logger;
        readonly IMessagesManager messagesManager;
        readonly IAccountManager accountManager;

        public EditTopicViewModel(IMessagesManager messagesManager, IAccountManager accountManager)
        {
            logger = Logger.Create(GetType().Name);
            this.messagesManager = messagesManager;
            this.accountManager = accountManager;

			AddTopic = StraightJacket.PrimaryUIAction(async () => await AddTopicAsync(), suppressIsBusy: false);

            // A new topic defaults to all members and shows the message field; Configure turns
            // both off when given an existing topic with an allowed participant list.
            AllMembers = true;
            ShowMessage = true;

            Participants = new Dictionary<int, UserModel>();
            Members = new Dictionary<int, UserModel>();
        }

        public int TopicID { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public bool ShowMessage { get; set; }
        public bool AllMembers { get; set; }

        public Command AddTopic { get; private set; }

        public Dictionary<int, UserModel> Participants { get; set; }
		public Dictionary<int, UserModel> Members { get; set; }

        /// <summary>
        /// A null topic means a new one: TopicID stays 0, which AddTopicAsync uses to choose
        /// between add and update. Members.Add throws on a key already present, so this is expected
        /// once per instance.
        /// </summary>
        public void Configure(Topic topic)
        {
            if (topic != null)
            {
                TopicID = topic.id;
                Subject = topic.subject;
                // The first message is hidden for an existing topic because UpdateTopic takes only
                // the subject and participants.
                ShowMessage = false;
            }

			var currentUserID = AppContext.Current.User.UserID;
			foreach (var x in accountManager.Accounts.Where(x => x.Key != currentUserID && x.Value.UserType != UserType.Pet))
			{
				Members.Add(x.Key, x.Value);
			}

            if (topic != null && topic.allowed_participates != null)
            {
                // Convert participates to dictionary
                foreach(var p in topic.allowed_participates)
                {
					// Allowed participants missing from Members are dropped, such as the current
					// user, pets or unknown accounts.
					if (Members.ContainsKey(p.id))
						Participants.Add(p.id, Members[p.id]);
                }
                // Set even when the allowed list is empty, so an existing topic with an empty list
                // starts with nobody selected.
                AllMembers = false;
            }
        }
        /// <summary>
        /// Turning all members off empties Participants, so any earlier individual selections are
        /// lost rather than restored.
        /// </summary>
        public void ToggleAllMembers(bool showAllMembers)
        {
            AllMembers = showAllMembers;

            // Clear current selected members
            Participants.Clear();

            // If all members selected, fill it
            if (AllMembers)
                foreach (var x in Members)
                    Participants.Add(x.Key, x.Value);
            
        }
		/// <summary>
		/// Selecting a user not in Members throws KeyNotFoundException from the indexer; repeated
		/// select or deselect calls are ignored by the ContainsKey checks.
		/// </summary>
		public void ToggleUser(int userid, bool selected)
        {
            // Adding user to list
            if (selected && !Participants.ContainsKey(userid))
            {
                var user = Members[userid];
                Participants.Add(user.UserID, user);
            }
            // Removing user from list
			else if (!selected && Participants.ContainsKey(userid))
            {
				Participants.Remove(userid);
            }
        }

        protected async Task AddTopicAsync()
		{
			// Guards against a second tap while a save is in flight; every exit path below resets
			// IsBusy.
			if(IsBusy)
				return;

			IsBusy = true;

			try
			{
				logger.Debug("AddTopicAsync Checking profanity...");

				// Profanity is checked before the required fields, so a profane but incomplete
				// form raises ShowProfanity rather than failing validation.
				if (Subject.ContainsProfanity() || Message.ContainsProfanity())
				{
					ShowProfanity = true;
					IsBusy = false;
					return;
				}

				logger.Debug("AddTopicAsync Validate fields...");

				// Subject is always required; Message is required only when creating (TopicID 0).
				// Failing here returns silently, clearing any earlier profanity flag.
				if (string.IsNullOrWhiteSpace(Subject) || (TopicID == 0 && string.IsNullOrWhiteSpace(Message)))
				{
					ShowProfanity = false;
					IsBusy = false;
					return;
				}

				// Example: AllMembers with Members {5, 8} and current user 3 gives [3, 5, 8];
				// since Members never holds the current user, the insert below adds no duplicate.
				var participates = AllMembers
					   ? Members.Select(x => x.Key).ToList()
					   : Participants.Select(x => x.Key).ToList();
				participates.Insert(0, AppContext.Current.User.UserID);

				var participateIDs = participates.ToArray();
				
				// Editing current topic
				if (TopicID > 0)
				{
					App.Instance.Analytics.TrackEvent("messages", "edit-conversation");

					var result = await messagesManager.UpdateTopic(TopicID, Subject, participateIDs);
					// A null result leaves the user on this page with their edits intact.
					if (result == null)
					{
						await App.Instance.MainPage.DisplayAlert("", "Failed to update", "OK");
					}
					else
					{
						await App.Instance.Navigation.PopAsync();
					}
				}

			    // Adding new topic
			    else
			    {
					App.Instance.Analytics.TrackEvent("messages", "add-conversation");

			        var topic = await messagesManager.AddTopic(Subject, Message, participateIDs);

					// Open the new conversation directly, replacing this page in the navigation stack.
					if (topic != null && topic.id > 0)
					{
                        // The message page is configured with the new topic id so it loads that
                        // conversation immediately.
                        var page = ViewFactory.CreatePage<MessageViewModel, MessagePage>(confViewModel: (vm, pg) =>
                        {
                            pg.Configure(true);
                            vm.Configure(topic.id);
                        }) as Page;

                        await App.Instance.Navigation.PushAsync(page);

                        // After the push the stack ends with this edit page then the message page,
                        // so count - 2 is this page. For example, with count 4 index 2 is removed,
                        // and back returns to the page before editing.
                        var count = App.Instance.Navigation.Navigation.NavigationStack.Count;
                        App.Instance.Navigation.Navigation.RemovePage(App.Instance.Navigation.Navigation.NavigationStack[count - 2]);
					}
					else
					{
						// Lands in the catch below, which logs it and shows the generic failure
						// alert.
						throw new Exception("Invalid topic.");
					}
                }
            }
			catch(Exception ex)
			{
				logger.Error("AddTopicAsync {0} {1}", ex.Message, ex.StackTrace);

				await App.Instance.MainPage.DisplayAlert("", "Failed to process command.", "OK");
			}

			IsBusy = false;
        }
    }
}
