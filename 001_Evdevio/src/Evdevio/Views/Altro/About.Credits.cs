/*
 * Shows a page bound to the view model it is given, and builds a two-column row template for
 * credit entries. The template binds each entry's Name and Object to styled labels, and looks up
 * fonts and colors from the page's resources first, then from the application's.
 */
using Evdevio.Models;
using Evdevio.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class About : ContentPage
    {
        public About(AboutViewModel vm)
        {
            InitializeComponent();
            // Setting the context after InitializeComponent lets bindings declared in XAML resolve
            // against the supplied view model.
            BindingContext = vm;
        }

        private DataTemplate CreateCreditTemplate()
        {
            // The factory runs once for each item the template renders, so every row gets its own
            // grid and labels and repeats the resource lookups.
            return new DataTemplate(() =>
            {
                // Star widths 6 and 4 split the row width 60/40, so on a 300-unit row the name
                // column gets 180 and the object column gets 120.
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Margin = new Thickness(0, 5, 0, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                var nameLabel = new Label
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontFamily = (string)FindResource("HelveticaNeue"),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = (Color)FindResource("GrigioChiarissimo")
                };
                // The path is resolved against each item's binding context, and nameof keeps it
                // matched to the Credits property name.
                nameLabel.SetBinding(Label.TextProperty, nameof(Credits.Name));
                grid.Children.Add(nameLabel);

                var objectLabel = new Label
                {
                    Margin = new Thickness(10, 0, 2, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontFamily = (string)FindResource("HelveticaNeue"),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = (Color)FindResource("GrigioChiarissimo")
                };
                // Without this the label stays in column 0 and overlaps the name label.
                Grid.SetColumn(objectLabel, 1);
                objectLabel.SetBinding(Label.TextProperty, nameof(Credits.Object));
                grid.Children.Add(objectLabel);

                return grid;
            });
        }

        private object FindResource(string key)
        {
            // A key found on the page takes precedence over the same key at application level.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // The indexer throws when the key is missing here too, and the callers' casts throw if
            // the value has another type.
            return Application.Current.Resources[key];
        }
    }
}
