// Stand-in for Xamarin.Forms: the application, its main page and modal stack, and page navigation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    // The navigation of an element: the navigation page it is in, and the application's modal stack.
    sealed class NavigationProxy : INavigation
    {
        readonly VisualElement owner;

        public NavigationProxy(VisualElement owner) { this.owner = owner; }

        NavigationPage FindNavigationPage()
        {
            for (Element e = owner; e != null; e = e.Parent)
                if (e is NavigationPage np) return np;
            if (owner is MasterDetailPage mdp) return mdp.Detail as NavigationPage;
            return null;
        }

        NavigationPage Required(string what)
            => FindNavigationPage() ?? throw new InvalidOperationException($"{what} is not supported globally on {Device.RuntimePlatform}, please use a NavigationPage.");

        public IReadOnlyList<Page> ModalStack => ModalHost.Stack;
        public IReadOnlyList<Page> NavigationStack => FindNavigationPage()?.Stack ?? new List<Page>();

        public Task<Page> PopAsync(bool animated) => Required("PopAsync").PopAsync(animated);
        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task<Page> PopModalAsync(bool animated) => Task.FromResult(ModalHost.Pop());
        public Task PushAsync(Page page, bool animated) => Required("PushAsync").PushAsync(page, animated);
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        /// <summary>
        /// This stub ignores the animated flag and hands back a task that has already completed,
        /// with the page pushed and laid out before the call returns; in Xamarin.Forms the task
        /// completes only once the platform has shown the modal page.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated) { ModalHost.Push(page); return Task.CompletedTask; }
        public void RemovePage(Page page) => Required("RemovePage").RemovePage(page);
    }

    // The modal stack of the application (or of the process when no application exists, as in tests of single pages).
    static class ModalHost
    {
        static readonly List<Page> orphanStack = new List<Page>();

        static List<Page> List => Application.Current?.Modals ?? orphanStack;

        public static IReadOnlyList<Page> Stack => List.ToList();

        // The page on top: the last modal page, else the main page.
        public static Page Top => List.LastOrDefault() ?? Application.Current?.MainPage;

        public static void Push(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            var covered = Top;
            bool visible = covered == null || covered.HasAppeared;
            List.Add(page);
            var app = Application.Current;
            if (app != null) page.Parent = app;
            page.Layout(new Rectangle(Point.Zero, Device.ScreenSize));
            if (visible)
            {
                covered?.SendDisappearing();
                page.SendAppearing();
            }
        }

        public static Page Pop()
        {
            var list = List;
            if (list.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = list[list.Count - 1];
            bool visible = page.HasAppeared;
            list.RemoveAt(list.Count - 1);
            if (visible)
            {
                page.SendDisappearing();
                Top?.SendAppearing();
            }
            if (page.Parent == Application.Current) page.Parent = null;
            return page;
        }
    }

    public class Application : Element
    {
        static Application current;
        Page mainPage;

        internal readonly List<Page> Modals = new List<Page>();

        public Application()
        {
            Current = this;
        }

        public static Application Current
        {
            get => current;
            set => current = value;
        }

        public Page MainPage
        {
            get => mainPage;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (mainPage == value) return;
                var old = mainPage;
                var top = ModalHost.Top;
                bool visible = top == null || top.HasAppeared;
                // A new main page replaces the whole screen: the modal pages go with the old main page.
                foreach (var modal in Modals.AsEnumerable().Reverse().ToList())
                {
                    modal.SendDisappearing();
                    if (modal.Parent == this) modal.Parent = null;
                }
                Modals.Clear();
                if (old != null)
                {
                    old.SendDisappearing();
                    if (old.Parent == this) old.Parent = null;
                }
                mainPage = value;
                value.Parent = this;
                value.Layout(new Rectangle(Point.Zero, Device.ScreenSize));
                OnPropertyChanged();
                if (visible) value.SendAppearing();
            }
        }

        public override IEnumerable<Element> LogicalChildren => mainPage == null ? Enumerable.Empty<Element>() : new Element[] { mainPage };

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        // Lifecycle signals given by the platform.
        public void SendStart() => OnStart();
        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();
    }
}
