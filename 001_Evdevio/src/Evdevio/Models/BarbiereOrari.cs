/*
 * Stores time values as strings, four for each of the seven prefixes Lun to Dom: a Mattina start
 * and end and a Pomeriggio start and end. That gives 28 time properties, plus ID and OrarioUnico.
 * The class parses nothing, so the string format and whether each Inizio precedes its Fine are
 * left to whoever fills and reads it.
 */
namespace Evdevio.Models
{
    public class BarbiereOrari
    {
        public int ID { get; set; }
        public string LunMattinaInizio { get; set; }
        public string LunMattinaFine { get; set; }
        public string LunPomeriggioInizio { get; set; }
        public string LunPomeriggioFine { get; set; }
        public string MarMattinaInizio { get; set; }
        public string MarMattinaFine { get; set; }
        public string MarPomeriggioInizio { get; set; }
        public string MarPomeriggioFine { get; set; }
        public string MerMattinaInizio { get; set; }
        public string MerMattinaFine { get; set; }
        public string MerPomeriggioInizio { get; set; }
        public string MerPomeriggioFine { get; set; }
        public string GioMattinaInizio { get; set; }
        public string GioMattinaFine { get; set; }
        public string GioPomeriggioInizio { get; set; }
        public string GioPomeriggioFine { get; set; }
        public string VenMattinaInizio { get; set; }
        public string VenMattinaFine { get; set; }
        public string VenPomeriggioInizio { get; set; }
        public string VenPomeriggioFine { get; set; }
        public string SabMattinaInizio { get; set; }
        public string SabMattinaFine { get; set; }
        public string SabPomeriggioInizio { get; set; }
        public string SabPomeriggioFine { get; set; }
        public string DomMattinaInizio { get; set; }
        public string DomMattinaFine { get; set; }
        public string DomPomeriggioInizio { get; set; }
        public string DomPomeriggioFine { get; set; }
        /// <summary>
        /// A separate flag: nothing here clears or ignores the Pomeriggio properties when it is
        /// set, so readers decide how to combine them.
        /// </summary>
        public bool OrarioUnico { get; set; }
    }
}
