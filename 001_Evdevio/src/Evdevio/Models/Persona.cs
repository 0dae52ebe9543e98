/*
 * Plain record of three strings, Image, Nome and Lavoro, with no logic.
 */
namespace Evdevio.Models
{
    public class Persona
    {
        public string Image { get; set; }
        public string Nome { get; set; }
        public string Lavoro { get; set; }
    }
}
