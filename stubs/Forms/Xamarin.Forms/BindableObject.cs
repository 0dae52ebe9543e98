// Stand-in for Xamarin.Forms: bindable objects, bindable properties and bindings (values flow, nothing is drawn).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

    public sealed class BindableProperty
    {
        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal BindingPropertyChangedDelegate Changed;

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
        {
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            return new BindableProperty
            {
                PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType, DefaultValue = defaultValue,
                DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode, Changed = propertyChanged
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
            => Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged);

        public override string ToString() => DeclaringType.Name + "." + PropertyName;
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject));

        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, BindingExpression> bindings = new Dictionary<BindableProperty, BindingExpression>();
        readonly Dictionary<BindableProperty, string> dynamicResources = new Dictionary<BindableProperty, string>();
        internal bool HasOwnBindingContext;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set { HasOwnBindingContext = value != null; SetBindingContext(value); }
        }

        internal void SetBindingContext(object value)
        {
            if (Equals(GetValue(BindingContextProperty), value))
                return;
            SetValue(BindingContextProperty, value);
        }

        public object GetValue(BindableProperty property)
            => values.TryGetValue(property, out var v) ? v : property.DefaultValue;

        public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, true);

        internal void SetValueCore(BindableProperty property, object value, bool toSource)
        {
            value = Xaml.ValueConverter.Convert(value, property.ReturnType, property.PropertyName);
            var old = GetValue(property);
            values[property] = value;
            if (Equals(old, value) && property != BindingContextProperty)
                return;
            if (property == BindingContextProperty)
                ApplyBindingContext();
            property.Changed?.Invoke(this, old, value);
            if (toSource && bindings.TryGetValue(property, out var b))
                b.TargetChanged();
            OnPropertyChanged(property.PropertyName);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            RemoveBinding(targetProperty);
            var expression = new BindingExpression(this, targetProperty, binding);
            bindings[targetProperty] = expression;
            expression.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (bindings.TryGetValue(property, out var b))
            {
                b.Detach();
                bindings.Remove(property);
            }
        }

        public void SetDynamicResource(BindableProperty property, string key)
        {
            dynamicResources[property] = key;
            ApplyDynamicResources();
        }

        internal void ApplyDynamicResources()
        {
            foreach (var pair in dynamicResources.ToList())
                if (Element.TryFindResource(this as Element, pair.Value, out var value))
                    SetValue(pair.Key, value);
        }

        void ApplyBindingContext()
        {
            foreach (var b in bindings.Values.ToList())
                b.Apply();
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        internal void RefreshBindings()
        {
            foreach (var b in bindings.Values.ToList())
                b.Apply();
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (!bindable.HasOwnBindingContext)
                bindable.SetBindingContext(value);
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public Binding() { }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    public enum RelativeBindingSourceMode { TemplatedParent, Self, FindAncestorBindingContext }

    public sealed class RelativeBindingSource
    {
        public RelativeBindingSource(RelativeBindingSourceMode mode, Type ancestorType = null)
        {
            Mode = mode; AncestorType = ancestorType;
        }

        public RelativeBindingSourceMode Mode { get; }
        public Type AncestorType { get; }
        public static RelativeBindingSource Self { get; } = new RelativeBindingSource(RelativeBindingSourceMode.Self);
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    // One binding at work: reads the path from its source (following PropertyChanged) and, TwoWay, writes back.
    sealed class BindingExpression
    {
        readonly BindableObject target;
        readonly BindableProperty property;
        readonly Binding binding;
        readonly List<INotifyPropertyChanged> watched = new List<INotifyPropertyChanged>();
        object leaf;
        PropertyInfo leafProperty;
        object[] leafIndex;
        bool applying;

        public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
        {
            this.target = target;
            this.property = property;
            // Any other BindingBase, such as a MultiBinding or TemplateBinding, is read here as a
            // binding to the whole source, and its Mode and StringFormat are dropped;
            // Xamarin.Forms evaluates each by its own rules.
            this.binding = binding as Binding ?? new Binding(".");
        }

        BindingMode Mode => binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;

        object Source
        {
            get
            {
                if (binding.Source is RelativeBindingSource relative)
                {
                    if (relative.Mode == RelativeBindingSourceMode.Self)
                        return target;
                    for (var e = (target as Element)?.Parent; e != null; e = e.Parent)
                    {
                        if (relative.Mode == RelativeBindingSourceMode.FindAncestorBindingContext && relative.AncestorType.IsInstanceOfType(e.BindingContext))
                            return e.BindingContext;
                    }
                    // TemplatedParent always gives no source here, while Xamarin.Forms binds it to
                    // the control the template is applied to. The nearest ancestor of the type
                    // always wins, as there is no AncestorLevel.
                    return null;
                }
                return binding.Source ?? target.BindingContext;
            }
        }

        public void Apply()
        {
            Detach();
            var source = Source;
            if (source == null)
                return;
            var value = Resolve(source, true, out var found);
            if (!found)
                return;
            if (Mode == BindingMode.OneWayToSource)
            {
                TargetChanged();
                return;
            }
            if (binding.Converter != null)
                value = binding.Converter.Convert(value, property.ReturnType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (binding.StringFormat != null)
                value = string.Format(binding.StringFormat, value);
            applying = true;
            try { target.SetValueCore(property, value, false); }
            finally { applying = false; }
        }

        object Resolve(object current, bool watch, out bool found)
        {
            found = true;
            leaf = null;
            leafProperty = null;
            var path = (binding.Path ?? ".").Trim();
            if (path == "." || path == "")
                return current;
            foreach (var raw in Split(path))
            {
                if (current == null)
                {
                    found = false;
                    return null;
                }
                if (watch && current is INotifyPropertyChanged npc)
                {
                    npc.PropertyChanged += SourceChanged;
                    watched.Add(npc);
                }
                var part = raw;
                object[] index = null;
                var bracket = part.IndexOf('[');
                if (bracket >= 0)
                {
                    var key = part.Substring(bracket + 1, part.Length - bracket - 2);
                    part = part.Substring(0, bracket);
                    if (part.Length > 0)
                    {
                        var p0 = current.GetType().GetProperty(part);
                        if (p0 == null) { found = false; return null; }
                        current = p0.GetValue(current);
                        if (current == null) { found = false; return null; }
                    }
                    var indexer = current.GetType().GetProperties().FirstOrDefault(p => p.GetIndexParameters().Length == 1);
                    if (indexer == null) { found = false; return null; }
                    var indexType = indexer.GetIndexParameters()[0].ParameterType;
                    index = new[] { indexType == typeof(string) ? key : System.Convert.ChangeType(key, indexType, CultureInfo.InvariantCulture) };
                    leaf = current; leafProperty = indexer; leafIndex = index;
                    current = indexer.GetValue(current, index);
                    continue;
                }
                var prop = current.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
                if (prop == null)
                {
                    found = false;
                    return null;
                }
                leaf = current; leafProperty = prop; leafIndex = null;
                current = prop.GetValue(current);
            }
            return current;
        }

        static IEnumerable<string> Split(string path) => path.Split('.').Where(p => p.Length > 0);

        void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Mode == BindingMode.OneTime || Mode == BindingMode.OneWayToSource)
                return;
            Apply();
        }

        public void TargetChanged()
        {
            if (applying || (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource))
                return;
            var source = Source;
            if (source == null)
                return;
            Resolve(source, false, out var found);
            if (!found || leafProperty == null || !leafProperty.CanWrite)
                return;
            var value = target.GetValue(property);
            if (binding.Converter != null)
                value = binding.Converter.ConvertBack(value, leafProperty.PropertyType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            leafProperty.SetValue(leaf, Xaml.ValueConverter.Convert(value, leafProperty.PropertyType, leafProperty.Name), leafIndex);
        }

        public void Detach()
        {
            foreach (var npc in watched)
                npc.PropertyChanged -= SourceChanged;
            watched.Clear();
        }
    }
}
