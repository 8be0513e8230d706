// Stand-in for Xamarin.Forms: bindings (paths followed through INotifyPropertyChanged, converters, modes).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        BindingMode mode = BindingMode.Default;
        string stringFormat;

        internal BindingBase() { }

        public BindingMode Mode
        {
            get => mode;
            // Unlike Xamarin.Forms, whose Mode setter throws ArgumentException for a value outside
            // the BindingMode members, this setter takes any value once the binding is not
            // applied.
            set { ThrowIfApplied(); mode = value; }
        }

        public string StringFormat
        {
            get => stringFormat;
            set { ThrowIfApplied(); stringFormat = value; }
        }

        int applied;

        internal bool IsApplied => applied > 0;

        protected void ThrowIfApplied()
        {
            if (IsApplied) throw new InvalidOperationException("Can not change a binding while it's applied");
        }

        internal BindingMode GetRealizedMode(BindableProperty property) => Mode != BindingMode.Default ? Mode : property.DefaultBindingMode;

        internal virtual void Apply(object context, BindableObject target, BindableProperty property) { applied++; }
        internal virtual void Unapply(BindableObject target, BindableProperty property) { if (applied > 0) applied--; }
        internal abstract void OnTargetChanged(BindableObject target, BindableProperty property);

        internal virtual object GetSourceValue(object value, Type targetPropertyType)
            => StringFormat != null && value != null ? string.Format(StringFormat, value) : value;

        internal virtual object GetTargetValue(object value, Type sourcePropertyType) => value;
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";
        string path;
        IValueConverter converter;
        object converterParameter;
        object source;
        /// <summary>
        /// Xamarin.Forms' Binding holds a single expression. This stub keeps one expression per
        /// target and property pair, so one Binding can feed several targets at once. The base
        /// class counts applications, so Path, Converter and the other setters stay locked until
        /// every pair has been unapplied.
        /// </summary>
        readonly Dictionary<(BindableObject, BindableProperty), BindingExpression> expressions = new Dictionary<(BindableObject, BindableProperty), BindingExpression>();

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("path can not be an empty string", nameof(path));
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get => path; set { ThrowIfApplied(); path = value; } }
        public IValueConverter Converter { get => converter; set { ThrowIfApplied(); converter = value; } }
        public object ConverterParameter { get => converterParameter; set { ThrowIfApplied(); converterParameter = value; } }
        public object Source { get => source; set { ThrowIfApplied(); source = value; } }

        [Obsolete]
        public static Binding Create<TSource>(Expression<Func<TSource, object>> propertyGetter, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, object converterParameter = null, string stringFormat = null)
        {
            if (propertyGetter == null) throw new ArgumentNullException(nameof(propertyGetter));
            return new Binding(GetPath(propertyGetter.Body), mode, converter, converterParameter, stringFormat);
        }

        static string GetPath(Expression e)
        {
            var parts = new List<string>();
            while (e != null && !(e is ParameterExpression))
            {
                switch (e)
                {
                    case UnaryExpression u when u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked:
                        e = u.Operand;
                        break;
                    case MemberExpression m:
                        parts.Insert(0, m.Member.Name);
                        e = m.Expression;
                        break;
                    case MethodCallExpression c when c.Method.Name == "get_Item" && c.Arguments.Count == 1 && c.Arguments[0] is ConstantExpression k:
                        parts.Insert(0, "[" + k.Value + "]");
                        e = c.Object;
                        break;
                    default:
                        throw new ArgumentException("Unsupported binding expression: " + e);
                }
            }
            return parts.Count == 0 ? SelfPath : string.Join(".", parts).Replace(".[", "[");
        }

        internal override void Apply(object context, BindableObject target, BindableProperty property)
        {
            if (expressions.TryGetValue((target, property), out var old)) old.Unapply();
            else base.Apply(context, target, property);
            var expression = new BindingExpression(this, target, property);
            expressions[(target, property)] = expression;
            expression.Apply(Source ?? context);
        }

        internal override void Unapply(BindableObject target, BindableProperty property)
        {
            if (!expressions.TryGetValue((target, property), out var expression)) return;
            base.Unapply(target, property);
            expression.Unapply();
            expressions.Remove((target, property));
        }

        internal override void OnTargetChanged(BindableObject target, BindableProperty property)
        {
            if (expressions.TryGetValue((target, property), out var expression)) expression.ApplyToSource();
        }

        internal override object GetSourceValue(object value, Type targetPropertyType)
        {
            if (Converter != null) value = Converter.Convert(value, targetPropertyType, ConverterParameter, CultureInfo.CurrentUICulture);
            return base.GetSourceValue(value, targetPropertyType);
        }

        internal override object GetTargetValue(object value, Type sourcePropertyType)
        {
            if (Converter != null) value = Converter.ConvertBack(value, sourcePropertyType, ConverterParameter, CultureInfo.CurrentUICulture);
            return base.GetTargetValue(value, sourcePropertyType);
        }
    }

    sealed class BindingExpression
    {
        sealed class Part
        {
            public string Name;      // property name, or null for an indexer-only step
            public object Index;     // indexer argument, if any
            public INotifyPropertyChanged Subscribed;
        }

        readonly Binding binding;
        readonly BindableObject target;
        readonly BindableProperty property;
        readonly List<Part> parts = new List<Part>();
        object source;
        bool applying;
        bool detached;

        public BindingExpression(Binding binding, BindableObject target, BindableProperty property)
        {
            this.binding = binding;
            this.target = target;
            this.property = property;
            foreach (var raw in (binding.Path ?? ".").Split('.'))
            {
                var p = raw.Trim();
                if (p.Length == 0) continue;
                int br = p.IndexOf('[');
                if (br < 0) { parts.Add(new Part { Name = p }); continue; }
                if (br > 0) parts.Add(new Part { Name = p.Substring(0, br) });
                foreach (var idx in p.Substring(br).Split(new[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries))
                    parts.Add(new Part { Index = idx });
            }
        }

        BindingMode Mode => binding.GetRealizedMode(property);

        public void Apply(object sourceObject)
        {
            source = sourceObject;
            var mode = Mode;
            if (mode == BindingMode.OneWayToSource) { ApplyToSource(); return; }
            Refresh();
        }

        public void Unapply()
        {
            detached = true;
            Unsubscribe();
        }

        void Unsubscribe()
        {
            foreach (var part in parts)
            {
                if (part.Subscribed != null) part.Subscribed.PropertyChanged -= OnSourcePropertyChanged;
                part.Subscribed = null;
            }
        }

        // Walks the path from the source, subscribing to every object along it; returns the last object and whether the value was found.
        bool Walk(bool subscribe, out object owner, out Part last, out object value)
        {
            Unsubscribe();
            object current = source;
            owner = null;
            last = null;
            value = null;
            if (parts.Count == 0) { value = current; return true; }
            for (int i = 0; i < parts.Count; i++)
            {
                var part = parts[i];
                if (current == null) return false;
                if (subscribe && current is INotifyPropertyChanged inpc)
                {
                    inpc.PropertyChanged += OnSourcePropertyChanged;
                    part.Subscribed = inpc;
                }
                owner = current;
                last = part;
                if (!TryGet(current, part, out current)) return false;
            }
            value = current;
            return true;
        }

        static bool TryGet(object obj, Part part, out object value)
        {
            value = null;
            var type = obj.GetType();
            if (part.Name != null && part.Index == null)
            {
                var prop = FindProperty(type, part.Name);
                if (prop == null || !prop.CanRead) return false;
                value = prop.GetValue(obj);
                return true;
            }
            if (obj is System.Collections.IList list && int.TryParse(part.Index.ToString(), out int n))
            {
                if (n < 0 || n >= list.Count) return false;
                value = list[n];
                return true;
            }
            var indexer = type.GetProperties().FirstOrDefault(p => p.GetIndexParameters().Length == 1);
            if (indexer == null) return false;
            var arg = part.Index;
            if (!BindingConverter.TryConvert(ref arg, indexer.GetIndexParameters()[0].ParameterType)) return false;
            try { value = indexer.GetValue(obj, new[] { arg }); return true; }
            catch (TargetInvocationException) { return false; }
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        void Refresh()
        {
            if (detached) return;
            var mode = Mode;
            bool subscribe = mode == BindingMode.OneWay || mode == BindingMode.TwoWay;
            bool resolved = Walk(subscribe, out _, out _, out var value);
            if (!subscribe) Unsubscribe();
            if (mode == BindingMode.OneWayToSource) return;
            object result = resolved ? binding.GetSourceValue(value, property.ReturnType) : property.GetDefault(target);
            if (!BindingConverter.TryConvert(ref result, property.ReturnType))
            {
                // Xamarin.Forms reports a failed conversion through its own log. This stub writes
                // to the debug output instead. In both, the target keeps its old value.
                System.Diagnostics.Debug.WriteLine($"Binding: '{result}' can not be converted to type '{property.ReturnType}'");
                return;
            }
            applying = true;
            try { target.SetValueFromBinding(property, result); }
            finally { applying = false; }
        }

        public void ApplyToSource()
        {
            if (detached || applying) return;
            var mode = Mode;
            if (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource) return;
            if (parts.Count == 0) return;
            Walk(mode == BindingMode.TwoWay, out var owner, out var last, out _);
            if (mode != BindingMode.TwoWay) Unsubscribe();
            if (owner == null || last == null) return;
            object value = target.GetValue(property);
            if (last.Index == null)
            {
                var prop = FindProperty(owner.GetType(), last.Name);
                if (prop == null || !prop.CanWrite || prop.SetMethod == null || !prop.SetMethod.IsPublic) return;
                value = binding.GetTargetValue(value, prop.PropertyType);
                if (!BindingConverter.TryConvert(ref value, prop.PropertyType)) return;
                applying = true;
                try { prop.SetValue(owner, value); }
                finally { applying = false; }
            }
            else if (owner is System.Collections.IList list && int.TryParse(last.Index.ToString(), out int n) && n >= 0 && n < list.Count)
            {
                applying = true;
                try { list[n] = binding.GetTargetValue(value, typeof(object)); }
                finally { applying = false; }
            }
        }

        void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (applying && Mode == BindingMode.TwoWay) return;
            var part = parts.FirstOrDefault(p => ReferenceEquals(p.Subscribed, sender));
            if (part == null) return;
            var name = e.PropertyName;
            if (!string.IsNullOrEmpty(name) && name != part.Name && !(part.Index != null && (name == "Item[]" || name == "Item")))
                return;
            if (Device.IsInvokeRequired) Device.BeginInvokeOnMainThread(Refresh);
            else Refresh();
        }
    }

    static class BindingConverter
    {
        // Converts a value to the given type the way bindings and property setters do; false when it can not.
        public static bool TryConvert(ref object value, Type type)
        {
            if (type == typeof(object)) return true;
            var underlying = Nullable.GetUnderlyingType(type);
            if (value == null)
            {
                if (!type.IsValueType || underlying != null) return true;
                value = Activator.CreateInstance(type);
                return true;
            }
            if (type.IsInstanceOfType(value)) return true;
            var target = underlying ?? type;
            var valueType = value.GetType();
            var op = FindImplicit(target, valueType, target) ?? FindImplicit(valueType, valueType, target);
            if (op != null) { value = op.Invoke(null, new[] { value }); return true; }
            if (target == typeof(string)) { value = string.Format(CultureInfo.CurrentCulture, "{0}", value); return true; }
            try
            {
                if (target.IsEnum)
                {
                    if (value is string s) { value = Enum.Parse(target, s, true); return true; }
                    value = Enum.ToObject(target, value);
                    return true;
                }
                if (value is string str)
                {
                    if (str.Length == 0 && underlying != null) { value = null; return true; }
                    if (target == typeof(double) || target == typeof(float) || target == typeof(decimal))
                    {
                        if (str.EndsWith(".")) return false;
                    }
                    if (target == typeof(Guid)) { value = Guid.Parse(str); return true; }
                    if (target == typeof(TimeSpan)) { value = TimeSpan.Parse(str, CultureInfo.InvariantCulture); return true; }
                    if (target == typeof(Uri)) { value = new Uri(str, UriKind.RelativeOrAbsolute); return true; }
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                {
                    value = System.Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
                    return true;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
            }
            return false;
        }

        static MethodInfo FindImplicit(Type declaring, Type from, Type to)
        {
            foreach (var m in declaring.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (m.Name != "op_Implicit" || m.ReturnType != to) continue;
                var ps = m.GetParameters();
                if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(from)) return m;
            }
            return null;
        }
    }
}
