/*
 * Shows a round image stacked above an optional small, bold, centred name. The image is held in a
 * bindable property so that callers can reach it after construction, for example to set its
 * border.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms;

namespace MimeTro.Core
{
    public class AvatarView : ContentView
    {
        public AvatarView(string name,string image, int padding = 10)
        {
            var stack = new StackLayout
            {
				HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = padding,
            };

			// Assigning a new image here keeps this view from using the property's default value.
			// That default is created once and shared by every AvatarView.
			CircleImage = new ExtendedCircleImage {
				Source = image,
            };
            
			stack.Children.Add (CircleImage);
			// An empty or null name adds no label, so only the image is shown.
			if( !String.IsNullOrEmpty(name) ) {
				var lblName = new Label {
					Text = name,
					XAlign = TextAlignment.Center,
					YAlign = TextAlignment.Start,
					FontAttributes = FontAttributes.Bold,
					FontSize = 10,
				};
				stack.Children.Add (lblName);
			}


			Content = stack;
        }

        public ExtendedCircleImage CircleImage
        {
            get
            {
				return (ExtendedCircleImage)GetValue(CircleImageProperty);
            }
            set { SetValue(CircleImageProperty, value); }
        }
		public static readonly BindableProperty CircleImageProperty = BindableProperty.Create<AvatarView, ExtendedCircleImage>(p => p.CircleImage, new ExtendedCircleImage());
    }
}
