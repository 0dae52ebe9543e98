/*
 * Plain record with ID, Descrizione, a Bloccato flag, an int Rating, and GUID, phone, photo and
 * colour strings, with no logic or change notification.
 */
namespace Evdevio.Models
{
    public class Cliente
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        public bool Bloccato { get; set; }
        public int Rating { get; set; }
        public string GUID { get; set; }
        public string NCellulare { get; set; }
        public string Foto { get; set; }
        public string Colore { get; set; }
        public bool VisualizzaNCellulare { get; set; }
    }
}
