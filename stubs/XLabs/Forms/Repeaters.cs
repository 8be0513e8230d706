// Stand-in for XLabs.Forms: controls that make one view per item of a source from a template.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    internal static class ItemViews
    {
        /// <summary>The view the template makes for the item (the View of a ViewCell), bound to the item.</summary>
        public static View Create(DataTemplate template, object item)
        {
            var content = template.CreateContent();
            var cell = content as ViewCell;
            var view = cell != null ? cell.View : (View)content;
            view.BindingContext = item;
            if (cell != null)
            {
                cell.BindingContext = item;
            }
            return view;
        }

        /// <summary>Follows the changes of an observable source: unhooks the old one, hooks the new one.</summary>
        public static void Watch(object oldSource, object newSource, NotifyCollectionChangedEventHandler handler)
        {
            var old = oldSource as INotifyCollectionChanged;
            if (old != null)
            {
                old.CollectionChanged -= handler;
            }
            var next = newSource as INotifyCollectionChanged;
            if (next != null)
            {
                next.CollectionChanged += handler;
            }
        }
    }

    /// <summary>A stack of views made from ItemTemplate, one per item of ItemsSource, made again when the source changes.</summary>
    public class RepeaterView<T> : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<T>), typeof(RepeaterView<T>), null,
                propertyChanged: (b, o, n) => ((RepeaterView<T>)b).OnItemsSourceChanged(o, n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RepeaterView<T>), null,
                propertyChanged: (b, o, n) => ((RepeaterView<T>)b).Refresh());

        public static BindableProperty ItemClickCommandProperty =
            BindableProperty.Create(nameof(ItemClickCommand), typeof(ICommand), typeof(RepeaterView<T>), null,
                propertyChanged: (b, o, n) => ((RepeaterView<T>)b).Refresh());

        public IEnumerable<T> ItemsSource
        {
            get { return (IEnumerable<T>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>Run with the item when an item's view is tapped.</summary>
        public ICommand ItemClickCommand
        {
            get { return (ICommand)GetValue(ItemClickCommandProperty); }
            set { SetValue(ItemClickCommandProperty, value); }
        }

        void OnItemsSourceChanged(object oldSource, object newSource)
        {
            ItemViews.Watch(oldSource, newSource, OnCollectionChanged);
            Refresh();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        void Refresh()
        {
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }
            foreach (var item in ItemsSource)
            {
                var view = ItemViews.Create(ItemTemplate, item);
                if (ItemClickCommand != null)
                {
                    view.GestureRecognizers.Add(new TapGestureRecognizer { Command = ItemClickCommand, CommandParameter = item });
                }
                Children.Add(view);
            }
        }
    }

    /// <summary>A row of pictures, one view per item of ItemsSource: made from ItemTemplate, or an Image of the item as source.</summary>
    public class ImageGallery : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ImageGallery), null,
                propertyChanged: (b, o, n) => ((ImageGallery)b).OnItemsSourceChanged(o, n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ImageGallery), null,
                propertyChanged: (b, o, n) => ((ImageGallery)b).Refresh());

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(ImageGallery), 0, BindingMode.TwoWay);

        readonly List<View> items = new List<View>();

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public override IEnumerable<Element> LogicalChildren
        {
            get { return items; }
        }

        void OnItemsSourceChanged(object oldSource, object newSource)
        {
            ItemViews.Watch(oldSource, newSource, OnCollectionChanged);
            Refresh();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        void Refresh()
        {
            foreach (var view in items)
            {
                OnChildRemoved(view);
            }
            items.Clear();
            if (ItemsSource == null)
            {
                return;
            }
            foreach (var item in ItemsSource)
            {
                var view = ItemTemplate != null
                    ? ItemViews.Create(ItemTemplate, item)
                    : new Image { Source = item as ImageSource ?? (ImageSource)(item as string), BindingContext = item };
                items.Add(view);
                OnChildAdded(view);
            }
            if (SelectedIndex >= items.Count)
            {
                SelectedIndex = items.Count == 0 ? 0 : items.Count - 1;
            }
        }
    }
}
