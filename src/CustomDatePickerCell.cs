using System;
using Xamarin.Forms;

namespace MimeTro.Core
{
    /// <summary>
    /// A table row with a caption and a date picker kept between a minimum and a maximum date.
    /// </summary>
    public class CustomDatePickerCell : BaseCustomViewCell
    {
        public static readonly BindableProperty DateProperty =
            BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(CustomDatePickerCell), DateTime.Today, BindingMode.TwoWay);

        public static readonly BindableProperty MinimumDateProperty =
            BindableProperty.Create(nameof(MinimumDate), typeof(DateTime), typeof(CustomDatePickerCell), new DateTime(1900, 1, 1));

        public static readonly BindableProperty MaximumDateProperty =
            BindableProperty.Create(nameof(MaximumDate), typeof(DateTime), typeof(CustomDatePickerCell), new DateTime(2100, 12, 31));

        readonly DatePicker picker;

        public CustomDatePickerCell()
        {
            picker = new DatePicker { TextColor = Colours.DarkText, HorizontalOptions = LayoutOptions.End };
            picker.SetBinding(DatePicker.MinimumDateProperty, new Binding(nameof(MinimumDate), source: this));
            picker.SetBinding(DatePicker.MaximumDateProperty, new Binding(nameof(MaximumDate), source: this));
            picker.SetBinding(DatePicker.DateProperty, new Binding(nameof(Date), BindingMode.TwoWay, source: this));

            AddValueView(picker, 0.4);
        }

        public string Placeholder
        {
            get { return Label; }
            set { Label = value; }
        }

        public DateTime Date
        {
            get { return (DateTime)GetValue(DateProperty); }
            set { SetValue(DateProperty, value); }
        }

        public DateTime MinimumDate
        {
            get { return (DateTime)GetValue(MinimumDateProperty); }
            set { SetValue(MinimumDateProperty, value); }
        }

        public DateTime MaximumDate
        {
            get { return (DateTime)GetValue(MaximumDateProperty); }
            set { SetValue(MaximumDateProperty, value); }
        }

        public override void Unfocus()
        {
            picker.Unfocus();
        }
    }
}
