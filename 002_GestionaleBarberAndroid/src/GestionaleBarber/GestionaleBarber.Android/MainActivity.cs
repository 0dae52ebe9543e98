/*
 * Boots the Android app. After the base activity setup, it initializes the current-activity plugin
 * and Forms, stores the UI culture's two-letter language code in App.LinguaUtilizzata, and then
 * loads App.
 */
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Evdevio.Droid
{
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            App.LinguaUtilizzata = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            LoadApplication(new App());
        }
    }
}
