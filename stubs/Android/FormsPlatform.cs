// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init brings up the stand-in phone's main thread and the
// [assembly: Dependency] registrations; the activity loads the application; renderers exist but draw nothing.
using System;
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
            application.SendStart();
        }

        // The device's back button: the app goes back, or the activity closes.
        public override void OnBackPressed()
        {
            if (Application.Current?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer() { }
        protected ViewRenderer(global::Android.Content.Context context) { }
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }
        public global::Android.Content.Res.Resources Resources { get; } = new global::Android.Content.Res.Resources();
        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) => Element = e.NewElement;
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView> { }

    public class SearchBarRenderer : ViewRenderer<SearchBar, global::Android.Widget.SearchView>
    {
        public SearchBarRenderer(global::Android.Content.Context context) : base(context) { }
    }
}
