// Stand-in for Xamarin.Forms: pages, navigation, the application, Device and DependencyService on the stand-in phone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using StandIn;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public INavigation Navigation => (INavigation)(Parent as NavigationPage) ?? Application.Current?.Navigation;

        public PlatformElementConfiguration<T, Page> On<T>() => new PlatformElementConfiguration<T, Page>(this);

        /// <summary>
        /// The task is already complete when returned, while in Xamarin.Forms it completes only
        /// once the user dismisses the alert.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel)
        {
            Phone.Show("alert: " + title + " | " + message + " | " + cancel);
            return Task.CompletedTask;
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => Task.FromResult(Phone.Ask("alert: " + title + " | " + message + " | " + accept + " | " + cancel) == accept);

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }

        public void SendAppearing()
        {
            OnAppearing();
            Application.Current?.SendPageAppearing(this);
        }

        public void SendDisappearing() => OnDisappearing();
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage),
            propertyChanged: (b, o, n) => ((ContentPage)b).AddChild((View)n));
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigationPage : Page, INavigation
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        readonly List<Page> stack = new List<Page>();

        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

        public Page CurrentPage => stack.LastOrDefault();
        public IReadOnlyList<Page> NavigationStack => stack;
        public IReadOnlyList<Page> ModalStack => Application.Current.Navigation.ModalStack;

        void PushPage(Page page)
        {
            stack.Add(page);
            AddChild(page);
        }

        public Task PushAsync(Page page)
        {
            CurrentPage?.SendDisappearing();
            PushPage(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            if (stack.Count < 2)
                return Task.FromResult<Page>(null);
            var page = CurrentPage;
            stack.Remove(page);
            page.SendDisappearing();
            page.Parent = null;
            CurrentPage.SendAppearing();
            return Task.FromResult(page);
        }

        public Task PushModalAsync(Page page) => Application.Current.Navigation.PushModalAsync(page);
        public Task<Page> PopModalAsync() => Application.Current.Navigation.PopModalAsync();
    }

    public class TabbedPage : Page
    {
        Page currentPage;

        public TabbedPage()
        {
            var children = new ElementCollection<Page>(this);
            children.CollectionChanged += (s, e) => { if (currentPage == null) CurrentPage = Children.FirstOrDefault(); };
            Children = children;
        }

        public IList<Page> Children { get; }

        public Page CurrentPage
        {
            get => currentPage;
            set
            {
                if (currentPage == value)
                    return;
                currentPage = value;
                CurrentPageChanged?.Invoke(this, EventArgs.Empty);
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        public event EventHandler CurrentPageChanged;
    }

    public class Application : Element
    {
        static Application current;
        Page mainPage;
        internal readonly AppNavigation navigation = new AppNavigation();

        public Application()
        {
            current = this;
        }

        public static Application Current { get => current; set => current = value; }

        public Page MainPage
        {
            get => mainPage;
            set
            {
                var old = mainPage;
                mainPage = value;
                navigation.Modals.Clear();
                if (old != null)
                    old.Parent = null;
                AddChild(value);
                old?.SendDisappearing();
                value?.SendAppearing();
            }
        }

        public INavigation Navigation => navigation;

        // The platform shows each page that appears (Xamarin.Forms.Platform.Android creates its renderers).
        public event EventHandler<Page> PageAppearing;

        internal void SendPageAppearing(Page page) => PageAppearing?.Invoke(this, page);

        // The page the user sees: the top modal page, or the main page (its current page inside navigation and tabs).
        public Page CurrentPage
        {
            get
            {
                var page = navigation.Modals.LastOrDefault() ?? mainPage;
                while (true)
                {
                    if (page is NavigationPage nav && nav.CurrentPage != null)
                        page = nav.CurrentPage;
                    else if (page is TabbedPage tabs && tabs.CurrentPage != null)
                        page = tabs.CurrentPage;
                    else
                        return page;
                }
            }
        }

        // Set by the navigation library: goes back from a page, false when there is nowhere to go back to.
        public static Func<Page, bool> GoBack;

        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnAppLinkRequestReceived(Uri uri) { }

        public void SendStart() => OnStart();
        public void SendOnAppLinkRequestReceived(Uri uri) => OnAppLinkRequestReceived(uri);

        // The device's back button: false when the app has nothing to go back to (the activity then closes).
        public bool SendBackButtonPressed()
        {
            var page = CurrentPage;
            if (page == null)
                return false;
            if (GoBack != null)
                return GoBack(page);
            return navigation.Modals.Count > 0 && navigation.PopModalAsync().Result != null;
        }

        internal sealed class AppNavigation : INavigation
        {
            public readonly List<Page> Modals = new List<Page>();
            public IReadOnlyList<Page> NavigationStack => new[] { current?.MainPage }.Where(p => p != null).ToList();
            public IReadOnlyList<Page> ModalStack => Modals;

            public Task PushModalAsync(Page page)
            {
                current.CurrentPage?.SendDisappearing();
                Modals.Add(page);
                current.AddChild(page);
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync()
            {
                var page = Modals.LastOrDefault();
                if (page == null)
                    return Task.FromResult<Page>(null);
                Modals.Remove(page);
                page.SendDisappearing();
                page.Parent = null;
                current.CurrentPage?.SendAppearing();
                return Task.FromResult(page);
            }
        }
    }

    public static class Device
    {
        public const string iOS = "iOS", Android = "Android";
        public static string RuntimePlatform { get; set; } = Android;

        public static void BeginInvokeOnMainThread(Action action) => Phone.Post(action);

        /// <summary>
        /// This stub returns fixed sizes and ignores targetElementType, while Xamarin.Forms asks
        /// the platform, which can give other values per platform and element type.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Large: return 22;
                default: return 18;
            }
        }

        public static void OpenUri(Uri uri) => Phone.Show("open: " + uri);

        /// <summary>
        /// The flags are dropped in this stub, while Xamarin.Forms keeps them in Device.Flags.
        /// </summary>
        public static void SetFlags(IReadOnlyList<string> flags) { }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Phone.PostTick(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) => Implementor = implementorType;
        public Type Implementor { get; }
    }

    // [assembly: ExportRenderer(typeof(View), typeof(Renderer))]: the platform draws that view with that renderer.
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target) { HandlerType = handler; TargetType = target; }
        public Type HandlerType { get; }
        public Type TargetType { get; }
    }

    public static class DependencyService
    {
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        static readonly List<Type> registered = new List<Type>();

        // What Forms.Init does: the [assembly: Dependency] types of the app's assemblies.
        public static void Initialize(IEnumerable<Assembly> assemblies)
        {
            foreach (var assembly in assemblies)
                foreach (var attribute in assembly.GetCustomAttributes<DependencyAttribute>())
                    if (!registered.Contains(attribute.Implementor))
                        registered.Add(attribute.Implementor);
        }

        public static T Get<T>() where T : class
        {
            if (instances.TryGetValue(typeof(T), out var instance))
                return (T)instance;
            var type = registered.FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
            if (type == null)
                return null;
            instance = Activator.CreateInstance(type);
            instances[typeof(T)] = instance;
            return (T)instance;
        }
    }
}

namespace Xamarin.Forms
{
    // A platform's settings of one element (page.On<iOS>()).
    public sealed class PlatformElementConfiguration<TPlatform, TElement>
    {
        internal PlatformElementConfiguration(TElement element) => Element = element;
        public TElement Element { get; }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class iOS { }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    // iOS safe area: kept on the page, without effect on the stand-in Android phone.
    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.CreateAttached("UseSafeArea", typeof(bool), typeof(Page), false);
        public static void SetUseSafeArea(BindableObject page, bool value) => page.SetValue(UseSafeAreaProperty, value);

        public static PlatformElementConfiguration<iOS, Xamarin.Forms.Page> SetUseSafeArea(this PlatformElementConfiguration<iOS, Xamarin.Forms.Page> config, bool value)
        {
            config.Element.SetValue(UseSafeAreaProperty, value);
            return config;
        }
    }

    // The app names it in a using alias and calls none of its members.
    public static class SearchBar { }
}
