/*
 * Builds a white, scrollable about screen whose image, description and contact rows are bound by
 * property name to an AboutViewModel, so values appear once that model is the binding context. A
 * RelativeLayout chains the pieces top to bottom: the image first, then the description 20 units
 * below it, then the contact stack 20 units below that.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
	public class AboutPage : BaseView<AboutViewModel>
	{
		public override string ID => "about";

		public AboutPage()
		{
			BackgroundColor = Color.White;

			this.SetBinding(Page.TitleProperty, nameof(AboutViewModel.Title));

			var image = new Image { WidthRequest = 180};
			image.SetBinding(Image.SourceProperty, nameof(AboutViewModel.ImageUri));

			var titleLabel = new Label {
				FontFamily = FontFamily.Condensed,
				FontSize = FontSize.ExtraLarge,
				FontAttributes = FontAttributes.Bold,
				TextColor = Colours.DarkText,
				LineBreakMode = LineBreakMode.WordWrap,
				WidthRequest = Screen.Width * 0.8
			};
			titleLabel.SetBinding(Label.TextProperty, nameof(AboutViewModel.Title));

			var descriptionLabel = new Label {
				FontFamily = FontFamily.Light,
				FontSize = FontSize.Medium,
				TextColor = Colours.DarkText,
				LineBreakMode = LineBreakMode.WordWrap,
				WidthRequest = Screen.Width * 0.7
			};
			descriptionLabel.SetBinding(Label.TextProperty, nameof(AboutViewModel.Description));

			var stack = new StackLayout {
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(0),
				Spacing = 0,
				Children = {
					TextLine("Phone", nameof(AboutViewModel.Phone), true, true),
					TextLine("Website", nameof(AboutViewModel.Website), true, false),
					Spacer(50)
				}
			};

			var layout = new RelativeLayout();
			// Horizontal centring subtracts the image's own width from the parent's, so a 400-wide
			// parent and a 180-wide image put the image at x 110, 20 units from the top.
			layout.Children.Add(image, Constraint.RelativeToParent(p => (p.Width - image.Width) * 0.5), Constraint.RelativeToParent(p => 20));
			layout.UpdateConstraints(image);
			// The width constraint of 80% of the parent sets the description's laid-out width, and
			// its y follows the image's bottom edge, so a taller image pushes it down.
			layout.Children.Add(descriptionLabel, Constraint.RelativeToParent(p => (p.Width - descriptionLabel.Width) * 0.5), Constraint.RelativeToView(image, (p, v) => v.Y + v.Height + 20), Constraint.RelativeToParent(p => p.Width * 0.8));
			layout.UpdateConstraints(descriptionLabel);
			// The contact stack spans the full parent width from x 0 and starts 20 units under the
			// description's bottom.
			layout.Children.Add(stack, Constraint.RelativeToParent(p => 0), Constraint.RelativeToView(descriptionLabel, (p, v) => v.Y + v.Height + 20), Constraint.RelativeToParent(p => p.Width));

			Content = new ScrollView {
				Content = layout
			};
		}
	}
}
