/*
 * Defines a list cell that shows an item's Name and Joined text, a row of round member avatars
 * beneath them, and an arrow image at the right edge. Each time the cell's binding context
 * changes, the avatar row is rebuilt from the new item's Members list, capped at five or six
 * images depending on screen size.
 */
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MimeTro.Core
{
	public class MobsterViewCell : ViewCell
	{
		readonly StackLayout profileStack;

		public MobsterViewCell ()
		{
			var title = new Label {
				TextColor = Colours.DarkText,
				FontFamily = FontFamily.Condensed,
				FontSize = FontSize.Large
			};
			title.SetBinding (Label.TextProperty, "Name");

			var label = new Label {
				FontFamily = FontFamily.Thin,
				FontSize = FontSize.SmallMedium,
				TextColor = Colours.DarkText
			};
			label.SetBinding (Label.TextProperty, "Joined");

			profileStack = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Start,
				Padding = new Thickness (0, 10),
				Spacing = 10,
			};

			var rslayout = new StackLayout {
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness (5, 0),
				Spacing = 0
			};

			rslayout.Children.Add (title);
			rslayout.Children.Add (label);
			rslayout.Children.Add (profileStack);

			var arrow = new Image {
				Source = "arrow.png",
				HeightRequest = 50
			};

			var layout = new RelativeLayout {
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
			};

			layout.Children.Add (LayoutExtensions.GreyLine (),
				Constraint.RelativeToParent (p => 0),
				Constraint.RelativeToParent (p => 0),
				Constraint.RelativeToParent (p => p.Width)
			);

			// The text column sits 30 in from the left and the top and takes 80% of the width,
			// which leaves the right-hand tenth for the arrow.
			layout.Children.Add (rslayout,
				Constraint.RelativeToParent (p => 30),
				Constraint.RelativeToParent (p => 30),
				Constraint.RelativeToParent (p => p.Width * 0.8f)
			);

			// The arrow starts at 90% of the width and is centred vertically using its own height:
			// in a 120-high cell, a 50-high arrow sits at y 35.
			layout.Children.Add (arrow,
				Constraint.RelativeToParent (p => p.Width - p.Width * 0.1f),
				Constraint.RelativeToParent (p => (p.Height - arrow.Height) * 0.5)
			);
			layout.UpdateConstraints (arrow);

			// A second grey line, placed at y equal to the cell height, marks the bottom edge.
			layout.Children.Add (LayoutExtensions.GreyLine (),
				Constraint.RelativeToParent (p => 0),
				Constraint.RelativeToParent (p => p.Height),
				Constraint.RelativeToParent (p => p.Width)
			);

			View = layout;
		}

		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();
			ConfigureAvatars (View.BindingContext as MobsterItemModel);
		}

		protected void ConfigureAvatars (MobsterItemModel model)
		{
			if (model == null)
				return;

			ConfigureParticipants (model.Members);
		}

		protected void ConfigureParticipants (List<UserModel> list)
		{
			// The row is cleared before the null check, so an item whose member list is null shows
			// an empty row instead of the previous item's avatars.
			profileStack.Children.Clear ();
			if (list == null)
				return;

			// Take returns fewer items when the list is shorter: eight members on a plus-size
			// screen show the first six, and three members show all three.
			var limit = Screen.IsPlusSize ? 6 : 5;

			foreach (UserModel user in list.Take (limit)) {

				var image = new ExtendedCircleImage {
					Aspect = Aspect.AspectFill,
					Source = user.AvatarUri,
					BorderColor = user.BorderColour,
					BorderWidth = 1,
					WidthRequest = 40,
					HeightRequest = 40
				};
				profileStack.Children.Add (image);
			}
		}

	}
}
