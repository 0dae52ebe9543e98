/*
 * Serves localized strings to XAML bindings through an indexer on one shared instance.
 */
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using Evdevio.Resources;

namespace Evdevio.Helpers
{
    public class LocalizationResourceManager : INotifyPropertyChanged
    {
        public static LocalizationResourceManager Instance { get; } = new LocalizationResourceManager();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When AppResources.Culture is null, ResourceManager.GetString falls back to the current
        /// UI culture.
        /// </summary>
        public string this[string text] => AppResources.ResourceManager.GetString(text, AppResources.Culture);

        public CultureInfo CurrentCulture => AppResources.Culture ?? CultureInfo.CurrentUICulture;

        public void SetCulture(CultureInfo language)
        {
            Thread.CurrentThread.CurrentUICulture = language;
            AppResources.Culture = language;
            App.LinguaUtilizzata = language.TwoLetterISOLanguageName;
            // A null property name tells bindings that every property changed. Each
            // TranslateExtension binding then re-reads its key, so the interface switches language
            // without reloading pages.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }
}
