/*
 * Builds a two-tab resources screen, Quick Tips and Useful Links, where one scroll view swaps
 * between two repeaters bound to the view model. A relative layout holds the tab buttons, an
 * optional banner, a centred busy indicator and an onboarding hint. The toggleUserType field
 * controls the colours, title, toolbar icon and the audience the view model is configured for.
 * Configure and the toolbar item both change it. On appearing, the hint and banner fade in, and
 * each gets its tap handler only once.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace MimeTro.Core
{
	public class ResourcePage : BaseView<ResourceViewModel>
	{
		RepeaterView<ResourceItemModel> quickTipsRepeater;
		RepeaterView<ResourceItemModel> linksRepeater;
		ScrollView scrollView;
		ExtendedButton toggleTips;
		ExtendedButton toggleLinks;
		RelativeLayout contentLayout;
		RelativeLayout hintLayout;
		readonly RelativeLayout bannerLayout;
		/// <summary>
		/// Current audience; it holds the default UserType value until Configure or the toolbar
		/// item changes it.
		/// </summary>
		UserType toggleUserType;
		const double ToggleButtonHeight = 40;

		public override string ID { get { return "resource"; } }

		public ResourcePage()
		{
			Title = "Resources";
			BackgroundColor = Colours.LightBackgroundForGamesPattern;

			quickTipsRepeater = new RepeaterView<ResourceItemModel>();
			quickTipsRepeater.SetBinding<ResourceViewModel>(RepeaterView<ResourceItemModel>.ItemsSourceProperty, vm => vm.QuickTips);
			quickTipsRepeater.ItemTemplate = new DataTemplate(typeof(ResourceTipViewCell));
			quickTipsRepeater.SetBinding<ResourceViewModel>(RepeaterView<ResourceItemModel>.ItemClickCommandProperty, vm => vm.ItemClick);

			linksRepeater = new RepeaterView<ResourceItemModel>();
			linksRepeater.SetBinding<ResourceViewModel>(RepeaterView<ResourceItemModel>.ItemsSourceProperty, vm => vm.Links);
			linksRepeater.ItemTemplate = new DataTemplate(typeof(ResourceLinkViewCell));

			var activity = new ActivityIndicator { IsRunning = true };
			activity.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

			// Placed directly below the 40-unit tab row, spanning the full width.
			bannerLayout = BannerLayout("BannerText", "ShowBanner", 120);

			contentLayout = GamesPatternLayout();
			contentLayout.Children.Add(activity,
				Constraint.RelativeToParent(p => (p.Width - activity.Width) * 0.5),
				Constraint.RelativeToParent(p => (p.Height - activity.Height) * 0.5));

			// Starts on the tips repeater, matching the Quick Tips button created as active.
			scrollView = new ScrollView { Content = quickTipsRepeater };

			// Must run after contentLayout is assigned, because it adds the buttons to that
			// layout.
			ConfigureButtons();

			contentLayout.Children.Add(bannerLayout,
				Constraint.Constant(0),
				Constraint.Constant(ToggleButtonHeight),
				Constraint.RelativeToParent(p => p.Width),
				null);

			// The scroll view fills the space under the banner. On a 600-high parent with a
			// visible 100-high banner, y = 100+15+40 = 155 and height = 600-100-15-40 = 445. With
			// the banner hidden, y = 40 and height = 560.
			contentLayout.Children.Add(scrollView,
				Constraint.RelativeToParent(p => 0),
				Constraint.RelativeToView(bannerLayout, (p, v) => v.IsVisible ? v.Height + 15 + ToggleButtonHeight : ToggleButtonHeight),
				Constraint.RelativeToParent(p => p.Width),
				Constraint.RelativeToView(bannerLayout, (p, v) => v.IsVisible ? p.Height - v.Height - 15 - ToggleButtonHeight : p.Height - ToggleButtonHeight));

			hintLayout = OnboardingHintLayout("HintText", "ShowHint", false);
			// Right-aligned 10 units from the edge, 60% of the width and 100 high.
			contentLayout.Children.Add(hintLayout,
				Constraint.RelativeToParent(p => p.Width - hintLayout.Width - 10),
				Constraint.RelativeToParent(p => 0),
				Constraint.RelativeToParent(p => p.Width * 0.6f),
				Constraint.RelativeToParent(p => 100)
			);

			contentLayout.UpdateConstraints(hintLayout);

			Content = contentLayout;

			ConfigureBarBackgroundColor();
			ConfigureToolbar();
		}

		public void Configure(UserType userType, bool enableToggle)
		{
			// The bar colour and toolbar icon are rebuilt only when the audience actually changes.
			// The title and tab state are reset on every call.
			if (toggleUserType != userType)
			{
				toggleUserType = userType;
				ConfigureBarBackgroundColor();
				ConfigureToolbar();
			}
			// Gives "Resources" for parents and "Kids Resources" for any other type.
			Title = string.Format("{0}Resources", userType == UserType.Parent ? string.Empty : "Kids ");
			ToggleButtons(enableToggle);
		}

		protected async override void OnAppearing()
		{
			base.OnAppearing();
			ConfigureBarBackgroundColor();
			await Task.Delay(100);

			if (ViewModel.ShowHint) 
			{
				// The hint appears only when a toolbar item exists, and ConfigureToolbar adds one
				// only for parent users.
				if (ToolbarItems.Count > 0)
				{ 
					// The check keeps recognizers from piling up across repeated appearances;
					// tapping fades the hint out.
					if (hintLayout.GestureRecognizers.None())
					{
						hintLayout.GestureRecognizers.Add(
							new TapGestureRecognizer
							{
								NumberOfTapsRequired = 1,
								Command = StraightJacket.PrimaryUIAction(async () =>
								{
									await hintLayout.FadeTo(0, 250);
								}, false),
							});
					}

					await hintLayout.FadeTo(1, 250);
				}
			}

			if (ViewModel.ShowBanner)
			{ 
				if (bannerLayout.GestureRecognizers.None())
					{
					bannerLayout.GestureRecognizers.Add(
						new TapGestureRecognizer
						{
							NumberOfTapsRequired = 1,
							Command = ViewModel.HideBanner,
						});
				}
				await bannerLayout.FadeTo(1, 250);
			}
			// Assigned on every appearance on top of the ItemsSource binding set in the
			// constructor.
			quickTipsRepeater.ItemClickCommand = ViewModel.ItemClick;
		}

		protected override void OnDisappearing()
		{
			// Reset so the next OnAppearing can fade the hint in again from fully transparent.
			hintLayout.Opacity = 0;
			base.OnDisappearing();
		}

		void ConfigureBarBackgroundColor()
		{
			var color = toggleUserType == UserType.Parent ?
				Colours.ResourcesToggleActiveBackground :
				Colours.KidsResourcesToggleActiveBackground;

			var navigationPage = App.Instance.Navigation;
			if (navigationPage != null)
				navigationPage.BarBackgroundColor = color;
		}

		void ConfigureToolbar()
		{
			// Non-parent users get no audience toggle. Clearing first keeps repeated calls from
			// adding a second item.
			if (AppContext.Current.User.UserType != UserType.Parent)
				return;

			ToolbarItems.Clear();

			var item = new ToolbarItem 
			{ 
				Icon = string.Format("resources_{0}.png", toggleUserType.ToString().ToLower())
			};

			item.Clicked += (sender, e) =>
			{
				// Each tap flips between Parent and Children. It reconfigures the view model,
				// title and bar colour, then returns to the Quick Tips tab.
				toggleUserType = (toggleUserType == UserType.Parent) ? UserType.Children : UserType.Parent;
				item.Icon = string.Format("resources_{0}.png", toggleUserType.ToString().ToLower());
				ViewModel.Configure(toggleUserType);
				Title = string.Format("{0}Resources", toggleUserType == UserType.Parent ? string.Empty : "Kids ");
				ConfigureBarBackgroundColor();
				ToggleButtons(false);
			};

			ToolbarItems.Add(item);
		}

		void ConfigureButtons()
		{
			toggleTips = ToggleExtendedButton("Quick Tips", true);
			toggleTips.Clicked += (sender, e) => ToggleButtons(false);

			toggleLinks = ToggleExtendedButton("Useful Links", false);
			toggleLinks.Clicked += (sender, e) => ToggleButtons(true);

			contentLayout.Children.Add(toggleTips,
				Constraint.RelativeToParent(p => 0f),
				Constraint.RelativeToParent(p => 0f),
				Constraint.RelativeToParent(p => p.Width * 0.5),
				Constraint.RelativeToParent(p => ToggleButtonHeight));

			contentLayout.Children.Add(toggleLinks,
				Constraint.RelativeToParent(p => p.Width * 0.5),
				Constraint.RelativeToParent(p => 0f),
				Constraint.RelativeToParent(p => p.Width * 0.5),
				Constraint.RelativeToParent(p => ToggleButtonHeight));

			// A 0.5-wide divider at the horizontal centre between the two tab buttons.
			contentLayout.Children.Add(LayoutExtensions.GreyLine(),
				Constraint.RelativeToParent(p => p.Width * 0.5),
				Constraint.RelativeToParent(p => 0f),
				Constraint.RelativeToParent(p => 0.5),
				Constraint.RelativeToParent(p => ToggleButtonHeight));
		}

		/// <summary>
		/// When enable is true, the Links tab is active. Otherwise Quick Tips is active, and only
		/// the active repeater is visible and placed in the scroll view.
		/// </summary>
		void ToggleButtons(bool enable)
		{
			toggleTips.BackgroundColor = ToggleBackgroundColor(!enable);
			toggleTips.TextColor = ToggleTextColor(!enable);
			quickTipsRepeater.IsVisible = !enable;

			toggleLinks.BackgroundColor = ToggleBackgroundColor(enable);
			toggleLinks.TextColor = ToggleTextColor(enable);
			linksRepeater.IsVisible = enable;

			scrollView.Content = enable ? linksRepeater : quickTipsRepeater;
		}

		/// <summary>
		/// The colour depends on both the active state and the current audience, so tab colours
		/// follow the audience toggle.
		/// </summary>
		Color ToggleBackgroundColor(bool enable)
		{
			if (toggleUserType == UserType.Parent)
			{
				if(enable)
					return Colours.ResourcesToggleActiveBackground;
				else
					return Colours.ResourcesToggleInActiveBackground;
			}
			else
			{
				if (enable)
					return Colours.KidsResourcesToggleActiveBackground;
				else
					return Colours.KidsResourcesToggleInActiveBackground;
			}
		}

		/// <summary>
		/// The active tab gets opaque white text; the inactive tab gets white at half alpha.
		/// </summary>
		static Color ToggleTextColor(bool enable)
		{
			if (enable)
				return Color.White;
			else
				return Color.White.MultiplyAlpha(0.5);
		}

		ExtendedButton ToggleExtendedButton(string text, bool isActive)
		{
			return ToggleExtendedButton(text, ToggleBackgroundColor(isActive), ToggleTextColor(isActive));
		}
	}
}
