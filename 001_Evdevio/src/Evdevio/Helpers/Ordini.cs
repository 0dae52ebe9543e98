using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Evdevio.Models;

namespace Evdevio.Helpers
{
    public static class Ordini
    {
        // Totali del nuovo ordine: importo di ogni riga, totale articoli, spese di trasporto
        // (nessuna oltre la soglia NoSpeseTrasportoSuperato del negozio) e totale documento.
        public static Task CalcolaTotaleOrdine(ObservableCollection<RigaCarrello> righe, BarbiereImpostazioni impostazioni)
        {
            foreach (var riga in righe)
                riga.Importo = riga.Prezzo * riga.Quantita;

            var totaleArticoli = righe.Sum(r => r.Importo);
            var gratis = totaleArticoli == 0 || (impostazioni?.NoSpeseTrasportoSuperato > 0 && totaleArticoli > impostazioni.NoSpeseTrasportoSuperato);

            App.nuovoOrdine.TotaleArticoli = totaleArticoli;
            App.nuovoOrdine.SpeseTrasporto = gratis ? 0 : impostazioni?.SpeseTrasporto ?? 0;
            App.nuovoOrdine.TotaleDocumento = totaleArticoli + App.nuovoOrdine.SpeseTrasporto;
            return Task.CompletedTask;
        }
    }
}
