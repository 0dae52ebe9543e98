/*
 * Each getter passes its endpoint through Settings.Indirizzo on every read, so it reflects the
 * current IndirizzoServer override. The {0} in two of them is a string.Format placeholder.
 */
namespace Evdevio.Helpers
{
    public static class Constants
    {
        public static string LoginCliente => Settings.Indirizzo("https://functions.example/api/LoginCliente{0}");
        public static string CreaClienteNeutro => Settings.Indirizzo("https://functions.example/api/CreaClienteNeutro");
        public static string InviaPasswordCliente => Settings.Indirizzo("https://functions.example/api/InviaPasswordCliente");
        public static string AssociaBarbiereCliente => Settings.Indirizzo("https://functions.example/api/AssociaBarbiereCliente{0}");
    }
}
