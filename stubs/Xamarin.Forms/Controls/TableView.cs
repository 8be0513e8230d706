// Stand-in for Xamarin.Forms: the table view with its root and sections of cells.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
    /// <summary>
    /// Only Form and Data are defined here; the Xamarin.Forms TableIntent also has Menu and
    /// Settings, with the values 0 and 1.
    /// </summary>
    public enum TableIntent { Form = 2, Data = 3 }

    public abstract class TableSectionBase : BindableObject
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(TableSectionBase), null);

        protected TableSectionBase() { }
        protected TableSectionBase(string title) { Title = title; }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    }

    public abstract class TableSectionBase<T> : TableSectionBase, IList<T>, INotifyCollectionChanged where T : BindableObject
    {
        readonly ObservableCollection<T> children = new ObservableCollection<T>();

        protected TableSectionBase() { Hook(); }
        protected TableSectionBase(string title) : base(title) { Hook(); }

        void Hook() => children.CollectionChanged += (s, e) => CollectionChanged?.Invoke(this, e);

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count => children.Count;
        public bool IsReadOnly => false;

        public T this[int index] { get => children[index]; set => children[index] = value; }

        public void Add(T item) => children.Add(item);

        public void Add(IEnumerable<T> items)
        {
            foreach (var item in items.ToList()) children.Add(item);
        }

        public void Clear() => children.Clear();
        public bool Contains(T item) => children.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => children.CopyTo(array, arrayIndex);
        public int IndexOf(T item) => children.IndexOf(item);
        public void Insert(int index, T item) => children.Insert(index, item);
        public bool Remove(T item) => children.Remove(item);
        public void RemoveAt(int index) => children.RemoveAt(index);

        public IEnumerator<T> GetEnumerator() => children.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class TableSection : TableSectionBase<Cell>
    {
        public TableSection() { }
        public TableSection(string title) : base(title) { }
    }

    public sealed class TableRoot : TableSectionBase<TableSection>
    {
        /// <summary>
        /// The Xamarin.Forms TableRoot also has a constructor that takes a title; this one has only
        /// the parameterless one.
        /// </summary>
        public TableRoot() { }
    }

    public class TableView : View
    {
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create("RowHeight", typeof(int), typeof(TableView), -1,
            propertyChanged: (b, o, n) => ((TableView)b).LayoutRows());
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create("HasUnevenRows", typeof(bool), typeof(TableView), false,
            propertyChanged: (b, o, n) => ((TableView)b).LayoutRows());

        TableRoot root;
        readonly List<TableSection> hookedSections = new List<TableSection>();
        List<Cell> cells = new List<Cell>();

        public TableView() : this(null) { }

        public TableView(TableRoot root)
        {
            VerticalOptions = HorizontalOptions = LayoutOptions.FillAndExpand;
            Root = root ?? new TableRoot();
        }

        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public TableIntent Intent { get; set; } = TableIntent.Data;

        public TableRoot Root
        {
            get => root;
            set
            {
                if (root == value) return;
                if (root != null) root.CollectionChanged -= OnRootChanged;
                root = value;
                if (root != null)
                {
                    root.CollectionChanged += OnRootChanged;
                    SetInheritedBindingContext(root, BindingContext);
                }
                OnRootChanged(root, null);
                OnPropertyChanged();
            }
        }

        // The cells of all sections, in order; they are the table's children and take its binding context.
        public override IEnumerable<Element> LogicalChildren => cells.ToList();

        void OnRootChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var section in hookedSections) section.CollectionChanged -= OnSectionChanged;
            hookedSections.Clear();
            if (root != null) hookedSections.AddRange(root);
            foreach (var section in hookedSections)
            {
                section.CollectionChanged += OnSectionChanged;
                SetInheritedBindingContext(section, BindingContext);
            }
            SyncCells();
        }

        void OnSectionChanged(object sender, NotifyCollectionChangedEventArgs e) => SyncCells();

        void SyncCells()
        {
            var now = hookedSections.SelectMany(s => s).Where(c => c != null).Distinct().ToList();
            var old = cells;
            cells = now;
            foreach (var cell in old.Except(now)) RemoveChild(cell);
            foreach (var cell in now.Except(old)) AddChild(cell);
            LayoutRows();
            OnPropertyChanged("Rows");
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (root == null) return;
            SetInheritedBindingContext(root, BindingContext);
            foreach (var section in hookedSections) SetInheritedBindingContext(section, BindingContext);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            LayoutRows();
        }

        internal void LayoutRows() => Cell.LayoutRows(cells, Width, HasUnevenRows);
    }
}
