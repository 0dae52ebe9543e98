// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init brings up the stand-in phone's main thread and the
// [assembly: Dependency] and [assembly: ExportRenderer] registrations; the activity loads the application; each page
// that appears gets the exported renderers of its elements, which set up the stand-in native views (nothing is drawn).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            StandIn.Phone.Start();
            Device.RuntimePlatform = Device.Android;
            DependencyService.Initialize(AppDomain.CurrentDomain.GetAssemblies());
            Platform.Android.Platform.Initialize(activity, AppDomain.CurrentDomain.GetAssemblies());
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            application.PageAppearing += (s, page) => Platform.Show(page);
            application.SendStart();
        }

        // The device's back button: the app goes back, or the activity closes.
        public override void OnBackPressed()
        {
            if (Application.Current?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }
    }

    /// <summary>
    /// This class is empty in this stub, while the Xamarin.Forms ElementChangedEventArgs carries
    /// OldElement and NewElement, so a renderer here cannot read either from it.
    /// </summary>
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
    }

    public interface IVisualElementRenderer
    {
        void SetElement(VisualElement element);
    }

    // The platform: the renderer exported for each element type, created for the elements of a page that appears.
    public static class Platform
    {
        static readonly Dictionary<Type, Type> renderers = new Dictionary<Type, Type>();
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> created = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static global::Android.Content.Context context;

        internal static void Initialize(global::Android.Content.Context activity, IEnumerable<Assembly> assemblies)
        {
            context = activity;
            foreach (var attribute in assemblies.SelectMany(a => a.GetCustomAttributes<ExportRendererAttribute>()))
                renderers[attribute.HandlerType] = attribute.TargetType;
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element) => created.TryGetValue(element, out var renderer) ? renderer : null;

        internal static void Show(Element element)
        {
            var type = element.GetType();
            while (type != null && !renderers.ContainsKey(type))
                type = type.BaseType;
            if (type != null && element is VisualElement visual && GetRenderer(visual) == null)
            {
                var rendererType = renderers[type];
                var renderer = (IVisualElementRenderer)(rendererType.GetConstructor(new[] { typeof(global::Android.Content.Context) }) != null
                    ? Activator.CreateInstance(rendererType, context) : Activator.CreateInstance(rendererType, true));
                created.Add(visual, renderer);
                renderer.SetElement(visual);
            }
            foreach (var child in element.LogicalChildren.ToList())
                Show(child);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View, IVisualElementRenderer where TView : View where TNativeView : global::Android.Views.View, new()
    {
        protected ViewRenderer() { }
        protected ViewRenderer(global::Android.Content.Context context) { }
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }
        public global::Android.Content.Res.Resources Resources { get; } = new global::Android.Content.Res.Resources();

        public void SetElement(VisualElement element)
        {
            Element = (TView)element;
            // Control is made here with the native view's parameterless constructor on the first
            // SetElement, while in Xamarin.Forms it stays null until the renderer calls
            // SetNativeControl.
            Control = Control ?? new TNativeView();
            OnElementChanged(new ElementChangedEventArgs<TView>());
            Element.PropertyChanged += OnElementPropertyChanged;
        }

        // As Xamarin.Forms.Platform.Android: the element changed (a new one) or one of its properties did.
        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView> { }

    public class SearchBarRenderer : ViewRenderer<SearchBar, global::Android.Widget.SearchView>
    {
        public SearchBarRenderer(global::Android.Content.Context context) : base(context) { }
    }
}
