/*
 * Maps an int ID_Prenotazione to a string ID_PrenotazioneInCalendario and NomeCalendario.
 */
namespace Evdevio.Models
{
    public class PrenotazioneInCalendario
    {
        public int ID_Prenotazione { get; set; }
        public string ID_PrenotazioneInCalendario { get; set; }
        public string NomeCalendario { get; set; }
    }
}
