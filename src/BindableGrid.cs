using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace MimeTro.Core
{
    /// <summary>
    /// A grid holding one view per item of ItemsSource, made from ItemTemplate and placed row by row
    /// across the grid's columns; tapping a view runs SelectedItemCommand with its item.
    /// </summary>
    public class BindableGrid : Grid
    {
        /// <summary>
        /// Changing ItemsSource moves the CollectionChanged handler from the old collection to the
        /// new one and rebuilds. A source that does not implement INotifyCollectionChanged is read
        /// only when assigned or when the template changes.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(BindableGrid), null,
                propertyChanged: (bindable, oldValue, newValue) => ((BindableGrid)bindable).OnItemsSourceChanged(oldValue, newValue));

        public static readonly BindableProperty SelectedItemCommandProperty =
            BindableProperty.Create(nameof(SelectedItemCommand), typeof(ICommand), typeof(BindableGrid), null);

        /// <summary>
        /// ItemTemplate is a plain field, not a bindable property, so it cannot be data-bound.
        /// Setting it rebuilds the grid at once.
        /// </summary>
        DataTemplate itemTemplate;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public ICommand SelectedItemCommand
        {
            get { return (ICommand)GetValue(SelectedItemCommandProperty); }
            set { SetValue(SelectedItemCommandProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return itemTemplate; }
            set
            {
                itemTemplate = value;
                Populate();
            }
        }

        void OnItemsSourceChanged(object oldValue, object newValue)
        {
            var oldCollection = oldValue as INotifyCollectionChanged;
            if (oldCollection != null)
                oldCollection.CollectionChanged -= OnCollectionChanged;

            var newCollection = newValue as INotifyCollectionChanged;
            if (newCollection != null)
                newCollection.CollectionChanged += OnCollectionChanged;

            Populate();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Populate();
        }

        void Populate()
        {
            // Clearing first means a rebuild never stacks views on old ones. With no source or no
            // template the grid stays empty.
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;

            // The minimum of 1 keeps the divisor nonzero when no columns are defined, so each item
            // gets its own row in column 0. With 3 columns, index 4 lands at column 1, row 1.
            var columns = Math.Max(1, ColumnDefinitions.Count);
            var index = 0;
            foreach (var item in ItemsSource)
            {
                var view = (View)ItemTemplate.CreateContent();
                view.BindingContext = item;

                // Each closure keeps its own item.
                var selected = item;
                view.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                    Command = new Command(() =>
                    {
                        // The command is read at tap time, so a command set after Populate still
                        // runs.
                        var command = SelectedItemCommand;
                        if (command != null && command.CanExecute(selected))
                            command.Execute(selected);
                    })
                });

                Children.Add(view, index % columns, index / columns);
                index++;
            }
        }
    }
}
