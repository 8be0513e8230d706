/*
 * Adds a bindable border colour and an integer border width to an image; the class stores them and
 * does no drawing itself.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
    /// <summary>
    /// A round image with a coloured border (used for the avatars).
    /// </summary>
    public class ExtendedCircleImage : Image
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ExtendedCircleImage), Color.White);

        /// <summary>
        /// Width defaults to 0, so the white default colour has no border width to appear in until
        /// one is set.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(int), typeof(ExtendedCircleImage), 0);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public int BorderWidth
        {
            get { return (int)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }
    }
}
