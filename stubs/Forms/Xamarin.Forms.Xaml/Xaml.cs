// Stand-in for Xamarin.Forms.Xaml: reads a class's embedded .xaml at run time and builds its element tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IProvideValueTarget
    {
        /// <summary>
        /// Only TargetObject is declared in this stub, whereas the Xamarin.Forms interface also has
        /// a TargetProperty member.
        /// </summary>
        object TargetObject { get; }
    }

    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    // AllowMultiple: several pieces of one partial page carry it.
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        /// <summary>
        /// The options argument is ignored and never stored in this stub, unlike Xamarin.Forms,
        /// whose attribute keeps it in a XamlCompilationOptions property.
        /// </summary>
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath = "") { }
    }

    public static class Extensions
    {
        static Dictionary<string, string> xamlByClass;

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var xaml = FindXaml(callingType);
            new XamlLoader(view).Load(XDocument.Parse(xaml).Root);
            return view;
        }

        static string FindXaml(Type type)
        {
            lock (typeof(Extensions))
            {
                if (xamlByClass == null)
                    xamlByClass = new Dictionary<string, string>();
                var assembly = type.Assembly;
                foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                {
                    var key = assembly.FullName + "|" + name;
                    if (xamlByClass.ContainsKey(key))
                        continue;
                    using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                        xamlByClass[key] = reader.ReadToEnd();
                }
                var found = xamlByClass.Where(p => p.Key.StartsWith(assembly.FullName + "|"))
                    .FirstOrDefault(p => Regex.IsMatch(p.Value, "x:Class=\"" + Regex.Escape(type.FullName) + "\""));
                return found.Value ?? throw new XamlParseException("No XAML found for " + type.FullName);
            }
        }
    }

    public class XamlParseException : Exception
    {
        /// <summary>
        /// This stub keeps only a message, with no line or column, unlike the Xamarin.Forms
        /// exception, which also carries the IXmlLineInfo of the node that failed.
        /// </summary>
        public XamlParseException(string message) : base(message) { }
    }

    // Walks one XAML tree: elements by namespace, attributes, property elements, content, resources, markup extensions.
    sealed class XamlLoader : IServiceProvider, IProvideValueTarget
    {
        const string X2009 = "http://schemas.microsoft.com/winfx/2009/xaml";
        static readonly Dictionary<string, string[]> Uris = new Dictionary<string, string[]>
        {
            ["http://xamarin.com/schemas/2014/forms"] = new[] { "Xamarin.Forms", "Xamarin.Forms.Shapes" },
            ["http://prismlibrary.com"] = new[] { "Prism.Unity", "Prism.Mvvm", "Prism.Behaviors", "Prism.Navigation.Xaml" },
            ["http://xamarin.com/schemas/2020/toolkit"] = new[] { "Xamarin.CommunityToolkit.Effects", "Xamarin.CommunityToolkit.Behaviors", "Xamarin.CommunityToolkit.UI.Views" },
            [X2009] = new[] { "System", "Xamarin.Forms.Xaml" },
        };
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        readonly object root;
        readonly INameScope nameScope;
        readonly List<object> scopes;
        object targetObject;

        public XamlLoader(object root, INameScope nameScope = null, List<object> scopes = null)
        {
            this.root = root;
            this.nameScope = nameScope ?? new NameScope();
            this.scopes = scopes ?? new List<object>();
        }

        public void Load(XElement element)
        {
            if (root is BindableObject bindable)
                NameScope.SetNameScope(bindable, nameScope);
            Populate(element, root);
        }

        /// <summary>
        /// A request is answered only when this loader itself implements the asked type
        /// (IServiceProvider or IProvideValueTarget); any other request gives null. The
        /// Xamarin.Forms provider also offers services such as IXamlTypeResolver and
        /// IRootObjectProvider.
        /// </summary>
        public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
        public object TargetObject => targetObject;

        object Create(XElement element)
        {
            var type = ResolveType(element.Name, element.Attribute(XName.Get("TypeArguments", X2009))?.Value, element);
            if (typeof(DataTemplate).IsAssignableFrom(type) && !type.IsAbstract && type == typeof(DataTemplate))
            {
                var content = element.Elements().FirstOrDefault();
                var templateScopes = scopes.ToList();
                var template = new DataTemplate(() => BuildTemplate(content, templateScopes));
                RegisterName(element, template);
                return template;
            }
            if (!element.HasElements && (type.IsValueType || type == typeof(string) || type == typeof(object)) && element.Attributes().All(a => a.IsNamespaceDeclaration || a.Name.Namespace == X2009))
                return ValueConverter.Convert(element.Value.Trim(), type, null);
            object instance;
            var targetType = element.Attribute("TargetType")?.Value;
            if (type.GetConstructor(Type.EmptyTypes) == null && targetType != null)
                instance = Activator.CreateInstance(type, ResolveTypeName(targetType, element));
            else if (type.GetConstructor(Type.EmptyTypes) == null && type == typeof(Style))
                throw new XamlParseException("Style without TargetType");
            else
                instance = Activator.CreateInstance(type);
            Populate(element, instance);
            return instance;
        }

        // A template is built when used, with the resources in scope where it was written.
        object BuildTemplate(XElement content, List<object> templateScopes)
        {
            if (content == null)
                return null; // an empty <DataTemplate />: no view for the item
            var loader = new XamlLoader(root, new NameScope(), templateScopes.ToList());
            var view = loader.Create(content);
            if (view is BindableObject bindable)
                NameScope.SetNameScope(bindable, loader.nameScope);
            return view;
        }

        void RegisterName(XElement element, object instance)
        {
            var name = element.Attribute(XName.Get("Name", X2009))?.Value;
            if (name != null)
            {
                nameScope.RegisterName(name, instance);
                if (instance is Element e)
                    e.StyleId = e.StyleId ?? name;
            }
        }

        void Populate(XElement element, object instance)
        {
            scopes.Add(instance);
            RegisterName(element, instance);
            var type = instance.GetType();
            var propertyElements = element.Elements().Where(e => e.Name.LocalName.Contains(".")).ToList();
            foreach (var resources in propertyElements.Where(e => e.Name.LocalName.EndsWith(".Resources")))
                SetPropertyElement(instance, resources);
            foreach (var attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace == X2009 || IsDesigner(attribute.Name.Namespace, element))
                    continue;
                if (instance is Setter setter && attribute.Name.LocalName == "Property")
                {
                    setter.Property = FindProperty(TargetTypeInScope(), attribute.Value, element) ?? throw new XamlParseException("No property " + attribute.Value + " on " + TargetTypeInScope().Name);
                    continue;
                }
                if (instance is Trigger trigger && attribute.Name.LocalName == "Property")
                {
                    trigger.Property = FindProperty(TargetTypeInScope(), attribute.Value, element) ?? throw new XamlParseException("No property " + attribute.Value + " on " + TargetTypeInScope().Name);
                    continue;
                }
                if (instance is Setter valueSetter && attribute.Name.LocalName == "Value")
                {
                    var raw = ParseValue(attribute.Value, instance, element);
                    valueSetter.Value = raw is string s && valueSetter.Property != null ? ValueConverter.Convert(s, valueSetter.Property.ReturnType, valueSetter.Property.PropertyName) : raw;
                    continue;
                }
                if ((instance is Style || instance is TriggerBase) && attribute.Name.LocalName == "TargetType")
                    continue;
                SetAttribute(instance, attribute, element);
            }
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName.EndsWith(".Resources") && propertyElements.Contains(child))
                    continue;
                if (child.Name.LocalName.Contains("."))
                    SetPropertyElement(instance, child);
                else
                    AddContent(instance, Create(child), child);
            }
            scopes.RemoveAt(scopes.Count - 1);
        }

        static bool IsDesigner(XNamespace ns, XElement element)
            => ns == "http://xamarin.com/schemas/2014/forms/design" || ns == "http://schemas.openxmlformats.org/markup-compatibility/2006";

        Type TargetTypeInScope()
        {
            for (var i = scopes.Count - 1; i >= 0; i--)
            {
                if (scopes[i] is Style style)
                    return style.TargetType;
                if (scopes[i] is TriggerBase trigger)
                    return trigger.TargetType;
            }
            throw new XamlParseException("Setter outside a Style");
        }

        void SetAttribute(object instance, XAttribute attribute, XElement element)
        {
            var name = attribute.Name.LocalName;
            if (name.Contains("."))
            {
                var owner = ResolveType(XName.Get(name.Substring(0, name.IndexOf('.')), attribute.Name.NamespaceName == "" ? element.GetDefaultNamespace().NamespaceName : attribute.Name.NamespaceName), null, element);
                var propertyName = name.Substring(name.IndexOf('.') + 1);
                if (owner.IsInstanceOfType(instance))
                {
                    SetMember(instance, propertyName, attribute.Value, element);
                    return;
                }
                var attached = FindField(owner, propertyName) ?? throw new XamlParseException("No attached property " + name);
                Setter.Apply((BindableObject)instance, attached, ParseValue(attribute.Value, instance, element));
                return;
            }
            var evento = instance.GetType().GetEvent(name);
            if (evento != null)
            {
                var handler = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new XamlParseException("No handler " + attribute.Value + " on " + root.GetType().Name);
                evento.AddEventHandler(instance, Delegate.CreateDelegate(evento.EventHandlerType, root, handler));
                return;
            }
            SetMember(instance, name, attribute.Value, element);
        }

        void SetMember(object instance, string name, object text, XElement element)
        {
            var field = FindField(instance.GetType(), name);
            if (field != null && instance is BindableObject bindable)
            {
                Setter.Apply(bindable, field, text is string s ? ParseValue(s, instance, element) : text);
                return;
            }
            var property = instance.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy)
                ?? throw new XamlParseException("No property " + name + " on " + instance.GetType().Name);
            var value = text is string t ? ParseValue(t, instance, element) : text;
            if (!property.CanWrite && property.GetValue(instance) is IList list)
            {
                foreach (var item in value as IEnumerable ?? new[] { value })
                    list.Add(item);
                return;
            }
            property.SetValue(instance, ValueConverter.Convert(value, property.PropertyType, name));
        }

        static BindableProperty FindField(Type type, string name)
            => type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;

        BindableProperty FindProperty(Type type, string name, XElement element)
        {
            if (name.Contains("."))
            {
                var owner = ResolveTypeName(name.Substring(0, name.LastIndexOf('.')), element);
                return FindField(owner, name.Substring(name.LastIndexOf('.') + 1));
            }
            return FindField(type, name);
        }

        void SetPropertyElement(object instance, XElement propertyElement)
        {
            var name = propertyElement.Name.LocalName;
            var owner = ResolveType(XName.Get(name.Substring(0, name.IndexOf('.')), propertyElement.Name.NamespaceName), null, propertyElement);
            var propertyName = name.Substring(name.IndexOf('.') + 1);
            var children = propertyElement.Elements().ToList();
            if (!owner.IsInstanceOfType(instance))
            {
                var attached = FindField(owner, propertyName) ?? throw new XamlParseException("No attached property " + name);
                Setter.Apply((BindableObject)instance, attached, Create(children.Single()));
                return;
            }
            var property = instance.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy)
                ?? throw new XamlParseException("No property " + propertyName + " on " + instance.GetType().Name);
            var current = property.GetValue(instance);
            var single = children.Count == 1 ? children[0] : null;
            if (single != null && (current == null || property.CanWrite))
            {
                var singleType = ResolveType(single.Name, single.Attribute(XName.Get("TypeArguments", X2009))?.Value, single);
                if (property.PropertyType.IsAssignableFrom(singleType) || !(current is IList || current is ResourceDictionary))
                {
                    SetMember(instance, propertyName, Create(single), propertyElement);
                    return;
                }
            }
            targetObject = instance;
            foreach (var child in children)
                AddContent(current, Create(child), child);
        }

        void AddContent(object instance, object value, XElement child)
        {
            if (instance is ResourceDictionary dictionary)
            {
                var key = child.Attribute(XName.Get("Key", X2009))?.Value;
                // As XamlC does for the platform it compiles for, an <OnPlatform> resource is its value (code reads it as a string).
                if (value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(OnPlatform<>))
                    value = ValueConverter.Convert(value, value.GetType().GetGenericArguments()[0], key);
                if (key != null)
                    dictionary.Add(key, value);
                else if (value is Style style)
                    dictionary.Add(style);
                else if (value is ResourceDictionary merged)
                    dictionary.Add(merged);
                else
                    throw new XamlParseException("Resource without x:Key: " + child.Name.LocalName);
                return;
            }
            if (instance is IList list && !(instance is BindableObject))
            {
                list.Add(value);
                return;
            }
            var contentName = instance.GetType().GetCustomAttributes<ContentPropertyAttribute>(true).FirstOrDefault()?.Name
                ?? throw new XamlParseException(instance.GetType().Name + " has no content property for " + child.Name.LocalName);
            var property = instance.GetType().GetProperty(contentName);
            if (property.GetValue(instance) is IList items && !property.PropertyType.IsInstanceOfType(value))
                items.Add(value);
            else
                SetMember(instance, contentName, value, child);
        }

        object ParseValue(string text, object target, XElement element)
        {
            if (!text.StartsWith("{"))
                return text;
            targetObject = target;
            return ParseMarkup(text, element);
        }

        object ParseMarkup(string text, XElement element)
        {
            var body = text.Trim().Substring(1, text.Trim().Length - 2).Trim();
            var space = body.IndexOfAny(new[] { ' ', ',' });
            var typeName = space < 0 ? body : body.Substring(0, space);
            var args = space < 0 ? new List<string>() : SplitArgs(body.Substring(space + 1));
            var positional = args.Where(a => !IsNamed(a)).Select(Unquote).ToList();
            var named = args.Where(IsNamed).ToDictionary(a => a.Substring(0, a.IndexOf('=')).Trim(), a => a.Substring(a.IndexOf('=') + 1).Trim());
            object Arg(string value) => value.StartsWith("{") ? ParseMarkup(value, element) : Unquote(value);
            string First(string key) => positional.FirstOrDefault() ?? (named.TryGetValue(key, out var v) ? Unquote(v) : null);

            switch (typeName)
            {
                case "Binding":
                    var binding = new Binding(First("Path") ?? ".");
                    foreach (var pair in named.Where(p => p.Key != "Path"))
                        typeof(Binding).GetProperty(pair.Key).SetValue(binding, ValueConverter.Convert(Arg(pair.Value), typeof(Binding).GetProperty(pair.Key).PropertyType, pair.Key));
                    return binding;
                case "StaticResource":
                    return FindResource(First("Key"));
                case "DynamicResource":
                    return new DynamicResource(First("Key"));
                case "x:Type":
                    return ResolveTypeName(First("TypeName"), element);
                case "x:Reference":
                    return nameScope.FindByName(First("Name")) ?? throw new XamlParseException("No element named " + First("Name"));
                case "RelativeSource":
                    // This stub reads Self only as a positional argument, and otherwise requires a
                    // named AncestorType, always building a FindAncestorBindingContext source.
                    // Mode and AncestorLevel are not read. Xamarin.Forms' RelativeSourceExtension
                    // honours Mode, including FindAncestor and TemplatedParent, and AncestorLevel.
                    if (positional.FirstOrDefault() == "Self")
                        return RelativeBindingSource.Self;
                    return new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, (Type)Arg(named["AncestorType"]));
            }
            var prefix = typeName.Contains(":") ? typeName.Substring(0, typeName.IndexOf(':')) : "";
            var ns = prefix == "" ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(prefix);
            var local = typeName.Substring(typeName.IndexOf(':') + 1);
            var type = TryResolveType(XName.Get(local + "Extension", ns.NamespaceName)) ?? ResolveType(XName.Get(local, ns.NamespaceName), null, element);
            var saveTarget = targetObject;
            var instance = Activator.CreateInstance(type);
            if (positional.Count > 0)
            {
                var content = type.GetCustomAttributes<ContentPropertyAttribute>(true).FirstOrDefault()?.Name
                    ?? throw new XamlParseException(type.Name + " takes no positional value");
                type.GetProperty(content).SetValue(instance, ValueConverter.Convert(Arg(args.First(a => !IsNamed(a))), type.GetProperty(content).PropertyType, content));
            }
            foreach (var pair in named)
            {
                var property = type.GetProperty(pair.Key) ?? throw new XamlParseException("No property " + pair.Key + " on " + type.Name);
                property.SetValue(instance, ValueConverter.Convert(Arg(pair.Value), property.PropertyType, pair.Key));
            }
            targetObject = saveTarget;
            return instance is IMarkupExtension extension ? extension.ProvideValue(this) : instance;
        }

        static bool IsNamed(string arg)
        {
            var eq = arg.IndexOf('=');
            var brace = arg.IndexOf('{');
            var quote = arg.IndexOf('\'');
            return eq > 0 && (brace < 0 || eq < brace) && (quote < 0 || eq < quote);
        }

        static string Unquote(string value)
        {
            value = value.Trim();
            return value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\'' ? value.Substring(1, value.Length - 2) : value;
        }

        static List<string> SplitArgs(string text)
        {
            var args = new List<string>();
            int depth = 0, start = 0;
            var quoted = false;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '\'' )
                    quoted = !quoted;
                else if (!quoted && c == '{')
                    depth++;
                else if (!quoted && c == '}')
                    depth--;
                else if (!quoted && depth == 0 && c == ',')
                {
                    args.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            if (text.Substring(start).Trim().Length > 0)
                args.Add(text.Substring(start).Trim());
            return args;
        }

        object FindResource(string key)
        {
            for (var i = scopes.Count - 1; i >= 0; i--)
            {
                if (scopes[i] is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var value))
                    return value;
                if (scopes[i] is Element element && element.HasResources && element.Resources.TryGetValue(key, out value))
                    return value;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                return appValue;
            throw new XamlParseException("StaticResource not found for key " + key);
        }

        Type ResolveTypeName(string qualified, XElement element)
        {
            var prefix = qualified.Contains(":") ? qualified.Substring(0, qualified.IndexOf(':')) : "";
            var ns = prefix == "" ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(prefix);
            return ResolveType(XName.Get(qualified.Substring(qualified.IndexOf(':') + 1), ns.NamespaceName), null, element);
        }

        Type ResolveType(XName name, string typeArguments, XElement element)
        {
            var type = TryResolveType(name, typeArguments == null ? 0 : typeArguments.Split(',').Length)
                ?? throw new XamlParseException("Unknown type " + name.LocalName + " in " + name.NamespaceName);
            if (typeArguments != null)
                type = type.MakeGenericType(typeArguments.Split(',').Select(a => ResolveTypeName(a.Trim(), element)).ToArray());
            return type;
        }

        static Type TryResolveType(XName name, int generics = 0)
        {
            var local = name.LocalName + (generics > 0 ? "`" + generics : "");
            if (name.NamespaceName == X2009)
            {
                var system = Type.GetType("System." + local);
                if (system != null)
                    return system;
            }
            string[] namespaces;
            if (!Uris.TryGetValue(name.NamespaceName, out namespaces))
            {
                var clr = name.NamespaceName.Split(';')[0];
                namespaces = new[] { clr.Substring(clr.IndexOf(':') + 1) };
            }
            foreach (var ns in namespaces)
            {
                var full = ns + "." + local;
                lock (typeCache)
                {
                    if (!typeCache.TryGetValue(full, out var found))
                    {
                        found = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).Select(a => a.GetType(full)).FirstOrDefault(t => t != null);
                        if (found != null)
                            typeCache[full] = found;
                    }
                    if (found != null)
                        return found;
                }
            }
            return null;
        }
    }

    // Turns XAML text (and values of other types) into the type a property wants, as the Xamarin.Forms type converters do.
    public static class ValueConverter
    {
        public static object Convert(object value, Type type, string propertyName)
        {
            if (value == null)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (value is string text)
                return FromString(text.Trim(), type, propertyName);
            var implicitOp = FindImplicit(value.GetType(), value.GetType(), type) ?? FindImplicit(type, value.GetType(), type);
            if (implicitOp != null)
                return implicitOp.Invoke(null, new[] { value });
            if (type == typeof(string))
                return value.ToString();
            if (value is IConvertible && (type.IsPrimitive || type == typeof(decimal)))
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            throw new InvalidCastException("Cannot convert " + value.GetType().Name + " to " + type.Name + (propertyName == null ? "" : " for " + propertyName));
        }

        static MethodInfo FindImplicit(Type declaring, Type from, Type to)
            => declaring.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));

        static object FromString(string text, Type type, string propertyName)
        {
            var inv = CultureInfo.InvariantCulture;
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text.Replace("|", ","), true);
            if (type == typeof(bool))
                return bool.Parse(text);
            // This stub always measures a named size as it would for a Label, whatever element
            // holds the property. Xamarin.Forms' FontSizeConverter uses the target element's type
            // when it knows it.
            if ((type == typeof(double) || type == typeof(float)) && Enum.TryParse<NamedSize>(text, out var named) && !double.TryParse(text, NumberStyles.Float, inv, out _))
                return System.Convert.ChangeType(Device.GetNamedSize(named, typeof(Label)), type, inv);
            if (type.IsPrimitive || type == typeof(decimal))
                return System.Convert.ChangeType(text, type, inv);
            // This stub understands only hex strings and exact, case-matching Color field names.
            // Xamarin.Forms' ColorTypeConverter also accepts rgb, rgba, hsl and hsla forms, and
            // names written with a "Color." prefix.
            if (type == typeof(Color))
                return text.StartsWith("#") ? Color.FromHex(text) : (Color)typeof(Color).GetField(text).GetValue(null);
            if (type == typeof(Thickness))
            {
                var n = Numbers(text);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(CornerRadius))
            {
                var n = Numbers(text);
                return n.Length == 1 ? new CornerRadius(n[0]) : new CornerRadius(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(LayoutOptions))
                return typeof(LayoutOptions).GetField(text).GetValue(null);
            if (type == typeof(GridLength))
                return Length(text);
            if (type == typeof(RowDefinitionCollection))
            {
                var rows = new RowDefinitionCollection();
                rows.AddRange(text.Split(',').Select(t => new RowDefinition { Height = Length(t.Trim()) }));
                return rows;
            }
            if (type == typeof(ColumnDefinitionCollection))
            {
                var columns = new ColumnDefinitionCollection();
                columns.AddRange(text.Split(',').Select(t => new ColumnDefinition { Width = Length(t.Trim()) }));
                return columns;
            }
            if (type == typeof(Keyboard))
                return typeof(Keyboard).GetProperty(text).GetValue(null);
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(text, inv);
            if (type == typeof(DateTime))
                return DateTime.Parse(text, inv);
            if (type.IsAssignableFrom(typeof(List<string>)))
                return text.Split(',').Select(s => s.Trim()).ToList();
            var implicitOp = FindImplicit(type, typeof(string), type);
            if (implicitOp != null)
                return implicitOp.Invoke(null, new object[] { text });
            throw new XamlParseException("Cannot convert \"" + text + "\" to " + type.Name + (propertyName == null ? "" : " for " + propertyName));
        }

        static double[] Numbers(string text)
            => text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();

        static GridLength Length(string text)
        {
            if (text.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                return GridLength.Auto;
            if (text.EndsWith("*"))
                return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
        }
    }
}
