/*
 * Makes any View act as a button. Attaching adds a tap recognizer, and each tap plays a short
 * shrink-and-restore animation before running the bound Command with CommandParameter. The
 * behavior copies the view's BindingContext and follows its changes, so Command and
 * CommandParameter bind against the same source as the view.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Evdevio.Behaviors
{
    public enum AnimationType
    {
        Scale
    }

    public class ViewTappedButtonBehavior : Behavior<View>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ViewTappedButtonBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ViewTappedButtonBehavior));
        public static readonly BindableProperty AnimationTypeProperty = BindableProperty.Create(nameof(AnimationType), typeof(AnimationType), typeof(ViewTappedButtonBehavior), AnimationType.Scale);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public AnimationType AnimationType
        {
            get => (AnimationType)GetValue(AnimationTypeProperty);
            set => SetValue(AnimationTypeProperty, value);
        }

        View _view;
        TapGestureRecognizer _tap;

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            _view = bindable;
            // Behaviors do not inherit the BindingContext of the view they are attached to, so
            // without this copy the Command bindings would have no source.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;
            _tap = new TapGestureRecognizer { Command = new Command(OnTapped) };
            bindable.GestureRecognizers.Add(_tap);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            // This removes the one recognizer created in OnAttachedTo. Because _view and _tap hold
            // a single view, an instance serves one view at a time.
            bindable.GestureRecognizers.Remove(_tap);
            base.OnDetachingFrom(bindable);
        }

        void OnViewBindingContextChanged(object sender, System.EventArgs e) => BindingContext = _view.BindingContext;

        async void OnTapped()
        {
            if (AnimationType == AnimationType.Scale)
            {
                // The command runs only after both 100 ms steps finish, about 200 ms after the
                // tap, and CanExecute is checked at that moment rather than at tap time.
                await _view.ScaleTo(0.95, 100);
                await _view.ScaleTo(1, 100);
            }
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
