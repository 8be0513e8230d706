/*
 * Drives the home screen. The constructor captures the current user and works out which onboarding
 * hints to show. Each time the view appears, it refreshes the hints if the view had disappeared,
 * and checks whether the user's avatar changed so it can broadcast "refresh.avatar". It then keeps
 * processing AppContext's fetch queue until the queue reports nothing left, the app goes to sleep
 * or the view disappears. OnViewDisappearing cancels that loop through the shared
 * CancellationTokenSource and marks the hints for reload. The two navigation commands push pages
 * behind an IsBusy guard.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs;
using XLabs.Forms.Mvvm;
using XLabs.Platform.Services.Media;

namespace MimeTro.Core
{
	public class HomeViewModel : BaseViewModel
	{
		readonly ILogger logger;

		public HomeViewModel()
		{
			logger = Logger.Create(GetType().Name);

			NavigateToPage = StraightJacket.PrimaryUIAction<Type>(async (type) => await NavigateToPageAsync(type), suppressIsBusy: true);
			NavigateToCurrentProfile = StraightJacket.PrimaryUIAction(async () => await NavigateToCurrentProfileAsync(), suppressIsBusy: true);

			CurrentUser = AppContext.Current.User;

			ConfigureHints();
		}

		public UserModel CurrentUser { get; private set; }

		public bool ShowProfileHint { get; private set; }
		public string ProfileHintText { get; private set; }
		public bool ShowOurMobHint { get; private set; }
		public string OurMobHintText { get; private set; }
		public bool ShowReturnMessagesHint { get; private set; }
		public string ReturnHomeMessagesText { get; private set; }
		public bool ShowReturnDiaryHint { get; private set; }
		public string ReturnHomeDiaryText { get; private set; }

		public Command<Type> NavigateToPage { get; private set; }
		public Command NavigateToCurrentProfile { get; private set; }

		/// <summary>
		/// One source per appearance, shared with OnViewDisappearing so leaving the page can stop
		/// the queue loop.
		/// </summary>
		CancellationTokenSource cancellationToken;
		/// <summary>
		/// Set on disappearing, so hints are recomputed on later appearances but not the first,
		/// which the constructor already covered.
		/// </summary>
		bool shouldReloadData = false;
		/// <summary>
		/// The queue loop reads this field directly while IsProcessing raises change notifications
		/// for the view.
		/// </summary>
		bool isProcessing = false;

		public bool IsProcessing
		{
			get { return isProcessing; }
			private set { SetProperty(ref isProcessing, value); }
		}
		/// <summary>
		/// async void, so every await that can fail sits inside a try block to keep exceptions from
		/// escaping the view lifecycle call.
		/// </summary>
		public override async void OnViewAppearing()
		{
			base.OnViewAppearing();

			Colours.SelectedBarBackgroundColor = Colours.BlueMob;

			if (shouldReloadData)
			{
				shouldReloadData = false;

				ConfigureHints();
			}

			try
			{
				await Task.Delay(100);
				logger.Debug("OnViewAppearing...");
				
				if (CurrentUser != null)
				{
					// A changed avatar URI, or the "use-stream-image" marker, replaces CurrentUser
					// and tells listeners to redraw the avatar; the marker forces this on every
					// appearance.
					if (CurrentUser.AvatarUri != AppContext.Current.User.AvatarUri || AppContext.Current.User.AvatarUri == "use-stream-image")
					{
						logger.Debug("OnViewAppearing... {0}|{1}", CurrentUser.AvatarUri, AppContext.Current.User.AvatarUri);

						CurrentUser = AppContext.Current.User;

						MessagingCenter.Send(CurrentUser, "refresh.avatar");
					}
				}
			}
			catch (Exception ex)
			{
				logger.Error("{0} {1}", ex.Message, ex.StackTrace);
			}

			// A source left uncancelled from an earlier appearance is reused; a cancelled one is
			// replaced so the new loop is not stopped at once.
			if (cancellationToken == null || cancellationToken.IsCancellationRequested)
				cancellationToken = new CancellationTokenSource();
			var token = cancellationToken.Token;

			try
			{
				logger.Debug("OnViewAppearing... ##### {0} bytes ##### GC.Collecting...", GC.GetTotalMemory(false));
				GC.Collect ();
				logger.Debug("OnViewAppearing... ##### {0} bytes #####", GC.GetTotalMemory(false));

				await ProcessQueues(token);
			}
			catch (OperationCanceledException)
			{ }
			catch (Exception ex)
			{
				logger.Error("{0} {1}", ex.Message, ex.StackTrace);
			}
			// Clears the field only if it still holds this appearance's source, so a newer
			// appearance's source is not discarded. CancellationToken equality compares the
			// underlying source.
			if (cancellationToken?.Token == token)
				cancellationToken = null;
		}
		/// <summary>
		/// Queues the modules only when the fetch queue is empty of work. It then calls
		/// TryProcessQueue until that returns false or the app enters Sleep, pausing 50 ms between
		/// passes. The cancellable delay throws OperationCanceledException when the view
		/// disappears, and OnViewAppearing swallows it.
		/// </summary>
		async Task ProcessQueues(CancellationToken token)
		{
			token.ThrowIfCancellationRequested();

			if (AppContext.Current.IsFetchQueueNone)
				AppContext.Current.QueueModules();

			IsProcessing = true;

			while (isProcessing)
			{
				IsProcessing = await AppContext.Current.TryProcessQueue(token);
				if (AppContext.Current.State == AppContextState.Sleep)
					break;

				await Task.Delay(50, token);
			}

			IsProcessing = false;
		}

		public override void OnViewDisappearing()
		{
			if (cancellationToken != null)
			{
				logger.Debug("OnViewDisappearing CANCEL!");
				cancellationToken.Cancel();
			}

			shouldReloadData = true;

			base.OnViewDisappearing();
		}

		async Task NavigateToPageAsync(Type type)
		{
			if (IsBusy)
				return;

			IsBusy = true;

			// The event name uses the lower-cased full type name, so a type MimeTro.Core.X is
			// logged as "tap-mimetro.core.x".
			App.Instance.Analytics.TrackEvent("home", "tap-" + type.ToString().ToLower());
			logger.Debug("#NavigateToPageAsync {0}", type.ToString().ToLower());
			
			App.Instance.Platform.SetStatusBarHidden(false);

          	var page = ViewFactory.CreatePage(type) as Page;
			await Navigation.PushAsync(page);

			IsBusy = false;
		}
		async Task NavigateToCurrentProfileAsync()
		{
			if (IsBusy)
				return;

			IsBusy = true;

			App.Instance.Analytics.TrackEvent("home", "tap-avatar");
			Colours.SelectedBarBackgroundColor = Colours.BlueMob;

			await NavigateToProfileAsync(AppContext.Current.User);

			IsBusy = false;
		}

		/// <summary>
		/// The profile hint applies to every user; the mob and return hints apply only to parents.
		/// A return hint is considered only when neither first-time hint shows, and the diary hint
		/// only when the messages hint does not, so at most one return hint is on.
		/// </summary>
		void ConfigureHints()
		{
			ShowProfileHint = AppContext.Current.ShowOnboardingHint(AppContextHints.HomeFirstTimeBelowProfileIcon);
			ProfileHintText = AppContextHints.HomeFirstTimeBelowProfileIcon.Text();

			if (AppContext.Current.User.IsParent)
			{
				ShowOurMobHint = AppContext.Current.ShowOnboardingHint(AppContextHints.HomeFirstTimeAboveOurMobIcon);
				OurMobHintText = AppContextHints.HomeFirstTimeAboveOurMobIcon.Text();

				ReturnHomeMessagesText = AppContextHints.HomeReturnShareMessages.Text();
				ReturnHomeDiaryText = AppContextHints.HomeReturnSetupDiaryEvents.Text();

				if (!ShowProfileHint && !ShowOurMobHint)
				{
					ShowReturnMessagesHint = AppContext.Current.ShowOnboardingHint(AppContextHints.HomeReturnShareMessages);
					ShowReturnDiaryHint = !ShowReturnMessagesHint && AppContext.Current.ShowOnboardingHint(AppContextHints.HomeReturnSetupDiaryEvents);
				}
			}
		}
	}
}
