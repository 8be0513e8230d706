/*
 * Builds one full-screen onboarding slide from an OnboardingItemModel. A coloured background sits
 * under a faded pattern and the item's overlay image, with a centred logo, icon and message on
 * top. The model's ShowContinue flag picks the single action button: a full-width Continue bar or
 * a smaller Skip button. Both buttons record an onboarding analytics event under their own label
 * and then switch the app to its main page.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
	public class OnboardingDetailPage : ContentPage
	{
		public OnboardingDetailPage (OnboardingItemModel model)
		{
			BackgroundColor = model.Colour;

			var games = new Image {
				Aspect = Aspect.AspectFill,
				Source = "games_pattern.png",
				Opacity = 0.7f
			};

			var overlay = new Image {
				Aspect = Aspect.AspectFill,
				Source = model.Overlay
			};

			var logo = new Image {
				Aspect = Aspect.AspectFit,
				Source = "logo_white.png"
			};

			var icon = new Image {
				Aspect = Aspect.AspectFit,
				Source = model.Icon
			};

			var label = new Label {
				Text = model.Message,
				TextColor = Color.White,
				FontFamily = FontFamily.Thin,
				FontSize = Device.OnPlatform (Screen.IsPlusSize ? FontSize.ExtraLarge : FontSize.Large, FontSize.Medium, FontSize.Medium),
				LineBreakMode = LineBreakMode.WordWrap,
				XAlign = TextAlignment.Center
			};

			var stack = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = 0,
				Children = {
					label
				}
			};

			var skipButton = new Button {
				BackgroundColor = Color.Transparent,
				Text = "Skip",
				TextColor = Color.White,
				Opacity = 0.6f,
				FontFamily = FontFamily.Thin,
				FontSize = Device.OnPlatform (FontSize.MediumLarge, FontSize.Medium, FontSize.Medium),
				BorderRadius = 0,
				BorderWidth = 0,
				HeightRequest = 50
			};

			skipButton.Clicked += async (sender, e) => {
				App.Instance.Analytics.TrackEvent ("onboarding", "skip");
				App.Instance.SwitchMainPage ();
			};

			var continueButton = new Button {
				BackgroundColor = Color.White,
				Text = "Continue",
				TextColor = Colours.Purple,
				FontFamily = FontFamily.Thin,
				FontSize = Device.OnPlatform (FontSize.MediumLarge, FontSize.Medium, FontSize.Medium),
				BorderRadius = 0,
				BorderWidth = 0,
				HeightRequest = 70
			};

			continueButton.Clicked += async (sender, e) => {
				App.Instance.Analytics.TrackEvent ("onboarding", "continue");
				App.Instance.SwitchMainPage ();
			};

			var layout = new RelativeLayout ();

			// Children are drawn in the order they are added, so the pattern is the bottom layer
			// and the overlay covers it.
			layout.Children.Add (games,
				Constraint.Constant (0), Constraint.Constant (0),
				Constraint.RelativeToParent (p => p.Width),
				Constraint.RelativeToParent (p => p.Height));

			layout.Children.Add (overlay,
				Constraint.Constant (0), Constraint.Constant (0),
				Constraint.RelativeToParent (p => p.Width),
				Constraint.RelativeToParent (p => p.Height));

			layout.Children.Add (logo,
				Constraint.RelativeToParent (p => (p.Width - logo.Width) * 0.5),
				Constraint.RelativeToParent (p => p.Height * 0.07f),
				Constraint.RelativeToParent (p => p.Width * 0.45f));
			layout.UpdateConstraints (logo);

			// The icon is a square half the page width, placed a little above centre: on a 400 by
			// 600 page it is 200 square, at y (600 - 200) × 0.4 = 160.
			layout.Children.Add (icon,
				Constraint.RelativeToParent (p => (p.Width - icon.Width) * 0.5),
				Constraint.RelativeToParent (p => (p.Height - icon.Height) * 0.4f),
				Constraint.RelativeToParent (p => p.Width * 0.5),
				Constraint.RelativeToParent (p => p.Width * 0.5));
			layout.UpdateConstraints (icon);

			// The message block is 80% of the page width and starts at 65% of the height, for
			// example at y 390 on a 600-high page.
			layout.Children.Add (stack,
				Constraint.RelativeToParent (p => (p.Width - stack.Width) * 0.5),
				Constraint.RelativeToParent (p => p.Height - p.Height * 0.35f),
				Constraint.RelativeToParent (p => p.Width * 0.8f)
			);
			layout.UpdateConstraints (stack);

			if (model.ShowContinue) {
				layout.Children.Add (continueButton,
					Constraint.RelativeToParent (p => 0),
					Constraint.RelativeToParent (p => p.Height - continueButton.Height),
					Constraint.RelativeToParent (p => p.Width)
				);
			} else {
				// This button is 40% of the width and centred horizontally at x = (W - 0.4W) / 2 =
				// 0.3W, with its bottom 20 above the bottom of the page.
				layout.Children.Add (skipButton,
					Constraint.RelativeToParent (p => (p.Width - p.Width * 0.4f) * 0.5),
					Constraint.RelativeToParent (p => p.Height - skipButton.Height - 20),
					Constraint.RelativeToParent (p => p.Width * 0.4f)
				);
			}

			Content = layout;
		}

	}

	/// <summary>
	/// Holds the data for one slide. Colour is the page background, Icon and Overlay are image
	/// sources given as strings, Message is the caption, and ShowContinue chooses Continue over
	/// Skip.
	/// </summary>
	public class OnboardingItemModel
	{
		public OnboardingItemModel ()
		{
		}

		public Color Colour { get; set; }

		public string Message { get; set; }

		public string Icon { get; set; }

		public string Overlay { get; set; }

		public bool ShowContinue { get; set; }

	}
}
