/*
 * Lists the family's children for the kids zone and shows a banner that depends on whether the
 * signed-in user is a child.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace MimeTro.Core
{
    public class KidsZoneViewModel : BaseViewModel
	{
		private readonly IAccountManager accountManager;

		#region Bindable Properties

		public ObservableCollection<UserModel> Children
		{
			get;
			set;
		}

		#endregion

		public KidsZoneViewModel(IAccountManager accountManager)
		{
			this.accountManager = accountManager;
			Children = Configure();

			if (AppContext.Current.User.IsChild)
			{
				ConfigureBanner(AppContextBanners.KidsUpdateBannerID);
			} else
			{
				ConfigureBanner(AppContextBanners.OnlyKidsBannerID);
			}
		}

		/// <summary>
		/// Each child's position in the list is passed to its model.
		/// </summary>
		protected ObservableCollection<UserModel> Configure()
		{
			return new ObservableCollection<UserModel>(accountManager.Children.Select((x, index) => x.ToUserModel(index)));
		}
	}
}
