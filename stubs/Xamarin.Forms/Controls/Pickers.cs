// Stand-in for Xamarin.Forms: the item picker and the date and time pickers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms
{
    public class Picker : View
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(Picker), null);
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create("SelectedIndex", typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
            coerceValue: (b, v) => Math.Max(-1, Math.Min((int)v, ((Picker)b).Items.Count - 1)),
            propertyChanged: (b, o, n) => ((Picker)b).SelectedIndexChanged?.Invoke(b, EventArgs.Empty));

        readonly ObservableCollection<string> items = new ObservableCollection<string>();

        public Picker()
        {
            items.CollectionChanged += (s, e) => { if (SelectedIndex >= items.Count) SelectedIndex = items.Count - 1; };
        }

        public IList<string> Items => items;
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        public event EventHandler SelectedIndexChanged;
    }

    public class DatePicker : View
    {
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(DatePicker), Color.Default);
        // The date is kept to its day and within the minimum and maximum dates.
        public static readonly BindableProperty DateProperty = BindableProperty.Create("Date", typeof(DateTime), typeof(DatePicker), default(DateTime), BindingMode.TwoWay,
            coerceValue: (b, v) => ((DatePicker)b).Clamp((DateTime)v),
            defaultValueCreator: b => DateTime.Today);
        /// <summary>
        /// Nothing here keeps MinimumDate at or before MaximumDate; Xamarin.Forms rejects such a
        /// value with an ArgumentException.
        /// </summary>
        public static readonly BindableProperty MinimumDateProperty = BindableProperty.Create("MinimumDate", typeof(DateTime), typeof(DatePicker), new DateTime(1900, 1, 1),
            propertyChanged: (b, o, n) => ((DatePicker)b).Reclamp());
        public static readonly BindableProperty MaximumDateProperty = BindableProperty.Create("MaximumDate", typeof(DateTime), typeof(DatePicker), new DateTime(2100, 12, 31),
            propertyChanged: (b, o, n) => ((DatePicker)b).Reclamp());

        public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
        public DateTime MaximumDate { get => (DateTime)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

        DateTime Clamp(DateTime date)
        {
            date = date.Date;
            if (date > MaximumDate.Date) date = MaximumDate.Date;
            if (date < MinimumDate.Date) date = MinimumDate.Date;
            return date;
        }

        void Reclamp()
        {
            var date = Date;
            if (Clamp(date) != date) Date = date;
        }
    }

    public class TimePicker : View
    {
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(TimePicker), Color.Default);
        // The time of day, kept within one day.
        public static readonly BindableProperty TimeProperty = BindableProperty.Create("Time", typeof(TimeSpan), typeof(TimePicker), TimeSpan.Zero, BindingMode.TwoWay,
            coerceValue: (b, v) => TimeSpan.FromTicks(((((TimeSpan)v).Ticks % TimeSpan.TicksPerDay) + TimeSpan.TicksPerDay) % TimeSpan.TicksPerDay));

        /// <summary>
        /// Times wrap around here, so 25 hours gives 1 hour and minus 1 hour gives 23, while
        /// Xamarin.Forms rejects a time below zero or of 24 hours or more with an
        /// ArgumentException.
        /// </summary>
        public TimeSpan Time { get => (TimeSpan)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    }
}
