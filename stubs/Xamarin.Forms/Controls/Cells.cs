// Stand-in for Xamarin.Forms: cells, the rows of list and table views.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public abstract class Cell : Element
    {
        public const int DefaultCellHeight = 40;

        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(Cell), true);

        double height = -1;

        public double Height
        {
            get => height;
            set { if (height == value) return; height = value; OnPropertyChanged(); }
        }

        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }

        // The height the row is shown with: its own, else the row height of its list or table.
        public double RenderHeight
        {
            get
            {
                if (Height > 0) return Height;
                var rowHeight = Parent is ListView lv ? lv.RowHeight : Parent is TableView tv ? tv.RowHeight : -1;
                return rowHeight > 0 ? rowHeight : DefaultCellHeight;
            }
        }

        public event EventHandler Tapped;

        // A tap on the row (the console platform calls it, and ListView does when a row is tapped).
        public void SendTapped() => OnTapped();

        // The row comes into or leaves view; ListView sends these as it makes and drops its rows.
        public void SendAppearing() => OnAppearing();
        public void SendDisappearing() => OnDisappearing();

        protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }

        // Stacks the rows' views one under the other across the given width; uneven rows take their own height.
        internal static void LayoutRows(IEnumerable<Cell> cells, double width, bool unevenRows)
        {
            if (width <= 0) return;
            double y = 0;
            foreach (var cell in cells)
            {
                var view = (cell as ViewCell)?.View;
                double h = cell.RenderHeight;
                if (unevenRows && cell.Height <= 0 && view != null) h = view.Measure(width, double.PositiveInfinity).Request.Height;
                view?.Layout(new Rectangle(0, y, width, h));
                y += h;
            }
        }
    }

    public class ViewCell : Cell
    {
        View view;

        public View View
        {
            get => view;
            set
            {
                if (view == value) return;
                if (view != null) RemoveChild(view);
                view = value;
                if (view != null) AddChild(view);
                OnPropertyChanged();
            }
        }

        public override IEnumerable<Element> LogicalChildren => view == null ? Enumerable.Empty<Element>() : new Element[] { view };
    }
}
