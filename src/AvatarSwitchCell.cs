/*
 * Builds a horizontal list row holding an optional round avatar, a caption and a switch. The
 * switch's changes are re-raised through the cell's own Toggled event, so that callers subscribe
 * to the cell and not to the inner control. Avatar and caption are fixed when the cell is built.
 */
using System;
using Xamarin.Forms;
namespace MimeTro.Core
{
	public class AvatarSwitchCell : ViewCell
	{
		public AvatarSwitchCell (string name, string image, Color color, bool isSelected = false)
		{
			var lbl = new Label {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				FontFamily = FontFamily.Condensed,
				FontSize = FontSize.SmallMedium,
				Text = name,
				TextColor = Colours.DarkText
			};
			var toggleSwitch = new Switch {HorizontalOptions = LayoutOptions.End, IsToggled = isSelected};
			// The sender passed on is the inner Switch, not the cell. e.Value carries the new
			// state.
			toggleSwitch.Toggled += (sender, e) => {
				// Copying the event to a local before the null check means a handler removed in
				// between cannot lead to a call on null.
				var self = Toggled;
				if (self != null)
					self (sender, e);
			};
			var view = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness (20, 5, 19.5, 5)
			};

			// A null or empty image adds no avatar, so the caption then starts at the row's left
			// padding.
			if (!String.IsNullOrEmpty (image)) {
				view.Children.Add (CreateImage(image,color));
			}
			// The order of adds is the left-to-right order. The caption's FillAndExpand takes the
			// spare width, which pushes the switch to the right edge.
			view.Children.Add (lbl);
			view.Children.Add (toggleSwitch);
			View = view;
		}


		public event EventHandler<ToggledEventArgs> Toggled;


		private static ExtendedCircleImage CreateImage(string uri, Color color)
		{
			return new ExtendedCircleImage
			{
				Aspect = Aspect.AspectFill,
				Source = uri,
				BorderColor = color,
				BorderWidth = 2,
				WidthRequest = 36,
				HeightRequest = 36
			};
		}
		private static AvatarView CreateProfile(string image, Color color)
		{
			return new AvatarView ("",image, 2) {
				WidthRequest = 36,
				HeightRequest = 36,
				CircleImage = {
					BorderColor = color,
					BorderWidth = 1,
				}

			};
		}
	}
}
