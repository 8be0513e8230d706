/*
 * Builds a table row whose time picker is bound two-way to the cell's Time, so a binding on Time
 * both fills the picker and receives the chosen time. Placeholder only sets the caption and,
 * unlike the text picker cell, leaves the picker's title alone.
 */
using System;
using Xamarin.Forms;

namespace MimeTro.Core
{
    /// <summary>
    /// A table row with a caption and a time picker.
    /// </summary>
    public class CustomTimePickerCell : BaseCustomViewCell
    {
        /// <summary>
        /// Starts at TimeSpan.Zero, midnight, until a binding or setter supplies a time.
        /// </summary>
        public static readonly BindableProperty TimeProperty =
            BindableProperty.Create(nameof(Time), typeof(TimeSpan), typeof(CustomTimePickerCell), TimeSpan.Zero, BindingMode.TwoWay);

        readonly TimePicker picker;

        public CustomTimePickerCell()
        {
            picker = new TimePicker { TextColor = Colours.DarkText, HorizontalOptions = LayoutOptions.End };
            picker.SetBinding(TimePicker.TimeProperty, new Binding(nameof(Time), BindingMode.TwoWay, source: this));

            AddValueView(picker, 0.4);
        }

        public string Placeholder
        {
            get { return Label; }
            set { Label = value; }
        }

        public TimeSpan Time
        {
            get { return (TimeSpan)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        public override void Unfocus()
        {
            picker.Unfocus();
        }
    }
}
