// Stand-in for the shop's backend (Azure Functions): the endpoints of the profile (ProfiloDatiViewModel,
// ProfiloMessaggiViewModel, LeggiInformazioniMancanti): data, PIN, birth date, diagnostics, account deletion, messages.
namespace Server
{
    public static class FunzioniProfilo
    {
        public static void Aggiungi(Dictionary<string, Funzione> funzioni)
        {
            funzioni["LeggiPasswordCliente"] = (dati, r) => dati.TrovaClienteNeutro(r.Intero("id"))?.Password ?? "";
            funzioni["ModificaCliente"] = ModificaCliente;
            funzioni["LeggiDataNascitaCliente"] = LeggiDataNascitaCliente;
            funzioni["ScriviDataNascitaCliente"] = ScriviDataNascitaCliente;
            funzioni["SendDiagnostic"] = SendDiagnostic;
            funzioni["EliminaClienteNeutro"] = EliminaClienteNeutro;
            funzioni["ListaMessaggi"] = ListaMessaggi;
        }

        // id = ID_Cliente: name and phone visibility of the customer, the account's 6-digit password.
        static object ModificaCliente(Archivio dati, Richiesta r)
        {
            var cliente = dati.TrovaCliente(r.Intero("id"));
            var neutro = cliente == null ? null : dati.TrovaClienteNeutro(cliente.ID_ClienteNeutro);
            var password = r["password"].Trim();
            if (neutro == null || r["descrizione"].Trim() == "" || password.Length != 6 || !password.All(char.IsDigit))
            {
                return "NON VALIDO";
            }
            cliente.Descrizione = r["descrizione"].Trim();
            cliente.VisualizzaNCellulare = r["visualizzancellulare"] == "1";
            neutro.Password = password;
            return "OK";
        }

        // id = ID_Cliente: g|m|a, 0|0|0 when unknown.
        static object LeggiDataNascitaCliente(Archivio dati, Richiesta r)
        {
            var c = dati.TrovaCliente(r.Intero("id"));
            return c == null ? "0|0|0" : string.Join("|", c.GiornoNascita, c.MeseNascita, c.AnnoNascita);
        }

        static object ScriviDataNascitaCliente(Archivio dati, Richiesta r)
        {
            var cliente = dati.TrovaCliente(r.Intero("id"));
            if (r.Data("") == null || cliente == null)
            {
                return "NON VALIDO";
            }
            cliente.GiornoNascita = r.Intero("giorno");
            cliente.MeseNascita = r.Intero("mese");
            cliente.AnnoNascita = r.Intero("anno");
            return "OK";
        }

        // The phone's diagnostics (customer and push token), logged as the real backend stores them.
        static object SendDiagnostic(Archivio dati, Richiesta r)
        {
            if (dati.TrovaCliente(r.Intero("id")) == null)
            {
                return "NON VALIDO";
            }
            Console.WriteLine($"diagnostica: cliente {r.Intero("id")} token {r["token"]}");
            return "OK";
        }

        // id = ID_ClienteNeutro: the account, its customer records and their bookings still to come are deleted.
        static object EliminaClienteNeutro(Archivio dati, Richiesta r)
        {
            var neutro = dati.TrovaClienteNeutro(r.Intero("id"));
            if (neutro == null)
            {
                return "NON VALIDO";
            }
            var clienti = dati.Clienti.Where(c => c.ID_ClienteNeutro == neutro.ID).Select(c => c.ID).ToList();
            dati.Prenotazioni.RemoveAll(p => clienti.Contains(p.ID_Cliente) && p.DataOra >= Archivio.Adesso);
            dati.Clienti.RemoveAll(c => clienti.Contains(c.ID));
            dati.ClientiNeutri.Remove(neutro);
            return "OK";
        }

        // id = ID_Cliente: the messages of his shop meant for all customers or for him (the app's Messaggio), newest first.
        static object ListaMessaggi(Archivio dati, Richiesta r)
        {
            return dati.MessaggiDi(r.Intero("id")).OrderByDescending(m => m.DataOra)
                .Select(m => new { m.ID, m.Titolo, m.Testo, DataOra = Archivio.ConOffset(m.DataOra) }).ToList();
        }
    }
}
