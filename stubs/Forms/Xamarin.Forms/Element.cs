// Stand-in for Xamarin.Forms: the element tree, resources and the base of every view (no layout, no drawing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms.Internals;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Android")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Evdevio.Tests")]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) => Name = name;
        public string Name { get; }
    }

    // What holds resources (XamlC's template loaders look their keys up through it).
    public interface IResourcesProvider
    {
        bool IsResourcesCreated { get; }
        ResourceDictionary Resources { get; }
    }

    public abstract class Element : BindableObject, IResourcesProvider
    {
        public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element));
        Element parent;
        internal readonly List<Element> LogicalChildren = new List<Element>();
        internal INameScope NameScope;
        ResourceDictionary resources;

        /// <summary>
        /// Setting this again just replaces the value in this stub, while Xamarin.Forms throws an
        /// InvalidOperationException once an AutomationId has already been set.
        /// </summary>
        public string AutomationId { get => (string)GetValue(AutomationIdProperty); set => SetValue(AutomationIdProperty, value); }
        public string StyleId { get; set; }

        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value)
                    return;
                parent?.LogicalChildren.Remove(this);
                parent = value;
                if (parent != null)
                {
                    parent.LogicalChildren.Add(this);
                    SetInheritedBindingContext(this, parent.BindingContext);
                    RefreshBindings();
                    ApplyDynamicResources();
                }
            }
        }

        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary());
            set => resources = value;
        }

        internal bool HasResources => resources != null;

        bool IResourcesProvider.IsResourcesCreated => HasResources;

        protected override void OnBindingContextChanged()
        {
            foreach (var child in LogicalChildren.ToList())
                SetInheritedBindingContext(child, BindingContext);
            base.OnBindingContextChanged();
        }

        public object FindByName(string name)
        {
            for (var e = this; e != null; e = e.Parent)
                if (e.NameScope != null)
                    return e.NameScope.FindByName(name);
            return null;
        }

        internal static bool TryFindResource(Element element, string key, out object value)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e.HasResources && e.Resources.TryGetValue(key, out value))
                    return true;
            value = null;
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out value);
        }

        internal void AddChild(Element child)
        {
            if (child != null)
                child.Parent = this;
        }
    }

    public static class ElementExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }

    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> own = new Dictionary<string, object>();

        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

        public object this[string key]
        {
            get => TryGetValue(key, out var v) ? v : throw new KeyNotFoundException("Resource not found: " + key);
            set => own[key] = value;
        }

        /// <summary>
        /// A key that is already present is overwritten here, while Xamarin.Forms throws an
        /// ArgumentException for a duplicate key.
        /// </summary>
        public void Add(string key, object value) => own[key] = value;

        public void Add(Style style) => own[style.TargetType.FullName] = style;

        public void Add(ResourceDictionary merged) => MergedDictionaries.Add(merged);

        public bool TryGetValue(string key, out object value)
        {
            if (own.TryGetValue(key, out value))
                return true;
            foreach (var m in MergedDictionaries.Reverse())
                if (m.TryGetValue(key, out value))
                    return true;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => own.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => own.GetEnumerator();
    }

    // A list of child elements whose items get the owner as their parent.
    public class ElementCollection<T> : ObservableCollection<T> where T : Element
    {
        readonly Element owner;

        public ElementCollection(Element owner) => this.owner = owner;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            owner.AddChild(item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }
    }

    [ContentProperty("Setters")]
    public class Style
    {
        public Style(Type targetType) => TargetType = targetType;

        public Type TargetType { get; }
        public Style BasedOn { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();

        internal void Apply(BindableObject target)
        {
            BasedOn?.Apply(target);
            foreach (var setter in Setters)
                setter.Apply(target);
            foreach (var trigger in Triggers)
                trigger.Attach(target);
        }
    }

    [ContentProperty("Value")]
    public class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        internal void Apply(BindableObject target) => Apply(target, Property, Value);

        // A value, a binding or a dynamic resource, as XAML and styles give them.
        internal static void Apply(BindableObject target, BindableProperty property, object value)
        {
            if (value is BindingBase binding)
                target.SetBinding(property, binding);
            else if (value is DynamicResource dynamic)
                target.SetDynamicResource(property, dynamic.Key);
            else
                target.SetValue(property, value);
        }
    }

    sealed class DynamicResource
    {
        public DynamicResource(string key) => Key = key;
        public string Key { get; }
    }

    [ContentProperty("Setters")]
    public abstract class TriggerBase : BindableObject
    {
        protected TriggerBase(Type targetType) => TargetType = targetType;
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        internal virtual void Attach(BindableObject target) { }
    }

    // Holds its property, value and setters: it changes only how views look, and nothing is drawn here.
    public sealed class Trigger : TriggerBase
    {
        /// <summary>
        /// Attach stays empty in this stub, so the setters are never applied; in Xamarin.Forms they
        /// are applied while Property equals Value and undone when it no longer does.
        /// </summary>
        public Trigger(Type targetType) : base(targetType) { }
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    // Applies its setters while the binding's value equals Value, and puts the old values back when it no longer does.
    public sealed class DataTrigger : TriggerBase
    {
        public DataTrigger(Type targetType) : base(targetType) { }
        public BindingBase Binding { get; set; }
        public object Value { get; set; }

        internal override void Attach(BindableObject target)
        {
            var saved = new Dictionary<BindableProperty, object>();
            var watched = BindableProperty.CreateAttached("Binding", typeof(object), typeof(DataTrigger), propertyChanged: (b, o, n) =>
            {
                if (n != null && saved.Count == 0 && Equals(Xaml.ValueConverter.Convert(Value, n.GetType(), null), n))
                    foreach (var setter in Setters)
                    {
                        saved[setter.Property] = b.GetValue(setter.Property);
                        setter.Apply(b);
                    }
                else if (n == null || !Equals(Xaml.ValueConverter.Convert(Value, n.GetType(), null), n))
                {
                    foreach (var pair in saved)
                        b.SetValue(pair.Key, pair.Value);
                    saved.Clear();
                }
            });
            target.SetBinding(watched, Binding);
        }
    }

    // Runs its actions when the element raises the event.
    [ContentProperty("Actions")]
    public sealed class EventTrigger : TriggerBase
    {
        public EventTrigger() : base(typeof(BindableObject)) { }
        public string Event { get; set; }
        public IList<TriggerAction> Actions { get; } = new List<TriggerAction>();

        internal override void Attach(BindableObject target)
        {
            var evento = target.GetType().GetEvent(Event) ?? throw new InvalidOperationException("No event " + Event + " on " + target.GetType().Name);
            var handler = GetType().GetMethod(nameof(Raise), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            evento.AddEventHandler(target, Delegate.CreateDelegate(evento.EventHandlerType, this, handler));
        }

        void Raise(object sender, EventArgs e)
        {
            foreach (var action in Actions)
                action.Invoke(sender);
        }
    }

    public abstract class TriggerAction
    {
        internal abstract void Invoke(object sender);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : BindableObject
    {
        internal override void Invoke(object sender) => Invoke((T)sender);
        protected abstract void Invoke(T sender);
    }

    public abstract class Behavior : BindableObject
    {
        internal abstract void AttachTo(BindableObject bindable);
        internal abstract void DetachFrom(BindableObject bindable);
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        internal override void AttachTo(BindableObject bindable) => OnAttachedTo((T)bindable);
        internal override void DetachFrom(BindableObject bindable) => OnDetachingFrom((T)bindable);
        protected virtual void OnAttachedTo(T bindable) { }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    // The behaviors of one element: attached when added.
    public sealed class BehaviorCollection : ObservableCollection<Behavior>
    {
        readonly BindableObject owner;

        internal BehaviorCollection(BindableObject owner) => this.owner = owner;

        /// <summary>
        /// Removing a behavior does nothing more in this stub, because only insertion is
        /// overridden, while Xamarin.Forms calls OnDetachingFrom when a behavior is removed.
        /// </summary>
        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.AttachTo(owner);
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
    }

    public class NameScope : INameScope
    {
        readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public object FindByName(string name) => names.TryGetValue(name, out var o) ? o : null;

        /// <summary>
        /// A name that is already registered is overwritten here, while Xamarin.Forms throws an
        /// ArgumentException for it.
        /// </summary>
        public void RegisterName(string name, object scopedElement) => names[name] = scopedElement;

        public static void SetNameScope(BindableObject bindable, INameScope value)
        {
            if (bindable is Element e)
                e.NameScope = value;
        }
    }
}
