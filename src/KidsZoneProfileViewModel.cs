/*
 * Shows one child's profile: avatar, status, favourite things and wishes. Configure fills the
 * favourites and wishes collections from the account manager. Later reloads merge into the
 * existing collections instead of rebuilding them. PrepareRefresh, called when this view or the
 * add-favourite modal disappears or appears, sets a flag. Refresh, called when a view appears
 * again, reloads only once that flag is set, so the first appearance after Configure does not load
 * the data twice. The add-favourite command is enabled only while some category has no favourite
 * yet.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace MimeTro.Core
{
    public class KidsZoneProfileViewModel : BaseViewModel
	{
		private readonly ILogger logger;
		private readonly IAccountManager accountManager;
		/// <summary>
		/// Key used by every reload; set only by Configure.
		/// </summary>
		private int selectedUserID;

		private string _role;
		private string _status;
		private ImageSource _avatarImage;
		private bool _showFavourites;
		private bool _showSpinner;
		private bool _showAddFavouriteIconHint;
		/// <summary>
		/// Set to true by PrepareRefresh and not cleared anywhere, so after the first disappearance
		/// every Refresh reloads.
		/// </summary>
		private bool shouldReloadData;
		private CancellationTokenSource cancellationToken;
		#region Bindable Properties
		public UserModel SelectedUser
		{
			get;
			set;
		}

		public ObservableCollection<ThingItemModel> FavouriteThings
		{
			get;
			private set;
		}
        
		public Command NavigateToAddFavourite
		{
			get;
			private set;
		}

		public ObservableCollection<WishItemModel> Wishes
		{
			get;
			private set;
		}

		public Command WishItemClick
		{
			get;
			set;
		}

		public ImageSource AvatarImage
		{
			get
			{
				return _avatarImage;
			}
			set
			{
				SetProperty(ref _avatarImage, value);
			}
		}

		public string Role
		{
			get
			{
				return _role;
			}
			set
			{
				SetProperty(ref _role, value);
			}
		}

		public string Status
		{
			get
			{
				return _status;
			}
			set
			{
				SetProperty(ref _status, value);
			}
		}

		public bool ShowFavourites
		{
			get
			{
				return _showFavourites;
			}
			set
			{
				SetProperty(ref _showFavourites, value);
			}
		}

		public bool ShowSpinner
		{
			get
			{
				return _showSpinner;
			}
			set
			{
				SetProperty(ref _showSpinner, value);
			}
		}

		public bool ShowAddFavouriteIconHint
		{
			get
			{
				return _showAddFavouriteIconHint;
			}
			set
			{
				SetProperty(ref _showAddFavouriteIconHint, value);
			}
		}

		public string AddFavouriteIconHintText
		{
			get;
			private set;
		}

		#endregion

		public KidsZoneProfileViewModel(IAccountManager accountManager)
		{
			logger = Logger.Create(GetType().Name);
			this.accountManager = accountManager;

			// The second delegate is the can-execute test; Refresh calls ChangeCanExecute so it is
			// checked again after favourites change.
			NavigateToAddFavourite = StraightJacket.PrimaryUIAction(() => NavigateToAddFavouriteAsync(), () => UnusedCategories().Any());
			FavouriteThings = new ObservableCollection<ThingItemModel>();
			Wishes = new ObservableCollection<WishItemModel>();

			//Configure banner for childs only
			if (AppContext.Current.User.IsChild)
			{
				ConfigureBanner(AppContextBanners.FavouritesBannerID);
			}
		}

		#region Methods

		/// <summary>
		/// Checks the key in Users but reads the model from Accounts, so both are expected to hold
		/// the id. An empty status is shown as a single space.
		/// </summary>
		public void Configure(int userid)
		{
			logger.Debug("Configure {0}", userid);
			if (!accountManager.Users.ContainsKey(userid))
			{
				return;
			}
			selectedUserID = userid;

			SelectedUser = accountManager.Accounts[userid];
			AvatarImage = SelectedUser.AvatarImage;
			Status = string.IsNullOrEmpty(SelectedUser.Status) ? " " : SelectedUser.Status;

			LoadFavourites(selectedUserID);
			LoadWishes(selectedUserID);

			//For self user configure the tutorial hint
			if (AppContext.Current.User.UserID == userid)
			{
				// tutorial/onboarding stuff
				//1.) compose hint for first time displaying
				ShowAddFavouriteIconHint = AppContext.Current.ShowOnboardingHint(AppContextHints.KidsZoneAddFavouriteIcon);
				AddFavouriteIconHintText = AppContextHints.KidsZoneAddFavouriteIcon.Text();
			}
		}

		public override async void OnViewAppearing()
		{
			base.OnViewAppearing();
			Refresh();
		}

		public override async void OnViewDisappearing()
		{
			logger.Debug("OnViewDisappearing");
			PrepareRefresh();

			if (ShowAddFavouriteIconHint)
			{
				ShowAddFavouriteIconHint = false;
				await AppContext.Current.PresentedOnboardingHint(AppContextHints.KidsZoneAddFavouriteIcon);
			}
			base.OnViewDisappearing();
		}

		/// <summary>
		/// Merges into FavouriteThings. New ids are appended; changed items are replaced at the
		/// same index so their position in the list is kept. Items missing from the new list are
		/// not removed. Any exception is logged and the favourites are still shown.
		/// </summary>
		private void LoadFavourites(int userid)
		{
			logger.Debug("LoadFavourites {0}", userid);
			try
			{
				User selectedUser = accountManager.Users[userid];
				bool canEditFavourite = AppContext.Current.User.UserID == selectedUser.id;
				// Only the signed-in user's own favourites are editable.
				List<ThingItemModel> items = selectedUser.favorites.Select(x => x.ToThingItem(canEditFavourite)).ToList();
				if (FavouriteThings.Any())
				{
					foreach (ThingItemModel item in items)
					{
						// Duplicate ids in FavouriteThings make this throw; the catch below then
						// ends the merge.
						ThingItemModel existing = FavouriteThings.SingleOrDefault(x => x.ID == item.ID);
						if (existing == null)
						{
							logger.Debug("-add-{0}", item.ID);
							FavouriteThings.Add(item);
						}
						else if (existing.Description != item.Description || existing.Category != item.Category ||  //#changed properties
							existing.GalleryImages.Count < item.GalleryImages.Count ||  //#added images
							(existing.GalleryImages.Any() && existing.GalleryImages.Last() != item.GalleryImages.LastOrDefault()))  //#changed image
						{
							var index = FavouriteThings.IndexOf(existing);
							logger.Debug("-replace-{0}", existing.ID +" "+ existing.GalleryImages.Count);
							FavouriteThings.Remove(existing);
							FavouriteThings.Insert(index, item);
						}
					}
				}
				else
				{
					foreach (ThingItemModel item in items)
					{
						logger.Debug("-add-{0}", item.ID);
						FavouriteThings.Add(item);
					}
				}
			} catch (Exception ex)
			{
				logger.Error("{0} {1}", ex.Message, ex.StackTrace);
			}
			ShowFavourites = true;
		}

		/// <summary>
		/// Adds only wishes with new ids; wishes that changed or were removed are left as they are.
		/// Each new wish goes after the last wish in its category. If that wish is only the
		/// category's add placeholder (add button and category shown, no description), the new wish
		/// takes its place.
		/// </summary>
		private void LoadWishes(int userid)
		{
			logger.Debug("LoadWishes {0}", userid);
			try
			{
				User selectedUser = accountManager.Users[userid];
				bool canEditWish = AppContext.Current.User.UserID == selectedUser.id;
				IList<WishItemModel> items = selectedUser.wishes.ToWishes(canEditWish);
				if (Wishes.Any())
				{
					int[] ids = Wishes.Select(x => x.ID).ToArray();
					foreach (WishItemModel item in items.Where(x => !ids.Contains(x.ID)))
					{
						// Throws when no wish has that category; the catch logs it and skips the
						// remaining new wishes.
						WishItemModel lastInCategory = Wishes.Last(x => x.Category.Equals(item.Category, StringComparison.CurrentCultureIgnoreCase));
						int index = Wishes.IndexOf(lastInCategory);

						WishItemModel last = Wishes[index];
						if (last.ShowAddWish && last.ShowCategory && !last.ShowDescription)
						{
							Wishes.Remove(last);
							Wishes.Insert(index, item);
						}
						else
						{
							//update last 'add new' item
							last.ShowAddWish = false;
							// The row loses its add button, so its height is reduced by 60, for
							// example from 160 to 100. Assigning it back by index raises a replace
							// notification so the list redraws it.
							last.LayoutHeightRequest = last.LayoutHeightRequest-60;
							Wishes[index] = last;

							Wishes.Insert(index + 1, item);
						}
					}
				}
				else
				{
					foreach (var item in items)
					{
						Wishes.Add(item);
					}
				}
			}
			catch (Exception ex)
			{
				logger.Error("{0} {1}", ex.Message, ex.StackTrace);
			}
		}

		/// <summary>
		/// Passes only the categories that are still free, so the new favourite cannot reuse a
		/// category.
		/// </summary>
		protected async Task NavigateToAddFavouriteAsync()
		{
			App.Instance.Analytics.TrackEvent("kidszone.profile", "add-favourite");
			var categories = UnusedCategories();
			if (!categories.Any())
			{
				return;
			}

			Page newPage = ViewFactory.CreatePage<EditFavouriteThingViewModel, EditFavouriteThingPage>(
									(vm, pg) =>
									{
										pg.Configure(null, categories);
										vm.Configure(null, categories);
									}) as Page;
			// The modal's appearing sets the reload flag and its closing runs Refresh, so a
			// favourite added there shows up on return.
			newPage.Appearing += (s, e) => PrepareRefresh();
			newPage.Disappearing += (s, e) => Refresh();

			await Navigation.PushModalAsync(newPage);
		}

		private void PrepareRefresh()
		{
			if (cancellationToken != null)
			{
				cancellationToken.Cancel();
			}
			shouldReloadData = true;
		}

		/// <summary>
		/// Refreshes the command state before the IsBusy check, so the add button updates even when
		/// no reload runs. The cancellation source is created here and cleared at the end of every
		/// run.
		/// </summary>
		private void Refresh()
		{
			NavigateToAddFavourite.ChangeCanExecute();

			if (IsBusy)
			{
				return;
			}
			IsBusy = true;
			if (cancellationToken == null)
			{
				cancellationToken = new CancellationTokenSource();
			}
			try
			{
				if (shouldReloadData)
				{
					GC.Collect(); //help to free some heap mem
					logger.Debug("OnViewAppearing {0} bytes", GC.GetTotalMemory(false));
					LoadFavourites(selectedUserID);
					// The spinner is hidden after favourites load and before wishes load.
					ShowSpinner = false;
					LoadWishes(selectedUserID);
				}
			}
			catch (Exception ex)
			{
				logger.Error("{0} {1}", ex.Message, ex.StackTrace);
			}
			IsBusy = false;
			cancellationToken = null;
		}

		/// <summary>
		/// Returns the category list minus the categories already used by a favourite. For example,
		/// categories A, B and C with favourites in A give B and C. An empty list disables the add
		/// command.
		/// </summary>
		private string[] UnusedCategories()
		{
			var all = ThingItemModel.Categories;
			if (!all.Any())
			{
				return new string[0];
			}
			var used = FavouriteThings.Select(x => x.Category).Distinct().ToArray();
			return all.Where(x => !used.Contains(x)).ToArray();
		}
		#endregion
	}
}
