/*
 * Defines a Xamarin.Forms page whose constructor loads its compiled XAML, plus a factory for a
 * list row template that lays out each RigaDocumento item as one grid row of five labels bound to
 * its properties.
 */
using Evdevio.Helpers;
using Evdevio.Models;
using Evdevio.Resources;
using Evdevio.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioDocumento : ContentPage
    {
        public DettaglioDocumento()
        {
            // This builds the XAML-declared controls, so it must run before any named element of
            // the page is used.
            InitializeComponent();
        }

        private static DataTemplate CreaTemplateRiga()
        {
            // The lambda runs once per created cell, so every row gets its own Grid and labels
            // instead of sharing one instance.
            return new DataTemplate(() =>
            {
                // Only the second column is Star, so Descrizione takes whatever width the four
                // Auto columns leave.
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };

                var quantita = new Label();
                // The path comes from nameof, so a property rename keeps the binding in step; it
                // resolves against each row's RigaDocumento binding context.
                quantita.SetBinding(Label.TextProperty, nameof(RigaDocumento.Quantita));
                grid.Children.Add(quantita, 0, 0);

                var descrizione = new Label();
                descrizione.SetBinding(Label.TextProperty, nameof(RigaDocumento.Descrizione));
                grid.Children.Add(descrizione, 1, 0);

                var prezzo = new Label();
                prezzo.SetBinding(Label.TextProperty, nameof(RigaDocumento.Prezzo));
                grid.Children.Add(prezzo, 2, 0);

                var sconto = new Label();
                sconto.SetBinding(Label.TextProperty, nameof(RigaDocumento.Sconto));
                grid.Children.Add(sconto, 3, 0);

                var importo = new Label();
                importo.SetBinding(Label.TextProperty, nameof(RigaDocumento.Importo));
                grid.Children.Add(importo, 4, 0);

                // Wrapping the grid in a ViewCell lets the template serve as a ListView cell.
                return new ViewCell { View = grid };
            });
        }
    }
}
