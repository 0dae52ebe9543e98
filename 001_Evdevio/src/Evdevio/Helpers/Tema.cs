/*
 * Replaces every merged resource dictionary of the application with a new BarbiereTheme, which
 * drops the styles of any dictionaries merged before.
 */
using Evdevio.ThemeResources;
using Xamarin.Forms;

namespace Evdevio.Helpers
{
    public static class Tema
    {
        public static void ApplicaTema()
        {
            var risorse = Application.Current.Resources;
            risorse.MergedDictionaries.Clear();
            risorse.MergedDictionaries.Add(new BarbiereTheme());
        }
    }
}
