/*
 * Draws one resource row in a list and turns taps on its icons into a phone call or a browser
 * launch. Each label and icon is bound by name to a ResourceItemModel, and flags on that model
 * decide whether the group header, the phone parts and the link parts show. Both icon buttons feed
 * one click handler, which reads the cell's binding context and picks the phone or the link
 * action.
 */
using System;
using Xamarin.Forms;

namespace MimeTro.Core
{
	public class ResourceLinkViewCell : ViewCell
	{
		public ResourceLinkViewCell()
		{
			var groupLabel = new Label {
				FontSize = FontSize.Medium,
				FontAttributes = FontAttributes.Bold,
				Text = "Group",
				TextColor = Color.White,
				LineBreakMode = LineBreakMode.WordWrap,
				HorizontalTextAlignment = TextAlignment.Center,
				WidthRequest = Screen.Width
			};
			groupLabel.SetBinding(Label.TextProperty, nameof(ResourceItemModel.GroupName));

			var groupStack = new StackLayout {
				BackgroundColor = Colours.ResourcesGroupName,
				Padding = new Thickness(10),
				Children = {
					groupLabel
				}
			};
			// The header takes space only when ShowGroupName is true, and the text column and link
			// icon read this visibility to shift themselves down.
			groupStack.SetBinding(VisualElement.IsVisibleProperty, nameof(ResourceItemModel.ShowGroupName));

			var titleLabel = new Label {
				FontFamily = FontFamily.Condensed,
				FontSize = FontSize.Large,
				FontAttributes = FontAttributes.Bold,
				Text = "Title",
				TextColor = Colours.DarkText,
				LineBreakMode = LineBreakMode.WordWrap,
				WidthRequest = Screen.Width * 0.6
			};
			titleLabel.SetBinding(Label.TextProperty, nameof(ResourceItemModel.Title));

			// Phone
			var phoneLabel = new Label {
				FontFamily = FontFamily.Thin,
				FontSize = FontSize.SmallMedium,
				Text = "Phone",
				TextColor = Colours.DarkText,
				LineBreakMode = LineBreakMode.CharacterWrap
			};
			phoneLabel.SetBinding(Label.TextProperty, nameof(ResourceItemModel.Phone));
			phoneLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(ResourceItemModel.ShowPhone));

			var callLabel = new Label {
				FontSize = FontSize.MediumLarge,
				FontAttributes = FontAttributes.Bold,
				Text = "Call",
				TextColor = Colours.DarkText
			};
			// Uses the same ShowPhone flag as the phone label and icon, so the caption appears and
			// hides together with them.
			callLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(ResourceItemModel.ShowPhone));

			// Link
			var linkLabel = new Label {
				FontFamily = FontFamily.Thin,
				FontSize = FontSize.SmallMedium,
				Text = "Link",
				TextColor = Colours.DarkText,
				LineBreakMode = LineBreakMode.CharacterWrap
			};
			linkLabel.SetBinding(Label.TextProperty, nameof(ResourceItemModel.LinkHostName));
			linkLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(ResourceItemModel.ShowLink));

			var descriptionLabel = new Label {
				FontFamily = FontFamily.Light,
				FontSize = FontSize.Medium,
				Text = "Description",
				TextColor = Colours.DarkText,
				LineBreakMode = LineBreakMode.WordWrap,
				WidthRequest = Screen.Width * 0.6
			};
			descriptionLabel.SetBinding(Label.TextProperty, nameof(ResourceItemModel.Description));

			var stack = new StackLayout {
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Spacing = 0,
				Children = {
					titleLabel,
					phoneLabel,
					linkLabel,
					LayoutExtensions.Spacer(10),
					descriptionLabel
				}
			};

			var linkIcon = new Button
			{ 
				BackgroundColor = Color.Transparent,
				Image = "resources_arrow.png",
				BorderRadius = 0,
				BorderWidth = 0
			};

			linkIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ResourceItemModel.ShowLink));
			// The link icon is wired to the same handler as the phone icon; that handler tries the
			// phone action first and opens the link only when no phone applies.
			linkIcon.Clicked += PhoneIcon_Clicked;

			var phoneIcon = new Button { 
				BackgroundColor = Color.Transparent,
				Image = "resources_phone.png",
				BorderRadius = 0,
				BorderWidth = 0
			};

			phoneIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ResourceItemModel.ShowPhone));
			phoneIcon.Clicked += PhoneIcon_Clicked;
			var layout = new RelativeLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start
			};
			// Row height comes from the model per item, and the vertical centring below is
			// computed from it.
			layout.SetBinding(VisualElement.HeightRequestProperty, nameof(ResourceItemModel.LayoutHeightRequest));

			layout.Children.Add(new BoxView { BackgroundColor = Color.White }, Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height - 1));
			layout.Children.Add(groupStack, Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => p.Width));
			// The column is centred vertically, then pushed down by half the header height when
			// the header shows: a 120-high row, a 60-high column and a visible 40-high header give
			// y = 30 + 20 = 50.
			layout.Children.Add(stack,
				Constraint.RelativeToParent(p => p.Width * 0.1),
				Constraint.RelativeToView(groupStack, (p, v) => (p.Height - stack.Height) * 0.5 + (v.IsVisible ? (v.Height * 0.5) : 0)));
			layout.UpdateConstraints(stack);

			// Sits at 80% of the width and is centred on the full row height, without the header
			// offset the link icon gets.
			layout.Children.Add(phoneIcon,
				Constraint.RelativeToParent(p => p.Width - (p.Width * 0.2)),
				Constraint.RelativeToView(groupStack, (p, v) => (p.Height - phoneIcon.Height) * 0.5)
			);
			layout.UpdateConstraints(phoneIcon);

			// The Call caption lines up with the phone icon's left edge, 10 units under its
			// bottom.
			layout.Children.Add(callLabel,
				Constraint.RelativeToView(phoneIcon, (p, v) => v.X),
				Constraint.RelativeToView(phoneIcon, (p, v) => v.Y + v.Height + 10)
			);

			layout.Children.Add(linkIcon,
				Constraint.RelativeToParent(p => p.Width - (p.Width * 0.2)),
				Constraint.RelativeToView(groupStack, (p, v) => (p.Height - linkIcon.Height) * 0.5 + (v.IsVisible ? (v.Height * 0.5) : 0))
			);
			layout.UpdateConstraints(linkIcon);

			layout.Children.Add(LayoutExtensions.GreyLine(), Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => p.Height), Constraint.RelativeToParent(p => p.Width));

			View = layout;
		}

		/// <summary>
		/// Returns at once when the cell's binding context is not a ResourceItemModel.
		/// </summary>
		async void PhoneIcon_Clicked(object sender, EventArgs e)
		{
			var model = View.BindingContext as ResourceItemModel;
			if (model == null)
				return;
			
			if (model.ShowPhone && !string.IsNullOrEmpty (model.Phone)) {
				App.Instance.Analytics.TrackEvent ("resource", "tap-phone");

				// DisplayAlert resolves true only when Call is chosen, so Cancel logs the tap but
				// dials nothing.
				if (await App.Instance.MainPage.DisplayAlert (string.Empty, model.Phone, "Call", "Cancel")) {
					App.Instance.Analytics.TrackEvent ("resource", "dial-phone");
					// Trims and strips spaces before building the tel URI, so " 01 23 45 " becomes
					// tel:012345.
					Device.OpenUri (new Uri (string.Format ("tel:{0}", model.Phone.Trim ().Replace (" ", ""))));
				}
			} else if (model.ShowLink && !string.IsNullOrEmpty(model.Link)) {
				App.Instance.Analytics.TrackEvent ("resource", "tap-link");

				// Link is passed whole to the Uri constructor, which throws UriFormatException for
				// a string that is not a valid absolute URI.
				Device.OpenUri (new Uri (model.Link));
			}
		}
	}
}
