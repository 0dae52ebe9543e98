// Stand-in for Prism (Prism.Core, Prism.Forms, Prism.Unity.Forms) over the real Unity container:
// the application base, page navigation by registered names and URIs, view model autowiring, commands and BindableBase.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using StandIn;
using Unity;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public interface IActiveAware
    {
        bool IsActive { get; set; }
        event EventHandler IsActiveChanged;
    }

    public abstract class PrismApplicationBase : Application
    {
        protected PrismApplicationBase(IPlatformInitializer platformInitializer = null)
        {
            var container = CreateContainerExtension();
            Container = container;
            container.RegisterInstance<IContainerProvider>(container);
            container.Register<INavigationService, PageNavigationService>();
            container.Register<IPageDialogService, PageDialogService>();
            platformInitializer?.RegisterTypes(container);
            RegisterTypes(container);
            NavigationService = container.Resolve<INavigationService>();
            Application.GoBack = page => PageNavigationService.For(page).GoBack(new NavigationParameters());
            OnInitialized();
        }

        public IContainerProvider Container { get; }
        protected INavigationService NavigationService { get; set; }
        protected abstract IContainerExtension CreateContainerExtension();
        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);
        protected abstract void OnInitialized();
    }
}

namespace Prism.Unity
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer initializer = null) : base(initializer) { }

        protected override IContainerExtension CreateContainerExtension() => new UnityContainerExtension();
    }

    sealed class UnityContainerExtension : IContainerExtension
    {
        readonly IUnityContainer container = new UnityContainer();

        public void RegisterInstance<T>(T instance) => container.RegisterInstance(instance);
        public void Register<TFrom, TTo>() where TTo : TFrom => container.RegisterType<TFrom, TTo>();
        public void Register(Type from, Type to, string name) => container.RegisterType(from, to, name);

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters)
            => container.Resolve(type, parameters.Select(p => (ResolverOverride)new DependencyOverride(p.Type, p.Instance)).ToArray());

        public object Resolve(Type type, string name) => container.Resolve(type, name);
    }
}

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);
        object Resolve(Type type, string name);
    }

    public interface IContainerRegistry
    {
        void RegisterInstance<T>(T instance);
        void Register<TFrom, TTo>() where TTo : TFrom;
        void Register(Type from, Type to, string name);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry { }

    public static class ContainerExtensions
    {
        public static T Resolve<T>(this IContainerProvider container) => (T)container.Resolve(typeof(T));

        // Registers a page under its class name for navigation.
        public static void RegisterForNavigation<TView>(this IContainerRegistry registry) where TView : Page
            => registry.Register(typeof(object), typeof(TView), typeof(TView).Name);
    }
}

namespace Prism.Events
{
    // The app imports the namespace and uses none of its types.
    public interface IEventAggregator { }
}

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(ref storage, value, propertyName))
                return false;
            onChanged?.Invoke();
            return true;
        }
    }

    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator),
            propertyChanged: (b, o, n) => { if ((bool?)n == true) Autowire(b); });

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

        // By convention: Evdevio.Views.X -> Evdevio.ViewModels.XViewModel, built by the container with the page's own services.
        static void Autowire(BindableObject view)
        {
            var type = view.GetType();
            var name = type.FullName.Replace(".Views.", ".ViewModels.").Replace(".UserControls.", ".ViewModels.");
            var viewModelType = type.Assembly.GetType(name + (name.EndsWith("View") ? "Model" : "ViewModel"));
            if (viewModelType == null)
                return;
            var page = view as Page ?? PageNavigationService.PageOf(view as Element);
            var container = ((PrismApplicationBase)Application.Current).Container;
            view.BindingContext = container.Resolve(viewModelType,
                (typeof(INavigationService), PageNavigationService.For(page)), (typeof(IPageDialogService), new PageDialogService()));
        }
    }
}

namespace Prism.Behaviors
{
    // Runs a command when the view raises the named event (as the Community Toolkit's behavior does).
    public class EventToCommandBehavior : Xamarin.CommunityToolkit.Behaviors.EventToCommandBehavior { }
}

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;
        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);
        void ICommand.Execute(object parameter) => Execute(parameter);
        protected abstract bool CanExecute(object parameter);
        protected abstract void Execute(object parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        readonly Action execute;

        public DelegateCommand(Action executeMethod) => execute = executeMethod;

        public void Execute() => execute();
        protected override void Execute(object parameter) => Execute();
        /// <summary>
        /// This is always true: the stub takes no canExecute method and never raises
        /// CanExecuteChanged, unlike Prism's DelegateCommand, which accepts one and raises the
        /// event through RaiseCanExecuteChanged.
        /// </summary>
        protected override bool CanExecute(object parameter) => true;
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        readonly Action<T> execute;

        public DelegateCommand(Action<T> executeMethod) => execute = executeMethod;

        public void Execute(T parameter) => execute(parameter);
        protected override void Execute(object parameter) => execute((T)parameter);
        /// <summary>
        /// This is always true here as well, while Prism's DelegateCommand&lt;T&gt; can also take a
        /// canExecute method.
        /// </summary>
        protected override bool CanExecute(object parameter) => true;
    }
}

namespace Prism.Navigation.Xaml
{
    // {prism:NavigateTo Name=...}: a command that navigates from the page that holds it.
    public class NavigateToExtension : Xamarin.Forms.Xaml.IMarkupExtension, ICommand
    {
        public string Name { get; set; }
        public Page SourcePage { get; set; }
        protected Element target;

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
            => PageNavigationService.For(SourcePage ?? PageNavigationService.PageOf(target)).NavigateAsync(Name);

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            target = (serviceProvider?.GetService(typeof(Xamarin.Forms.Xaml.IProvideValueTarget)) as Xamarin.Forms.Xaml.IProvideValueTarget)?.TargetObject as Element;
            return this;
        }
    }

    // {prism:GoBack}: a command that goes back from the page that holds it.
    public class GoBackExtension : NavigateToExtension, ICommand
    {
        void ICommand.Execute(object parameter)
            => PageNavigationService.For(SourcePage ?? PageNavigationService.PageOf(target)).GoBackAsync();
    }
}

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
    }

    sealed class PageDialogService : IPageDialogService
    {
        public Task DisplayAlertAsync(string title, string message, string cancelButton)
            => Application.Current.MainPage.DisplayAlert(title, message, cancelButton);

    }
}

namespace Prism.Navigation
{
    public interface INavigationResult
    {
        bool Success { get; }
    }

    sealed class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
    }

    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        object this[string key] { get; }
        T GetValue<T>(string key);
    }

    public class NavigationParameters : INavigationParameters
    {
        readonly List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();

        public NavigationParameters() { }

        public NavigationParameters(string query)
        {
            foreach (var pair in (query ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=');
                Add(Uri.UnescapeDataString(parts[0]), parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : null);
            }
        }

        public void Add(string key, object value) => entries.Add(new KeyValuePair<string, object>(key, value));
        public bool ContainsKey(string key) => entries.Any(e => e.Key == key);
        public object this[string key] => entries.FirstOrDefault(e => e.Key == key).Value;

        public T GetValue<T>(string key) => ContainsKey(key) ? (T)Xamarin.Forms.Xaml.ValueConverter.Convert(this[key], typeof(T), key) : default;

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => entries.GetEnumerator();
    }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);
        Task<INavigationResult> GoBackAsync();
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware { }

    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    public interface IInitializeAsync
    {
        Task InitializeAsync(INavigationParameters parameters);
    }

    public interface IDestructible
    {
        void Destroy();
    }

    // Navigation from one page (or, for the application's own service, from the page on top).
    sealed class PageNavigationService : INavigationService
    {
        static readonly ConditionalWeakTable<Page, PageNavigationService> services = new ConditionalWeakTable<Page, PageNavigationService>();
        readonly IContainerProvider container;
        Page page;

        public PageNavigationService(IContainerProvider container) => this.container = container;

        public static PageNavigationService For(Page page)
        {
            if (page == null)
                return new PageNavigationService(((PrismApplicationBase)Application.Current).Container);
            return services.GetValue(page, p => new PageNavigationService(((PrismApplicationBase)Application.Current).Container) { page = p });
        }

        public static Page PageOf(Element element)
        {
            while (element != null && !(element is Page))
                element = element.Parent;
            return (Page)element;
        }

        Page Current => page ?? Application.Current.CurrentPage;

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null);

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
        {
            Phone.BeginWork();
            try
            {
                var segments = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                var absolute = name.StartsWith("/");
                var from = absolute ? null : Current;
                foreach (var segment in segments)
                {
                    var query = segment.Contains("?") ? segment.Substring(segment.IndexOf('?') + 1) : "";
                    var pageName = segment.Contains("?") ? segment.Substring(0, segment.IndexOf('?')) : segment;
                    var segmentParameters = new NavigationParameters(query);
                    foreach (var pair in parameters ?? new NavigationParameters())
                        segmentParameters.Add(pair.Key, pair.Value);
                    var next = container.Resolve(typeof(object), pageName) as Page ?? throw new InvalidOperationException("No page registered for navigation as " + pageName);
                    if (ViewModelLocator.GetAutowireViewModel(next) == null)
                        ViewModelLocator.SetAutowireViewModel(next, true);
                    if (next is TabbedPage tabs && segmentParameters.ContainsKey("selectedTab"))
                        tabs.CurrentPage = tabs.Children.FirstOrDefault(c => c.GetType().Name == (string)segmentParameters["selectedTab"]) ?? tabs.CurrentPage;
                    foreach (var target in Targets(next))
                        (target as IInitialize)?.Initialize(segmentParameters);
                    foreach (var target in Targets(next))
                        if (target is IInitializeAsync initialize)
                            await initialize.InitializeAsync(segmentParameters);
                    var previous = from ?? Application.Current.CurrentPage;
                    if (from == null)
                    {
                        var removed = Application.Current.Navigation.ModalStack.Reverse().Concat(new[] { Application.Current.MainPage }).Where(p => p != null).ToList();
                        Application.Current.MainPage = next;
                        foreach (var old in removed)
                            Destroy(old, segmentParameters);
                    }
                    else
                    {
                        foreach (var target in Targets(from))
                            (target as INavigatedAware)?.OnNavigatedFrom(segmentParameters);
                        // A page named after a NavigationPage in the same path is pushed modally
                        // here, because only a from page whose parent is a NavigationPage gets
                        // PushAsync, while Prism makes it that NavigationPage's root.
                        await (from.Parent is NavigationPage navigation ? navigation.PushAsync(next) : Application.Current.Navigation.PushModalAsync(next));
                    }
                    foreach (var target in Targets(next))
                        (target as INavigatedAware)?.OnNavigatedTo(segmentParameters);
                    if (next is TabbedPage tabbed)
                        ActiveAware(tabbed);
                    from = next;
                }
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("navigation to " + name + " failed: " + ex);
                // The result only has Success false; Prism's navigation result also carries the
                // Exception, which this stub writes to standard error instead.
                return new NavigationResult();
            }
            finally
            {
                Phone.EndWork();
            }
        }

        // As Prism's TabbedPageActiveAwareBehavior: the selected tab, page and view model, is active; the others are not.
        static void ActiveAware(TabbedPage tabs)
        {
            void Update()
            {
                foreach (var child in tabs.Children)
                    foreach (var target in new[] { child, child.BindingContext }.OfType<IActiveAware>())
                        target.IsActive = child == tabs.CurrentPage;
            }
            tabs.CurrentPageChanged += (s, e) => Update();
            Update();
        }

        static IEnumerable<object> Targets(Page page)
        {
            var list = new List<object> { page };
            if (page.BindingContext != null)
                list.Add(page.BindingContext);
            if (page is TabbedPage tabs)
                foreach (var child in tabs.Children)
                    list.AddRange(Targets(child));
            return list;
        }

        static void Destroy(Page page, INavigationParameters parameters)
        {
            foreach (var target in Targets(page))
            {
                (target as INavigatedAware)?.OnNavigatedFrom(parameters);
                (target as IDestructible)?.Destroy();
            }
        }

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null);

        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
            => Task.FromResult<INavigationResult>(new NavigationResult { Success = GoBack(parameters ?? new NavigationParameters()) });

        public bool GoBack(INavigationParameters parameters)
        {
            var current = Current;
            var modals = Application.Current.Navigation.ModalStack;
            if (current.Parent is NavigationPage navigation && navigation.NavigationStack.Count > 1)
                navigation.PopAsync();
            else if (modals.Count > 0 && (modals.Last() == current || modals.Last() == current.Parent))
                Application.Current.Navigation.PopModalAsync();
            else
                return false;
            Destroy(current, parameters);
            foreach (var target in Targets(Application.Current.CurrentPage))
                (target as INavigatedAware)?.OnNavigatedTo(parameters);
            return true;
        }
    }
}
