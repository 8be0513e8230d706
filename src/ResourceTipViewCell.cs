using Xamarin.Forms;

namespace MimeTro.Core
{
	public class ResourceTipViewCell : ViewCell
	{
		public ResourceTipViewCell()
		{
			var RelativeLayout = new RelativeLayout 
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				IsEnabled = true,
				InputTransparent = false
			};

			RelativeLayout.SetBinding(RelativeLayout.HeightRequestProperty, "LayoutHeightRequest");

			RelativeLayout.Children.Add(new BoxView
				                            {
				BackgroundColor = Color.White,
				IsEnabled = false,
				InputTransparent = true
			}, p => 0, 
				p => 0, 
				p => p.Width, 
				p => p.Height - 1);

			var GroupName = new Label 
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
			GroupName.SetBinding(Label.TextProperty, "GroupName");
			var GroupHeader = new StackLayout
			{
				BackgroundColor = Colours.ResourcesGroupName,
				IsEnabled = false,
				InputTransparent = true,
				Padding = new Thickness(10),
				Children = { GroupName }
			};
			GroupHeader.SetBinding(VisualElement.IsVisibleProperty, "ShowGroupName");


			RelativeLayout.Children.Add(GroupHeader, p=> 0 , p=> 0, p => p.Width);

			var TitleLabel = new Label 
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
			TitleLabel.SetBinding(Label.TextProperty, "Title");

			StackLayout stack = new StackLayout 
			{
				Children = 
				{
					TitleLabel,
				},
				IsEnabled = false,
				InputTransparent = true,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};
			RelativeLayout.Children.Add(stack, Constraint.RelativeToParent(p=> p.Width * 0.1), Constraint.RelativeToView(GroupHeader, (p, v) => (p.Height - stack.Height) * 0.5 + (v.IsVisible ? v.Height * 0.5 : 0)));
			RelativeLayout.UpdateConstraints(stack);

			Image arrow = new Image
			{
				Source = "arrow.png",
				IsEnabled = false,
				InputTransparent = true
			};

			RelativeLayout.Children.Add(arrow, Constraint.RelativeToParent(p=> p.Width - p.Width * 0.1), Constraint.RelativeToView(GroupHeader, (p, v) => (p.Height - arrow.Height)*0.5 + (v.IsVisible ? v.Height*0.5 : 0)));
			RelativeLayout.UpdateConstraints(arrow);

			// add grey line to bottom
			RelativeLayout.Children.Add(LayoutExtensions.GreyLine(), p => 0, p => p.Height, p => p.Width);

			View = RelativeLayout;
		}
	}
}
