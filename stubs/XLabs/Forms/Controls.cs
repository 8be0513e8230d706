// Stand-in for XLabs.Forms: the extended controls, each extra property a plain bindable value.
using System;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class ExtendedButton : Button
    {
        public static readonly BindableProperty HorizontalContentAlignmentProperty =
            BindableProperty.Create(nameof(HorizontalContentAlignment), typeof(TextAlignment), typeof(ExtendedButton), TextAlignment.Center);

        public static readonly BindableProperty VerticalContentAlignmentProperty =
            BindableProperty.Create(nameof(VerticalContentAlignment), typeof(TextAlignment), typeof(ExtendedButton), TextAlignment.Center);

        public TextAlignment HorizontalContentAlignment
        {
            get { return (TextAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }

        public TextAlignment VerticalContentAlignment
        {
            get { return (TextAlignment)GetValue(VerticalContentAlignmentProperty); }
            set { SetValue(VerticalContentAlignmentProperty, value); }
        }
    }

    /// <summary>
    /// Empty in this stub, unlike XLabs, whose ImageButton adds an image source and properties for
    /// the image's size and placement.
    /// </summary>
    public class ImageButton : Button
    {
    }

    public class ExtendedEditor : Editor
    {
        public static readonly BindableProperty FontProperty =
            BindableProperty.Create(nameof(Font), typeof(Font), typeof(ExtendedEditor), default(Font));

        public Font Font
        {
            get { return (Font)GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }
    }

    /// <summary>
    /// Carries only three extra properties here; XLabs' ExtendedEntry also has text alignment, a
    /// maximum length and swipe events.
    /// </summary>
    public class ExtendedEntry : Entry
    {
        public static readonly BindableProperty FontProperty =
            BindableProperty.Create(nameof(Font), typeof(Font), typeof(ExtendedEntry), default(Font));

        public static readonly BindableProperty HasBorderProperty =
            BindableProperty.Create(nameof(HasBorder), typeof(bool), typeof(ExtendedEntry), true);

        public static readonly BindableProperty PlaceholderTextColorProperty =
            BindableProperty.Create(nameof(PlaceholderTextColor), typeof(Color), typeof(ExtendedEntry), Color.Default);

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

        public Color PlaceholderTextColor
        {
            get { return (Color)GetValue(PlaceholderTextColorProperty); }
            set { SetValue(PlaceholderTextColorProperty, value); }
        }
    }

    public class ExtendedScrollView : ScrollView
    {
        public ExtendedScrollView()
        {
            base.Scrolled += (sender, e) => Scrolled?.Invoke(this, new Rectangle(e.ScrollX, e.ScrollY, Width, Height));
        }

        /// <summary>Raised with the visible area whenever the view is scrolled.</summary>
        public new event Action<ScrollView, Rectangle> Scrolled;
    }
}
