/*
 * Xamarin.Forms page code-behind whose layout comes from its compiled XAML; construction only
 * loads that markup.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaSceltaPostazioneConFoto : ContentPage
    {
        public PrenotaSceltaPostazioneConFoto()
        {
            // Builds the XAML-declared controls; named elements stay null until this returns.
            InitializeComponent();
        }
    }
}
