/*
 * Builds, as a DataTemplate, the view for each sort option shown on this page. Each item gets a
 * new grid: a small dot in the top centre cell, a description label below it, and a thin white
 * separator on each side spanning both rows. The dot, label and separators bind to properties of
 * the item. Tapping anywhere on the grid runs the page view model's selection command with the
 * item as its argument.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Navigation;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Acr.UserDialogs;
using Evdevio.Models;
using Evdevio.ViewModels;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views\\Listino\\ListinoPrestazioni.xaml")]
    public partial class ListinoPrestazioni : ContentPage
    {
        /// <summary>
        /// The getter makes a new DataTemplate on every read, and that template calls
        /// CreaElementoOrdinamento once for each item it realises.
        /// </summary>
        public DataTemplate OrdinamentoTemplate => new DataTemplate(CreaElementoOrdinamento);

        View CreaElementoOrdinamento()
        {
            // Three columns (auto, star, auto) keep the separators at the edges and the content
            // centred between them. The auto row holds the dot and the star row holds the label.
            var griglia = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                WidthRequest = 120,
                HeightRequest = 0,
                Margin = new Thickness(0, 0, 0, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var tap = new TapGestureRecognizer();
            // The command is resolved on the nearest ancestor whose BindingContext is a
            // ListinoPrestazioniViewModel. A plain path would instead look for the command on the
            // item itself.
            tap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("SelectOrdinamentoCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ListinoPrestazioniViewModel))));
            // The path "." passes the tapped item's own binding context as the command parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            griglia.GestureRecognizers.Add(tap);

            // A corner radius of 2.5 on a 5 by 5 box makes it a circle. It lands in row 0, column
            // 1.
            var sfera = new BoxView
            {
                WidthRequest = 5,
                HeightRequest = 5,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = new CornerRadius(2.5)
            };
            Grid.SetColumn(sfera, 1);
            sfera.SetBinding(VisualElement.BackgroundColorProperty, "ColoreSfera");
            griglia.Children.Add(sfera);

            var separatoreSinistro = new BoxView
            {
                WidthRequest = 0.3,
                Margin = new Thickness(0, 2, 0, 2),
                Color = Color.White
            };
            // With no column set, this separator sits in column 0.
            Grid.SetRowSpan(separatoreSinistro, 2);
            separatoreSinistro.SetBinding(VisualElement.OpacityProperty, "Opacity");
            griglia.Children.Add(separatoreSinistro);

            var descrizione = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(descrizione, 1);
            Grid.SetColumn(descrizione, 1);
            object fontFamily;
            // Page resources are checked before application resources. If neither has the key, the
            // label keeps its default font.
            if (Resources.TryGetValue("HelveticaNeue", out fontFamily)
                || (Application.Current != null && Application.Current.Resources.TryGetValue("HelveticaNeue", out fontFamily)))
            {
                descrizione.FontFamily = (string)fontFamily;
            }
            descrizione.SetBinding(Label.TextColorProperty, "ColorePeriodo");
            descrizione.SetBinding(Label.TextProperty, "descrizione");
            griglia.Children.Add(descrizione);

            var separatoreDestro = new BoxView
            {
                WidthRequest = 0.6,
                Margin = new Thickness(0, 2, 0, 2),
                Color = Color.White
            };
            Grid.SetRowSpan(separatoreDestro, 2);
            Grid.SetColumn(separatoreDestro, 2);
            // Both separators bind to the item's "Opacity" value.
            separatoreDestro.SetBinding(VisualElement.OpacityProperty, "Opacity");
            griglia.Children.Add(separatoreDestro);

            return griglia;
        }
    }
}
