/*
 * Describes one named element for display. FolderName, Tipo, Nome and NomeCompleto raise
 * PropertyChanged on every set so bound views update, while ImageFolder is plain and sends no
 * notice. Each notifying property keeps its value in a private auto-property with the lower-case
 * name.
 */
using System.ComponentModel;

namespace Evdevio.Models
{
    [System.Diagnostics.DebuggerDisplay("{Nome, nq}")]

    public class ElementoBlob : INotifyPropertyChanged
    {
        public string ImageFolder { get; set; }
        string foldername { get; set; }
        public string FolderName { get { return foldername; } set { foldername = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FolderName")); } }
        string tipo { get; set; }
        public string Tipo { get { return tipo; } set { tipo = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Tipo")); } }
        string nome { get; set; }
        public string Nome { get { return nome; } set { nome = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Nome")); } }
        string nomecompleto { get; set; }
        /// <summary>
        /// Set independently; nothing here builds it from FolderName and Nome.
        /// </summary>
        public string NomeCompleto { get { return nomecompleto; } set { nomecompleto = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NomeCompleto")); } }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
