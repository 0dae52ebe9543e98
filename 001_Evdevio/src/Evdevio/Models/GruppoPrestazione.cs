/*
 * Plain record of ID, Descrizione and an int NProg, shown by Descrizione in the debugger.
 */
namespace Evdevio.Models
{
    [System.Diagnostics.DebuggerDisplay("{Descrizione, nq}")]
    public class GruppoPrestazione
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        public int NProg { get; set; }
    }
}
