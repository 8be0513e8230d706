/*
 * Shows every account in the family as Members, merging changes into the existing collection each
 * time the view comes back. The add-user command offers a different set of account types to
 * parents and non-parents. It also handles two onboarding hints: one marked presented on
 * appearing, and one shown to parents until the view first disappears.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class OurMobViewModel : BaseViewModel
	{
		private readonly ILogger logger;
		private readonly IAccountManager accountManager;
		/// <summary>
		/// Set on disappearing so the next appearance reloads members.
		/// </summary>
		private bool shouldReload;

		public OurMobViewModel(IAccountManager accountManager)
		{
			logger = Logger.Create(GetType().Name);
			this.accountManager = accountManager;
			Members = new ObservableCollection<UserModel>();
			LoadMembers();

			//tutorial-hint when signed in user is parent
			ShowHint = AppContext.Current.User.IsParent && AppContext.Current.ShowOnboardingHint(AppContextHints.OurMobFirstTimeBelowAddIcon);
			HintText = AppContextHints.OurMobFirstTimeBelowAddIcon.Text();

			AddUser = StraightJacket.PrimaryUIAction(() => AddUserAsync(), false);
		}

		#region Bindable Properties

		//tutorial-hint
		public bool ShowHint
		{
			get;
			private set;
		}

		//tutorial-hint
		public string HintText
		{
			get;
			private set;
		}

		public Command AddUser
		{
			get;
			private set;
		}

		public ObservableCollection<UserModel> Members
		{
			get;
			private set;
		}
        #endregion
        
		/// <summary>
		/// Matches members by UserModelComparer in three steps. It removes members no longer
		/// present, replaces those whose avatar, name or status changed (keeping their index), then
		/// appends new ones. The remove list is copied with ToArray so Members is not changed while
		/// it is being enumerated. Errors are logged and leave the list partly merged.
		/// </summary>
		private void LoadMembers()
		{
			try
			{
				List<UserModel> items = accountManager.Accounts.Select((kv, index) => kv.Value.ToUserModel(index)).ToList();

				//
				//1.) remove items
				//
				foreach (UserModel toRemove in Members.Except(items, new UserModelComparer()).ToArray())
				{
					Members.Remove(toRemove);
				}
				//
				//2.) update
				//
				foreach (UserModel existing in items.Intersect(Members, new UserModelComparer()))
				{
					UserModel m = Members.SingleOrDefault(x => x.UserID == existing.UserID);
					if (m.AvatarUri != existing.AvatarUri || //only avatar got changed
						m.FirstName != existing.FirstName || //name changed
						m.Status != existing.Status 	//Status changed
						)
					{
						var index = Members.IndexOf(m);
						Members.Remove(m);
						Members.Insert(index, existing);
					}
				}
				//
				//3.) add items
				//
				//and now the new items
				foreach (UserModel toAdd in items.Except(Members, new UserModelComparer()))
				{
					Members.Add(toAdd);
				}

			} catch (Exception ex)
			{
				logger.Error("{0} {1}", ex.Message, ex.StackTrace);
			}
		}

		/// <summary>
		/// Skipped while busy. Marks the home-screen hint as presented every time the view appears,
		/// and reloads only after an earlier disappearance.
		/// </summary>
		public override async void OnViewAppearing()
		{
			//tutorial-hint
			base.OnViewAppearing();
			if (IsBusy)
			{
				return;
			}
			IsBusy = true;

			//1.) Check if hints should be displayed
			await AppContext.Current.PresentedOnboardingHint(AppContextHints.HomeFirstTimeAboveOurMobIcon);
			if (shouldReload)
			{
				LoadMembers();
			}
			IsBusy = false;
		}

		public override async void OnViewDisappearing()
		{
			shouldReload = true;
			if (ShowHint)
			{
				ShowHint = false;
				await AppContext.Current.PresentedOnboardingHint(AppContextHints.OurMobFirstTimeBelowAddIcon);
			}
			base.OnViewDisappearing();
		}

		/// <summary>
		/// Parents pick from three types and everyone else only from pets. The chosen label is
		/// mapped back by its position: "Invite Adult" gives Parent, "Add Child" gives Children,
		/// and anything else gives Pet.
		/// </summary>
		private async Task AddUserAsync()
		{
			//1.) Users choose which user they want to add to the platform
			string[] buttons = AppContext.Current.User.IsParent ? new[] { "Invite Adult", "Add Child", "Add Pet" } : new[] { "Add Pet" };
			string action = await App.Instance.MainPage.DisplayActionSheet(null, "Cancel", null, buttons);
			if (string.IsNullOrEmpty(action) || action == "Cancel")
			{
				return;
			}

			if (AppContext.Current.User.IsParent)
			{
				UserType addType = (action == buttons[0] ? UserType.Parent : action == buttons[1] ? UserType.Children : UserType.Pet);
				await NavigateToAddUserAsync(addType);
			} else
			{
				await NavigateToAddUserAsync(UserType.Pet);
			}
		}
	}
}
