// Stand-in for the PayPal checkout (www.paypal.com/cgi-bin/webscr), a billing service, as a WebView reaches it when a page
// posts its form there: nobody pays on the stand-in phone, so it sends the browser back to the form's cancel page
// (cancel_return). Only a test's own call may set Paga; then it sends the browser to the form's return page.
using System;
using System.Text.RegularExpressions;

namespace StandIn
{
    public static class CheckoutPayPal
    {
        public static bool Paga { get; set; }

        // Where the checkout sends the browser after the form was posted to indirizzo; null when that is not PayPal.
        public static string Rispondi(string indirizzo, string form)
        {
            if (!Uri.TryCreate(indirizzo, UriKind.Absolute, out var uri) || !uri.Host.EndsWith("paypal.com"))
                return null;
            var campo = Regex.Match(form, "name=\"" + (Paga ? "return" : "cancel_return") + "\" value=\"([^\"]*)\"");
            return campo.Success ? campo.Groups[1].Value : null;
        }
    }
}
