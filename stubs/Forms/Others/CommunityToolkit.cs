// Stand-in for Xamarin.CommunityToolkit (Behaviors, Markup, Effects): EventToCommandBehavior, AnimationBehavior, the Bind extensions and IconTintColorEffect.
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));
        public string EventName { get; set; }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        VisualElement view;

        protected override void OnAttachedTo(VisualElement bindable)
        {
            view = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += (s, e) => BindingContext = view.BindingContext;
            var evento = bindable.GetType().GetRuntimeEvent(EventName);
            var handler = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            // The handler is never removed here, as this stub has no OnDetachingFrom; the toolkit
            // unsubscribes when the behavior is detached.
            evento.AddEventHandler(bindable, handler.CreateDelegate(evento.EventHandlerType, this));
        }

        void OnEvent(object sender, object eventArgs)
        {
            if (Command?.CanExecute(CommandParameter) == true)
                Command.Execute(CommandParameter);
        }
    }

    // Hands its command that plays the animation to the view model (AnimateCommand, OneWayToSource); nothing is drawn.
    public class AnimationBehavior : Behavior<View>
    {
        public static readonly BindableProperty AnimateCommandProperty = BindableProperty.Create(nameof(AnimateCommand), typeof(ICommand), typeof(AnimationBehavior));
        public ICommand AnimateCommand { get => (ICommand)GetValue(AnimateCommandProperty); set => SetValue(AnimateCommandProperty, value); }
        public AnimationBase AnimationType { get; set; }

        /// <summary>
        /// The command does nothing here; in the toolkit it plays AnimationType on the attached
        /// view.
        /// </summary>
        public AnimationBehavior() => AnimateCommand = new Command(() => { });

        protected override void OnAttachedTo(View bindable)
        {
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += (s, e) => BindingContext = bindable.BindingContext;
        }
    }

    public abstract class AnimationBase : BindableObject { }

    public class ShakeAnimation : AnimationBase { }
}

namespace Xamarin.CommunityToolkit.Markup
{
    public static class BindableObjectExtensions
    {
        public static TBindable Bind<TBindable>(this TBindable bindable, BindableProperty targetProperty, string path = ".", BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null) where TBindable : BindableObject
        {
            bindable.SetBinding(targetProperty, new Binding(path, mode, converter, converterParameter, stringFormat, source));
            return bindable;
        }

        public static TBindable Bind<TBindable, TSource, TDest>(this TBindable bindable, BindableProperty targetProperty, string path = ".", BindingMode mode = BindingMode.Default,
            Func<TSource, TDest> convert = null, object converterParameter = null, string stringFormat = null, object source = null)
            where TBindable : BindableObject
            => bindable.Bind(targetProperty, path, mode, new FuncConverter<TSource, TDest>(convert), converterParameter, stringFormat, source);
    }

    public class FuncConverter<TSource, TDest> : IValueConverter
    {
        readonly Func<TSource, TDest> convert;

        public FuncConverter(Func<TSource, TDest> convert) => this.convert = convert;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => convert == null ? value : convert((TSource)Xamarin.Forms.Xaml.ValueConverter.Convert(value, typeof(TSource), null));

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value;
    }
}

namespace Xamarin.CommunityToolkit.Effects
{
    // Tints an icon: the stand-in keeps the colour on the view.
    public static class IconTintColorEffect
    {
        public static readonly BindableProperty TintColorProperty = BindableProperty.CreateAttached("TintColor", typeof(Color), typeof(IconTintColorEffect), Color.Default);

        public static void SetTintColor(BindableObject view, Color value) => view.SetValue(TintColorProperty, value);
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    // The app imports the namespace and uses none of its extensions.
    public static class Extensions { }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    // The app imports the namespace and uses none of its views.
    public static class Views { }
}

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    public static class Options { }
}

namespace Xamarin.CommunityToolkit.ObjectModel
{
    // ProfiloDati imports the namespace and uses none of its types.
    public static class ObjectModel { }
}
