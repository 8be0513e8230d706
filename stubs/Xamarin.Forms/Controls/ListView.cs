// Stand-in for Xamarin.Forms: items views and the list view, which make a row (cell) from the template for every item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
    public enum SeparatorVisibility { Default = 0, None = 1 }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem) { SelectedItem = selectedItem; }
        public object SelectedItem { get; }
    }

    public abstract class ItemsView<TVisual> : View where TVisual : Element
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).Materialise(true));

        // Each item with the row made for it, in the order of the source.
        List<KeyValuePair<object, TVisual>> rows = new List<KeyValuePair<object, TVisual>>();

        internal ItemsView() { }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        // The rows made from the items, in order.
        public override IEnumerable<Element> LogicalChildren => rows.Select(r => (Element)r.Value).ToList();

        internal IEnumerable<TVisual> Rows => rows.Select(r => r.Value);

        protected abstract TVisual CreateDefault(object item);

        protected virtual void SetupContent(TVisual content, int index) { }

        protected virtual void UnhookContent(TVisual content) { }

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged o) o.CollectionChanged -= OnCollectionChanged;
            if (newValue is INotifyCollectionChanged n) n.CollectionChanged += OnCollectionChanged;
            Materialise(true);
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Materialise(e.Action == NotifyCollectionChangedAction.Reset);

        // Brings the rows in line with the items: rows of items still there are kept (unless remade), new items get new rows.
        void Materialise(bool remake)
        {
            // Rows are made for every item at once on each change of source, collection or
            // template, while Xamarin.Forms makes cells as the platform asks for them.
            var items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var pool = remake ? new List<KeyValuePair<object, TVisual>>() : new List<KeyValuePair<object, TVisual>>(rows);
            var dropped = remake ? rows : pool;
            var next = new List<KeyValuePair<object, TVisual>>();
            var made = new List<TVisual>();
            foreach (var item in items)
            {
                int i = pool.FindIndex(r => Equals(r.Key, item));
                if (i >= 0) { next.Add(pool[i]); pool.RemoveAt(i); continue; }
                var content = MakeRow(item);
                made.Add(content);
                next.Add(new KeyValuePair<object, TVisual>(item, content));
            }
            rows = next;
            foreach (var r in dropped)
            {
                UnhookContent(r.Value);
                RemoveChild(r.Value);
            }
            for (int i = 0; i < next.Count; i++)
                if (made.Contains(next[i].Value)) SetupContent(next[i].Value, i);
            OnRowsChanged();
        }

        TVisual MakeRow(object item)
        {
            TVisual content;
            var template = ItemTemplate;
            if (template == null) content = CreateDefault(item);
            else
            {
                var made = template.CreateContent();
                content = made as TVisual ?? throw new InvalidOperationException(
                    $"The ItemTemplate of {GetType().Name} made a {made?.GetType().Name ?? "null"}, not a {typeof(TVisual).Name}.");
            }
            content.BindingContext = item;
            AddChild(content);
            return content;
        }

        internal virtual void OnRowsChanged() => OnPropertyChanged("Rows");
    }

    /// <summary>
    /// This ListView has no grouping, header, footer or pull-to-refresh, all of which the
    /// Xamarin.Forms ListView has.
    /// </summary>
    public class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n)));
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create("RowHeight", typeof(int), typeof(ListView), -1,
            propertyChanged: (b, o, n) => ((ListView)b).LayoutRows());
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create("HasUnevenRows", typeof(bool), typeof(ListView), false,
            propertyChanged: (b, o, n) => ((ListView)b).LayoutRows());
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create("SeparatorVisibility", typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);

        public ListView()
        {
            VerticalOptions = HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        // A tap on the row of an item (the console platform calls it): selects the item (raising ItemSelected when the
        // selection changes) and lets the row's cell handle the tap.
        public void NotifyRowTapped(object item)
        {
            // No ItemTapped event is raised here; the Xamarin.Forms ListView raises one on every
            // row tap, even when the selection stays the same.
            var cell = Rows.FirstOrDefault(c => Equals(c.BindingContext, item));
            SelectedItem = item;
            cell?.SendTapped();
        }

        // Every row is always on the console's screen, so there is no viewport to move.
        public void ScrollTo(object item, ScrollToPosition position, bool animated)
        {
            if (!Enum.IsDefined(typeof(ScrollToPosition), position)) throw new ArgumentException("position is not a valid ScrollToPosition", nameof(position));
        }

        /// <summary>
        /// The default row is a ViewCell holding a Label, whereas Xamarin.Forms makes a TextCell
        /// whose Text is the item's ToString.
        /// </summary>
        protected override Cell CreateDefault(object item) => new ViewCell { View = new Label { Text = item?.ToString() } };

        /// <summary>
        /// In Xamarin.Forms the platform sends Appearing and Disappearing as rows scroll into and
        /// out of view, not when they are made and dropped.
        /// </summary>
        protected override void SetupContent(Cell content, int index) => content.SendAppearing();

        protected override void UnhookContent(Cell content) => content.SendDisappearing();

        internal override void OnRowsChanged()
        {
            LayoutRows();
            base.OnRowsChanged();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            LayoutRows();
        }

        internal void LayoutRows() => Cell.LayoutRows(Rows, Width, HasUnevenRows);
    }
}
