/*
 * Holds a bindable list of message items and an ItemSelected event, which is raised when something
 * calls NotifyItemSelected; this class defines no layout of its own.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class MessageListView : View
    {
        /// <summary>
        /// The default list is created once here, so every instance that never sets Items shares
        /// that one object.
        /// </summary>
        public static readonly BindableProperty ItemsProperty = BindableProperty.Create(
            "Items",
            typeof(IList<MessageItemModel>),
            typeof(MessageListView),
            new List<MessageItemModel>(),
            BindingMode.OneWay
        );

        public IList<MessageItemModel> Items
        {
            get
            {
                return (IList<MessageItemModel>)GetValue(ItemsProperty);
            }
            set
            {
                SetValue(ItemsProperty, value);
            }
        }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        /// <summary>
        /// Raises ItemSelected with the given item; nothing happens when no handler is subscribed.
        /// </summary>
        public void NotifyItemSelected(object item)
        {
            if (ItemSelected != null)
                ItemSelected(this, new SelectedItemChangedEventArgs(item));
        }
    }
}
