/*
 * Keeps account identifiers in SecureStorage and mirrors them into static fields on App. The Leggi
 * methods load stored values into App, while the Scrivi methods set App first and then persist, so
 * App holds the new value before the write completes. NCellulare, Password and Bacheca are only
 * returned or stored, and ScriviPayPalID writes through Settings to Preferences instead of
 * SecureStorage.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Evdevio.Helpers
{
    public static class ScriviLeggiDatiLocali
    {
        public static async Task LeggiTipoAccount()
        {
            // SecureStorage.GetAsync returns null for a missing key, so App.TipoAccount is null
            // until an account type has been written.
            App.TipoAccount = await SecureStorage.GetAsync("TipoAccount");
        }

        public static async Task LeggiID_Cliente()
        {
            App.ID_Cliente = await LeggiIntero("ID_Cliente");
        }

        public static async Task LeggiID_ClienteNeutro()
        {
            App.ID_ClienteNeutro = await LeggiIntero("ID_ClienteNeutro");
        }

        public static async Task LeggiID_Barbiere()
        {
            App.ID_Barbiere = await LeggiIntero("ID_Barbiere");
        }

        public static async Task LeggiGUID_Barbiere()
        {
            App.GUID_Barbiere = await SecureStorage.GetAsync("GUID_Barbiere");
        }

        public static async Task LeggiGUID_ClienteNeutro()
        {
            App.GUID_ClienteNeutro = await SecureStorage.GetAsync("GUID_ClienteNeutro");
        }

        public static async Task LeggiTipoProfessionista()
        {
            App.TipoProfessionista = await SecureStorage.GetAsync("TipoProfessionista");
        }

        /// <summary>
        /// Unlike the Leggi methods above, these return the stored value, or null when it is
        /// missing, and leave App untouched.
        /// </summary>
        public static Task<string> LeggiNCellulare() => SecureStorage.GetAsync("NCellulare");

        public static Task<string> LeggiPassword() => SecureStorage.GetAsync("Password");

        public static Task<string> LeggiBacheca() => SecureStorage.GetAsync("Bacheca");

        public static Task ScriviTipoAccount(string tipo)
        {
            App.TipoAccount = tipo;
            return SecureStorage.SetAsync("TipoAccount", tipo);
        }

        public static Task ScriviID_Cliente(int id)
        {
            App.ID_Cliente = id;
            // SecureStorage holds only strings, so the id is stored as text and LeggiIntero turns
            // it back into an int.
            return SecureStorage.SetAsync("ID_Cliente", id.ToString());
        }

        public static Task ScriviID_ClienteNeutro(int id)
        {
            App.ID_ClienteNeutro = id;
            return SecureStorage.SetAsync("ID_ClienteNeutro", id.ToString());
        }

        public static Task ScriviID_Barbiere(int id)
        {
            App.ID_Barbiere = id;
            return SecureStorage.SetAsync("ID_Barbiere", id.ToString());
        }

        public static Task ScriviGUID_Barbiere(string guid)
        {
            App.GUID_Barbiere = guid;
            return SecureStorage.SetAsync("GUID_Barbiere", guid);
        }

        public static Task ScriviGUID_ClienteNeutro(string guid)
        {
            App.GUID_ClienteNeutro = guid;
            return SecureStorage.SetAsync("GUID_ClienteNeutro", guid);
        }

        public static Task ScriviNCellulare(string nCellulare) => SecureStorage.SetAsync("NCellulare", nCellulare);

        public static Task ScriviPassword(string password) => SecureStorage.SetAsync("Password", password);

        public static Task ScriviPayPalID(string payPalId)
        {
            Settings.PayPalID = payPalId;
            return Task.CompletedTask;
        }

        public static Task ScriviBacheca(string html) => SecureStorage.SetAsync("Bacheca", html);

        static async Task<int> LeggiIntero(string chiave)
        {
            // A missing key gives null and an unparsable value fails TryParse, and in both cases
            // valore stays 0. So "42" gives 42, null gives 0, and App ids read as 0 until one is
            // written.
            int.TryParse(await SecureStorage.GetAsync(chiave), out int valore);
            return valore;
        }
    }
}
