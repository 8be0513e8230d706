// Stand-in for Xamarin.Forms: the element tree (Element, VisualElement, View), gesture recognisers and view animations.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public abstract class Element : BindableObject
    {
        Element parent;
        Guid? id;

        public Guid Id => id ?? (id = Guid.NewGuid()).Value;

        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value) return;
                parent = value;
                SetInheritedBindingContext(this, value?.BindingContext);
                OnParentSet();
                OnPropertyChanged();
            }
        }

        // The element's children in the logical tree; containers return their content, layouts their children.
        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        // Elements that take the binding context from this one besides the logical children (toolbar items, gesture recognisers).
        internal virtual IEnumerable<Element> ContextChildren => LogicalChildren;

        protected virtual void OnParentSet() { }

        /// <summary>
        /// Xamarin.Forms also raises ChildAdded and DescendantAdded here, and ChildRemoved and
        /// DescendantRemoved on removal. This stub only sets or clears Parent.
        /// </summary>
        protected virtual void OnChildAdded(Element child)
        {
            if (child == null) return;
            child.Parent = this;
        }

        protected virtual void OnChildRemoved(Element child)
        {
            if (child == null) return;
            if (child.Parent == this) child.Parent = null;
        }

        internal void AddChild(Element child) => OnChildAdded(child);
        internal void RemoveChild(Element child) => OnChildRemoved(child);

        protected override void OnBindingContextChanged()
        {
            var context = BindingContext;
            foreach (var child in ContextChildren.ToList())
                if (child != null) SetInheritedBindingContext(child, context);
            base.OnBindingContextChanged();
        }
    }

    /// <summary>
    /// In Xamarin.Forms, FocusEventArgs carries the element and whether it gained focus. This one
    /// has no members.
    /// </summary>
    public class FocusEventArgs : EventArgs
    {
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create("Opacity", typeof(double), typeof(VisualElement), 1d,
            coerceValue: (b, v) => Math.Min(1, Math.Max(0, (double)v)));
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create("WidthRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create("HeightRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create("InputTransparent", typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create("Scale", typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create("TranslationX", typeof(double), typeof(VisualElement), 0d);
        /// <summary>
        /// In Xamarin.Forms, X, Y, Width, Height and IsFocused are read-only and set only through
        /// keys. Here they are ordinary properties, so SetValue on them does not throw.
        /// </summary>
        public static readonly BindableProperty XProperty = BindableProperty.Create("X", typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty YProperty = BindableProperty.Create("Y", typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty WidthProperty = BindableProperty.Create("Width", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightProperty = BindableProperty.Create("Height", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create("IsFocused", typeof(bool), typeof(VisualElement), false);

        NavigationProxy navigation;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double X => (double)GetValue(XProperty);
        public double Y => (double)GetValue(YProperty);
        public double Width => (double)GetValue(WidthProperty);
        public double Height => (double)GetValue(HeightProperty);
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);

        public Rectangle Bounds
        {
            get => new Rectangle(X, Y, Width, Height);
            private set
            {
                if (value == Bounds) return;
                bool sizeChanged = value.Width != Width || value.Height != Height;
                SetValue(XProperty, value.X);
                SetValue(YProperty, value.Y);
                SetValue(WidthProperty, value.Width);
                SetValue(HeightProperty, value.Height);
                // Xamarin.Forms also raises SizeChanged when the size changes. This stub has no
                // such event and only calls OnSizeAllocated.
                if (sizeChanged)
                {
                    OnSizeAllocated(value.Width, value.Height);
                }
            }
        }

        public INavigation Navigation => navigation ?? (navigation = new NavigationProxy(this));

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler MeasureInvalidated;

        public void Layout(Rectangle bounds) => Bounds = bounds;

        // Asks for focus; the platform's FocusChangeRequested decides, and a visible enabled element is focused when no platform answers.
        public bool Focus()
        {
            // With no handler for FocusChangeRequested, Xamarin.Forms returns false. This stub has
            // no such event and focuses the element itself instead.
            if (IsFocused) return true;
            if (!IsEnabled || !IsVisible) return false;
            SetFocused(true);
            return IsFocused;
        }

        public void Unfocus()
        {
            if (IsFocused) SetFocused(false);
        }

        // Sets the focus state and raises Focused; the console platform calls it when a person moves to an element.
        public void SetFocused(bool focused)
        {
            if (focused == IsFocused) return;
            SetValue(IsFocusedProperty, focused);
            // Losing focus raises nothing here. Xamarin.Forms raises Unfocused, an event this stub
            // lacks.
            if (focused) Focused?.Invoke(this, new FocusEventArgs());
        }

        // Measures the element: its own size (OnMeasure) overridden by WidthRequest/HeightRequest; nothing when hidden.
        public SizeRequest Measure(double widthConstraint, double heightConstraint)
        {
            if (!IsVisible) return new SizeRequest(Size.Zero);
            // The margin is always included here. Xamarin.Forms includes it only when
            // MeasureFlags.IncludeMargins is passed, so Measure without flags leaves it out.
            var m = MarginInternal;
            var r = OnMeasure(WidthRequest >= 0 ? WidthRequest : widthConstraint - m.HorizontalThickness,
                HeightRequest >= 0 ? HeightRequest : heightConstraint - m.VerticalThickness).Request;
            if (WidthRequest >= 0) r.Width = WidthRequest;
            if (HeightRequest >= 0) r.Height = HeightRequest;
            r = new Size(r.Width + m.HorizontalThickness, r.Height + m.VerticalThickness);
            return new SizeRequest(r);
        }

        internal virtual Thickness MarginInternal => default(Thickness);

        // The natural size of a leaf element: one line high, as wide as allowed (or a default width when unbounded).
        protected virtual SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 100 : Math.Max(0, widthConstraint), 40));

        protected virtual void OnSizeAllocated(double width, double height) { }

        protected void InvalidateMeasure() => MeasureInvalidated?.Invoke(this, EventArgs.Empty);

        protected virtual void InvalidateLayout() => InvalidateMeasure();

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == WidthRequestProperty.PropertyName || propertyName == HeightRequestProperty.PropertyName || propertyName == IsVisibleProperty.PropertyName)
                InvalidateMeasure();
        }
    }

    /// <summary>
    /// In Xamarin.Forms, SizeRequest also has a Minimum size and a constructor that takes it. This
    /// stub keeps only the requested size.
    /// </summary>
    public struct SizeRequest
    {
        public SizeRequest(Size request) { Request = request; }
        public Size Request { get; set; }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create("HorizontalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create("VerticalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create("Margin", typeof(Thickness), typeof(View), default(Thickness));

        readonly ObservableCollection<IGestureRecognizer> gestureRecognizers = new ObservableCollection<IGestureRecognizer>();

        public View()
        {
            gestureRecognizers.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null)
                    foreach (var g in e.OldItems.OfType<Element>()) RemoveChild(g);
                if (e.NewItems != null)
                    foreach (var g in e.NewItems.OfType<Element>()) AddChild(g);
            };
        }

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        internal override Thickness MarginInternal => Margin;

        public IList<IGestureRecognizer> GestureRecognizers => gestureRecognizers;

        internal override IEnumerable<Element> ContextChildren => base.ContextChildren.Concat(gestureRecognizers.OfType<Element>());
    }

    public interface IGestureRecognizer : System.ComponentModel.INotifyPropertyChanged { }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
        internal GestureRecognizer() { }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create("NumberOfTapsRequired", typeof(int), typeof(TapGestureRecognizer), 1);

        public TapGestureRecognizer() { }

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }

        public event EventHandler Tapped;

        // Performs a tap on the view the recogniser is attached to: runs the command (if it can execute) and raises Tapped.
        public void SendTapped(View sender)
        {
            var cmd = Command;
            var parameter = CommandParameter;
            if (cmd != null && cmd.CanExecute(parameter)) cmd.Execute(parameter);
            Tapped?.Invoke(sender, EventArgs.Empty);
        }
    }

    // Animations complete at once: the final values are set and the task reports that the animation ran to its end.
    public static class ViewExtensions
    {
        static Task<bool> Done => Task.FromResult(false);

        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
        {
            view.Opacity = opacity;
            return Done;
        }

        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null)
        {
            view.Scale = scale;
            return Done;
        }

        /// <summary>
        /// The y argument is dropped. Xamarin.Forms moves TranslationY as well, a property this
        /// stub does not have.
        /// </summary>
        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
        {
            view.TranslationX = x;
            return Done;
        }

        public static Task<bool> LayoutTo(this VisualElement view, Rectangle bounds, uint length = 250, Easing easing = null)
        {
            view.Layout(bounds);
            return Done;
        }
    }
}
