/*
 * Shows the bindable ImageSource as a circle with a white 2-unit border, sized and centred from
 * the row's own height.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
    /// <summary>
    /// The profile editor's row showing the avatar; tapping the row changes the picture.
    /// </summary>
    public class EditAvatarCell : ViewCell
    {
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(EditAvatarCell), null);

        public EditAvatarCell()
        {
            var avatar = new ExtendedCircleImage
            {
                Aspect = Aspect.AspectFill,
                BorderColor = Color.White,
                BorderWidth = 2,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            avatar.SetBinding(Image.SourceProperty, new Binding(nameof(ImageSource), source: this));

            var layout = new RelativeLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            // The circle is a square of side height minus 20, placed 10 from the top and at x
            // (width - height + 20) / 2, so its centre falls at half the width: width 400 and
            // height 120 give side 100 at x 150, centre 200.
            layout.Children.Add(avatar,
                Constraint.RelativeToParent(p => (p.Width - p.Height + 20) / 2),
                Constraint.Constant(10),
                Constraint.RelativeToParent(p => p.Height - 20),
                Constraint.RelativeToParent(p => p.Height - 20));

            View = layout;
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
    }
}
