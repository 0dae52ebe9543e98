using Evdevio.Helpers;
using Evdevio.ViewModels;
using Evdevio.Views;
using Plugin.CurrentActivity;
using Xunit;

namespace Evdevio.Tests
{
    [Collection("Telefono")]
    public class AvvioTests
    {
        [Fact]
        public void UnNuovoTelefonoApreFirstPage()
        {
            var telefono = new Telefono().Avvia();

            Assert.IsType<FirstPage>(telefono.Pagina);
            telefono.ViewModel<FirstPageViewModel>();
            // A fresh phone has no stored customer, so the ID is 0.
            Assert.Equal(0, App.ID_Cliente);
            Assert.Equal("#000000", CrossCurrentActivity.Current.Activity.Window.StatusBarColor.ToString());
        }

        [Fact]
        public void IlClienteMemorizzatoVieneRilettoAlProssimoAvvio()
        {
            var telefono = new Telefono().Avvia();
            // Wait because the writes are asynchronous, and the second start must find them
            // already on disk.
            ScriviLeggiDatiLocali.ScriviID_Cliente(42).Wait();
            ScriviLeggiDatiLocali.ScriviID_Barbiere(7).Wait();

            // A second Telefono on the same Cartella means a new start that reads the stored IDs
            // back.
            new Telefono(telefono.Cartella).Avvia();

            Assert.Equal(42, App.ID_Cliente);
            Assert.Equal(7, App.ID_Barbiere);
        }

        [Fact]
        public void IlTestoScrittoNellaPaginaArrivaAlViewModel()
        {
            var telefono = new Telefono().Avvia();
            var pagina = (FirstPage)telefono.Pagina;
            var vm = telefono.ViewModel<FirstPageViewModel>();

            vm.Nome = "Mario";
            // Children[1] depends on the page's layout order, ScrollView > StackLayout. The
            // binding is checked in both directions.
            var entry = (Xamarin.Forms.Entry)((Xamarin.Forms.StackLayout)((Xamarin.Forms.ScrollView)pagina.Content).Content).Children[1];
            Assert.Equal("Mario", entry.Text);
            entry.Text = "Luigi";
            Assert.Equal("Luigi", vm.Nome);
        }
    }
}
