/*
 * Exposes settings as static properties backed by Xamarin.Essentials Preferences, each keyed by
 * its own property name through nameof, so renaming a property changes its key and strands the
 * stored value. A key that was never written gives the default: an empty string, 0 or false.
 * Indirizzo redirects hard-coded endpoint URLs to the host held in IndirizzoServer or
 * IndirizzoStorage.
 */
using Xamarin.Essentials;

namespace Evdevio.Helpers
{
    public static class Settings
    {
        // Dove rispondono il server e lo storage dell'app (schema, host e percorso base), per provarla su questa macchina:
        // vuoti, gli indirizzi restano quelli scritti nel codice.
        public static string IndirizzoServer
        {
            get => Preferences.Get(nameof(IndirizzoServer), "");
            set => Preferences.Set(nameof(IndirizzoServer), value);
        }

        public static string IndirizzoStorage
        {
            get => Preferences.Get(nameof(IndirizzoStorage), "");
            set => Preferences.Set(nameof(IndirizzoStorage), value);
        }

        /// <summary>
        /// Finds where the path begins after the host. If the scheme-and-host part contains
        /// "storage" it uses the storage override, otherwise the server one. For example, with
        /// IndirizzoServer set to "S/", a URL whose path is "/api/ListaMessaggi" becomes
        /// "S/api/ListaMessaggi".
        /// </summary>
        public static string Indirizzo(string url)
        {
            // The url must be absolute with a '/' after the host; otherwise IndexOf returns -1 and
            // Substring throws.
            var inizioPercorso = url.IndexOf('/', url.IndexOf("://") + 3);
            var indirizzo = url.Substring(0, inizioPercorso).Contains("storage") ? IndirizzoStorage : IndirizzoServer;
            // A null or empty override returns the url unchanged. Trimming the override's trailing
            // slashes leaves a single '/' between it and the path.
            return string.IsNullOrEmpty(indirizzo) ? url : indirizzo.TrimEnd('/') + url.Substring(inizioPercorso);
        }

        public static string DataUltimoAppRating
        {
            get => Preferences.Get(nameof(DataUltimoAppRating), "");
            set => Preferences.Set(nameof(DataUltimoAppRating), value);
        }

        public static string Facebook
        {
            get => Preferences.Get(nameof(Facebook), "");
            set => Preferences.Set(nameof(Facebook), value);
        }

        public static string Instagram
        {
            get => Preferences.Get(nameof(Instagram), "");
            set => Preferences.Set(nameof(Instagram), value);
        }

        /// <summary>
        /// These GUID and ID keys live in Preferences, apart from the SecureStorage entries of the
        /// same names that ScriviLeggiDatiLocali uses, so writing one does not update the other.
        /// </summary>
        public static string GUID_Barbiere
        {
            get => Preferences.Get(nameof(GUID_Barbiere), "");
            set => Preferences.Set(nameof(GUID_Barbiere), value);
        }

        public static string GUID_ClienteNeutro
        {
            get => Preferences.Get(nameof(GUID_ClienteNeutro), "");
            set => Preferences.Set(nameof(GUID_ClienteNeutro), value);
        }

        /// <summary>
        /// The default is 0, so a stored 0 and a missing key read the same.
        /// </summary>
        public static int ID_Barbiere
        {
            get => Preferences.Get(nameof(ID_Barbiere), 0);
            set => Preferences.Set(nameof(ID_Barbiere), value);
        }

        public static int ID_Cliente
        {
            get => Preferences.Get(nameof(ID_Cliente), 0);
            set => Preferences.Set(nameof(ID_Cliente), value);
        }

        public static int ID_ClienteNeutro
        {
            get => Preferences.Get(nameof(ID_ClienteNeutro), 0);
            set => Preferences.Set(nameof(ID_ClienteNeutro), value);
        }

        public static int NMinutiAvviso
        {
            get => Preferences.Get(nameof(NMinutiAvviso), 0);
            set => Preferences.Set(nameof(NMinutiAvviso), value);
        }

        public static int NMinutiFasciaOraria
        {
            get => Preferences.Get(nameof(NMinutiFasciaOraria), 0);
            set => Preferences.Set(nameof(NMinutiFasciaOraria), value);
        }

        public static int NMinutiPrimoAvvisoCalendario
        {
            get => Preferences.Get(nameof(NMinutiPrimoAvvisoCalendario), 0);
            set => Preferences.Set(nameof(NMinutiPrimoAvvisoCalendario), value);
        }

        public static int NMinutiSecondoAvvisoCalendario
        {
            get => Preferences.Get(nameof(NMinutiSecondoAvvisoCalendario), 0);
            set => Preferences.Set(nameof(NMinutiSecondoAvvisoCalendario), value);
        }

        public static int NUtilizzi
        {
            get => Preferences.Get(nameof(NUtilizzi), 0);
            set => Preferences.Set(nameof(NUtilizzi), value);
        }

        public static string NomeBarbiere
        {
            get => Preferences.Get(nameof(NomeBarbiere), "");
            set => Preferences.Set(nameof(NomeBarbiere), value);
        }

        /// <summary>
        /// A key separate from NomeBarbiere, so both names can be held at once.
        /// </summary>
        public static string NomeBarbiereInPartenza
        {
            get => Preferences.Get(nameof(NomeBarbiereInPartenza), "");
            set => Preferences.Set(nameof(NomeBarbiereInPartenza), value);
        }

        public static string NomeCalendario
        {
            get => Preferences.Get(nameof(NomeCalendario), "");
            set => Preferences.Set(nameof(NomeCalendario), value);
        }

        /// <summary>
        /// A counter starting at 0; nothing here changes it, so callers must read it and write it
        /// back.
        /// </summary>
        public static int NumeroRichiestePassword
        {
            get => Preferences.Get(nameof(NumeroRichiestePassword), 0);
            set => Preferences.Set(nameof(NumeroRichiestePassword), value);
        }

        /// <summary>
        /// This is the only identifier that ScriviLeggiDatiLocali.ScriviPayPalID writes, and it
        /// writes it here rather than to SecureStorage.
        /// </summary>
        public static string PayPalID
        {
            get => Preferences.Get(nameof(PayPalID), "");
            set => Preferences.Set(nameof(PayPalID), value);
        }

        public static string PayPalIDInPartenza
        {
            get => Preferences.Get(nameof(PayPalIDInPartenza), "");
            set => Preferences.Set(nameof(PayPalIDInPartenza), value);
        }

        /// <summary>
        /// The five rating flags are independent, and each is false until set.
        /// </summary>
        public static bool RatingBarbiere
        {
            get => Preferences.Get(nameof(RatingBarbiere), false);
            set => Preferences.Set(nameof(RatingBarbiere), value);
        }

        public static bool RatingBarbiereIgiene
        {
            get => Preferences.Get(nameof(RatingBarbiereIgiene), false);
            set => Preferences.Set(nameof(RatingBarbiereIgiene), value);
        }

        public static bool RatingBarbiereRispettoAppuntamenti
        {
            get => Preferences.Get(nameof(RatingBarbiereRispettoAppuntamenti), false);
            set => Preferences.Set(nameof(RatingBarbiereRispettoAppuntamenti), value);
        }

        public static bool RatingBarbiereDisponibilitaCortesia
        {
            get => Preferences.Get(nameof(RatingBarbiereDisponibilitaCortesia), false);
            set => Preferences.Set(nameof(RatingBarbiereDisponibilitaCortesia), value);
        }

        public static bool RatingBarbiereAttenzioneEsigenzeCliente
        {
            get => Preferences.Get(nameof(RatingBarbiereAttenzioneEsigenzeCliente), false);
            set => Preferences.Set(nameof(RatingBarbiereAttenzioneEsigenzeCliente), value);
        }

        public static string Referral
        {
            get => Preferences.Get(nameof(Referral), "");
            set => Preferences.Set(nameof(Referral), value);
        }

        /// <summary>
        /// A TipoAccount key in Preferences, distinct from the SecureStorage entry that
        /// LeggiTipoAccount reads.
        /// </summary>
        public static string TipoAccount
        {
            get => Preferences.Get(nameof(TipoAccount), "");
            set => Preferences.Set(nameof(TipoAccount), value);
        }
    }
}
