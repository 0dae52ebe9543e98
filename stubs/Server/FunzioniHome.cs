// Stand-in for the shop's backend (Azure Functions): the endpoints the home page reads
// (MainPageViewModel, LeggiInformazioniMancanti, App.xaml.cs): menu, customer, next booking, shop settings.
namespace Server
{
    public static class FunzioniHome
    {
        public static void Aggiungi(Dictionary<string, Funzione> funzioni)
        {
            funzioni["LeggiPosizioniBarraCliente"] = LeggiPosizioniBarraCliente;
            funzioni["LeggiIDUltimoMessaggio"] = (dati, r) => dati.MessaggiDi(r.Intero("id")).Select(m => m.ID).DefaultIfEmpty(0).Max().ToString();
            funzioni["LeggiCliente"] = LeggiCliente;
            funzioni["ContaPrenotazioniCliente"] = ContaPrenotazioniCliente;
            funzioni["ProssimaPrenotazioneCliente"] = ProssimaPrenotazioneCliente;
            funzioni["PossoPrenotare"] = PossoPrenotare;
            funzioni["PossoPrenotareMultipla"] = PossoPrenotareMultipla;
            funzioni["LeggiBarbiereMessaggioClienti"] = (dati, r) => dati.TrovaBarbiere(r.Intero("id"))?.MessaggioClienti ?? "";
            funzioni["LeggiBacheca"] = (dati, r) => dati.TrovaBarbiere(r.Intero("id"))?.Bacheca ?? "";
            funzioni["LeggiConGalleriaFotoBarbiere"] = (dati, r) => Archivio.Si(dati.TrovaBarbiere(r.Intero("id"))?.ConGalleriaFoto == true);
            funzioni["LeggiAppPersonalizzata"] = (dati, r) => Archivio.Si(dati.TrovaBarbiere(r.Intero("id"))?.AppPersonalizzata == true);
            funzioni["LeggiSocialBarbiere"] = LeggiSocialBarbiere;
            funzioni["LeggiBuonCompleannoEDataNascitaCliente"] = LeggiBuonCompleannoEDataNascitaCliente;
            funzioni["ModificaClienteNeutro"] = (dati, r) => AggiungiDispositivo(dati, r.Intero("id"), r["tokenFCM"]);
            funzioni["AddDeviceUser"] = (dati, r) => AggiungiDispositivo(dati, r.Intero("id"), r["device"]);
            funzioni["LeggiMinVersionApp"] = LeggiMinVersionApp;
        }

        // The home page's entries by NPosizione: 0-3 bottom bar, then the drawer.
        static object LeggiPosizioniBarraCliente(Archivio dati, Richiesta r)
        {
            var barbiere = dati.TrovaBarbiere(r.Intero("id"));
            return barbiere == null ? new List<PosizioneBarraCliente>() : barbiere.PosizioniBarra.OrderBy(p => p.NPosizione).ToList();
        }

        // id = ID_Cliente: the app's Cliente; unknown id = JSON null.
        static object LeggiCliente(Archivio dati, Richiesta r)
        {
            var c = dati.TrovaCliente(r.Intero("id"));
            if (c == null)
            {
                return null;
            }
            return new { c.ID, c.Descrizione, c.Bloccato, c.Rating, c.GUID, c.NCellulare, c.Foto, c.Colore, c.VisualizzaNCellulare };
        }

        // id = ID_Cliente: how many bookings from now on.
        static object ContaPrenotazioniCliente(Archivio dati, Richiesta r)
        {
            return dati.PrenotazioniDi(r.Intero("id")).Count(p => p.DataOra >= Archivio.Adesso).ToString();
        }

        // senzarating "": the next booking from the phone's now on; "X": the latest booking already started
        // and not yet rated (or declined). A list with that one booking, or [].
        static object ProssimaPrenotazioneCliente(Archivio dati, Richiesta r)
        {
            var adesso = Archivio.Adesso;
            try
            {
                adesso = new DateTime(r.Intero("anno"), r.Intero("mese"), r.Intero("giorno"), r.Intero("ora"), r.Intero("minuti"), 0);
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            var prenotazioni = dati.PrenotazioniDi(r.Intero("id_cliente"));
            var scelta = r["senzarating"] == "X"
                ? prenotazioni.Where(p => p.DataOra <= adesso && !p.ConRating).LastOrDefault()
                : prenotazioni.FirstOrDefault(p => p.DataOra >= adesso);
            var risposta = new List<PrenotazioneInChiaro>();
            if (scelta != null)
            {
                risposta.Add(dati.InChiaro(scelta));
            }
            return risposta;
        }

        static object PossoPrenotare(Archivio dati, Richiesta r)
        {
            return Archivio.Si(dati.PuoPrenotare(dati.TrovaCliente(r.Intero("id_cliente"))));
        }

        // Periodic bookings: as PossoPrenotare, and the customer must be enabled for them.
        static object PossoPrenotareMultipla(Archivio dati, Richiesta r)
        {
            var cliente = dati.TrovaCliente(r.Intero("id_cliente"));
            return Archivio.Si(dati.PuoPrenotare(cliente) && cliente.AbilitatoPeriodiche);
        }

        // instagram|facebook ("" = none).
        static object LeggiSocialBarbiere(Archivio dati, Richiesta r)
        {
            var barbiere = dati.TrovaBarbiere(r.Intero("id"));
            return barbiere == null ? "" : barbiere.Instagram + "|" + barbiere.Facebook;
        }

        // id = ID_Cliente: birthday promo of his shop on/off | day | month | year of birth (0|0|0 = unknown).
        static object LeggiBuonCompleannoEDataNascitaCliente(Archivio dati, Richiesta r)
        {
            var cliente = dati.TrovaCliente(r.Intero("id"));
            if (cliente == null)
            {
                return "False|0|0|0";
            }
            var attiva = dati.TrovaBarbiere(cliente.ID_Barbiere)?.BuonCompleanno == true;
            return string.Join("|", Archivio.Si(attiva), cliente.GiornoNascita, cliente.MeseNascita, cliente.AnnoNascita);
        }

        // The push token of the account's device (ModificaClienteNeutro: tokenFCM; AddDeviceUser: device).
        static object AggiungiDispositivo(Archivio dati, int id_clienteneutro, string token)
        {
            var neutro = dati.TrovaClienteNeutro(id_clienteneutro);
            if (neutro == null || token.Trim() == "")
            {
                return "NON VALIDO";
            }
            if (!neutro.Dispositivi.Contains(token))
            {
                neutro.Dispositivi.Add(token);
            }
            return "OK";
        }

        // minIos|minAndroid|androidStoreUrl|iosStoreUrl of the shop (id) or of the app (bundleid).
        static object LeggiMinVersionApp(Archivio dati, Richiesta r)
        {
            var barbiere = r.Ha("id")
                ? dati.TrovaBarbiere(r.Intero("id"))
                : dati.Barbieri.FirstOrDefault(b => b.BundleId != "" && b.BundleId == r["bundleid"]);
            if (barbiere == null)
            {
                return "";
            }
            return string.Join("|", barbiere.MinVersionIos, barbiere.MinVersionAndroid, barbiere.StoreAndroid, barbiere.StoreIos);
        }
    }
}
