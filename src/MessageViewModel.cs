/*
 * Shows one topic's messages and lets the user post text or a photo. Configure stores the topic id
 * and fills Messages from the manager's cached Topics. Each appearance fetches from the server,
 * then re-fetches every 10 seconds until the view disappears. Each load appends only messages
 * whose ids are not yet shown and broadcasts the last message as "messages.loaded". The post
 * commands send through manager.AddMessage and append the returned message directly. EditTopic
 * opens the edit page only for the topic's author.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Platform.Services.Media;

namespace MimeTro.Core
{
    public class MessageViewModel : BaseViewModel
    {
        readonly ILogger logger;
        readonly IMessagesManager manager;
        /// <summary>
        /// 0 means Configure has not run, which stops OnViewAppearing from starting the fetch loop.
        /// </summary>
        int selectedTopicID = 0;
        CancellationTokenSource cancellationToken;

        public MessageViewModel(IMessagesManager manager)
        {
            logger = Logger.Create(GetType().Name);
            this.manager = manager;

            Messages = new ObservableCollection<MessageItemModel>();

            EditTopic = StraightJacket.PrimaryUIAction(async () => await EditTopicAsync(), suppressIsBusy: false);
            AddMessage = StraightJacket.PrimaryUIAction(async () => await AddMessageAsync(), suppressIsBusy: false);
            AddPhoto = StraightJacket.PrimaryUIAction(async () => await AddPhotoAsync(), suppressIsBusy: false);

            ConfigureBanner(AppContextBanners.MessagesBannerID);
        }

        public ObservableCollection<MessageItemModel> Messages { get; private set; }

        string _subject;
        public string Subject
        {
            get { return _subject; }
            set { SetProperty(ref _subject, value); }
        }

        string _textMessage;
        public string TextMessage
        {
            get { return _textMessage; }
            set { SetProperty(ref _textMessage, value); }
        }

        public Command EditTopic { get; private set; }
        public Command AddMessage { get; private set; }
        public Command AddPhoto { get; private set; }

        /// <summary>
        /// Shows the cached messages at once, before the server fetch in OnViewAppearing.
        /// </summary>
        public void Configure(int id)
        {
            selectedTopicID = id;
            logger.Debug("Configure topic={0}", id);
            LoadMessages(id);
        }
        public override async void OnViewAppearing()
        {
            base.OnViewAppearing();

            if(selectedTopicID == 0)
                return;

			// If a post is still in progress when the view appears, no fetch loop starts for that
			// appearance.
			if (IsBusy)
				return;

			IsBusy = true;

            if (cancellationToken == null || cancellationToken.IsCancellationRequested)
                cancellationToken = new CancellationTokenSource();
            var token = cancellationToken.Token;

            try
            {
                token.ThrowIfCancellationRequested();

                await manager.FetchMessages(selectedTopicID);
                LoadMessages(selectedTopicID);

                if (Messages.Any())
                    MessagingCenter.Send(Messages.Last(), "messages.loaded");

				// Released before the polling loop so the post commands stay usable during the
				// 10-second waits.
				IsBusy = false;

                while (true)
                {
                    logger.Debug("OnViewAppearing waiting...");
                    GC.Collect ();
					
					// The cancellable delay is where OnViewDisappearing stops the loop; it throws
					// OperationCanceledException, which is caught and ignored below.
					await Task.Delay(TimeSpan.FromSeconds(10), token);
                    
					await manager.FetchMessages(selectedTopicID);
                    LoadMessages(selectedTopicID);

					if (Messages.Any())
						MessagingCenter.Send(Messages.Last(), "messages.loaded");
                }
            }
            catch (OperationCanceledException)
            { }
            catch (Exception ex)
            {
                logger.Error("{0} {1}", ex.Message, ex.StackTrace);
            }
            // Clears the field only if a later appearance has not already installed a newer
            // source.
            if (cancellationToken?.Token == token)
                cancellationToken = null;

			IsBusy = false;
        }
        public override void OnViewDisappearing()
        {
            if (cancellationToken != null)
            {
                logger.Debug("OnViewDisappearing CANCEL!");
                cancellationToken.Cancel();
            }

            base.OnViewDisappearing();
        }
            
        /// <summary>
        /// Append-only. A message already shown by MessageID is skipped, and one that converts to
        /// null is left out. A message dropped from the server copy stays on screen. A missing
        /// topic or message array leaves Messages unchanged.
        /// </summary>
        void LoadMessages(int id)
        {
            var model = manager.Topics.Find(x => x.id == id);
            if (model == null || model.messages == null)
                return;

            logger.Debug("LoadMessages messages:{0}", model.messages.Length);

            try
            {
                Subject = model.subject;
                var currentUserID = AppContext.Current.User.UserID;

                foreach (var x in model.messages)
                {
                    // This check also stops a repeat of a message appended by AddMessageAsync when
                    // the next fetch returns it with the same MessageID.
                    var exists = Messages.Any(y => y.MessageID == x.id);
                    if (exists)
                        continue;

                    var message = x.ToMessageItemModel(currentUserID);
                    if (message == null)
                        continue;

                    Messages.Add(message);
                }
            }
            catch (Exception ex)
            {
                logger.Error("LoadMessages {0} {1}", ex.Message, ex.StackTrace);
            }
        }
        protected async Task EditTopicAsync()
        {
            var topic = manager.Topics.Find(x => x.id == selectedTopicID);
            // Non-authors, or a topic without a known author, get no response to the command.
            if (topic == null || topic.author == null || topic.author.id != AppContext.Current.User.UserID)
                return;

			await NavigateToEditTopicAsync(topic);
        }
		protected async Task AddPhotoAsync()
		{
			if (IsBusy)
				return;

			IsBusy = true;

			try
			{
                var action = await App.Instance.MainPage.DisplayActionSheet
                (
                    null,
                    "Cancel",
                    null,
                    "Take photo",
                    "Choose from library"
			    );

				// A dismissed sheet returns null or empty, treated the same as Cancel.
				if (string.IsNullOrEmpty(action) || action == "Cancel")
				{
					IsBusy = false;
					return;
				}

				var cameraSelected = action == "Take photo";

                await Task.Delay(1);

                var outputFile = await GetSelectedMedia(cameraSelected);

                // A null or empty result shows the save failure alert instead of posting.
                if (outputFile != null && outputFile.Length > 0)
				{
					App.Instance.Analytics.TrackEvent("messages", "add-photo");

					// A photo post carries no text, only the selected media.
					var message = await manager.AddMessage(selectedTopicID, null, outputFile);
					// The photo is shown only when the server's reply includes image data;
					// otherwise only a debug log records the failure.
					if (message != null && message.image != null)
					{
						foreach(var x in message.image)
							logger.Debug("AddMessageAsync {0} {1} {2}", x.width, x.height, x.uri);

						var model = message.ToMessageItemModel(AppContext.Current.User.UserID);
						Messages.Add(model);
						MessagingCenter.Send(model, "messages.loaded");
					}
					else
					{
						logger.Debug("AddMessageAsync FAILED!");
					}
				}
				else
				{
					await App.Instance.MainPage.DisplayAlert("", "Failed to save photo.", "Ok");
				}
			}
			catch (Exception ex)
			{
				logger.Error("{0} {1}", ex.Message, ex.StackTrace);
			}

			IsBusy = false;
		}
        protected async Task AddMessageAsync()
        {
			// Blank text returns before the busy check, so no busy state or analytics event is
			// recorded.
			if (string.IsNullOrWhiteSpace(TextMessage))
				return;

			if (IsBusy)
				return;

			IsBusy = true;

			App.Instance.Analytics.TrackEvent("messages", "add-message");

			try
			{
				// Profane text is kept in the input and the profanity flag raised, so the user can
				// edit it.
				if (TextMessage.ContainsProfanity())
				{
					ShowProfanity = true;
					IsBusy = false;
					return;
				}

				var message = await manager.AddMessage(selectedTopicID, TextMessage, null);
				if (message != null)
				{
					logger.Debug("AddMessageAsync {0} {1}", message.id, message.text);

					var model = message.ToMessageItemModel(AppContext.Current.User.UserID);
					Messages.Add(model);
					MessagingCenter.Send(model, "messages.loaded");
					// The input is cleared only after a successful send; a null reply keeps the
					// text for another try.
					TextMessage = "";
				}
			}
			catch (Exception ex)
			{
				logger.Error("{0} {1}", ex.Message, ex.StackTrace);
			}

			IsBusy = false;
        }
    }
}
