using System;
using System.Linq;
using System.Text.RegularExpressions;
using Evdevio.Helpers;
using Evdevio.Resources;
using Evdevio.ViewModels;
using Evdevio.Views;
using Xamarin.Forms;
using Xunit;

namespace Evdevio.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which these tests rely on since they
    /// share static state such as App.ID_Cliente, local data and the culture.
    /// </summary>
    [Collection("Telefono")]
    public class AccountTests
    {
        /// <summary>
        /// One shared generator, so successive calls draw from the same sequence instead of each
        /// creating their own.
        /// </summary>
        static readonly Random caso = new Random();

        /// <summary>
        /// A "3" followed by nine digits from 100000000 to 999999998 (Next excludes the upper
        /// bound), e.g. 3123456789. It is random because a number that is already registered is
        /// refused.
        /// </summary>
        internal static string NuovoCellulare() => "3" + caso.Next(100000000, 999999999);

        /// <summary>
        /// Fills in and submits the registration form on the given phone. Returns the six digits
        /// that end the last message sent to +39 plus the number, or an empty string when there is
        /// none.
        /// </summary>
        internal static string Registra(Telefono telefono, string cellulare)
        {
            var vm = telefono.ViewModel<FirstPageViewModel>();
            vm.Nome = "Mario";
            vm.Cognome = "Rossi";
            vm.Prefisso = "+39";
            vm.NCellulare = cellulare;
            vm.CondizioniGenerali = true;
            telefono.Attendi();
            telefono.Activity.OnBackPressed();
            vm.Privacy = true;
            telefono.Attendi();
            telefono.Activity.OnBackPressed();
            vm.RegistraCommand.Execute();
            telefono.Attendi();
            // Regex.Match throws on null, so a missing message becomes an empty string, and a
            // failed match then yields an empty PIN.
            return Regex.Match(telefono.Server.UltimoMessaggio("+39" + cellulare) ?? "", @"(\d{6})$").Groups[1].Value;
        }

        [Fact]
        public void LaRegistrazioneCreaIlClienteEMandaIlPinPerSms()
        {
            var telefono = new Telefono().Avvia();
            var cellulare = NuovoCellulare();

            var pin = Registra(telefono, cellulare);

            Assert.Matches(@"^\d{6}$", pin);
            Assert.Contains("alert: " + AppResources.Registrazione + " | " + AppResources.RegistrazioneVerifica + " | " + AppResources.AlertOK, telefono.Schermo);
            Assert.IsType<FirstPage>(telefono.Pagina);
            Assert.Equal(cellulare, telefono.ViewModel<FirstPageViewModel>().NCellulare);
        }

        [Fact]
        public void LaRegistrazioneControllaIDatiPrimaDiChiamareIlServer()
        {
            var telefono = new Telefono().Avvia();
            var vm = telefono.ViewModel<FirstPageViewModel>();
            // All other fields stay empty and nothing is accepted, so one submit has to raise all
            // five validation alerts together.
            vm.NCellulare = "12ab";

            vm.RegistraCommand.Execute();
            telefono.Attendi();

            string Avviso(string testo) => "alert: " + AppResources.Registrazione + " | " + testo + " | " + AppResources.AlertOK;
            Assert.Contains(Avviso(AppResources.DescrizioneNecessaria), telefono.Schermo);
            Assert.Contains(Avviso(AppResources.AlertMsgCifreCellulare), telefono.Schermo);
            Assert.Contains(Avviso(AppResources.AlertMsgSoloCifreCellulare), telefono.Schermo);
            Assert.Contains(Avviso(AppResources.AccettaCondizioniGenerali), telefono.Schermo);
            Assert.Contains(Avviso(AppResources.AccettaPrivacy), telefono.Schermo);
            // No verification alert means the registration never went through.
            Assert.DoesNotContain(telefono.Schermo, l => l.Contains(AppResources.RegistrazioneVerifica));
        }

        [Fact]
        public void UnCellulareGiaRegistratoVieneRifiutato()
        {
            var cellulare = NuovoCellulare();
            Registra(new Telefono().Avvia(), cellulare);
            var telefono = new Telefono().Avvia();

            // Same number from a second phone. The refusal is matched by a fragment of its text,
            // not by a resource string.
            Registra(telefono, cellulare);

            Assert.Contains(telefono.Schermo, l => l.StartsWith("alert: " + AppResources.Registrazione + " | ") && l.Contains("già registrato"));
        }

        [Fact]
        public void IlLoginConIlPinRicevutoMemorizzaIlClienteEApreLaHome()
        {
            var telefono = new Telefono().Avvia();
            var cellulare = NuovoCellulare();
            var pin = Registra(telefono, cellulare);
            var vm = telefono.ViewModel<FirstPageViewModel>();

            vm.Password = pin;
            vm.LoginCommand.Execute();
            telefono.Attendi();

            Assert.IsType<MainPage>(telefono.Pagina);
            // A successful login stores the number and the PIN locally. After a wrong PIN (below),
            // nothing is stored.
            Assert.Equal(cellulare, ScriviLeggiDatiLocali.LeggiNCellulare().Result);
            Assert.Equal(pin, ScriviLeggiDatiLocali.LeggiPassword().Result);
            Assert.Equal(App.ID_BarbiereAppPersonalizzata, App.ID_Barbiere);
            Assert.True(App.ID_Cliente > 0);
            Assert.False(string.IsNullOrEmpty(Settings.NomeBarbiere));
        }

        [Fact]
        public void IlLoginConUnPinSbagliatoLoDice()
        {
            var telefono = new Telefono().Avvia();
            var vm = telefono.ViewModel<FirstPageViewModel>();
            vm.Prefisso = "+39";
            vm.NCellulare = "3331234567";
            vm.Password = "000000";

            vm.LoginCommand.Execute();
            telefono.Attendi();

            // Matched on the fragment "errat" of the server's text, not on a resource string.
            Assert.Contains(telefono.Schermo, l => l.StartsWith("alert: " + AppResources.AlertLoginClienteWithTouch + " | ") && l.Contains("errat"));
            Assert.IsType<FirstPage>(telefono.Pagina);
            Assert.Null(ScriviLeggiDatiLocali.LeggiNCellulare().Result);
        }

        [Fact]
        public void TouchEFaceIdNonSonoDisponibiliSulTelefono()
        {
            var telefono = new Telefono().Avvia();
            var vm = telefono.ViewModel<FirstPageViewModel>();

            vm.IDCommand.Execute();
            telefono.Attendi();

            Assert.False(vm.IsVisibleTouchFaceID);
            Assert.Contains("alert: " + AppResources.AlertLoginClienteWithTouch + " | " + AppResources.AlertMsgInvalidAuth + " | " + AppResources.AlertOK, telefono.Schermo);
        }

        [Fact]
        public void IlRecuperoPasswordMandaIlPinEDopoTreRichiesteRimandaAllAssistenza()
        {
            var telefono = new Telefono().Avvia();
            var cellulare = NuovoCellulare();
            var pin = Registra(telefono, cellulare);
            var vm = telefono.ViewModel<FirstPageViewModel>();
            // Counts every outbox line for this number, so the registration SMS is in the baseline
            // and only the recovery messages add to it.
            int Messaggi() => telefono.Server.Outbox.Count(l => l.Contains("+39" + cellulare));
            var prima = Messaggi();

            // Each of the first three requests sends one SMS ending in the PIN.
            for (var i = 0; i < 3; i++)
            {
                vm.RecuperaPasswordCommand.Execute();
                telefono.Attendi();
            }
            Assert.EndsWith(pin, telefono.Server.UltimoMessaggio("+39" + cellulare));
            Assert.Equal(prima + 3, Messaggi());
            Assert.Contains("alert: " + AppResources.RecuperoPasswordCliente + " | " + AppResources.AlertMsgRecuperoPswConSms + " | " + AppResources.AlertOK, telefono.Schermo);

            // Answers Si to the next question the app asks. The fourth request sends no SMS and
            // instead leads to the support alert and e-mail.
            telefono.Risposte.Enqueue(AppResources.Si);
            vm.RecuperaPasswordCommand.Execute();
            telefono.Attendi();

            telefono.Server.UltimoMessaggio("+39" + cellulare);
            Assert.Equal(prima + 3, Messaggi());
            Assert.Contains(telefono.Schermo, l => l.StartsWith("alert: " + AppResources.AlertRecuperaPassword + " | " + AppResources.AlertRichiesteMassimeRaggiunte));
            Assert.Contains(telefono.Schermo, l => l.StartsWith("email: assistenza@supporto.example | " + AppResources.RecuperoPasswordCliente));
        }

        [Fact]
        public void CondizioniGeneraliEPrivacySiApronoESiChiudono()
        {
            var telefono = new Telefono().Avvia();
            var vm = telefono.ViewModel<FirstPageViewModel>();

            vm.CondizioniGeneraliCommand.Execute();
            telefono.Attendi();
            var condizioni = telefono.ViewModel<CondizioniGeneraliViewModel>();
            Assert.False(condizioni.IsWaiting);
            condizioni.BackCommand.Execute();
            telefono.Attendi();
            Assert.IsType<FirstPage>(telefono.Pagina);

            vm.PrivacyCommand.Execute();
            telefono.Attendi();
            telefono.ViewModel<PrivacyViewModel>();
            telefono.Activity.OnBackPressed();
            telefono.Attendi();
            Assert.IsType<FirstPage>(telefono.Pagina);
        }
    }
}
