// Stand-in for Xamarin.Forms: pages (content, navigation, master-detail, carousel), toolbar items, alerts and action sheets.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class AlertArguments
    {
        public AlertArguments(string title, string message, string accept, string cancel)
        {
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
            Result = new TaskCompletionSource<bool>();
        }

        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public TaskCompletionSource<bool> Result { get; }

        public void SetResult(bool result) => Result.TrySetResult(result);
    }

    public class ActionSheetArguments
    {
        public ActionSheetArguments(string title, string cancel, string destruction, IEnumerable<string> buttons)
        {
            Title = title;
            Cancel = cancel;
            Destruction = destruction;
            Buttons = buttons?.Where(b => b != null).ToList() ?? new List<string>();
            Result = new TaskCompletionSource<string>();
        }

        public string Title { get; }
        public string Cancel { get; }
        public string Destruction { get; }
        public IEnumerable<string> Buttons { get; }
        public TaskCompletionSource<string> Result { get; }

        public void SetResult(string result) => Result.TrySetResult(result);
    }

    public class Page : VisualElement
    {
        public const string BusySetSignalName = "Xamarin.BusySet";
        public const string AlertSignalName = "Xamarin.SendAlert";
        public const string ActionSheetSignalName = "Xamarin.ShowActionSheet";

        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(Page), null);
        public static readonly BindableProperty IconProperty = BindableProperty.Create("Icon", typeof(FileImageSource), typeof(Page), null);
        public static readonly BindableProperty BackgroundImageProperty = BindableProperty.Create("BackgroundImage", typeof(string), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Page), default(Thickness),
            propertyChanged: (b, o, n) => ((Page)b).ForceLayout());
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create("IsBusy", typeof(bool), typeof(Page), false,
            propertyChanged: (b, o, n) => ((Page)b).OnIsBusyChanged());

        readonly ObservableCollection<ToolbarItem> toolbarItems = new ObservableCollection<ToolbarItem>();

        public Page()
        {
            toolbarItems.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (ToolbarItem t in e.OldItems) RemoveChild(t);
                if (e.NewItems != null) foreach (ToolbarItem t in e.NewItems) AddChild(t);
            };
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public FileImageSource Icon { get => (FileImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public string BackgroundImage { get => (string)GetValue(BackgroundImageProperty); set => SetValue(BackgroundImageProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public IList<ToolbarItem> ToolbarItems => toolbarItems;

        // True between the page's appearing and its disappearing.
        public bool HasAppeared { get; private set; }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        internal override IEnumerable<Element> ContextChildren => base.ContextChildren.Concat(toolbarItems);

        // The child pages shown while this page is shown (a container's current page, or both panes of a master-detail page).
        internal virtual IEnumerable<Page> VisibleChildPages => Enumerable.Empty<Page>();

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }

        // Raised by the application and the containers when the page comes to the screen; cascades to the visible child pages.
        public void SendAppearing()
        {
            if (HasAppeared) return;
            HasAppeared = true;
            // Unlike Xamarin.Forms, where the platform sizes pages, this stub gives a page that
            // has no size yet (width below zero) the full screen size when it appears.
            if (Width < 0) Layout(new Rectangle(Point.Zero, Device.ScreenSize));
            if (IsBusy) MessagingCenter.Send(this, BusySetSignalName, true);
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            foreach (var child in VisibleChildPages.ToList()) child?.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!HasAppeared) return;
            foreach (var child in VisibleChildPages.ToList()) child?.SendDisappearing();
            HasAppeared = false;
            if (IsBusy) MessagingCenter.Send(this, BusySetSignalName, false);
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        void OnIsBusyChanged()
        {
            if (HasAppeared) MessagingCenter.Send(this, BusySetSignalName, IsBusy);
        }

        /// <summary>
        /// In this stub a page passes the back button only to its visible child pages and otherwise
        /// returns false; in Xamarin.Forms a page whose parent is the application and which is not
        /// its main page pops itself off the modal stack and reports the press as handled.
        /// </summary>
        protected virtual bool OnBackButtonPressed()
        {
            foreach (var child in VisibleChildPages.Reverse().ToList())
                if (child != null && child.SendBackButtonPressed()) return true;
            return false;
        }

        // The hardware back button: true when the page handled it.
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            if (string.IsNullOrEmpty(cancel)) throw new ArgumentNullException(nameof(cancel));
            var args = new AlertArguments(title, message, accept, cancel);
            MessagingCenter.Send(this, AlertSignalName, args);
            return args.Result.Task;
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var args = new ActionSheetArguments(title, cancel, destruction, buttons);
            MessagingCenter.Send(this, ActionSheetSignalName, args);
            return args.Result.Task;
        }

        public void ForceLayout() => LayoutChildrenNow();

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            LayoutChildrenNow();
        }

        void LayoutChildrenNow()
        {
            if (Width < 0 || Height < 0) return;
            var p = Padding;
            LayoutChildren(p.Left, p.Top, Math.Max(0, Width - p.HorizontalThickness), Math.Max(0, Height - p.VerticalThickness));
        }

        protected virtual void LayoutChildren(double x, double y, double width, double height)
        {
            var area = new Rectangle(x, y, width, height);
            foreach (var child in LogicalChildren.OfType<VisualElement>().ToList())
            {
                if (child is Page page) page.Layout(new Rectangle(0, 0, Width, Height));
                else Xamarin.Forms.Layout.LayoutChildIntoBoundingRegion(child, area);
            }
        }

        internal void Adopt(Page page)
        {
            if (page == null) return;
            AddChild(page);
            if (Width >= 0) page.Layout(new Rectangle(0, 0, Width, Height));
        }
    }

    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) =>
            {
                var page = (ContentPage)b;
                if (o is View old) page.RemoveChild(old);
                if (n is View v) { page.AddChild(v); page.ForceLayout(); }
            });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public override IEnumerable<Element> LogicalChildren => Content == null ? Enumerable.Empty<Element>() : new Element[] { Content };
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty IconProperty = BindableProperty.Create("Icon", typeof(FileImageSource), typeof(MenuItem), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(MenuItem), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(MenuItem), null);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public FileImageSource Icon { get => (FileImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public event EventHandler Clicked;

        protected virtual void OnClicked() => Clicked?.Invoke(this, EventArgs.Empty);

        // A tap on the item: runs its command (when it can execute) and raises Clicked.
        public void Activate()
        {
            var cmd = Command;
            var parameter = CommandParameter;
            if (cmd != null)
            {
                if (!cmd.CanExecute(parameter)) return;
                cmd.Execute(parameter);
            }
            OnClicked();
        }
    }

    public class ToolbarItem : MenuItem
    {
        public ToolbarItem() { }
    }

    /// <summary>
    /// Unlike Xamarin.Forms, whose NavigationEventArgs takes the pushed or popped page in its
    /// constructor and exposes it as Page, these arguments carry nothing, so handlers of Pushed and
    /// Popped here cannot tell which page moved.
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(Page), null);
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(Page), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create("BarBackgroundColor", typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create("BarTextColor", typeof(Color), typeof(NavigationPage), Color.Default);
        static readonly BindablePropertyKey CurrentPagePropertyKey = BindableProperty.CreateReadOnly("CurrentPage", typeof(Page), typeof(NavigationPage), null);
        public static readonly BindableProperty CurrentPageProperty = CurrentPagePropertyKey.BindableProperty;

        readonly List<Page> stack = new List<Page>();

        public NavigationPage(Page root)
        {
            if (root == null) throw new ArgumentNullException(nameof(root));
            PushPage(root);
        }

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page CurrentPage => (Page)GetValue(CurrentPageProperty);
        public Page RootPage => stack.FirstOrDefault();
        public int StackDepth => stack.Count;
        internal IReadOnlyList<Page> Stack => stack.ToList();

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;
        /// <summary>
        /// No code in this stub raises PoppedToRoot, since it has no PopToRootAsync; in
        /// Xamarin.Forms that method raises it.
        /// </summary>
        public event EventHandler<NavigationEventArgs> PoppedToRoot;

        public override IEnumerable<Element> LogicalChildren => stack.ToList();
        internal override IEnumerable<Page> VisibleChildPages => CurrentPage == null ? Enumerable.Empty<Page>() : new[] { CurrentPage };

        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);

        void PushPage(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (stack.Contains(page)) throw new InvalidOperationException("Page must not already be in the navigation stack.");
            var old = CurrentPage;
            stack.Add(page);
            Adopt(page);
            SetValue(CurrentPagePropertyKey, page);
            if (HasAppeared)
            {
                old?.SendDisappearing();
                page.SendAppearing();
            }
        }

        public Task PushAsync(Page page) => PushAsync(page, true);

        /// <summary>
        /// This stub ignores the animated flag and returns a task that has already completed, after
        /// the page is pushed and Pushed is raised; in Xamarin.Forms the task completes once the
        /// platform has finished the push.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            PushPage(page);
            Pushed?.Invoke(this, new NavigationEventArgs());
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        /// <summary>
        /// As with PushAsync, the animated flag is ignored and the returned task has already
        /// completed; a stack holding only the root page gives a null page and raises no Popped
        /// event.
        /// </summary>
        public Task<Page> PopAsync(bool animated)
        {
            if (stack.Count <= 1) return Task.FromResult<Page>(null);
            var page = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            SetValue(CurrentPagePropertyKey, stack[stack.Count - 1]);
            if (HasAppeared)
            {
                page.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            RemoveChild(page);
            Popped?.Invoke(this, new NavigationEventArgs());
            return Task.FromResult(page);
        }

        public void RemovePage(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (page == CurrentPage && page == RootPage) throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
            if (page == CurrentPage) { PopAsync(); return; }
            if (!stack.Remove(page)) throw new ArgumentException("Page to remove must be contained on this Navigation Page");
            RemoveChild(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return false;
        }
    }

    public class MasterDetailPage : Page
    {
        public static readonly BindableProperty IsGestureEnabledProperty = BindableProperty.Create("IsGestureEnabled", typeof(bool), typeof(MasterDetailPage), true);
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create("IsPresented", typeof(bool), typeof(MasterDetailPage), false);

        Page master, detail;

        public bool IsGestureEnabled { get => (bool)GetValue(IsGestureEnabledProperty); set => SetValue(IsGestureEnabledProperty, value); }
        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }

        public Page Master
        {
            get => master;
            set
            {
                // This stub accepts a master page without a title, while Xamarin.Forms throws
                // InvalidOperationException when the page set as Master has a null Title.
                if (value == null) throw new ArgumentNullException(nameof(value));
                Replace(ref master, value);
            }
        }

        public Page Detail
        {
            get => detail;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                Replace(ref detail, value);
            }
        }

        void Replace(ref Page slot, Page value, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            if (slot == value) return;
            var old = slot;
            if (old != null)
            {
                if (HasAppeared) old.SendDisappearing();
                RemoveChild(old);
            }
            slot = value;
            Adopt(value);
            OnPropertyChanged(name);
            if (HasAppeared) value.SendAppearing();
        }

        public override IEnumerable<Element> LogicalChildren => new Element[] { master, detail }.Where(p => p != null);
        internal override IEnumerable<Page> VisibleChildPages => new[] { master, detail }.Where(p => p != null);

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented && master != null && !(detail?.SendBackButtonPressed() ?? false))
            {
                if (master.SendBackButtonPressed()) return true;
            }
            return detail != null && detail.SendBackButtonPressed();
        }
    }

    public abstract class MultiPage<T> : Page where T : Page
    {
        readonly ObservableCollection<T> children = new ObservableCollection<T>();
        T current;

        protected MultiPage()
        {
            children.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null)
                    foreach (T p in e.OldItems)
                    {
                        RemoveChild(p);
                        if (p == current) CurrentPage = children.FirstOrDefault();
                    }
                if (e.NewItems != null)
                    foreach (T p in e.NewItems) Adopt(p);
                if (current == null && children.Count > 0) CurrentPage = children[0];
            };
        }

        public IList<T> Children => children;

        public T CurrentPage
        {
            get => current;
            set
            {
                if (current == value) return;
                var old = current;
                current = value;
                OnPropertyChanged();
                if (HasAppeared)
                {
                    old?.SendDisappearing();
                    value?.SendAppearing();
                }
            }
        }

        public override IEnumerable<Element> LogicalChildren => children.ToList();
        internal override IEnumerable<Page> VisibleChildPages => current == null ? Enumerable.Empty<Page>() : new Page[] { current };
    }

    public class CarouselPage : MultiPage<ContentPage> { }
}
