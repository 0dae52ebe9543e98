/*
 * Carries three strings with no behaviour; the debugger shows Descrizione without quotes.
 */
using System.Diagnostics;

namespace Evdevio.Models
{
    [DebuggerDisplay("{Descrizione, nq}")]
    public class PrestazioneSemplice
    {
        public string Descrizione { get; set; }
        public string Colore { get; set; }
        public string Immagine { get; set; }
    }
}
