/*
 * Builds a list cell for a user, with a circular avatar sized from the cell height, the first name
 * and status stacked to its right, and grey lines at the top and bottom. The labels and background
 * colour are bound to the context. The avatar's image and border colour are copied from a
 * UserModel context each time the cell appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace MimeTro.Core
{
  	public class UserViewCell : ViewCell
   	{
   		private ExtendedCircleImage avatarImage;

   		public UserViewCell ()
   		{
   			var nameLabel = new Label {
   				FontFamily = FontFamily.Condensed,
   				FontSize = FontSize.Large,
				TextColor = Colours.DarkText,
   				VerticalOptions = LayoutOptions.End
   			};
   			nameLabel.SetBinding (Label.TextProperty, "FirstName");

   			var statusLabel = new Label {
   				FontSize = FontSize.SmallMedium,
   				FontFamily = FontFamily.Light,
   				TextColor = Colours.DarkText,
   				YAlign = TextAlignment.End,
   				LineBreakMode = LineBreakMode.WordWrap,
   				HorizontalOptions = LayoutOptions.FillAndExpand,
   				VerticalOptions = LayoutOptions.End
   			};

   			statusLabel.SetBinding (Label.TextProperty, "Status");

   			var mainStack = new StackLayout {
   				Orientation = StackOrientation.Vertical,
   				Padding = new Thickness (15, 5, 15, 5),
   				Spacing = 0,
   				HorizontalOptions = LayoutOptions.FillAndExpand,
   				VerticalOptions = LayoutOptions.CenterAndExpand
   			};

   			mainStack.Children.Add (nameLabel);
   			mainStack.Children.Add (LayoutExtensions.Spacer (10));
   			mainStack.Children.Add (statusLabel);

   			this.avatarImage = new ExtendedCircleImage () {
   				Aspect = Aspect.AspectFill,
   				BorderColor = Color.White,
   				BorderWidth = 4,
   				Source = "default_avatar.png",
   			};

   			var layout = new RelativeLayout {
   				HorizontalOptions = LayoutOptions.FillAndExpand,
   			};

			layout.Children.Add (
				LayoutExtensions.GreyLine(),
				Constraint.RelativeToParent (p => 0),
				Constraint.RelativeToParent (p => 0),
				Constraint.RelativeToParent (p => p.Width)
			);
   			// The avatar is 75% of the cell height, offset by 12.5% on both axes. Example: at
   			// height 80 it is 60 square at (10, 10), centred vertically.
   			layout.Children.Add (
   				avatarImage,
   				Constraint.RelativeToParent (p => p.Height * 0.25 * 0.5),
   				Constraint.RelativeToParent (p => p.Height * 0.25 * 0.5),
   				Constraint.RelativeToParent (p => p.Height * 0.75),
   				Constraint.RelativeToParent (p => p.Height * 0.75)
   			);
   			// The text stack starts at the avatar's right edge and is centred vertically using its
   			// own measured height. Its width is the parent width minus the avatar width.
   			layout.Children.Add (
   				mainStack,
   				Constraint.RelativeToView (avatarImage, (p, v) => v.X + v.Width),
   				Constraint.RelativeToParent(p => (p.Height - mainStack.Height) * 0.5),
   				Constraint.RelativeToParent (p => p.Width - avatarImage.Width)
   			);
   			layout.UpdateConstraints (mainStack);

			layout.Children.Add (
				LayoutExtensions.GreyLine(),
				Constraint.RelativeToParent (p => 0),
				Constraint.RelativeToParent(p => p.Height),
				Constraint.RelativeToParent (p => p.Width)
			);

   			layout.SetBinding (VisualElement.BackgroundColorProperty, "BackgroundColour");

   			View = layout;
   		}

   		/// <summary>
   		/// The avatar is not bound, so it shows default_avatar.png and a white border until a
   		/// UserModel context is present when the cell appears.
   		/// </summary>
   		protected override void OnAppearing ()
   		{
   			base.OnAppearing ();

   			var user = View.BindingContext as UserModel;

   			if (user != null) {
   				this.avatarImage.Source = user.AvatarUri;
   				this.avatarImage.BorderColor = user.BorderColour;
   			}
   		}
   	}
}
