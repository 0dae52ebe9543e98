/*
 * Implements a slide-in drawer whose open state, starting offset and content are bindable
 * properties. Setting IsSlideOpen to true shows the view and animates it to zero vertical
 * translation, and setting it to false animates it down by the main page's height and then hides
 * it. A tap on CloseStack closes the drawer through the same property and clears a flag on the
 * MainPageViewModel binding context.
 */
using Evdevio.ViewModels;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using System;
using Xamarin.Forms;

namespace Evdevio.UserControls
{
    public partial class DrawerUC : ContentView
    {
        /// <summary>
        /// Each read builds a new command; the constructor reads it once, for the tap recognizer.
        /// </summary>
        public DelegateCommand CloseTappedCommand => new DelegateCommand(OnCloseMenu);

        public DrawerUC()
        {
            InitializeComponent();
            var tc = new TapGestureRecognizer();
            tc.Command = CloseTappedCommand;
            CloseStack.GestureRecognizers.Add(tc);

        }

        public bool IsSlideOpen
        {
            get { return (bool)GetValue(IsSlideOpenProperty); }
            set { SetValue(IsSlideOpenProperty, value); }
        }

        public StackLayout ItemTemplate
        {
            get { return (StackLayout)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public double DefaultHeight
        {
            get { return (double)GetValue(DefaultHeightProperty); }
            set { SetValue(DefaultHeightProperty, value); }
        }

        /// <summary>
        /// Every change runs SlideOpenClose, so closing from code or by a tap takes the same
        /// animation path.
        /// </summary>
        public static readonly BindableProperty IsSlideOpenProperty = BindableProperty.Create(nameof(IsSlideOpen), typeof(bool), typeof(DrawerUC), false, BindingMode.TwoWay, propertyChanged: SlideOpenClose);

        public static readonly BindableProperty DefaultHeightProperty = BindableProperty.Create(nameof(DefaultHeight), typeof(double), typeof(DrawerUC), 0.0, BindingMode.TwoWay, propertyChanged: DefaultHeightChanged);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(StackLayout), typeof(DrawerUC), null, BindingMode.TwoWay, propertyChanged: StackLayoutAdded);

        /// <summary>
        /// Because this is async void, the property setter returns before the 250 ms animation
        /// ends.
        /// </summary>
        private static async void SlideOpenClose(BindableObject bindable, object oldValue, object newValue)
        {
            if ((bool)(newValue))
            {
                (bindable as DrawerUC).IsVisible = true;
                await (bindable as DrawerUC).TranslateTo(0, 0, 250, Easing.SinInOut);
                newValue = false;
            }
            else
            {
                // The view stays visible while it moves and is hidden only after the animation
                // finishes.
                await (bindable as DrawerUC).TranslateTo(0, Prism.PrismApplicationBase.Current.MainPage.Height, 250, Easing.SinInOut);
                (bindable as DrawerUC).IsVisible = false;
                newValue = true;
            }
        }

        private static void StackLayoutAdded(BindableObject bindable, object oldValue, object newValue)
        {
            // A null or non-StackLayout value is ignored and nothing is added.
            if ((newValue as StackLayout) != null)
            {
                (bindable as DrawerUC).ParentStackLayout.Children.Add(newValue as StackLayout);
    
            }
        }

        /// <summary>
        /// Starts the drawer hidden and offset downward; with a value of 400 it sits 400 units
        /// below its layout position until opening translates it back to 0.
        /// </summary>
        private static void DefaultHeightChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as DrawerUC).IsVisible = false;
            (bindable as DrawerUC).TranslationY = (double)newValue;
        }

        private void OnCloseMenu()
        {
            // The BindingContext must be a MainPageViewModel, or the next line throws a
            // NullReferenceException.
            IsSlideOpen = false;
            (BindingContext as MainPageViewModel).OpacityMainPageForDrawerIsActive = false;
        }          
    }
}
