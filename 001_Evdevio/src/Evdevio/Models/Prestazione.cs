/*
 * Holds the data of one Prestazione record, with three properties that notify bound views when
 * they are set. Most members are plain auto-properties that raise nothing. Only Attivo,
 * ColoreTesto and ID_PostazionePerRiga go through private backing properties and fire
 * PropertyChanged with their own name. The Postazioni and Righe lists stay null until they are
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Xamarin.Forms;

namespace Evdevio.Models
{
    /// <summary>
    /// The nq specifier drops the quotes, so the debugger shows the bare Descrizione text.
    /// </summary>
    [DebuggerDisplay("{Descrizione, nq}")]
    public class Prestazione : INotifyPropertyChanged
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        public decimal Prezzo { get; set; }
        public int NMinuti { get; set; }
        public string Colore { get; set; }
        public string Immagine { get; set; }
        public int ID_Immagine { get; set; }
        public string DescrizioneLunga { get; set; }
        public int NProg { get; set; }
        public DateTimeOffset DataUltimaPrenotazione { get; set; }
        public int Numero { get; set; }
        public decimal PrezzoMax { get; set; }
        public bool NonPrenotabile { get; set; }
        public int ID_GruppoPrestazione { get; set; }
        public string Gruppo { get; set; }

        bool attivo { get; set; }
        /// <summary>
        /// The event fires on every assignment, even when the new value equals the old one.
        /// </summary>
        public bool Attivo
        {
            get
            {
                return attivo;
            }
            set
            {
                attivo = value;
                if (PropertyChanged != null)
                { PropertyChanged(this, new PropertyChangedEventArgs("Attivo")); }
            }
        }

        public bool ConFoto { get; set; }
        public List<int> Postazioni { get; set; }

        Color coloreTesto { get; set; }
        /// <summary>
        /// This is a Xamarin.Forms Color, unlike the string Colore above, and nothing in the class
        /// converts one into the other.
        /// </summary>
        public Color ColoreTesto
        {
            get
            {
                return coloreTesto;
            }
            set
            {
                coloreTesto = value;
                if (PropertyChanged != null)
                { PropertyChanged(this, new PropertyChangedEventArgs("ColoreTesto")); }
            }
        }

        public bool Pacchetto { get; set; }

        public List<int> Righe { get; set; }

        int id_postazionePerRiga { get; set; }
        /// <summary>
        /// Notifies the same way as Attivo. Writing the private backing property directly from
        /// inside the class raises no event.
        /// </summary>
        public int ID_PostazionePerRiga
        {
            get
            {
                return id_postazionePerRiga;
            }
            set
            {
                id_postazionePerRiga = value;
                if (PropertyChanged != null)
                { PropertyChanged(this, new PropertyChangedEventArgs("ID_PostazionePerRiga")); }
            }
        }
        public bool ChiediPerOgniRigaPostazione { get; set; }
        public decimal Caparra { get; set; }
        public int ID_PrestazionePacchetto { get; set; }    //Nei pacchetti, è l'id della prestazione principale per recuperarne la descrizione 'lunga'

        //Non serializzati
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
