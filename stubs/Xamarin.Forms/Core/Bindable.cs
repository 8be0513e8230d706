// Stand-in for Xamarin.Forms: bindable objects and bindable properties.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default = 0, TwoWay = 1, OneWay = 2, OneWayToSource = 3, OneTime = 4 }

    public sealed class BindableProperty
    {
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);
        public delegate bool ValidateValueDelegate<in TPropertyType>(BindableObject bindable, TPropertyType value);
        public delegate void BindingPropertyChangedDelegate<in TPropertyType>(BindableObject bindable, TPropertyType oldValue, TPropertyType newValue);
        public delegate void BindingPropertyChangingDelegate<in TPropertyType>(BindableObject bindable, TPropertyType oldValue, TPropertyType newValue);
        public delegate TPropertyType CoerceValueDelegate<TPropertyType>(BindableObject bindable, TPropertyType value);
        public delegate TPropertyType CreateDefaultValueDelegate<in TDeclarer, out TPropertyType>(TDeclarer bindable);

        /// <summary>
        /// Xamarin.Forms throws an ArgumentException when the default value does not match the
        /// return type. This stub stores any default unchecked. It only fills in the type's zero
        /// value for a null default of a non-nullable value type.
        /// </summary>
        BindableProperty(string propertyName, Type returnType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator, bool isReadOnly = false)
        {
            if (propertyName == null) throw new ArgumentNullException(nameof(propertyName));
            PropertyName = propertyName;
            ReturnType = returnType ?? throw new ArgumentNullException(nameof(returnType));
            if (defaultValue == null && returnType.GetTypeInfo().IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            ValidateValue = validateValue;
            PropertyChanged = propertyChanged;
            PropertyChanging = propertyChanging;
            CoerceValue = coerceValue;
            DefaultValueCreator = defaultValueCreator;
            IsReadOnly = isReadOnly;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsReadOnly { get; }

        internal ValidateValueDelegate ValidateValue { get; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; }
        internal BindingPropertyChangingDelegate PropertyChanging { get; }
        internal CoerceValueDelegate CoerceValue { get; }
        internal CreateDefaultValueDelegate DefaultValueCreator { get; }

        /// <summary>
        /// The declaring type is ignored here. Xamarin.Forms keeps it in a DeclaringType property,
        /// which this stub lacks.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged,
                propertyChanging, coerceValue, defaultValueCreator);

        public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWayToSource, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindablePropertyKey(new BindableProperty(propertyName, returnType, defaultValue, defaultBindingMode,
                validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true));

        [Obsolete("Create<> (generic) is obsolete as of version 2.1.0 and is no longer supported.")]
        public static BindableProperty Create<TDeclarer, TPropertyType>(Expression<Func<TDeclarer, TPropertyType>> getter, TPropertyType defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate<TPropertyType> validateValue = null,
            BindingPropertyChangedDelegate<TPropertyType> propertyChanged = null, BindingPropertyChangingDelegate<TPropertyType> propertyChanging = null,
            CoerceValueDelegate<TPropertyType> coerceValue = null, CreateDefaultValueDelegate<TDeclarer, TPropertyType> defaultValueCreator = null)
            where TDeclarer : BindableObject
        {
            var member = getter.Body as MemberExpression ?? throw new ArgumentException("getter must be a MemberExpression", nameof(getter));
            return new BindableProperty(member.Member.Name, typeof(TPropertyType), defaultValue, defaultBindingMode,
                validateValue == null ? null : (ValidateValueDelegate)((b, v) => validateValue(b, (TPropertyType)v)),
                propertyChanged == null ? null : (BindingPropertyChangedDelegate)((b, o, n) => propertyChanged(b, (TPropertyType)o, (TPropertyType)n)),
                propertyChanging == null ? null : (BindingPropertyChangingDelegate)((b, o, n) => propertyChanging(b, (TPropertyType)o, (TPropertyType)n)),
                coerceValue == null ? null : (CoerceValueDelegate)((b, v) => coerceValue(b, (TPropertyType)v)),
                defaultValueCreator == null ? null : (CreateDefaultValueDelegate)(b => defaultValueCreator((TDeclarer)b)));
        }

        internal object GetDefault(BindableObject bindable) => DefaultValueCreator != null ? DefaultValueCreator(bindable) : DefaultValue;

        public override string ToString() => PropertyName;
    }

    public sealed class BindablePropertyKey
    {
        internal BindablePropertyKey(BindableProperty property) { BindableProperty = property; }
        public BindableProperty BindableProperty { get; }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        sealed class Slot
        {
            public object Value;
            public BindingBase Binding;
        }

        readonly Dictionary<BindableProperty, Slot> slots = new Dictionary<BindableProperty, Slot>();
        object inheritedContext;
        bool contextSetLocally;

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create("BindingContext", typeof(object), typeof(BindableObject), null,
            propertyChanged: (b, o, n) => b.OnBindingContextPropertyChanged());

        /// <summary>
        /// In Xamarin.Forms, BindableObject also raises a PropertyChanging event before a value
        /// changes. This stub has only PropertyChanged and runs just the property's own
        /// propertyChanging delegate.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        Slot GetSlot(BindableProperty property, bool create)
        {
            if (slots.TryGetValue(property, out var slot) || !create) return slot;
            slot = new Slot { Value = property.GetDefault(this) };
            slots[property] = slot;
            return slot;
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            var slot = GetSlot(property, property.DefaultValueCreator != null);
            return slot != null ? slot.Value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (property.IsReadOnly) throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
            SetValueCore(property, value, false);
        }

        /// <summary>
        /// A null key throws NullReferenceException here, whereas Xamarin.Forms checks for it and
        /// throws ArgumentNullException.
        /// </summary>
        public void SetValue(BindablePropertyKey propertyKey, object value) => SetValueCore(propertyKey.BindableProperty, value, false);

        internal void SetValueFromBinding(BindableProperty property, object value) => SetValueCore(property, value, true);

        void SetValueCore(BindableProperty property, object value, bool fromBinding)
        {
            if (!BindingConverter.TryConvert(ref value, property.ReturnType))
                throw new ArgumentException($"Value of type {value?.GetType()} is not assignable to property {property.PropertyName} of type {property.ReturnType}.", nameof(value));
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            if (property.CoerceValue != null) value = property.CoerceValue(this, value);
            if (property == BindingContextProperty && !fromBinding) contextSetLocally = true;

            var slot = GetSlot(property, true);
            var old = slot.Value;
            bool same = Equals(old, value);
            if (!same)
            {
                property.PropertyChanging?.Invoke(this, old, value);
                slot.Value = value;
            }
            if (!fromBinding && slot.Binding != null)
            {
                var mode = slot.Binding.GetRealizedMode(property);
                // Setting a value by hand ends a one-way binding; two-way bindings carry it back to their source
                // before the change is announced, as Xamarin.Forms does.
                if (mode == BindingMode.OneWay || mode == BindingMode.OneTime) RemoveBinding(property);
                else slot.Binding.OnTargetChanged(this, property);
            }
            if (same) return;
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, old, value);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null) throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            var slot = GetSlot(targetProperty, true);
            slot.Binding?.Unapply(this, targetProperty);
            slot.Binding = binding;
            if (targetProperty == BindingContextProperty) contextSetLocally = true;
            binding.Apply(targetProperty == BindingContextProperty ? inheritedContext : BindingContext, this, targetProperty);
        }

        /// <summary>
        /// Xamarin.Forms also offers ClearValue to return a property to its default. This stub has
        /// no such method, so a value once set stays until another value replaces it.
        /// </summary>
        public void RemoveBinding(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            if (slot?.Binding == null) return;
            slot.Binding.Unapply(this, property);
            slot.Binding = null;
        }

        internal BindingBase GetBinding(BindableProperty property) => GetSlot(property, false)?.Binding;

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable == null) return;
            bindable.inheritedContext = value;
            var contextBinding = bindable.GetBinding(BindingContextProperty);
            if (contextBinding != null)
            {
                contextBinding.Unapply(bindable, BindingContextProperty);
                contextBinding.Apply(value, bindable, BindingContextProperty);
                return;
            }
            if (bindable.contextSetLocally) return;
            bindable.SetValueCore(BindingContextProperty, value, true);
        }

        void OnBindingContextPropertyChanged()
        {
            ApplyBindings();
            OnBindingContextChanged();
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        void ApplyBindings()
        {
            var context = BindingContext;
            foreach (var pair in new List<KeyValuePair<BindableProperty, Slot>>(slots))
            {
                var binding = pair.Value.Binding;
                if (binding == null || pair.Key == BindingContextProperty) continue;
                binding.Unapply(this, pair.Key);
                binding.Apply(context, this, pair.Key);
            }
        }

        protected virtual void OnBindingContextChanged() { }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
        {
            if (self == null) throw new ArgumentNullException(nameof(self));
            self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
        }

        [Obsolete("SetBinding<> (generic) is obsolete as of version 2.1.0. Please use SetBinding(BindableProperty, string path) instead.")]
        public static void SetBinding<TSource>(this BindableObject self, BindableProperty targetProperty, Expression<Func<TSource, object>> sourceProperty,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
        {
            if (self == null) throw new ArgumentNullException(nameof(self));
            self.SetBinding(targetProperty, Binding.Create(sourceProperty, mode, converter, stringFormat: stringFormat));
        }
    }
}
