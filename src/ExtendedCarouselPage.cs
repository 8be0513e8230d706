/*
 * Adds three bindable pager settings to a carousel page: the padding around the dots, the colour
 * of the current page's dot and the colour of the other dots. The class only stores these values;
 * nothing in it draws dots or reads them.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
    /// <summary>
    /// A carousel of pages with a row of pager dots (onboarding slides, quick tips).
    /// </summary>
    public class ExtendedCarouselPage : CarouselPage
    {
        /// <summary>
        /// Defaults are zero padding, white for the current page's dot and gray for the rest.
        /// </summary>
        public static readonly BindableProperty PagerPaddingProperty =
            BindableProperty.Create(nameof(PagerPadding), typeof(Thickness), typeof(ExtendedCarouselPage), default(Thickness));

        public static readonly BindableProperty SelectedPagerItemColorProperty =
            BindableProperty.Create(nameof(SelectedPagerItemColor), typeof(Color), typeof(ExtendedCarouselPage), Color.White);

        public static readonly BindableProperty PagerItemColorProperty =
            BindableProperty.Create(nameof(PagerItemColor), typeof(Color), typeof(ExtendedCarouselPage), Color.Gray);

        public Thickness PagerPadding
        {
            get { return (Thickness)GetValue(PagerPaddingProperty); }
            set { SetValue(PagerPaddingProperty, value); }
        }

        public Color SelectedPagerItemColor
        {
            get { return (Color)GetValue(SelectedPagerItemColorProperty); }
            set { SetValue(SelectedPagerItemColorProperty, value); }
        }

        public Color PagerItemColor
        {
            get { return (Color)GetValue(PagerItemColorProperty); }
            set { SetValue(PagerItemColorProperty, value); }
        }
    }
}
