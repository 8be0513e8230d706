// Stand-in for Xamarin.Forms: the grid layout with its row and column definitions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public interface IDefinition
    {
        event EventHandler SizeChanged;
    }

    public sealed class RowDefinition : BindableObject, IDefinition
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create("Height", typeof(GridLength), typeof(RowDefinition), GridLength.Star,
            propertyChanged: (b, o, n) => ((RowDefinition)b).SizeChanged?.Invoke(b, EventArgs.Empty));
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
        public event EventHandler SizeChanged;
    }

    public sealed class ColumnDefinition : BindableObject, IDefinition
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create("Width", typeof(GridLength), typeof(ColumnDefinition), GridLength.Star,
            propertyChanged: (b, o, n) => ((ColumnDefinition)b).SizeChanged?.Invoke(b, EventArgs.Empty));
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public event EventHandler SizeChanged;
    }

    public class DefinitionCollection<T> : IList<T> where T : IDefinition
    {
        readonly List<T> items = new List<T>();

        internal DefinitionCollection() { }

        public event EventHandler ItemSizeChanged;

        void Changed(object s, EventArgs e) => ItemSizeChanged?.Invoke(this, EventArgs.Empty);

        public T this[int index]
        {
            get => items[index];
            set { items[index].SizeChanged -= Changed; items[index] = value; value.SizeChanged += Changed; Changed(this, EventArgs.Empty); }
        }

        public int Count => items.Count;
        public bool IsReadOnly => false;
        public void Add(T item) { items.Add(item); item.SizeChanged += Changed; Changed(this, EventArgs.Empty); }
        public void Insert(int index, T item) { items.Insert(index, item); item.SizeChanged += Changed; Changed(this, EventArgs.Empty); }
        public bool Remove(T item) { if (!items.Remove(item)) return false; item.SizeChanged -= Changed; Changed(this, EventArgs.Empty); return true; }
        public void RemoveAt(int index) => Remove(items[index]);
        public void Clear() { foreach (var i in items) i.SizeChanged -= Changed; items.Clear(); Changed(this, EventArgs.Empty); }
        public bool Contains(T item) => items.Contains(item);
        public int IndexOf(T item) => items.IndexOf(item);
        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition> { }

    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition> { }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0, propertyChanged: ChildChanged);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1, propertyChanged: ChildChanged);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0, propertyChanged: ChildChanged);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1, propertyChanged: ChildChanged);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create("RowSpacing", typeof(double), typeof(Grid), 6d, propertyChanged: (b, o, n) => ((Grid)b).InvalidateLayout());
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create("ColumnSpacing", typeof(double), typeof(Grid), 6d, propertyChanged: (b, o, n) => ((Grid)b).InvalidateLayout());
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create("RowDefinitions", typeof(RowDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new RowDefinitionCollection(), propertyChanged: (b, o, n) => ((Grid)b).Watch(o, n));
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create("ColumnDefinitions", typeof(ColumnDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new ColumnDefinitionCollection(), propertyChanged: (b, o, n) => ((Grid)b).Watch(o, n));

        static void ChildChanged(BindableObject b, object o, object n) => ((b as Element)?.Parent as Grid)?.InvalidateLayout();

        public Grid()
        {
            RowDefinitions.ItemSizeChanged += DefinitionsChanged;
            ColumnDefinitions.ItemSizeChanged += DefinitionsChanged;
        }

        void DefinitionsChanged(object s, EventArgs e) => InvalidateLayout();

        void Watch(object o, object n)
        {
            if (o is RowDefinitionCollection or) or.ItemSizeChanged -= DefinitionsChanged;
            if (o is ColumnDefinitionCollection oc) oc.ItemSizeChanged -= DefinitionsChanged;
            if (n is RowDefinitionCollection nr) nr.ItemSizeChanged += DefinitionsChanged;
            if (n is ColumnDefinitionCollection nc) nc.ItemSizeChanged += DefinitionsChanged;
            InvalidateLayout();
        }

        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        /// <summary>
        /// In Xamarin.Forms, IGridList also declares AddHorizontal and AddVertical, each taking a
        /// single view or a collection of views. This stub's interface has only the Add that takes
        /// a column and a row, and GridList adds the five-argument Add.
        /// </summary>
        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
        }

        sealed class GridList : ElementList<View>, IGridList<View>
        {
            public GridList(Grid owner) : base(owner) { }

            public void Add(View view, int left, int top) => Add(view, left, left + 1, top, top + 1);

            public void Add(View view, int left, int right, int top, int bottom)
            {
                if (left < 0 || top < 0 || left >= right || top >= bottom) throw new ArgumentOutOfRangeException();
                SetRow(view, top);
                SetRowSpan(view, bottom - top);
                SetColumn(view, left);
                SetColumnSpan(view, right - left);
                base.Add(view);
            }
        }

        public new IGridList<View> Children => (IGridList<View>)base.Children;

        internal override ElementList<View> CreateChildren() => new GridList(this);

        // Sizes of the rows or columns: absolute as given, auto as the largest single-span child, star shares of what is left.
        double[] Sizes(bool rows, double space, bool measureOnly)
        {
            var views = VisibleViews.ToList();
            int count = Math.Max(rows ? RowDefinitions.Count : ColumnDefinitions.Count,
                views.Count == 0 ? 0 : views.Max(v => rows ? GetRow(v) + GetRowSpan(v) : GetColumn(v) + GetColumnSpan(v)));
            count = Math.Max(1, count);
            var lengths = Enumerable.Range(0, count).Select(i => rows
                ? (i < RowDefinitions.Count ? RowDefinitions[i].Height : GridLength.Auto)
                : (i < ColumnDefinitions.Count ? ColumnDefinitions[i].Width : GridLength.Star)).ToArray();
            if (!rows && ColumnDefinitions.Count == 0 && count > 0) lengths = Enumerable.Repeat(GridLength.Star, count).ToArray();
            if (rows && RowDefinitions.Count == 0) lengths = Enumerable.Repeat(GridLength.Star, count).ToArray();
            var sizes = new double[count];
            double spacing = rows ? RowSpacing : ColumnSpacing;
            for (int i = 0; i < count; i++)
            {
                var l = lengths[i];
                if (l.IsAbsolute) sizes[i] = l.Value;
                else if (l.IsAuto || (measureOnly && l.IsStar) || double.IsInfinity(space))
                    foreach (var v in views.Where(v => (rows ? GetRow(v) : GetColumn(v)) == i && (rows ? GetRowSpan(v) : GetColumnSpan(v)) == 1))
                    {
                        var s = v.Measure(double.PositiveInfinity, double.PositiveInfinity).Request;
                        sizes[i] = Math.Max(sizes[i], rows ? s.Height : s.Width);
                    }
            }
            double stars = lengths.Where(l => l.IsStar).Sum(l => l.Value);
            if (!measureOnly && stars > 0 && !double.IsInfinity(space))
            {
                double left = Math.Max(0, space - (count - 1) * spacing - Enumerable.Range(0, count).Where(i => !lengths[i].IsStar).Sum(i => sizes[i]));
                for (int i = 0; i < count; i++)
                    if (lengths[i].IsStar) sizes[i] = left * lengths[i].Value / stars;
            }
            return sizes;
        }

        internal override Size MeasureContent(double width, double height)
        {
            var c = Sizes(false, width, true);
            var r = Sizes(true, height, true);
            return new Size(c.Sum() + (c.Length - 1) * ColumnSpacing, r.Sum() + (r.Length - 1) * RowSpacing);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var cols = Sizes(false, width, false);
            var rows = Sizes(true, height, false);
            double Offset(double[] s, int i, double spacing) => s.Take(i).Sum() + i * spacing;
            double Span(double[] s, int i, int n, double spacing) { n = Math.Min(n, s.Length - i); return s.Skip(i).Take(n).Sum() + Math.Max(0, n - 1) * spacing; }
            foreach (var v in VisibleViews.ToList())
            {
                int c = Math.Min(GetColumn(v), cols.Length - 1), r = Math.Min(GetRow(v), rows.Length - 1);
                LayoutChildIntoBoundingRegion(v, new Rectangle(x + Offset(cols, c, ColumnSpacing), y + Offset(rows, r, RowSpacing),
                    Span(cols, c, GetColumnSpan(v), ColumnSpacing), Span(rows, r, GetRowSpan(v), RowSpacing)));
            }
        }
    }
}
