/*
 * Extends the picker with a bindable font and a border flag, and gives Title a second name,
 * Placeholder.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
    /// <summary>
    /// A picker with a font, an optional border and a placeholder shown while nothing is picked.
    /// </summary>
    public class ExtendedPicker : Picker
    {
        public static readonly BindableProperty FontProperty =
            BindableProperty.Create(nameof(Font), typeof(Font), typeof(ExtendedPicker), default(Font));

        /// <summary>
        /// Borders are on unless HasBorder is set to false.
        /// </summary>
        public static readonly BindableProperty HasBorderProperty =
            BindableProperty.Create(nameof(HasBorder), typeof(bool), typeof(ExtendedPicker), true);

        public Font Font
        {
            get { return (Font)GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }

        public bool HasBorder
        {
            get { return (bool)GetValue(HasBorderProperty); }
            set { SetValue(HasBorderProperty, value); }
        }

        /// <summary>
        /// Reads and writes Title itself, so a placeholder and a title can never differ.
        /// </summary>
        public string Placeholder
        {
            get { return Title; }
            set { Title = value; }
        }
    }
}
