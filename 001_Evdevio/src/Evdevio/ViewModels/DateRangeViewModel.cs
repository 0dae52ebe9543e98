using System;

using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Syncfusion.SfCalendar.XForms;

namespace Evdevio.ViewModels
{
    // The date range of DateRange.xaml (SfCalendar): with Azione=PrenotazionePeriodica the range of the series,
    // handed on with the other choices to PrenotazionePeriodicaConferma.
    public class DateRangeViewModel : BindableBase, INavigatedAware
    {
        INavigationService _navigationService;
        INavigationParameters _parametri;
        int _nStep;

        bool _iswaiting;
        string _azione;
        string _testoAzione;
        DateTime _minData;
        DateTime _maxData;
        SelectionRange _selectedRange;

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand DoActionCommand => new DelegateCommand(DoAction);

        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }
        public string TestoAzione { get => _testoAzione; set => SetProperty(ref _testoAzione, value); }
        public DateTime MinData { get => _minData; set => SetProperty(ref _minData, value); }
        public DateTime MaxData { get => _maxData; set => SetProperty(ref _maxData, value); }
        public SelectionRange SelectedRange { get => _selectedRange; set => SetProperty(ref _selectedRange, value); }

        public DateRangeViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void GoBack()
        {
            // Going back sets the step to the one before this page's.
            App.NStepPrenotazione = _nStep - 1;
            _navigationService.GoBackAsync(Parametri());
        }

        public void DoAction()
        {
            Analytics.TrackEvent("DateRange | " + _azione);

            // Only the periodic booking goes on, and only once a range is chosen; any other Azione
            // just logs the event.
            if (_azione == "PrenotazionePeriodica" && SelectedRange != null)
            {
                App.NStepPrenotazione = _nStep;
                _navigationService.NavigateAsync("PrenotazionePeriodicaConferma", Parametri());
            }
        }

        // The parameters received, with the range chosen on the calendar.
        NavigationParameters Parametri()
        {
            NavigationParameters p = new NavigationParameters();
            foreach (var parametro in _parametri)
            {
                // The received inizio and fine are dropped so the range added below replaces them,
                // with each key appearing once.
                if (parametro.Key != "inizio" && parametro.Key != "fine")
                {
                    p.Add(parametro.Key, parametro.Value);
                }
            }
            // With no range chosen, the bounds fall back to MinData and MaxData.
            p.Add("inizio", SelectedRange?.StartDate ?? MinData);
            p.Add("fine", SelectedRange?.EndDate ?? MaxData);
            return p;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("Azione"))
            {
                // _parametri is null only on the first arrival; coming back from the next page
                // keeps the step taken then.
                if (_parametri == null)
                {
                    // The confirmation's step, that this page shares: on to it, or back to the time's step before it.
                    _nStep = App.NStepPrenotazione;
                }
                _parametri = parameters;
                _azione = parameters["Azione"].ToString();
                TestoAzione = Resources.AppResources.Avanti;
                // MinData is taken only the first time, so the range always starts at the first
                // inizio received, even when a later arrival brings another.
                if (MinData == default(DateTime))
                {
                    MinData = (DateTime)parameters["inizio"];
                }
                // inizio, fine and MaxData must be DateTime values; the casts throw otherwise.
                MaxData = (DateTime)parameters["MaxData"];
                SelectedRange = new SelectionRange(MinData, (DateTime)parameters["fine"]);
            }
        }
    }
}
