/*
 * Code-behind for a Grid-based bar with four numbered command slots, each an image element paired
 * with a stack layout element from the XAML. The constructor enables all eight elements. Each tap
 * handler disables both elements of its own slot, whichever of the two was tapped. Nothing in this
 * class re-enables a slot, so the pair stays disabled afterwards.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabbedNavigationBar : Grid
    {



        public TabbedNavigationBar()
        {
            // Must run first, because it creates the named XAML elements that the assignments
            // below set.
            InitializeComponent();

            // Both groups below cover slots 1 to 4, so every image and stack layout pair starts in
            // the same enabled state.
            ImageCommand1IsEnabled.IsEnabled = true;
            ImageCommand2IsEnabled.IsEnabled = true;
            ImageCommand3IsEnabled.IsEnabled = true;
            ImageCommand4IsEnabled.IsEnabled = true;

            StackLayoutCommand1IsEnabled.IsEnabled = true;
            StackLayoutCommand2IsEnabled.IsEnabled = true;
            StackLayoutCommand3IsEnabled.IsEnabled = true;
            StackLayoutCommand4IsEnabled.IsEnabled = true;

        }


        //Command1
        void ImageCommand1IsEnabled_Tapped(System.Object sender, System.EventArgs e)
        {
            // Disabling the partner stack layout as well keeps the pair in step, while slots 2 to
            // 4 are untouched.
            ImageCommand1IsEnabled.IsEnabled = false;
            StackLayoutCommand1IsEnabled.IsEnabled = false;
        }

        //Command2
        void ImageCommand2IsEnabled_Tapped(System.Object sender, System.EventArgs e)
        {
            ImageCommand2IsEnabled.IsEnabled = false;
            StackLayoutCommand2IsEnabled.IsEnabled = false;
        }

        //Command3
        void ImageCommand3IsEnabled_Tapped(System.Object sender, System.EventArgs e)
        {
            ImageCommand3IsEnabled.IsEnabled = false;
            StackLayoutCommand3IsEnabled.IsEnabled = false;
        }

        //Command4
        void ImageCommand4IsEnabled_Tapped(System.Object sender, System.EventArgs e)
        {
            ImageCommand4IsEnabled.IsEnabled = false;
            StackLayoutCommand4IsEnabled.IsEnabled = false;
        }

        //StackLayout-Command1
        void StackLayoutCommand1IsEnabled_Tapped(System.Object sender, System.EventArgs e)
        {
            // Mirrors the image handler for the same slot, and the order of the two assignments
            // does not change the result.
            StackLayoutCommand1IsEnabled.IsEnabled = false;
            ImageCommand1IsEnabled.IsEnabled = false;
        }

        //StackLayout-Command2
        void StackLayoutCommand2IsEnabled_Tapped(System.Object sender, System.EventArgs e)
        {
            StackLayoutCommand2IsEnabled.IsEnabled = false;
            ImageCommand2IsEnabled.IsEnabled = false;
        }

        //StackLayout-Command3
        void StackLayoutCommand3IsEnabled_Tapped(System.Object sender, System.EventArgs e)
        {
            StackLayoutCommand3IsEnabled.IsEnabled = false;
            ImageCommand3IsEnabled.IsEnabled = false;
        }

        //StackLayout-Command4
        void StackLayoutCommand4IsEnabled_Tapped(System.Object sender, System.EventArgs e)
        {
            StackLayoutCommand4IsEnabled.IsEnabled = false;
            ImageCommand4IsEnabled.IsEnabled = false;
        }

    }
}
