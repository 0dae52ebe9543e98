// Stand-in for the shop's backend (Azure Functions): the account endpoints (registration, login,
// association with the shop, password recovery). Answers are plain text, as FirstPageViewModel reads them.
using System.Security.Cryptography;

namespace Server
{
    public static class FunzioniAccount
    {
        public static void Aggiungi(Dictionary<string, Funzione> funzioni)
        {
            funzioni["CreaClienteNeutro"] = CreaClienteNeutro;
            funzioni["LoginCliente"] = LoginCliente;
            funzioni["AssociaBarbiereCliente"] = AssociaBarbiereCliente;
            funzioni["LeggiGUIDBarbiere"] = LeggiGUIDBarbiere;
            funzioni["LeggiNomeBarbiere"] = LeggiNomeBarbiere;
            funzioni["LeggiNCellulareConfermato"] = LeggiNCellulareConfermato;
            funzioni["InviaPasswordCliente"] = InviaPasswordCliente;
        }

        // Registration: new account with a 6-digit password sent by SMS, and its customer record of id_barbiere.
        // "OK" on success; any other text is shown to the user as it is (it must not contain "OK").
        static object CreaClienteNeutro(Archivio dati, Richiesta r)
        {
            var prefisso = r["prefissoncellulare"].Trim();
            var ncellulare = r["ncellulare"].Trim();
            var descrizione = r["descrizione"].Trim();
            if (ncellulare.Length < 9 || ncellulare.Length > 10 || !ncellulare.All(char.IsDigit))
            {
                return "Numero di cellulare NON VALIDO";
            }
            if (descrizione == "")
            {
                return "Nome e cognome sono necessari";
            }
            if (dati.TrovaClienteNeutro(prefisso, ncellulare) != null)
            {
                return "Il numero di cellulare " + prefisso + " " + ncellulare + " è già registrato: accedi con la tua password o usa Recupera password";
            }
            var barbiere = dati.TrovaBarbiere(r.Intero("id_barbiere"));
            if (r.Intero("id_barbiere") > 0 && barbiere == null)
            {
                return "Barbiere NON VALIDO";
            }
            var neutro = new ClienteNeutro
            {
                ID = Archivio.NuovoID(dati.ClientiNeutri, n => n.ID),
                GUID = Guid.NewGuid().ToString(),
                PrefissoNCellulare = prefisso,
                NCellulare = ncellulare,
                Password = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6"),
                Descrizione = descrizione,
            };
            neutro.ReferralCode = "BS" + neutro.ID.ToString("D5");
            dati.ClientiNeutri.Add(neutro);
            if (barbiere != null)
            {
                var cliente = NuovoCliente(dati, neutro, barbiere);
                cliente.VisualizzaNCellulare = r["visualizzancellulare"] == "X" || r["visualizzancellulare"] == "1";
            }
            var nomeApp = r["nomeapp"] == "" ? "BarberShop" : r["nomeapp"];
            Outbox.Invia("SMS", prefisso + ncellulare, nomeApp + ": benvenuto " + descrizione + ", la tua password è " + neutro.Password);
            return "OK";
        }

        // Login: OK|ID_ClienteNeutro|ID_Cliente|Associato|ID_Barbiere|NomeBarbiere|GUID_ClienteNeutro|GUID_Barbiere|Referral|PayPalID.
        // Not yet a customer of id_barbiere: ID_Cliente, Associato and ID_Barbiere are 0 (the app then associates).
        static object LoginCliente(Archivio dati, Richiesta r)
        {
            var neutro = dati.TrovaClienteNeutro(r["prefissoncellulare"].Trim(), r["ncellulare"].Trim());
            if (neutro == null || neutro.Password != r["password"].Trim())
            {
                return "Numero di cellulare o password errati";
            }
            neutro.NCellulareConfermato = true;
            var barbiere = dati.TrovaBarbiere(r.Intero("id_barbiere"));
            var cliente = barbiere == null ? null : dati.TrovaCliente(neutro.ID, barbiere.ID);
            if (cliente == null)
            {
                return string.Join("|", "OK", neutro.ID, 0, 0, 0, "", neutro.GUID, "", neutro.ReferralCode, neutro.PayPalID);
            }
            return string.Join("|", "OK", neutro.ID, cliente.ID, 1, barbiere.ID, barbiere.Descrizione, neutro.GUID, barbiere.GUID, neutro.ReferralCode, neutro.PayPalID);
        }

        // Makes the account a customer of the shop (or finds it): "OK_<ID_Cliente>".
        static object AssociaBarbiereCliente(Archivio dati, Richiesta r)
        {
            var neutro = dati.TrovaClienteNeutro(r.Intero("id_clienteneutro"));
            var barbiere = dati.TrovaBarbiere(r.Intero("id_barbiere"));
            if (neutro == null || barbiere == null)
            {
                return "NON VALIDO";
            }
            var cliente = dati.TrovaCliente(neutro.ID, barbiere.ID) ?? NuovoCliente(dati, neutro, barbiere);
            return "OK_" + cliente.ID;
        }

        static Cliente NuovoCliente(Archivio dati, ClienteNeutro neutro, Barbiere barbiere)
        {
            var cliente = new Cliente
            {
                ID = Archivio.NuovoID(dati.Clienti, c => c.ID),
                ID_Barbiere = barbiere.ID,
                ID_ClienteNeutro = neutro.ID,
                Descrizione = neutro.Descrizione,
                GUID = Guid.NewGuid().ToString(),
                NCellulare = neutro.PrefissoNCellulare + neutro.NCellulare,
                VisualizzaNCellulare = true
            };
            dati.Clienti.Add(cliente);
            return cliente;
        }

        static object LeggiGUIDBarbiere(Archivio dati, Richiesta r) => dati.TrovaBarbiere(r.Intero("id"))?.GUID ?? "";

        static object LeggiNomeBarbiere(Archivio dati, Richiesta r) => dati.TrovaBarbiere(r.Intero("id"))?.Descrizione ?? "";

        // Has this number (no prefix) logged in at least once? Then the app offers to send the password by e-mail.
        static object LeggiNCellulareConfermato(Archivio dati, Richiesta r)
        {
            var ncellulare = r["ncellulare"].Trim();
            return Archivio.Si(dati.ClientiNeutri.Any(n => n.NCellulare == ncellulare && n.NCellulareConfermato));
        }

        // Password recovery: the password goes by e-mail to emailrisposta when given, else by SMS.
        static object InviaPasswordCliente(Archivio dati, Richiesta r)
        {
            var neutro = dati.TrovaClienteNeutro(r["prefissoncellulare"].Trim(), r["ncellulare"].Trim());
            if (neutro == null)
            {
                return "NON VALIDO";
            }
            var nomeApp = r["nomeapp"] == "" ? "BarberShop" : r["nomeapp"];
            var testo = nomeApp + ": la password del tuo account " + neutro.PrefissoNCellulare + neutro.NCellulare + " è " + neutro.Password;
            if (r["emailrisposta"].Trim() != "")
            {
                Outbox.Invia("e-mail", r["emailrisposta"].Trim(), testo);
            }
            else
            {
                Outbox.Invia("SMS", neutro.PrefissoNCellulare + neutro.NCellulare, testo);
            }
            return "OK";
        }
    }
}
