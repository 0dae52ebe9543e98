/*
 * Android implementation of the status bar style service, which does nothing below API level 23.
 * Each public method posts its work to the main thread and gets the current activity's window
 * through GetCurrentWindow, which prepares the window for a custom status bar background. It then
 * resets the system UI visibility flags and sets the bar color.
 */
using Android.Views;
using Evdevio.DependencyService;

using Android.Graphics;
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Evdevio.Droid.DependecyServices.StatusBarStyleManager))]
namespace Evdevio.Droid.DependecyServices
{
    public class StatusBarStyleManager : IStatusBarStyleManager
    {
        public void SetColoredStatusBar(string hexColor)
        {
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var window = GetCurrentWindow();
                    // Clearing every visibility flag drops any flag set earlier by
                    // SetWhiteStatusBar, so the two methods can be called in either order.
                    window.DecorView.SystemUiVisibility = 0;
                    window.SetStatusBarColor(Android.Graphics.Color.ParseColor(hexColor));
                });
            }
        }

        public void SetWhiteStatusBar()
        {
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var window = GetCurrentWindow();
                    window.DecorView.SystemUiVisibility = (StatusBarVisibility)0x00002000;
                    window.SetStatusBarColor(Android.Graphics.Color.White);
                });
            }
        }

        private Window GetCurrentWindow()
        {
            var window = CrossCurrentActivity.Current.Activity.Window;
            // A translucent status bar ignores SetStatusBarColor, so this flag is cleared and
            // background drawing is enabled first.
            window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            return window;
        }
    }
}
