/*
 * A view model for a feedback page where the user picks a category through a segment control,
 * types a message and sends it to a remote HTTP endpoint. SegmentChanged sets the category label
 * and _tipo, and GoAction runs Invia, which posts the text through ScriviDati and shows a success
 * or failure alert. ScriviDati wraps ScriviDati2 in a Polly retry policy, and ScriviDati2 rethrows
 * network-type errors so that the policy can see them. IsWaiting is raised for the length of each
 * HTTP attempt, and _mittente arrives through Initialize.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Evdevio.Helpers;
using Evdevio.Resources;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evdevio.ViewModels
{
	public class FeedBackViewModel:BindableBase,IInitialize
	{
		private INavigationService _navigationService;
		private string _testo;
		private string _descrizioneEtichetta;
		private string _selectedSegment;
		private string _tipo;
		private string _mittente;
		private bool _iswaiting;

		/// <summary>
		/// Each read of these properties builds a new DelegateCommand instance.
		/// </summary>
		public DelegateCommand BackCommand => new DelegateCommand(GoBack);
		public DelegateCommand ActionCommand => new DelegateCommand(GoAction);
		public DelegateCommand SegmentChangedCommand => new DelegateCommand(SegmentChanged);

		public string SelectedSegment
		{
			get { return _selectedSegment; }
			set { SetProperty(ref _selectedSegment, value); }
		}
		public string DescrizioneEtichetta
		{
			get { return _descrizioneEtichetta; }
			set { SetProperty(ref _descrizioneEtichetta, value); }
		}
		public string Testo
		{
			get { return _testo; }
			set { SetProperty(ref _testo, value); }
		}

		public bool IsWaiting
		{
			get { return _iswaiting; }
			set { SetProperty(ref _iswaiting, value); }
		}

		public FeedBackViewModel(INavigationService navigationService)
		{
			_navigationService = navigationService;
			SelectedSegment = "0";
			Testo = "";
			DescrizioneEtichetta = "";
		}
		private void GoBack()
		{
			_navigationService.GoBackAsync();
		}
		public void GoAction()
		{
			Analytics.TrackEvent("Feedback | GoAction");
			Invia().Await();
		}
		private async Task Invia()
		{
			// Empty text sends nothing and shows no alert.
			if (Testo.Length > 0)
			{
				Analytics.TrackEvent("Feedback | Invia");
				var risposta = await ScriviDati();
				// An empty result from a failed send has no "OK", so it takes the failure branch.
				if (risposta.Contains("OK"))
				{
					await App.Current.MainPage.DisplayAlert(AppResources.Invio + _tipo, AppResources.AlertTestoInviato, AppResources.AlertOK);
					GoBack();
				}
				else
				{
					await App.Current.MainPage.DisplayAlert(AppResources.Invio + _tipo, AppResources.AlertInvioTestoFallito, AppResources.AlertOK);
				}
			}
		}

		private async Task<string> ScriviDati()
		{
			Analytics.TrackEvent("Feedback | ScriviDati");
			// Up to five retries after the first try, waiting 2^attempt seconds: 2, 4, 8, 16 and
			// 32 seconds, so 62 seconds of waiting in the worst case.
			var response = await Policy.Handle<WebException>().Or<HttpRequestException>().Or<TimeoutException>().Or<TaskCanceledException>().WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))).ExecuteAndCaptureAsync(async () => {
				return await ScriviDati2();
			});
			// If every attempt throws, or another exception escapes, the caller gets an empty
			// string and no exception.
			return response.Outcome == OutcomeType.Successful ? response.Result : "";
		}

		private async Task<string> ScriviDati2()
		{
			Analytics.TrackEvent("Feedback | ScriviDati2");
			IsWaiting = true;
			string risultato = "";
			Exception error = null;
			try
			{
				using (HttpClient client = new HttpClient())
				{
					string url = "https://feedback-api.example/api/InviaSuggerimento";
					client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTIONS_KEY>");

					var post_data = new System.Collections.Generic.Dictionary<string, string>();

					// The fields are joined with pipes: category, text, app version with build in
					// parentheses, then the runtime platform. For example, a problem report reads
					// Problema|text|ver version (build)|platform.
					post_data.Add("suggerimento", _tipo + "|" + Testo + "|ver " + AppInfo.VersionString + " (" + AppInfo.BuildString + ")|" + Device.RuntimePlatform);
					post_data.Add("tipo", _mittente);
					post_data.Add("nomeapp", "BarberShop");
					post_data.Add("id_cliente", App.ID_Cliente.ToString());
					post_data.Add("id_clienteneutro", App.ID_ClienteNeutro.ToString());
					post_data.Add("id_barbiere", App.ID_Barbiere.ToString());

					var json = new StringContent(JsonConvert.SerializeObject(post_data), Encoding.UTF8, "application/json");
					risultato = await (await client.PostAsync(Settings.Indirizzo(string.Format(url)), json)).Content.ReadAsStringAsync();
				}
			}
			catch (Exception ex)
			{
				error = ex;
			}
			IsWaiting = false;
			if (error != null)
			{
				Analytics.TrackEvent("Feedback | Invia | KO");
				// These four types match the ones the retry policy handles, so rethrowing them
				// starts another attempt. Any other error ends here with an alert and an empty
				// result.
				if (error is WebException || error is HttpRequestException || error is TimeoutException || error is TaskCanceledException)
					throw error;
				await App.Current.MainPage.DisplayAlert(AppResources.Invio + _tipo, AppResources.InvioNonRiuscito, AppResources.AlertOK);
				return "";
			}
			return risultato;
		}
		/// <summary>
		/// _tipo stays null until this runs, because the constructor sets SelectedSegment without
		/// calling it. Values other than "0", "1" or "2" leave the label and _tipo unchanged.
		/// </summary>
		public void SegmentChanged()
		{
			Analytics.TrackEvent("Feedback | SegmentChanged");
			switch (SelectedSegment)
			{
				case "0": // Suggerimento
					DescrizioneEtichetta = AppResources.ScriviIlTuoSuggerimento;
					_tipo = "Suggerimento";
					break;
				case "1": // Problema
					DescrizioneEtichetta = AppResources.SegnalaciUnProblema;
					_tipo = "Problema";
					break;
				case "2": // Domanda
					DescrizioneEtichetta = AppResources.InviaciUnaDomanda;
					_tipo = "Domanda";
					break;
			}
		}
		public void OnNavigatedFrom(INavigationParameters parameters)
		{
		}

		public void Initialize(INavigationParameters parameters)
		{
			// Without a "mittente" parameter, _mittente stays null and is sent as the "tipo"
			// field.
			if (parameters.ContainsKey("mittente"))
			{
				_mittente = (string)parameters["mittente"];
			}
			IsWaiting = false;
		}
	}
}
