/*
 * Shows one resource tip as a large title and wrapped description in a scroll view over a faint
 * patterned background. A white overlay image is pinned to the bottom edge above the text.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
	public class ResourceTipDetailPage : BaseView<ResourceItemModel>
	{
		public override string ID 
		{ 
			get { return "resource.tips"; }
		}

		/// <summary>
		/// The title and description come in as plain strings and are set directly, not through
		/// bindings.
		/// </summary>
		public ResourceTipDetailPage(string title,string description)
		{
			Title = title;
			BackgroundColor = Color.White;

			var titleLabel = new Label
			{
				Text = title,
				WidthRequest = Screen.Width * 0.8,
				FontFamily = FontFamily.Condensed,
				FontSize = FontSize.ExtraLarge,
				FontAttributes = FontAttributes.Bold,
				TextColor = Colours.DarkText,
				LineBreakMode = LineBreakMode.WordWrap
			};

			var descriptionLabel = new Label
			{
				Text = description,
				WidthRequest = Screen.Width * 0.7,
				FontFamily = FontFamily.Light,
				FontSize = FontSize.MediumLarge,
				TextColor = Colours.DarkText,
				LineBreakMode = LineBreakMode.WordWrap
			};

			var stackLayout = new StackLayout
			{
				Padding = new Thickness(45, 50),
				Orientation = StackOrientation.Vertical,
				Spacing = 0,
			   
				Children =
				{
					titleLabel, LayoutExtensions.Spacer(20), descriptionLabel,
                  
				}
			};
			// The scroll view stops 30% of the overlay's height above the bottom; with a page 600
			// high and an overlay 100 high, it is 570 high and the overlay starts at 500, so the
			// last 70 units of text lie under the overlay.
			var scrollView = new ScrollView { Content = stackLayout };

			var overlay = new Image
			{
				Aspect = Aspect.Fill,
				Source = "white_overlay.png"
			};

			var layout = new RelativeLayout 
			{
				Padding = 0,
				Children = 
				{
					{
						new Image 
						{
							Source = "games_pattern.png",
							Aspect = Aspect.AspectFill,
							Opacity = 0.35
						},
						p => 0,
						p => 0,
						p => p.Width,
						p => p.Height
					},

	                {
						scrollView,
						p => 0,
						p => 0,
						p => p.Width,
						p => p.Height - overlay.Height * 0.3
					},


					{
						overlay,
						p => 0,
						p => p.Height - overlay.Height,
						p => p.Width
					}

				}
			};
			// Both the scroll view height and the overlay's y position depend on the overlay's
			// measured height, so the constraints are recomputed after it is added.
			layout.UpdateConstraints(overlay);

			Content = layout;
		}
	}
}
