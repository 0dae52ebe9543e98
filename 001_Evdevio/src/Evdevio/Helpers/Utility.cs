/*
 * Accepts an email only if MailAddress parses it and its Address equals the whole input; any parse
 * exception gives false.
 */
namespace Evdevio.Helpers
{
    public static class Utility
    {
        public static bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }
    }
}
