// Stand-in for Xamarin.Forms: layouts (stack, grid, relative, absolute, scroll, content views) that place their children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Layout), default(Thickness),
            propertyChanged: (b, o, n) => ((Layout)b).UpdateChildrenLayout());
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create("IsClippedToBounds", typeof(bool), typeof(Layout), false);

        bool inLayout;

        protected Layout()
        {
            InternalChildren.CollectionChanged += OnInternalChildrenChanged;
        }

        internal ObservableCollection<Element> InternalChildren { get; } = new ObservableCollection<Element>();

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }

        public override IEnumerable<Element> LogicalChildren => InternalChildren;

        void OnInternalChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (Element child in e.OldItems)
                {
                    if (child is VisualElement v) v.MeasureInvalidated -= OnChildMeasureInvalidated;
                    OnChildRemoved(child);
                }
            if (e.NewItems != null)
                foreach (Element child in e.NewItems)
                {
                    OnChildAdded(child);
                    if (child is VisualElement v) v.MeasureInvalidated += OnChildMeasureInvalidated;
                }
            InvalidateLayout();
        }

        void OnChildMeasureInvalidated(object sender, EventArgs e) => InvalidateLayout();

        /// <summary>
        /// Relays out the children immediately on every invalidation, including one raised by a
        /// child's MeasureInvalidated. Xamarin.Forms instead queues child measure invalidations and
        /// runs the relayout later on the main thread. So here, layout happens synchronously inside
        /// the setter or collection change that caused it.
        /// </summary>
        protected override void InvalidateLayout()
        {
            base.InvalidateLayout();
            UpdateChildrenLayout();
        }

        public void ForceLayout() => UpdateChildrenLayout();

        // Places the children again within the current bounds (only once this layout has been laid out).
        protected void UpdateChildrenLayout()
        {
            if (inLayout || Width < 0 || Height < 0) return;
            inLayout = true;
            try
            {
                var p = Padding;
                LayoutChildren(p.Left, p.Top, Math.Max(0, Width - p.HorizontalThickness), Math.Max(0, Height - p.VerticalThickness));
            }
            finally { inLayout = false; }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            UpdateChildrenLayout();
        }

        protected abstract void LayoutChildren(double x, double y, double width, double height);

        internal IEnumerable<View> VisibleViews => InternalChildren.OfType<View>().Where(v => v.IsVisible);

        // Places a child in a region following its layout options and margin.
        public static void LayoutChildIntoBoundingRegion(VisualElement child, Rectangle region)
        {
            var view = child as View;
            if (view == null) { child.Layout(region); return; }
            var m = view.Margin;
            region = new Rectangle(region.X + m.Left, region.Y + m.Top, Math.Max(0, region.Width - m.HorizontalThickness), Math.Max(0, region.Height - m.VerticalThickness));
            var size = view.Measure(region.Width, region.Height).Request;
            double w = Math.Min(region.Width, Math.Max(0, size.Width - m.HorizontalThickness));
            double h = Math.Min(region.Height, Math.Max(0, size.Height - m.VerticalThickness));
            double x = Place(view.HorizontalOptions.Alignment, region.X, region.Width, ref w);
            double y = Place(view.VerticalOptions.Alignment, region.Y, region.Height, ref h);
            view.Layout(new Rectangle(x, y, w, h));
        }

        static double Place(LayoutAlignment a, double start, double space, ref double size)
        {
            switch (a)
            {
                case LayoutAlignment.Fill: size = space; return start;
                case LayoutAlignment.Center: return start + (space - size) / 2;
                case LayoutAlignment.End: return start + space - size;
                default: return start;
            }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var p = Padding;
            var inner = MeasureContent(widthConstraint - p.HorizontalThickness, heightConstraint - p.VerticalThickness);
            return new SizeRequest(new Size(inner.Width + p.HorizontalThickness, inner.Height + p.VerticalThickness));
        }

        // The size the children need within the given space; by default the largest child.
        internal virtual Size MeasureContent(double width, double height)
        {
            double w = 0, h = 0;
            foreach (var v in VisibleViews)
            {
                var s = v.Measure(width, height).Request;
                w = Math.Max(w, s.Width);
                h = Math.Max(h, s.Height);
            }
            return new Size(w, h);
        }
    }

    public abstract class Layout<T> : Layout where T : View
    {
        ElementList<T> children;

        public IList<T> Children => children ?? (children = CreateChildren());

        internal virtual ElementList<T> CreateChildren() => new ElementList<T>(this);

        protected virtual void OnAdded(T view) { }
        protected virtual void OnRemoved(T view) { }

        internal void Added(T view) => OnAdded(view);
        internal void Removed(T view) => OnRemoved(view);
    }

    // The children of a layout as a list of T over the layout's internal children.
    public class ElementList<T> : IList<T> where T : View
    {
        internal readonly Layout<T> Owner;

        internal ElementList(Layout<T> owner) { Owner = owner; }

        ObservableCollection<Element> Items => Owner.InternalChildren;

        public T this[int index]
        {
            get => (T)Items[index];
            set { var old = (T)Items[index]; Items[index] = value; Owner.Removed(old); Owner.Added(value); }
        }

        public int Count => Items.Count;
        public bool IsReadOnly => false;

        public void Add(T item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            Items.Add(item);
            Owner.Added(item);
        }

        public void Insert(int index, T item)
        {
            Items.Insert(index, item);
            Owner.Added(item);
        }

        public bool Remove(T item)
        {
            if (!Items.Remove(item)) return false;
            Owner.Removed(item);
            return true;
        }

        public void RemoveAt(int index) => Remove(this[index]);

        public void Clear()
        {
            var old = Items.Cast<T>().ToList();
            foreach (var item in old) Remove(item);
        }

        public bool Contains(T item) => Items.Contains(item);
        public int IndexOf(T item) => Items.IndexOf(item);
        public void CopyTo(T[] array, int arrayIndex) => Items.Cast<T>().ToList().CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => Items.Cast<T>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum StackOrientation { Vertical = 0, Horizontal = 1 }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical,
            propertyChanged: (b, o, n) => ((StackLayout)b).InvalidateLayout());
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create("Spacing", typeof(double), typeof(StackLayout), 6d,
            propertyChanged: (b, o, n) => ((StackLayout)b).InvalidateLayout());

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }

        bool Vertical => Orientation == StackOrientation.Vertical;

        internal override Size MeasureContent(double width, double height)
        {
            double main = 0, cross = 0;
            int n = 0;
            foreach (var v in VisibleViews)
            {
                var s = Vertical ? v.Measure(width, double.PositiveInfinity).Request : v.Measure(double.PositiveInfinity, height).Request;
                main += Vertical ? s.Height : s.Width;
                cross = Math.Max(cross, Vertical ? s.Width : s.Height);
                n++;
            }
            main += Math.Max(0, n - 1) * Spacing;
            return Vertical ? new Size(cross, main) : new Size(main, cross);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var views = VisibleViews.ToList();
            var sizes = views.Select(v => Vertical ? v.Measure(width, double.PositiveInfinity).Request.Height : v.Measure(double.PositiveInfinity, height).Request.Width).ToList();
            double total = sizes.Sum() + Math.Max(0, views.Count - 1) * Spacing;
            double space = Vertical ? height : width;
            var expanders = views.Where(v => (Vertical ? v.VerticalOptions : v.HorizontalOptions).Expands).ToList();
            double extra = expanders.Count > 0 && total < space ? (space - total) / expanders.Count : 0;
            double pos = Vertical ? y : x;
            for (int i = 0; i < views.Count; i++)
            {
                double size = sizes[i] + (expanders.Contains(views[i]) ? extra : 0);
                var region = Vertical ? new Rectangle(x, pos, width, size) : new Rectangle(pos, y, size, height);
                LayoutChildIntoBoundingRegion(views[i], region);
                pos += size + Spacing;
            }
        }
    }

    /// <summary>
    /// Xamarin.Forms' ScrollOrientation also has Both and Neither. This stub has only Vertical and
    /// Horizontal, so ScrollView below can scroll along just one axis at a time.
    /// </summary>
    public enum ScrollOrientation { Vertical = 0, Horizontal = 1 }

    /// <summary>
    /// Xamarin.Forms' ScrollToPosition also has MakeVisible, with value 0. Here 0 has no name, and
    /// ScrollToAsync treats any position other than Center or End the same as Start.
    /// </summary>
    public enum ScrollToPosition { Start = 1, Center = 2, End = 3 }

    public class ScrolledEventArgs : EventArgs
    {
        public ScrolledEventArgs(double x, double y) { ScrollX = x; ScrollY = y; }
        public double ScrollX { get; }
        public double ScrollY { get; }
    }

    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ScrollView), null,
            propertyChanged: (b, o, n) => ((ScrollView)b).ReplaceChild((View)o, (View)n));
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);
        /// <summary>
        /// Xamarin.Forms' ScrollView also exposes a ScrollX property. This stub stores only
        /// ScrollY, so the horizontal position is seen only through the Scrolled event arguments.
        /// </summary>
        public static readonly BindableProperty ScrollYProperty = BindableProperty.Create("ScrollY", typeof(double), typeof(ScrollView), 0d);

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double ScrollY => (double)GetValue(ScrollYProperty);

        public event EventHandler<ScrolledEventArgs> Scrolled;

        void ReplaceChild(View old, View content)
        {
            if (old != null) InternalChildren.Remove(old);
            if (content != null) InternalChildren.Add(content);
        }

        /// <summary>
        /// Unlike Xamarin.Forms, this ignores the animated flag and has no platform scroll to wait
        /// for. It records the position, raises Scrolled, and returns an already completed task.
        /// </summary>
        public Task ScrollToAsync(double x, double y, bool animated)
        {
            SetScrolled(x, y);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Xamarin.Forms throws an ArgumentException when the element does not belong to this
        /// ScrollView. This stub does no such check: it sums the X and Y offsets up the parent
        /// chain until it reaches this view or a non-visual parent. It then clamps the result to
        /// zero or more.
        /// </summary>
        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated)
        {
            double x = 0, y = 0;
            for (var e = element as VisualElement; e != null && e != this; e = e.Parent as VisualElement)
            {
                x += Math.Max(0, e.X);
                y += Math.Max(0, e.Y);
            }
            var el = element as VisualElement;
            if (el != null && position == ScrollToPosition.Center) y -= (Height - el.Height) / 2;
            if (el != null && position == ScrollToPosition.End) y -= Height - el.Height;
            return ScrollToAsync(Math.Max(0, x), Math.Max(0, y), animated);
        }

        // Records a scroll position and raises Scrolled; the console platform calls it when a person scrolls.
        public void SetScrolled(double x, double y)
        {
            SetValue(ScrollYProperty, y);
            Scrolled?.Invoke(this, new ScrolledEventArgs(x, y));
        }

        internal override Size MeasureContent(double width, double height)
        {
            var c = Content;
            if (c == null) return Size.Zero;
            var s = Orientation == ScrollOrientation.Vertical ? c.Measure(width, double.PositiveInfinity).Request
                : c.Measure(double.PositiveInfinity, height).Request;
            return new Size(double.IsInfinity(width) ? s.Width : Math.Min(width, s.Width), double.IsInfinity(height) ? s.Height : Math.Min(height, s.Height));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var c = Content;
            if (c == null) return;
            var s = c.Measure(Orientation == ScrollOrientation.Vertical ? width : double.PositiveInfinity,
                Orientation == ScrollOrientation.Horizontal ? height : double.PositiveInfinity).Request;
            double w = Orientation == ScrollOrientation.Vertical ? width : Math.Max(width, s.Width);
            double h = Orientation == ScrollOrientation.Horizontal ? height : Math.Max(height, s.Height);
            LayoutChildIntoBoundingRegion(c, new Rectangle(x, y, w, h));
        }
    }

    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) =>
            {
                var cv = (ContentView)b;
                if (o != null) cv.InternalChildren.Remove((View)o);
                if (n != null) cv.InternalChildren.Add((View)n);
            });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (Content != null) LayoutChildIntoBoundingRegion(Content, new Rectangle(x, y, width, height));
        }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create("HasShadow", typeof(bool), typeof(Frame), true);

        public Frame() { Padding = new Thickness(20); }

        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
    }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0, XProportional = 1 << 0, YProportional = 1 << 1, WidthProportional = 1 << 2, HeightProportional = 1 << 3,
        PositionProportional = XProportional | YProportional, SizeProportional = WidthProportional | HeightProportional, All = ~0
    }

    public class AbsoluteLayout : Layout<View>
    {
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None,
            propertyChanged: (b, o, n) => ((b as Element)?.Parent as AbsoluteLayout)?.InvalidateLayout());
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize),
            propertyChanged: (b, o, n) => ((b as Element)?.Parent as AbsoluteLayout)?.InvalidateLayout());

        public static double AutoSize => -1;

        public interface IAbsoluteList<T> : IList<T> where T : View
        {
            void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None);
        }

        sealed class AbsoluteList : ElementList<View>, IAbsoluteList<View>
        {
            public AbsoluteList(AbsoluteLayout owner) : base(owner) { }

            public void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None)
            {
                SetLayoutBounds(view, bounds);
                SetLayoutFlags(view, flags);
                base.Add(view);
            }
        }

        public new IAbsoluteList<View> Children => (IAbsoluteList<View>)base.Children;

        internal override ElementList<View> CreateChildren() => new AbsoluteList(this);

        public static Rectangle GetLayoutBounds(BindableObject bindable) => (Rectangle)bindable.GetValue(LayoutBoundsProperty);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);

        Rectangle ComputeBounds(View v, double width, double height)
        {
            var b = GetLayoutBounds(v);
            var f = GetLayoutFlags(v);
            double w = b.Width, h = b.Height;
            if (f.HasFlag(AbsoluteLayoutFlags.WidthProportional)) w *= width;
            if (f.HasFlag(AbsoluteLayoutFlags.HeightProportional)) h *= height;
            if (w < 0 || h < 0)
            {
                var s = v.Measure(width, height).Request;
                if (w < 0) w = s.Width;
                if (h < 0) h = s.Height;
            }
            double x = f.HasFlag(AbsoluteLayoutFlags.XProportional) ? (width - w) * b.X : b.X;
            double y = f.HasFlag(AbsoluteLayoutFlags.YProportional) ? (height - h) * b.Y : b.Y;
            return new Rectangle(x, y, w, h);
        }

        internal override Size MeasureContent(double width, double height)
        {
            double w = 0, h = 0;
            foreach (var v in VisibleViews)
            {
                var r = ComputeBounds(v, double.IsInfinity(width) ? 0 : width, double.IsInfinity(height) ? 0 : height);
                w = Math.Max(w, r.Right);
                h = Math.Max(h, r.Bottom);
            }
            return new Size(w, h);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (var v in VisibleViews)
            {
                var r = ComputeBounds(v, width, height);
                v.Layout(new Rectangle(r.X + x, r.Y + y, r.Width, r.Height));
            }
        }
    }

    public sealed class Constraint
    {
        Func<RelativeLayout, double> measure;

        internal IEnumerable<View> RelativeTo { get; private set; } = Enumerable.Empty<View>();

        Constraint() { }

        public static Constraint Constant(double size) => new Constraint { measure = p => size };

        public static Constraint RelativeToParent(Func<RelativeLayout, double> measure) => new Constraint { measure = measure };

        public static Constraint RelativeToView(View view, Func<RelativeLayout, View, double> measure)
            => new Constraint { measure = p => measure(p, view), RelativeTo = new[] { view } };

        public static Constraint FromExpression(Expression<Func<double>> expression)
        {
            var views = new List<View>();
            new ViewFinder(views).Visit(expression);
            var f = expression.Compile();
            return new Constraint { measure = p => f(), RelativeTo = views };
        }

        internal double Compute(RelativeLayout parent) => measure(parent);

        sealed class ViewFinder : ExpressionVisitor
        {
            readonly List<View> views;
            public ViewFinder(List<View> views) { this.views = views; }

            protected override Expression VisitMember(MemberExpression node)
            {
                if (typeof(View).IsAssignableFrom(node.Type))
                {
                    try
                    {
                        if (Expression.Lambda(node).Compile().DynamicInvoke() is View v && !views.Contains(v)) views.Add(v);
                        return node;
                    }
                    catch (Exception) { }
                }
                return base.VisitMember(node);
            }
        }
    }

    public class RelativeLayout : Layout<View>
    {
        public static readonly BindableProperty XConstraintProperty = BindableProperty.CreateAttached("XConstraint", typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty YConstraintProperty = BindableProperty.CreateAttached("YConstraint", typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty WidthConstraintProperty = BindableProperty.CreateAttached("WidthConstraint", typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty HeightConstraintProperty = BindableProperty.CreateAttached("HeightConstraint", typeof(Constraint), typeof(RelativeLayout), null);

        public interface IRelativeList<T> : IList<T> where T : View
        {
            void Add(T view, Expression<Func<double>> x = null, Expression<Func<double>> y = null, Expression<Func<double>> width = null, Expression<Func<double>> height = null);
            void Add(T view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null);
        }

        sealed class RelativeList : ElementList<View>, IRelativeList<View>
        {
            public RelativeList(RelativeLayout owner) : base(owner) { }

            public void Add(View view, Expression<Func<double>> x = null, Expression<Func<double>> y = null, Expression<Func<double>> width = null, Expression<Func<double>> height = null)
                => Add(view, x == null ? null : Constraint.FromExpression(x), y == null ? null : Constraint.FromExpression(y),
                    width == null ? null : Constraint.FromExpression(width), height == null ? null : Constraint.FromExpression(height));

            public void Add(View view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null)
            {
                SetXConstraint(view, xConstraint);
                SetYConstraint(view, yConstraint);
                SetWidthConstraint(view, widthConstraint);
                SetHeightConstraint(view, heightConstraint);
                base.Add(view);
            }
        }

        public new IRelativeList<View> Children => (IRelativeList<View>)base.Children;

        internal override ElementList<View> CreateChildren() => new RelativeList(this);

        public static Constraint GetXConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(XConstraintProperty);
        public static Constraint GetYConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(YConstraintProperty);
        public static Constraint GetWidthConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(WidthConstraintProperty);
        public static Constraint GetHeightConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(HeightConstraintProperty);
        public static void SetXConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(XConstraintProperty, value);
        public static void SetYConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(YConstraintProperty, value);
        public static void SetWidthConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(WidthConstraintProperty, value);
        public static void SetHeightConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(HeightConstraintProperty, value);

        static IEnumerable<Constraint> ConstraintsOf(View v)
            => new[] { GetXConstraint(v), GetYConstraint(v), GetWidthConstraint(v), GetHeightConstraint(v) }.Where(c => c != null);

        Rectangle ComputeBounds(View v)
        {
            double Eval(Constraint c)
            {
                try { return c.Compute(this); }
                catch (Exception) { return double.NaN; }
            }
            var xc = GetXConstraint(v); var yc = GetYConstraint(v); var wc = GetWidthConstraint(v); var hc = GetHeightConstraint(v);
            double x = xc != null ? Eval(xc) : 0, y = yc != null ? Eval(yc) : 0;
            double w = wc != null ? Eval(wc) : double.NaN, h = hc != null ? Eval(hc) : double.NaN;
            if (double.IsNaN(w) || double.IsNaN(h))
            {
                var s = v.Measure(double.IsNaN(w) ? double.PositiveInfinity : w, double.IsNaN(h) ? double.PositiveInfinity : h).Request;
                if (double.IsNaN(w)) w = s.Width;
                if (double.IsNaN(h)) h = s.Height;
            }
            if (double.IsNaN(x) || double.IsInfinity(x)) x = 0;
            if (double.IsNaN(y) || double.IsInfinity(y)) y = 0;
            return new Rectangle(x, y, Math.Max(0, w), Math.Max(0, h));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var done = new HashSet<View>();
            void Place(View v, int depth)
            {
                if (done.Contains(v) || depth > 64) return;
                done.Add(v);
                foreach (var dep in ConstraintsOf(v).SelectMany(c => c.RelativeTo))
                    if (dep != v && dep.Parent == this) Place(dep, depth + 1);
                var r = ComputeBounds(v);
                v.Layout(new Rectangle(r.X + x, r.Y + y, r.Width, r.Height));
            }
            foreach (var v in InternalChildren.OfType<View>().ToList()) Place(v, 0);
        }

        internal override Size MeasureContent(double width, double height)
        {
            double w = 0, h = 0;
            if (Width < 0)
                foreach (var v in VisibleViews)
                {
                    var s = v.Measure(width, height).Request;
                    w = Math.Max(w, s.Width);
                    h = Math.Max(h, s.Height);
                }
            else
                foreach (var v in VisibleViews)
                {
                    w = Math.Max(w, v.X + Math.Max(0, v.Width));
                    h = Math.Max(h, v.Y + Math.Max(0, v.Height));
                }
            return new Size(double.IsInfinity(width) ? w : Math.Max(w, width), double.IsInfinity(height) ? h : Math.Max(h, height));
        }
    }
}
