/*
 * Builds a read-only table row: the caption sits at the left and a right-aligned label shows the
 * cell's Text, truncated at the tail when too long. Both views go straight into the base's Layout
 * rather than through AddValueView, and Unfocus does nothing because nothing here takes input.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
    /// <summary>
    /// A table row showing a caption and a read-only value.
    /// </summary>
    public class CustomLabelCell : BaseCustomViewCell
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(CustomLabelCell), null);

        public CustomLabelCell()
        {
            var lblText = new Xamarin.Forms.Label
            {
                FontFamily = FontFamily.Light,
                FontSize = FontSize.SmallMedium,
                TextColor = Colours.DarkText,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            lblText.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding(nameof(Text), source: this));

            Layout.Children.Add(LblPlaceHolder, Constraint.Constant(20), Constraint.Constant(10));
            // The value starts at 40% of the width and is 60% minus 20 wide, so its right edge
            // stays 20 from the border: for width 400 it spans 160 to 380.
            Layout.Children.Add(lblText,
                Constraint.RelativeToParent(p => p.Width * 0.4),
                Constraint.Constant(10),
                Constraint.RelativeToParent(p => p.Width * 0.6 - 20));
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public override void Unfocus()
        {
        }
    }
}
