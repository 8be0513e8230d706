using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace MimeTro.Core
{
    /// <summary>
    /// A month calendar: the month title between previous/next arrows, the names of the week days,
    /// and one button per day of the month. Tapping a day selects it; the dates of SelectedDates are
    /// shown with a dot (•), the days IsDayMarkedDelegate marks with a star (*), the selected date in [ ].
    /// </summary>
    public class CustomCalendarView : ContentView
    {
        public enum BackgroundStyle
        {
            Fill,
            CircleFill,
            CircleOutline,
            CircleDot
        }

        public static readonly BindableProperty SelectedDateProperty =
            BindableProperty.Create(nameof(SelectedDate), typeof(DateTime), typeof(CustomCalendarView), default(DateTime), BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomCalendarView)bindable).Refresh());

        public static readonly BindableProperty SelectedDatesProperty =
            BindableProperty.Create(nameof(SelectedDates), typeof(IEnumerable<DateTime>), typeof(CustomCalendarView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomCalendarView)bindable).Refresh());

        public static readonly BindableProperty SelectedDatesBackgroundColorProperty =
            BindableProperty.Create(nameof(SelectedDatesBackgroundColor), typeof(Color), typeof(CustomCalendarView), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomCalendarView)bindable).Refresh());

        readonly Label title;
        readonly Button previous;
        readonly Button next;
        readonly Label[] dayNames = new Label[7];
        readonly Button[] days = new Button[42];
        readonly DateTime[] dates = new DateTime[42];
        DateTime month = FirstDayOfMonth(DateTime.Today);

        public CustomCalendarView()
        {
            MinDate = DateTime.MinValue;
            MaxDate = DateTime.MaxValue;
            ShowNavigationArrows = true;
            EnableInteractions = true;

            title = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            previous = new Button { Text = "<", BackgroundColor = Color.Transparent, BorderWidth = 0, WidthRequest = 40 };
            previous.Clicked += (sender, e) => ChangeMonth(-1);
            next = new Button { Text = ">", BackgroundColor = Color.Transparent, BorderWidth = 0, WidthRequest = 40 };
            next.Clicked += (sender, e) => ChangeMonth(1);

            var header = new StackLayout { Orientation = StackOrientation.Horizontal, HeightRequest = 40, Children = { previous, title, next } };

            var grid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            var names = CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedDayNames;
            for (var i = 0; i < 7; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                dayNames[i] = new Label { Text = names[i], HorizontalTextAlignment = TextAlignment.Center };
                grid.Children.Add(dayNames[i], i, 0);
            }

            for (var i = 0; i < days.Length; i++)
            {
                var index = i;
                days[i] = new Button { BorderWidth = 0, BorderRadius = 0, HeightRequest = 50 };
                days[i].Clicked += (sender, e) => SelectDay(index);
                grid.Children.Add(days[i], i % 7, 1 + i / 7);
            }

            Content = new StackLayout { Spacing = 0, Children = { header, grid } };
            Refresh();
        }

        public event EventHandler<DateTime> MonthChanged;

        public event EventHandler<DateTime> DateSelected;

        public DateTime SelectedDate
        {
            get { return (DateTime)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        public IEnumerable<DateTime> SelectedDates
        {
            get { return (IEnumerable<DateTime>)GetValue(SelectedDatesProperty); }
            set { SetValue(SelectedDatesProperty, value); }
        }

        public Color SelectedDatesBackgroundColor
        {
            get { return (Color)GetValue(SelectedDatesBackgroundColorProperty); }
            set { SetValue(SelectedDatesBackgroundColorProperty, value); }
        }

        public Func<DateTime, bool> IsDayMarkedDelegate { get; set; }

        public DateTime MinDate { get; set; }
        public DateTime MaxDate { get; set; }

        public BackgroundStyle SelectionBackgroundStyle { get; set; }
        public BackgroundStyle SelectionDatesBackgroundStyle { get; set; }
        public BackgroundStyle TodayBackgroundStyle { get; set; }

        public Color SelectedDateBackgroundColor { get; set; }
        public Color SelectedDateForegroundColor { get; set; }
        public Color SelectedDatesForegroundColor { get; set; }
        public Color SelectedDatesInactiveBackgroundColor { get; set; }
        public Color SelectedDatesInactiveForegroundColor { get; set; }
        public Color TodayDateBackgroundColor { get; set; }
        public Color TodayDateForegroundColor { get; set; }
        public Color NavigationArrowsColor { get; set; }
        public Color MonthTitleBackgroundColor { get; set; }
        public Color MonthTitleForegroundColor { get; set; }
        public Color DayOfWeekLabelBackgroundColor { get; set; }
        public Color DayOfWeekLabelForegroundColor { get; set; }
        public Color HighlightedDateBackgroundColor { get; set; }
        public Color HighlightedDateForegroundColor { get; set; }
        public Color InactiveDateBackgroundColor { get; set; }
        public Color InactiveDateForegroundColor { get; set; }
        public Color DateBackgroundColor { get; set; }
        public Color DateForegroundColor { get; set; }
        public Color TextColor { get; set; }
        public Color DateSeparatorColor { get; set; }

        public bool ShowNavigationArrows { get; set; }
        public bool ShouldHighlightDaysOfWeekLabels { get; set; }
        public bool EnableInteractions { get; set; }
        public bool EnableDayOfWeekSelection { get; set; }

        public Font MonthTitleFont { get; set; }
        public Font DayOfWeekLabelFont { get; set; }
        public Font DateLabelFont { get; set; }

        public DayOfWeek[] HighlightedDaysOfWeek { get; set; }

        public static DateTime FirstDayOfMonth(DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTime LastDayOfMonth(DateTime date)
        {
            return new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Refresh();
        }

        void ChangeMonth(int months)
        {
            var target = month.AddMonths(months);
            if (target < FirstDayOfMonth(MinDate) || target > MaxDate)
                return;

            month = target;
            Refresh();
            MonthChanged?.Invoke(this, month);
        }

        void SelectDay(int index)
        {
            if (!EnableInteractions)
                return;

            var date = dates[index];
            SelectedDate = date;
            DateSelected?.Invoke(this, date);
        }

        void Refresh()
        {
            if (days[days.Length - 1] == null)
                return;

            title.Text = month.ToString("MMMM yyyy", CultureInfo.InvariantCulture);
            title.BackgroundColor = MonthTitleBackgroundColor;
            title.TextColor = MonthTitleForegroundColor;
            ApplyFont(title, MonthTitleFont);

            foreach (var arrow in new[] { previous, next })
            {
                arrow.IsVisible = ShowNavigationArrows;
                arrow.TextColor = NavigationArrowsColor;
            }
            previous.IsEnabled = month > MinDate;
            next.IsEnabled = LastDayOfMonth(month) < MaxDate.Date;

            var highlighted = HighlightedDaysOfWeek ?? new DayOfWeek[0];
            for (var i = 0; i < 7; i++)
            {
                dayNames[i].BackgroundColor = DayOfWeekLabelBackgroundColor;
                dayNames[i].TextColor = ShouldHighlightDaysOfWeekLabels && highlighted.Contains((DayOfWeek)i)
                    ? HighlightedDateForegroundColor
                    : DayOfWeekLabelForegroundColor;
                ApplyFont(dayNames[i], DayOfWeekLabelFont);
            }

            var selectedDates = new HashSet<DateTime>((SelectedDates ?? Enumerable.Empty<DateTime>()).Select(x => x.Date));
            var first = (int)month.DayOfWeek;
            var count = DateTime.DaysInMonth(month.Year, month.Month);
            for (var i = 0; i < days.Length; i++)
            {
                var day = days[i];
                day.IsVisible = i >= first && i < first + count;
                if (!day.IsVisible)
                    continue;

                var date = month.AddDays(i - first);
                dates[i] = date;

                var inRange = date >= MinDate.Date && date <= MaxDate.Date;
                var isSelected = SelectedDate != default(DateTime) && date == SelectedDate.Date;
                var inSelectedDates = selectedDates.Contains(date);
                var isMarked = IsDayMarkedDelegate != null && BindingContext != null && IsDayMarkedDelegate(date);

                if (isSelected)
                    Paint(day, SelectedDateBackgroundColor, SelectedDateForegroundColor);
                else if (inSelectedDates)
                    Paint(day, inRange ? SelectedDatesBackgroundColor : SelectedDatesInactiveBackgroundColor,
                        inRange ? SelectedDatesForegroundColor : SelectedDatesInactiveForegroundColor);
                else if (date == DateTime.Today)
                    Paint(day, TodayDateBackgroundColor, TodayDateForegroundColor);
                else if (!inRange)
                    Paint(day, InactiveDateBackgroundColor, InactiveDateForegroundColor);
                else if (highlighted.Contains(date.DayOfWeek))
                    Paint(day, HighlightedDateBackgroundColor, HighlightedDateForegroundColor);
                else
                    Paint(day, DateBackgroundColor, DateForegroundColor);

                var text = date.Day.ToString(CultureInfo.InvariantCulture) + (inSelectedDates ? "•" : "") + (isMarked ? "*" : "");
                day.Text = isSelected ? "[" + text + "]" : text;
                day.IsEnabled = inRange && EnableInteractions;

                if (!DateLabelFont.IsDefault)
                {
                    day.FontSize = FontSizeOf(DateLabelFont);
                    day.FontAttributes = DateLabelFont.FontAttributes;
                }
            }
        }

        static void Paint(Button day, Color background, Color foreground)
        {
            day.BackgroundColor = background;
            day.TextColor = foreground;
        }

        static void ApplyFont(Label label, Font font)
        {
            if (font.IsDefault)
                return;

            label.FontSize = FontSizeOf(font);
            label.FontAttributes = font.FontAttributes;
        }

        static double FontSizeOf(Font font)
        {
            return font.UseNamedSize ? Device.GetNamedSize(font.NamedSize, typeof(Label)) : font.FontSize;
        }
    }
}
