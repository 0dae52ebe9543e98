/*
 * Lets the user pick the app language from three fixed entries. LoadLanguage builds the list with
 * display names from AppResources and preselects the entry whose code matches
 * LocalizationResourceManager's current culture. ChangeLangugeCommand applies the selected entry's
 * CI code as the new culture, rebuilds the list, updates the flag and shows a confirmation alert.
 * SelectedFlag is set only by a language change, so it stays null until the first change.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Evdevio.Helpers;
using Evdevio.Models;
using Evdevio.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Evdevio.ViewModels
{
    public class ChangeLanguageViewModel : BindableBase
    {
        private ObservableCollection<Language> _languages;
        private Language _selectedLanguage;
        private bool _iswaiting;
        private string _selectedFlag;
        private INavigationService _navigationService;

        #region Prism commands -------------------------
        public DelegateCommand ChangeLangugeCommand =>
         new DelegateCommand(ChangeLanguge);

        public DelegateCommand BackCommand =>
         new DelegateCommand(GoBack);
        #endregion

        #region BindableBase --------------------------
        public bool IsWaiting
        {
            get => _iswaiting;
            set => SetProperty(ref _iswaiting, value);
        }

        public ObservableCollection<Language> Languages
        {
            get => _languages;
            set => SetProperty(ref _languages, value);
        }

        public Language SelectedLanguage
        {
            get => _selectedLanguage;
            set => SetProperty(ref _selectedLanguage, value);
        }

        public string SelectedFlag
        {
            get => _selectedFlag;
            set => SetProperty(ref _selectedFlag, value);
        }
        #endregion

        #region Constructor ------------------------------
        /// <summary>
        /// The constructor calls LoadLanguage but not SetFlagImage, so the picker shows a selection
        /// while no flag is shown yet.
        /// </summary>
        public ChangeLanguageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            LoadLanguage();
            IsWaiting = false;
        }
        #endregion

        #region Metodi -----------------------------------
        public void GoBack()
        {
            // Navigates to "MainPage" by name rather than calling GoBackAsync, and does not await
            // the returned task.
            _navigationService.NavigateAsync("MainPage");
        }

        private void ChangeLanguge()
        {
            // A null selection, for example when the current culture matched none of the three
            // entries, makes the command do nothing. Otherwise the steps run in a fixed order: set
            // the culture, reload the names, pick the flag, then show the alert. SetFlagImage
            // reads the reloaded selection, not the one the user tapped.
            if (SelectedLanguage == null)
                return;

            // Setta il SEME della lingua
            LocalizationResourceManager.Instance.SetCulture(CultureInfo.GetCultureInfo(SelectedLanguage.CI));

            // Ricarica le lingue
            LoadLanguage();

            // Cambia la bandiera
            SetFlagImage();

            // Visualizziamo alert
            Application.Current.MainPage.DisplayAlert(AppResources.LinguaCambiata, AppResources.TestoAlert, AppResources.Fatto);
        }

        /// <summary>
        /// Metodo per ricaricare le lingue
        /// </summary>
        private void LoadLanguage()
        {
            // Lista delle lingue
            ObservableCollection<Language> lan = new ObservableCollection<Language>();
            // Names come from AppResources, so their text depends on the resource language when
            // this runs. The codes are two-letter ISO language names.
            lan.Add(new Language(AppResources.English, "en")); // Ingrese
            lan.Add(new Language(AppResources.Italian, "it")); // Italiano
            lan.Add(new Language(AppResources.Francese, "fr")); // Francese
            // Each call assigns a new collection, so after a change the picker gets a fresh list.
            // The selection is then matched by comparing CI with
            // CurrentCulture.TwoLetterISOLanguageName, which gives null for a culture such as
            // "de".
            Languages = lan;

            // Prende la lingua PRIVILEGIATA e la sceglie nel Picker
            SelectedLanguage = Languages.FirstOrDefault(pro => pro.CI == LocalizationResourceManager.Instance.CurrentCulture.TwoLetterISOLanguageName);
        }

        /// <summary>
        /// Imposta la bandiera in base alla lingua
        /// </summary>
        private void SetFlagImage()
        {
            // Accepts the Italian, English and French spellings of each name because the name
            // changes with the resource language. For example, if the Italian entry's name reads
            // "Italien", the case "Italien" picks the Italian flag. A name outside these nine
            // strings leaves SelectedFlag unchanged.
            switch (SelectedLanguage.Name)
            {
                case "Italiano":
                case "Italian":
                case "Italien":
                    SelectedFlag = "resource://Evdevio.Resources.italy.svg";
                    break;
                case "Inglese":
                case "English":
                case "Anglais":
                    SelectedFlag = "resource://Evdevio.Resources.gb.svg";
                    break;
                case "Francese":
                case "French":
                case "Francais":
                    SelectedFlag = "resource://Evdevio.Resources.french.svg";
                    break;

            }
        }
        #endregion
    }
}
