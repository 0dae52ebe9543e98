/*
 * Builds the page layout in code and binds its controls to view-model properties.
 */
using Xamarin.Forms;

namespace Evdevio.Views
{
    public partial class GestionePrenotazioni : ContentPage
    {
        /// <summary>
        /// All body children land in the grid's single cell, so later children overlay earlier
        /// ones.
        /// </summary>
        private void InitializeComponent()
        {
            var backButton = new ImageButton { BackgroundColor = Color.Transparent };
            backButton.SetBinding(ImageButton.CommandProperty, "BackCommand");

            var nessunaPrenotazione = new StackLayout();
            nessunaPrenotazione.SetBinding(IsVisibleProperty, "ListaVuota");

            var refreshView = new RefreshView();
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsWaiting");
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");

            var listaVuota = new StackLayout();
            var prenotazioni = new CollectionView { EmptyView = listaVuota };
            prenotazioni.SetBinding(ItemsView.ItemsSourceProperty, "ListaDaVisualizzare");
            listaVuota.SetBinding(IsVisibleProperty, "ListaVuota");
            refreshView.Content = prenotazioni;

            var addButton = new ImageButton { BackgroundColor = Color.Transparent };
            addButton.SetBinding(IsVisibleProperty, "IsVisiblePrenota");
            addButton.SetBinding(ImageButton.CommandProperty, "AddCommand");

            var attesa = new ActivityIndicator();
            attesa.SetBinding(ActivityIndicator.IsRunningProperty, "IsWaiting");
            attesa.SetBinding(IsVisibleProperty, "IsWaiting");

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { backButton }
            };

            var body = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
            body.Children.Add(nessunaPrenotazione);
            body.Children.Add(refreshView);
            body.Children.Add(addButton);
            body.Children.Add(attesa);

            Content = new StackLayout
            {
                Children = { header, body }
            };
        }
    }
}
