/*
 * Backs the message topic list. The constructor fills Topics from the messages manager's cached
 * topics, newest first, and a server fetch is needed only if that cache was empty. After the view
 * has disappeared once, every later appearance fetches again with force and merges the result
 * through ReloadTopics. Selecting a topic pushes a message page for it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using XLabs.Forms.Controls;


namespace MimeTro.Core
{
    public class TopicViewModel : BaseViewModel
    {
        readonly ILogger logger;
        readonly IMessagesManager manager;
        bool shouldReloadData;

        public TopicViewModel (IMessagesManager manager)
        {
            this.logger = Logger.Create (this.GetType ().Name);
            this.manager = manager;

            var topics = manager.Topics.Select(x => x.ToTopic()).ToList();
            // With cached topics, the first appearance shows them without fetching.
            shouldReloadData = topics.None();

            var orderedTopics = topics.OrderByDescending(x => x.ChangedOn).ToList();
            Topics = new ObservableCollection<TopicItemModel>(orderedTopics);

            NavigateToMessage = this.PrimaryUIAction (async (TopicItemModel topic) => await this.NavigateToMessageAsync(topic), shouldConsiderBusy: false);

            ConfigureBanner(AppContextBanners.MessagesBannerID);
        }

        public Command GetTopics { get; private set; }
        public Command NavigateToMessage { get; private set; }

        public ObservableCollection<TopicItemModel> Topics { get; set; }

        public override async void OnViewAppearing()
        {
            base.OnViewAppearing ();

            logger.Debug ("OnViewAppearing");

            if (IsBusy)
                return;
            
            IsBusy = true;

            // The hint is recorded on each appearance that gets past the busy check, outside the
            // try, so its errors are not caught here.
            await AppContext.Current.PresentedOnboardingHint (AppContextHints.HomeReturnShareMessages);

            try
            {
                if (shouldReloadData) // if we should reload from the server
                {
                    await manager.FetchTopics(force: true);
                    ReloadTopics();
                }
            }
            catch (Exception ex)
            {
                logger.Error ("{0} {1}", ex.Message, ex.StackTrace);
            }

            IsBusy = false;
        }

        public override void OnViewDisappearing ()
        {
            shouldReloadData = true;

            base.OnViewDisappearing ();
        }

        void ReloadTopics ()
        {
            // The ascending order matters because each new topic is inserted at index 0. New
            // topics from 10:00 and then 11:00 end up as 11:00 followed by 10:00, above the
            // existing list.
            var topics = manager.Topics.Select(x => x.ToTopic()).OrderBy(x => x.ChangedOn).ToList();
            foreach (var topic in topics)
            {
                if (Topics.None(x => (x.TopicID == topic.TopicID)))
                {
                    Topics.Insert(0, topic);
                }
                else
                {
                    // The index is found on a copy and then used on the live collection; removing
                    // and inserting at the same index keeps the row in place.
                    var index = Topics.ToList().FindIndex (x => (x.TopicID == topic.TopicID));
                    var oldTopic = Topics [index];
                    // An existing topic is replaced only when its subject or participant count has
                    // changed. It keeps its position even if ChangedOn is newer, and any other
                    // change is ignored.
                    if (topic.Subject != oldTopic.Subject || topic.Participants.Count != oldTopic.Participants.Count)
                    {                       
                        // The display text is filled from ChangedOn only when the fetched topic
                        // has none.
                        if (string.IsNullOrWhiteSpace (topic.Changed))
                        {
                            topic.Changed = topic.ChangedOn.GetFormattedTimespan ();
                        }
                        Topics.Remove (oldTopic);
                        Topics.Insert (index, topic);
                    }
                }
            }
        }

        async Task NavigateToMessageAsync (TopicItemModel topic)
        {
            if (topic == null)
                return;

            // Only the topic's author gets an editable message page.
            var canEdit = topic.AuthorID == AppContext.Current.User.UserID;

            var newPage = ViewFactory.CreatePage<MessageViewModel, MessagePage>(
                (vm, pg) => {
                    pg.Configure(canEdit);
                    vm.Configure(topic.TopicID);
                }) as Page;
            await this.Navigation.PushAsync (newPage, animated: true);
        }
    }
}
