/*
 * Plain data holder for one entry with identity, address, coordinates, distance, links and display
 * flags. Every property is a public get/set with no logic and no change notification, and the
 * debugger shows Descrizione unquoted.
 */
using System;

namespace Evdevio.Models
{
    [System.Diagnostics.DebuggerDisplay("{Descrizione, nq}")]
    public class BarbiereInRicercaDaCliente
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        public string Indirizzo { get; set; }
        public bool InAttesa { get; set; }
        public bool Registrato { get; set; }
        public bool Listino { get; set; }
        public int ID_Cliente { get; set; }
        public string GUID { get; set; }
        public string Logo { get; set; }
        public Double Latitudine { get; set; }
        public Double Longitudine { get; set; }
        /// <summary>
        /// Distanza is a float while Latitudine and Longitudine are Double, so values stored here
        /// keep less precision than the coordinates.
        /// </summary>
        public float Distanza { get; set; }
        public string PayPalID { get; set; }
        public string Facebook { get; set; }
        public string Instagram { get; set; }
        public bool IsVisibleLogo { get; set; }
        public string Colore { get; set; }
    }
}
