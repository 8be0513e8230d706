/*
 * Shows a magnet as a 60-by-60 aspect-fit image bound to SmallImage.
 */
using MimeTro.Core;
using Xamarin.Forms;
using XLabs.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Ioc;
using XLabs.Platform;
using Button = Xamarin.Forms.Button;

namespace MimeTro.Core
{
    class MagnetView : StackLayout
    {
        readonly Image imageView;

        public MagnetView()
        {
            imageView = new Image
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 60,
                    WidthRequest = 60,
                };

            imageView.SetBinding(Image.SourceProperty, new Binding("SmallImage"));
            // Input transparency lets touches pass through the image to the views beneath.
            imageView.InputTransparent = true;

            Children.Add(imageView);
        }
    }
}
