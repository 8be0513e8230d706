/*
 * Builds a list cell that shows a tip title with a right-hand arrow, plus an optional coloured
 * group header across the top. Height, title, group name and header visibility all come from
 * bindings on the row's item. Every child is disabled and input-transparent, so taps fall through
 * to the cell itself.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
	public class ResourceTipViewCell : ViewCell
	{
		public ResourceTipViewCell()
		{
			var layout = new RelativeLayout 
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				IsEnabled = true,
				InputTransparent = false
			};

			// Row height comes from the item's LayoutHeightRequest value, not from measuring the
			// content.
			layout.SetBinding(RelativeLayout.HeightRequestProperty, "LayoutHeightRequest");

			// The white background stops 1 unit short of the full height.
			layout.Children.Add(new BoxView
				                            {
				BackgroundColor = Color.White,
				IsEnabled = false,
				InputTransparent = true
			}, p => 0, 
				p => 0, 
				p => p.Width, 
				p => p.Height - 1);

			var groupLabel = new Label 
			{
				Text = "Group",
				WidthRequest = Screen.Width,
				FontSize = FontSize.Medium,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				HorizontalTextAlignment = TextAlignment.Center,
				LineBreakMode = LineBreakMode.WordWrap,
				IsEnabled = false,
				InputTransparent = true
			};
			groupLabel.SetBinding(Label.TextProperty, "GroupName");
			var groupHeader = new StackLayout
			{
				BackgroundColor = Colours.ResourcesGroupName,
				IsEnabled = false,
				InputTransparent = true,
				Padding = new Thickness(10),
				Children = { groupLabel }
			};
			// ShowGroupName decides whether the header is shown; the title and arrow offsets below
			// react to this.
			groupHeader.SetBinding(VisualElement.IsVisibleProperty, "ShowGroupName");


			layout.Children.Add(groupHeader, p=> 0 , p=> 0, p => p.Width);

			var titleLabel = new Label 
			{
				Text = "Title",
				WidthRequest = Screen.Width * 0.8,
				FontSize = FontSize.SmallMedium,
				FontAttributes = FontAttributes.Bold,
				TextColor = Colours.DarkText,
				IsEnabled = false,
				InputTransparent = true,
				LineBreakMode = LineBreakMode.WordWrap
			};
			titleLabel.SetBinding(Label.TextProperty, "Title");

			StackLayout stack = new StackLayout 
			{
				Children = 
				{
					titleLabel,
				},
				IsEnabled = false,
				InputTransparent = true,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};
			// The title starts at 10% of the width and is centred vertically, then pushed down by
			// half the header's height when the header is visible; with a cell 100 high, a stack
			// 20 high and a visible 30-high header, y is (100 - 20) / 2 + 15 = 55.
			layout.Children.Add(stack, Constraint.RelativeToParent(p=> p.Width * 0.1), Constraint.RelativeToView(groupHeader, (p, v) => (p.Height - stack.Height) * 0.5 + (v.IsVisible ? v.Height * 0.5 : 0)));
			layout.UpdateConstraints(stack);

			Image arrow = new Image
			{
				Source = "arrow.png",
				IsEnabled = false,
				InputTransparent = true
			};

			// The arrow sits at 90% of the width and uses the same header-aware vertical centring
			// as the title.
			layout.Children.Add(arrow, Constraint.RelativeToParent(p=> p.Width - p.Width * 0.1), Constraint.RelativeToView(groupHeader, (p, v) => (p.Height - arrow.Height)*0.5 + (v.IsVisible ? v.Height*0.5 : 0)));
			layout.UpdateConstraints(arrow);

			// add grey line to bottom
			layout.Children.Add(LayoutExtensions.GreyLine(), p => 0, p => p.Height, p => p.Width);

			View = layout;
		}
	}
}
