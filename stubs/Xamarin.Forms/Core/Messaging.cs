// Stand-in for Xamarin.Forms: MessagingCenter, Command and DataTemplate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public WeakReference Subscriber;
            public Action<object, object> Callback;
        }

        static readonly Dictionary<(string, Type, Type), List<Subscription>> subscriptions = new Dictionary<(string, Type, Type), List<Subscription>>();
        static readonly object gate = new object();

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            InnerSend(message, typeof(TSender), typeof(TArgs), sender, args);
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            InnerSend(message, typeof(TSender), null, sender, null);
        }

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            InnerSubscribe(subscriber, message, typeof(TSender), typeof(TArgs), (s, a) =>
            {
                if (source == null || s == source) callback((TSender)s, (TArgs)a);
            });
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            InnerSubscribe(subscriber, message, typeof(TSender), null, (s, a) =>
            {
                if (source == null || s == source) callback((TSender)s);
            });
        }

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
            => InnerUnsubscribe(message, typeof(TSender), typeof(TArgs), subscriber);

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
            => InnerUnsubscribe(message, typeof(TSender), null, subscriber);

        static void InnerSend(string message, Type senderType, Type argType, object sender, object args)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            List<Subscription> list;
            lock (gate)
            {
                if (!subscriptions.TryGetValue((message, senderType, argType), out var subs)) return;
                list = subs.ToList();
            }
            foreach (var sub in list)
            {
                bool still;
                lock (gate) still = subscriptions.TryGetValue((message, senderType, argType), out var subs) && subs.Contains(sub);
                if (still && sub.Subscriber.IsAlive) sub.Callback(sender, args);
            }
        }

        static void InnerSubscribe(object subscriber, string message, Type senderType, Type argType, Action<object, object> callback)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (message == null) throw new ArgumentNullException(nameof(message));
            lock (gate)
            {
                var key = (message, senderType, argType);
                if (!subscriptions.TryGetValue(key, out var list)) subscriptions[key] = list = new List<Subscription>();
                list.RemoveAll(s => !s.Subscriber.IsAlive);
                list.Add(new Subscription { Subscriber = new WeakReference(subscriber), Callback = callback });
            }
        }

        static void InnerUnsubscribe(string message, Type senderType, Type argType, object subscriber)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (message == null) throw new ArgumentNullException(nameof(message));
            lock (gate)
            {
                var key = (message, senderType, argType);
                if (!subscriptions.TryGetValue(key, out var list)) return;
                list.RemoveAll(s => !s.Subscriber.IsAlive || ReferenceEquals(s.Subscriber.Target, subscriber));
                if (list.Count == 0) subscriptions.Remove(key);
            }
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;

        public Command(Action<object> execute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action execute) : this(execute == null ? null : (Action<object>)(o => execute())) { }

        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute)
        {
            this.canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }

        public Command(Action execute, Func<bool> canExecute)
            : this(execute == null ? null : (Action<object>)(o => execute()), canExecute == null ? null : (Func<object, bool>)(o => canExecute())) { }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);

        public void Execute(object parameter) => execute(parameter);

        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => execute(Cast(o)))
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute(Cast(o)), o => canExecute(Cast(o)))
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
            if (canExecute == null) throw new ArgumentNullException(nameof(canExecute));
        }

        static T Cast(object o) => o == null ? default(T) : (T)o;
    }

    public class ElementTemplate
    {
        readonly Func<object> loadTemplate;

        internal ElementTemplate(Type type) : this(() => Activator.CreateInstance(type))
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
        }

        internal ElementTemplate(Func<object> loadTemplate)
        {
            this.loadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate));
        }

        public object CreateContent()
        {
            if (loadTemplate == null) throw new InvalidOperationException("LoadTemplate should not be null");
            return loadTemplate();
        }
    }

    public class DataTemplate : ElementTemplate
    {
        /// <summary>
        /// Xamarin.Forms' DataTemplate can also be built from a Func&lt;object&gt; and can hold
        /// bindings and values to set on each content it creates. This stub can be built only from
        /// a type, and CreateContent just instantiates that type.
        /// </summary>
        public DataTemplate(Type type) : base(type) { }
    }
}
