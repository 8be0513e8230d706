/*
 * Builds a user's profile screen: a header with an avatar and two tappable bars that switch the
 * content below between a favourites list and a wishlist. The constructor places the header parts
 * with RelativeLayout constraints, binds two repeaters to the view model's FavouriteThings and
 * Wishes, and stacks the header, a spinner and both lists inside a scroll view. Tapping a bar runs
 * ToggleFavouritesAndWishes, which swaps icons, colours and visibility, logs an analytics event
 * and then calls ConfigureToolbar. ConfigureToolbar does nothing until Configure has set
 * canAddFavourites, and OnAppearing fades in an onboarding hint after a two-second delay.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace MimeTro.Core
{
	public class KidsZoneProfilePage : BaseView<KidsZoneProfileViewModel>
	{
		readonly ExtendedCircleImage imgAvatar;
		readonly StackLayout favouritesBar, wishlistBar;
		readonly RelativeLayout hintAddFavouriteIconLayout;
		readonly StackLayout contentLayout, favouritesLayout;
		private XLabs.Forms.Controls.RepeaterView<ThingItemModel> favouritesRepeater;
		private XLabs.Forms.Controls.RepeaterView<WishItemModel> wishRepeater;
		/// <summary>
		/// Starts false, so no toolbar button is added until Configure is called with
		/// canEditFavourites set to true.
		/// </summary>
		bool canAddFavourites;

		public override string ID { get { return "kidszone.profile"; } }

		public KidsZoneProfilePage()
		{
			Title = "Kids Profile";
			// The literal title above shows only until the binding context supplies
			// SelectedUser.FirstName.
			this.SetBinding(Page.TitleProperty, "SelectedUser.FirstName");
			BackgroundColor = Colours.Peach;

			var profileHeader = CreateProfileHeader(BackgroundColor, out imgAvatar);
			// Both sizes scale with screen width. For example, a 400-wide screen requests 200 by
			// 40 icons.
			var iconWidth = Screen.Width * 0.5;
			var iconHeight = Screen.Width * 0.1f;
			favouritesBar = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children = {
					new Image {
						Source = "favicon.png",
						WidthRequest = iconWidth,
						HeightRequest = iconHeight
					},
					new Label {
						Text = "Favourites",
						TextColor = Colours.Peach,
						FontSize = FontSize.ExtraLarge,
						FontFamily = FontFamily.Thin,
						HorizontalOptions = LayoutOptions.CenterAndExpand
					}
				}
			};
			// Passing false selects the favourites view, and true on the wishlist bar selects the
			// wishlist.
			favouritesBar.GestureRecognizers.Add(new TapGestureRecognizer { NumberOfTapsRequired = 1, Command = StraightJacket.PrimaryUIAction(() => ToggleFavouritesAndWishes(false)) });
			wishlistBar = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children = {
					new Image {
						Source = "wishicon_grey.png",
						WidthRequest = iconWidth,
						HeightRequest = iconHeight
					},
					new Label {
						Text = "Wishlist",
						TextColor = Colours.Grey,
						FontSize = FontSize.ExtraLarge,
						FontFamily = FontFamily.Thin,
						HorizontalOptions = LayoutOptions.CenterAndExpand
					}
				}
			};
			wishlistBar.GestureRecognizers.Add(new TapGestureRecognizer { NumberOfTapsRequired = 1, Command = StraightJacket.PrimaryUIAction(() => ToggleFavouritesAndWishes(true)) });

			// The bar sits 20 in from the left and overlaps the avatar's bottom by 20. It is 35%
			// by 25% of the header, so 140 by 100 in a 400-wide header.
			profileHeader.Children.Add(favouritesBar,
				Constraint.RelativeToParent(p => 20),
				Constraint.RelativeToView(imgAvatar, (p, v) => v.Y + v.Height - 20),
				Constraint.RelativeToParent(p => p.Width * 0.35f),
				Constraint.RelativeToParent(p => p.Width * 0.25f)
			);

			// The x constraint reads the bar's own Width, which is zero before its first layout.
			// UpdateConstraints is called for this view just below.
			profileHeader.Children.Add(wishlistBar,
				Constraint.RelativeToParent(p => p.Width - wishlistBar.Width - 20),
				Constraint.RelativeToView(favouritesBar, (p, v) => v.Y),
				Constraint.RelativeToParent(p => p.Width * 0.35f),
				Constraint.RelativeToParent(p => p.Width * 0.25f)
			);
			profileHeader.UpdateConstraints(wishlistBar);

			// lines
			profileHeader.Children.Add(LayoutExtensions.GreyLine(),
				Constraint.RelativeToParent(p => 0),
				Constraint.RelativeToView(favouritesBar, (p, v) => v.Y + v.Height),
				Constraint.RelativeToParent(p => p.Width)
			);
			// This is a 1-wide vertical divider at mid-width. Its height is the bar's bottom minus
			// the avatar's bottom, so it spans exactly the gap between them.
			profileHeader.Children.Add(LayoutExtensions.GreyLine(),
				Constraint.RelativeToParent(p => p.Width * 0.5f),
				Constraint.RelativeToView(imgAvatar, (p, v) => v.Y + v.Height),
				Constraint.RelativeToParent(p => 1),
				Constraint.RelativeToView(favouritesBar, (p, v) => v.Y + v.Height - (imgAvatar.Y + imgAvatar.Height))
			);

			// Add favourite icon hint
			hintAddFavouriteIconLayout = OnboardingHintLayout("AddFavouriteIconHintText", nameof(ViewModel.ShowAddFavouriteIconHint));
			// The hint is pinned 10 from the right edge using its own Width, half the header wide
			// and 120 tall, and is followed by the same UpdateConstraints call.
			profileHeader.Children.Add(hintAddFavouriteIconLayout, 
				Constraint.RelativeToParent(p => p.Width - hintAddFavouriteIconLayout.Width - 10),
			    Constraint.RelativeToParent(p => 0),
				Constraint.RelativeToParent(p => p.Width*0.5f),
			    Constraint.RelativeToParent(p => 120)
			);
			profileHeader.UpdateConstraints(hintAddFavouriteIconLayout);

			// Favourites List
			favouritesRepeater = new XLabs.Forms.Controls.RepeaterView<ThingItemModel> {
				VerticalOptions = LayoutOptions.StartAndExpand
			};
			// Each favourite is rendered through ThingViewCell, and each wish through
			// WishItemViewCell below.
			favouritesRepeater.ItemTemplate = new DataTemplate(typeof(ThingViewCell));
			favouritesRepeater.SetBinding<KidsZoneProfileViewModel>(XLabs.Forms.Controls.RepeaterView<ThingItemModel>.ItemsSourceProperty, vm => vm.FavouriteThings);

			wishRepeater = new XLabs.Forms.Controls.RepeaterView<WishItemModel> {
				VerticalOptions = LayoutOptions.StartAndExpand
			};
			wishRepeater.ItemTemplate = new DataTemplate(typeof(WishItemViewCell));
			wishRepeater.SetBinding<KidsZoneProfileViewModel>(XLabs.Forms.Controls.RepeaterView<WishItemModel>.ItemsSourceProperty, vm => vm.Wishes);
			// The wishlist starts hidden to match the favourites-selected icons and colours set
			// above.
			wishRepeater.IsVisible = false;

			favouritesLayout = new StackLayout {
				BackgroundColor = Color.White,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Padding = 0,
				Spacing = 0,
				Children = {
					favouritesRepeater
				}
			};
			// ToggleFavouritesAndWishes also sets this IsVisible directly, so both the binding and
			// the toggle write it.
			favouritesLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowFavourites");

			var spinner = new ActivityIndicator { IsRunning = true };
			var spinnerLayout = new StackLayout { Orientation = StackOrientation.Horizontal, 
				Padding = new Thickness(0,150),
				Children = { spinner } 
			};
			spinnerLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowSpinner");

			contentLayout = new StackLayout {
				BackgroundColor = Colours.AlternateBackgroundCell,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Padding = new Thickness(0),
				Spacing = 0,
				Children = {
					profileHeader,
					spinnerLayout,
					favouritesLayout,
					wishRepeater
				}
			};
			// The header sits inside the scrolled stack, so it scrolls away together with the
			// list.
			Content = new XLabs.Forms.Controls.ExtendedScrollView { Content = contentLayout };
		}

		/// <summary>
		/// Must be called for the add button to appear, because it sets canAddFavourites before
		/// building the favourites-state toolbar.
		/// </summary>
		public void Configure(string title, bool canEditFavourites)
		{
			Title = title;
			canAddFavourites = canEditFavourites;
			ConfigureToolbar(false);
		}

		/// <summary>
		/// Relies on each bar having an Image as its first child and a Label as its last, as the
		/// constructor builds them.
		/// </summary>
		private void ToggleFavouritesAndWishes(bool showWishlist)
		{
			(favouritesBar.Children.First() as Image).Source = showWishlist ? "favicon_grey.png" : "favicon.png";
			(favouritesBar.Children.Last() as Label).TextColor = showWishlist ? Colours.Grey : Colours.Peach;
			(wishlistBar.Children.First() as Image).Source = showWishlist ? "wishicon.png" : "wishicon_grey.png";
			(wishlistBar.Children.Last() as Label).TextColor = showWishlist ? Colours.Peach : Colours.Grey;
			favouritesLayout.IsVisible = !showWishlist;
			wishRepeater.IsVisible = showWishlist;
			App.Instance.Analytics.TrackEvent(ID, showWishlist ? "tap-wishlist" : "tap-favourites");
			ConfigureToolbar(showWishlist);
		}

		/// <summary>
		/// Showing the wishlist clears the toolbar and hides the hint through its opacity. Showing
		/// favourites adds the add button only when the toolbar is empty, so repeated calls never
		/// duplicate it.
		/// </summary>
		private void ConfigureToolbar(bool showWishlist)
		{
			if (!canAddFavourites) return;
			if (showWishlist)
			{
				ToolbarItems.Clear();
				if (ViewModel != null && ViewModel.ShowAddFavouriteIconHint && hintAddFavouriteIconLayout != null)
					hintAddFavouriteIconLayout.Opacity = 0;
			}
			else
			{
				if (ToolbarItems.None())
				{
					var toolbarItem = new ToolbarItem { Icon = "add.png" };
					toolbarItem.SetBinding(MenuItem.CommandProperty, (KidsZoneProfileViewModel vm) => vm.NavigateToAddFavourite);
					ToolbarItems.Add(toolbarItem);
				}
				if (ViewModel != null && ViewModel.ShowAddFavouriteIconHint && hintAddFavouriteIconLayout != null)
					hintAddFavouriteIconLayout.Opacity = 1;
			}
		}

		/// <summary>
		/// Runs as async void, so the two-second delay does not hold up the page. The hint check
		/// happens only after the delay.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			Logger.Debug(nameof(KidsZoneProfilePage), "OnAppearing");
			await System.Threading.Tasks.Task.Delay(2000);
			if (ViewModel.ShowAddFavouriteIconHint)
			{
				// The None check attaches the hide-on-tap recognizer once, even when the page
				// appears many times.
				if (hintAddFavouriteIconLayout.GestureRecognizers.None())
					hintAddFavouriteIconLayout.GestureRecognizers.Add(new TapGestureRecognizer
					{
						NumberOfTapsRequired = 1,
						Command = StraightJacket.PrimaryUIAction(() =>
						{
							hintAddFavouriteIconLayout.IsVisible = false;
						})
					});
				// Fades the hint to full opacity over 250 ms. A tap sets IsVisible to false
				// instead, leaving opacity unchanged.
				await hintAddFavouriteIconLayout.FadeTo(1, 250);
			}
		}

		protected override void OnDisappearing()
		{
			// Logs before calling the base handler, the reverse of the order used in OnAppearing.
			Logger.Debug(nameof(KidsZoneProfilePage), "OnViewDisappearing");
			base.OnDisappearing();
		}
	}
}
