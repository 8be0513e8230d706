/*
 * Builds a list cell for a favourite thing, with an 80x80 category image, category and description
 * labels beside it, an edit pencil at the top right, an image gallery below, and grey lines along
 * the top and bottom edges. Most content comes from bindings to the cell's binding context. When
 * that context changes to a ThingItemModel, the gallery is fed directly and the loading spinner
 * stops. Tapping the pencil opens a modal edit page set up with the same item.
 */
using System;

using Xamarin.Forms;
using XLabs.Forms;
using System.Net.Http.Headers;
using Xamarin.Forms.Maps;
using XLabs.Forms.Controls;
using System.Net.Http;
using XLabs.Forms.Mvvm;
using Flurl.Http;
using Flurl;

namespace MimeTro.Core
{
   public class ThingViewCell : ViewCell
   	{
   		/// <summary>
   		/// The gallery's items come from the GalleryImages binding and are also set directly when
   		/// the binding context changes.
   		/// </summary>
   		private ImageGallery gallery;
   		private readonly RelativeLayout layout;
   		private StackLayout imagesLayout;
   		private double lastScrollX;
   		private bool isScrolling;
   		private ActivityIndicator scrollerActivity;
   		public ThingViewCell ()
   		{
   			var catLabel = new Label {
   				FontFamily = FontFamily.Condensed,
   				FontSize = FontSize.MediumLarge,
   				Text = "Category",
   				TextColor = Colours.DarkText
   			};
   			catLabel.SetBinding (Label.TextProperty, "Category");

   			var descriptionLabel = new Label {
   				FontFamily = FontFamily.Light,
   				FontSize = FontSize.SmallMedium,
   				Text = "Favourite thing",
   				TextColor = Colours.DarkText,
   				VerticalOptions = LayoutOptions.Start,
   				LineBreakMode = LineBreakMode.TailTruncation
   			};
   			descriptionLabel.SetBinding (Label.TextProperty, "Description");

            var labels = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0,
                Padding = new Thickness(15,5,5,5)
            };


   			labels.Children.Add (catLabel);
   			labels.Children.Add (descriptionLabel);

   			var categoryImage = new Image  ();
			categoryImage.BackgroundColor = Colours.Grey;
			// The literal source is set first. The binding on the next line then controls the
			// property once a context provides CategoryImage.
			categoryImage.Source = "add_favourite.jpg";
   			categoryImage.SetBinding (Image.SourceProperty, "CategoryImage");

   			var editFav = new Button () {
   				BackgroundColor = Color.Transparent,
   				Image = "edit_pencil_grey.png",
   				BorderWidth = 0,
   				BorderRadius = 0,
   			};
   			// The button's visibility is bound, and the click handler checks ShowEditFav again
   			// before acting.
   			editFav.SetBinding (VisualElement.IsVisibleProperty, "ShowEditFav");
   			editFav.Clicked += Pencil_Clicked;

   			gallery = new ImageGallery () {
				BackgroundColor = Colours.AlternateBackgroundCell
   			};
   			gallery.SetBinding (ImageGallery.ItemsSourceProperty, "GalleryImages");
   			gallery.SetBinding (VisualElement.WidthRequestProperty, "ImageWidthRequest");
   			gallery.SetBinding (VisualElement.HeightRequestProperty, "ImageHeightRequest");
   			gallery.SetBinding (VisualElement.IsVisibleProperty, "ShowGallery");
            layout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
            };
    		layout.SetBinding (VisualElement.HeightRequestProperty, "LayoutHeightRequest");

   			layout.Children.Add(
                LayoutExtensions.GreyLine(),
                Constraint.RelativeToParent (p => 0),
   				Constraint.RelativeToParent (p => 0),
                Constraint.RelativeToParent (p => p.Width)
            );
   			layout.Children.Add (
   				categoryImage,
   				Constraint.RelativeToParent (p => 0),
   				Constraint.RelativeToParent (p => 0),
   				Constraint.RelativeToParent (p => 80),
   				Constraint.RelativeToParent (p => 80)
   			);
   			// Labels start at the image's right edge (x = 80) and are as tall as the image.
   			// Example: with a parent width of 400, they span 240 wide, from x = 80 to 320.
   			layout.Children.Add (
   				labels,
   				Constraint.RelativeToView (categoryImage, (p, v) => v.X + v.Width ),
   				Constraint.RelativeToParent(p => 10),
   				Constraint.RelativeToParent(p => p.Width * 0.6f),
   				Constraint.RelativeToView (categoryImage, (p, v) => v.Height )
   			);
   			layout.UpdateConstraints (labels);

   			// The pencil is 10% of the parent width square and sits 10 from the right. With width
   			// 400 it is 40 wide at x = 350, once its own Width is known.
   			layout.Children.Add (editFav,
   				Constraint.RelativeToParent (p => p.Width - editFav.Width - 10),
   				Constraint.RelativeToParent (p => 15),
   				Constraint.RelativeToParent (p => p.Width * 0.1f),
   				Constraint.RelativeToParent (p => p.Width * 0.1f)
   			);
			layout.UpdateConstraints (editFav);


   			// Null width and height constraints let the gallery use its bound ImageWidthRequest
   			// and ImageHeightRequest, placed just under the 80-high category row.
   			layout.Children.Add (gallery, 
				Constraint.RelativeToParent (p => 0),
				Constraint.RelativeToParent (p => 80),
   				null,
   				null
			);

			layout.Children.Add (
				LayoutExtensions.GreyLine(),
				Constraint.RelativeToParent (p => 0),
				Constraint.RelativeToParent(p => p.Height),
				Constraint.RelativeToParent (p => p.Width)
			);

   			this.imagesLayout = new StackLayout {
   				HorizontalOptions = LayoutOptions.FillAndExpand,
   				VerticalOptions = LayoutOptions.FillAndExpand,
   				Orientation = StackOrientation.Horizontal,
   				Padding = 0,
   				Spacing = 0
   			};

   			this.scrollerActivity = new ActivityIndicator {
   				IsRunning = true
   			};
			this.scrollerActivity.SetBinding (VisualElement.IsVisibleProperty, "ShowGallery");
			// Centred horizontally at y = 160 and shown with the gallery through ShowGallery. It
			// keeps spinning until a ThingItemModel context arrives.
			layout.Children.Add (scrollerActivity, 
   				Constraint.RelativeToParent (p => (p.Width - this.scrollerActivity.Width) * 0.5),
   				Constraint.RelativeToParent (p => 160),
				null,
				null
			);
			layout.UpdateConstraints (scrollerActivity);

   			View = layout;

            // Any context that is not a ThingItemModel is ignored, so the spinner keeps running
            // and the gallery keeps its previous items.
            View.BindingContextChanged += (sender, e) =>
            {
                var item = View.BindingContext as ThingItemModel;
                if (item == null)
                {
                    return;
                }

                gallery.ItemsSource = item.GalleryImages;

                this.scrollerActivity.IsRunning = false;

            };
   		}

   		/// <summary>
   		/// An async void event handler, so an exception thrown while building or pushing the page
   		/// is not returned to any caller.
   		/// </summary>
   		private async void Pencil_Clicked (object sender, EventArgs e)
   		{
   			var item = View.BindingContext as ThingItemModel;
   			if (item == null || !item.ShowEditFav) {
   				return;
   			}

   			App.Instance.Analytics.TrackEvent ("kidszone.profile", "edit-favourite");

   			// The configuration callback gives the page and its view model the same item instance
   			// and category list before the page is pushed.
   			var editPage = ViewFactory.CreatePage<EditFavouriteThingViewModel, EditFavouriteThingPage>(
   				(vm, pg) => 
   				{
   					pg.Configure(item, ThingItemModel.Categories);
   					vm.Configure(item, ThingItemModel.Categories);
   				}) as Page;

   			// The page is pushed modally on the application's main page navigation rather than on
   			// any navigation owned by the cell.
   			await App.Instance.MainPage.Navigation.PushModalAsync(editPage);

   		}

   		protected override void OnDisappearing ()
   		{
   			Logger.Debug ("ThingViewCell", "OnDisappearing");

   			base.OnDisappearing ();
   		}
   	}
}
