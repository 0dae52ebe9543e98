// Stand-in for Xamarin.Forms: data templates, item views, OnPlatform and the theme binding.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
    public interface IDataTemplate
    {
        Func<object> LoadTemplate { get; set; }
    }

    public class DataTemplate : IDataTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Func<object> loadTemplate) => LoadTemplate = loadTemplate;

        public Func<object> LoadTemplate { get; set; }

        /// <summary>
        /// A null LoadTemplate fails here with NullReferenceException; Xamarin throws
        /// InvalidOperationException, and also refuses CreateContent on a DataTemplateSelector.
        /// </summary>
        public object CreateContent() => LoadTemplate();
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var template = OnSelectTemplate(item, container);
            // A selector returned by OnSelectTemplate is asked in turn until a plain template
            // comes back; Xamarin instead throws NotSupportedException when OnSelectTemplate
            // returns another DataTemplateSelector.
            return template is DataTemplateSelector selector ? selector.SelectTemplate(item, container) : template;
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public class ViewCell : Element
    {
        public View View { get; set; }
    }

    // Builds one view per item from the template, as the list shows them (the items the user sees).
    static class ItemViews
    {
        public static List<View> Build(Element owner, IEnumerable items, DataTemplate template)
        {
            var views = new List<View>();
            if (items == null || template == null)
                return views;
            foreach (var item in items)
            {
                var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, owner) : template;
                var content = chosen?.CreateContent();
                var view = content as View ?? (content as ViewCell)?.View;
                if (view == null)
                    continue;
                view.BindingContext = item;
                owner.AddChild(view);
                views.Add(view);
            }
            return views;
        }
    }

    public abstract class ItemsView : View
    {
        // Nothing is laid out here, so there is nothing to scroll.
        public void ScrollTo(object item) { }

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView),
            propertyChanged: (b, o, n) => ((ItemsView)b).ItemsChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView),
            propertyChanged: (b, o, n) => ((ItemsView)b).Rebuild());
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(nameof(EmptyView), typeof(object), typeof(ItemsView));
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        /// <summary>
        /// Xamarin's ItemsView has no ItemViews; here it holds the views Build made, and every
        /// ItemsSource, ItemTemplate or collection change drops them all and builds them again.
        /// </summary>
        public IReadOnlyList<View> ItemViews { get; private set; } = new List<View>();

        void ItemsChanged(INotifyCollectionChanged old, INotifyCollectionChanged now)
        {
            if (old != null)
                old.CollectionChanged -= OnCollectionChanged;
            if (now != null)
                now.CollectionChanged += OnCollectionChanged;
            Rebuild();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        void Rebuild()
        {
            foreach (var view in ItemViews)
                view.Parent = null;
            ItemViews = Forms.ItemViews.Build(this, ItemsSource, ItemTemplate);
        }
    }

    public class CollectionView : ItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(CollectionView));
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public IItemsLayout ItemsLayout { get; set; }
        public object Footer { get; set; }
    }

    public class CarouselView : ItemsView
    {
        public IItemsLayout ItemsLayout { get; set; }
        public string IndicatorView { get; set; }
    }

    public class IndicatorView : View
    {
        public int Count { get; set; }
        public bool HideSingle { get; set; }
        public Color IndicatorColor { get; set; }
        public Color SelectedIndicatorColor { get; set; }
        public double IndicatorSize { get; set; }
        public IndicatorShape IndicatorsShape { get; set; }
    }

    public interface IItemsLayout { }

    public class ItemsLayout : IItemsLayout
    {
        public ItemsLayout(ItemsLayoutOrientation orientation) => Orientation = orientation;
        // Settable: XAML gives it as an attribute (<LinearItemsLayout Orientation="Horizontal">).
        public ItemsLayoutOrientation Orientation { get; set; }
        public SnapPointsType SnapPointsType { get; set; }
        public SnapPointsAlignment SnapPointsAlignment { get; set; }
    }

    public class LinearItemsLayout : ItemsLayout
    {
        public LinearItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public LinearItemsLayout() : base(ItemsLayoutOrientation.Vertical) { }
        public static readonly IItemsLayout Horizontal = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
        public double ItemSpacing { get; set; }
    }

    public class GridItemsLayout : ItemsLayout
    {
        public GridItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public GridItemsLayout() : base(ItemsLayoutOrientation.Vertical) { }
        public double VerticalItemSpacing { get; set; }
    }

    public static class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(BindableLayout),
            propertyChanged: (b, o, n) => Rebuild(b, o as INotifyCollectionChanged, n as INotifyCollectionChanged));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(BindableLayout),
            propertyChanged: (b, o, n) => Rebuild(b, null, null));

        public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);

        static void Rebuild(BindableObject bindable, INotifyCollectionChanged old, INotifyCollectionChanged now)
        {
            var layout = (Layout<View>)bindable;
            if (old != null)
                old.CollectionChanged -= (s, e) => Rebuild(bindable, null, null);
            if (now != null)
                now.CollectionChanged += (s, e) => Rebuild(bindable, null, null);
            // Any change clears every child and builds them all again, where Xamarin's
            // BindableLayout adds, removes or moves only the affected children.
            layout.Children.Clear();
            foreach (var view in ItemViews.Build(layout, (IEnumerable)layout.GetValue(ItemsSourceProperty), (DataTemplate)layout.GetValue(ItemTemplateProperty)))
                layout.Children.Add(view);
        }
    }

    public class On
    {
        public IList<string> Platform { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty("Platforms")]
    public class OnPlatform<T>
    {
        public IList<On> Platforms { get; } = new List<On>();

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            var on = onPlatform.Platforms.FirstOrDefault(o => o.Platform.Contains(Device.RuntimePlatform));
            // No matching platform gives default(T) here; Xamarin's OnPlatform<T> has a Default
            // property and returns that instead.
            return on != null ? (T)Xaml.ValueConverter.Convert(on.Value, typeof(T), null) : default(T);
        }
    }

    public class OnIdiom<T>
    {
        public T Phone { get; set; }
        /// <summary>
        /// Always the Phone value; Xamarin picks by Device.Idiom.
        /// </summary>
        public static implicit operator T(OnIdiom<T> onIdiom) => onIdiom.Phone;
    }

    // {AppThemeBinding}: the stand-in phone uses the light theme.
    public class AppThemeBindingExtension : Xaml.IMarkupExtension
    {
        public object Light { get; set; }
        public object Dark { get; set; }
        /// <summary>
        /// Returns the Light value itself, not a binding, so Dark is never used and nothing follows
        /// a theme change.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider) => Light;
    }

    // {OnPlatform Android=..., iOS=...} as a markup extension.
    public class OnPlatformExtension : Xaml.IMarkupExtension
    {
        public object Android { get; set; }
        public object iOS { get; set; }
        /// <summary>
        /// Always the Android value, null if unset, with no conversion; Xamarin picks by
        /// Device.RuntimePlatform and falls back to Default.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider) => Android;
    }
}

namespace Xamarin.Forms
{
    public class ContentPresenter : ContentView { }

    // {TemplateBinding}: a binding to the templated parent's property.
    public sealed class TemplateBindingExtension : Xaml.IMarkupExtension<BindingBase>
    {
        public string Path { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
            => new Binding(Path, source: new RelativeBindingSource(RelativeBindingSourceMode.TemplatedParent));

        object Xaml.IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}

namespace Xamarin.Forms
{
    public enum ConstraintType { RelativeToParent }

    public sealed class Constraint
    {
        internal Constraint() { }
    }

    public static class RelativeLayout
    {
        public static readonly BindableProperty HeightConstraintProperty = BindableProperty.CreateAttached("HeightConstraint", typeof(Constraint), typeof(RelativeLayout));
    }

    // {ConstraintExpression}: a size relative to the parent (nothing is laid out here).
    public sealed class ConstraintExpression : Xaml.IMarkupExtension<Constraint>
    {
        public ConstraintType Type { get; set; }
        public string Property { get; set; }
        public double Factor { get; set; }
        /// <summary>
        /// Type, Property and Factor are not read, so the Constraint holds no size; Xamarin builds
        /// one computed from the parent.
        /// </summary>
        public Constraint ProvideValue(IServiceProvider serviceProvider) => new Constraint();
        object Xaml.IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
