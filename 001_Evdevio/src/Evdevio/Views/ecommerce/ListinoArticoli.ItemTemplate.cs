/*
 * Builds in code the visual tree for one article row of the list page: a grid holding the image,
 * description, offer icon and price column, each bound to properties of the row's binding context.
 * LoadDataTemplate builds a new tree on each call and returns the outer grid. FindResource
 * resolves colours and font names by searching parentValues before falling back to the application
 * resources. Tapping a row runs SelectItemCommand on the page view model. The price rows switch
 * visibility on InOfferta, so a row shows either the regular price or the offer price with the
 * struck-through old price.
 */
using Evdevio.Converters;
using Evdevio.ViewModels;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views;

[XamlFilePath("Views\\ecommerce\\ListinoArticoli.xaml")]
public partial class ListinoArticoli : ContentPage
{
	private sealed partial class ArticoloTemplateLoader
	{
		/// <summary>
		/// Parents searched in order by FindResource; it must be assigned before LoadDataTemplate
		/// runs, since iterating a null array throws.
		/// </summary>
		internal object[] parentValues;

		internal object LoadDataTemplate()
		{
			// Columns are 85 wide for the image, star for the description and 100 for prices; rows
			// are 80 and 20 high. Children given no Grid.SetRow or SetColumn land in row 0, column
			// 0, so the BoxView, activity indicator and image overlap there.
			var itemGrid = new Grid
			{
				RowSpacing = 0.0,
				ColumnSpacing = 0.0,
				Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(85.0) },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = new GridLength(100.0) }
				},
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(80.0) },
					new RowDefinition { Height = new GridLength(20.0) }
				}
			};

			var tapGesture = new TapGestureRecognizer();
			// The relative source walks up to the nearest binding context of type
			// ListinoArticoliViewModel, so the command comes from the page's view model rather
			// than the row item.
			tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectItemCommand",
				source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ListinoArticoliViewModel))));
			// "." passes the row's own item as the command parameter.
			tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			itemGrid.GestureRecognizers.Add(tapGesture);

			// Background of the image cell, with only the top-left corner rounded.
			itemGrid.Children.Add(new BoxView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = FindResource<Color>("ColoreBoxArticolo"),
				CornerRadius = new CornerRadius(20.0, 0.0, 0.0, 0.0)
			});

			var activityIndicator = new ActivityIndicator
			{
				WidthRequest = 10.0,
				HeightRequest = 10.0,
				VerticalOptions = LayoutOptions.Center,
				Color = new Color(0.7568627595901489, 0.5843137502670288, 0.33725491166114807, 1.0)
			};
			// Only IsRunning is bound, not IsVisible, so the indicator stays in the layout when it
			// is stopped.
			activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsVisibleActivityIndicator");
			itemGrid.Children.Add(activityIndicator);

			var image = new Image
			{
				WidthRequest = 65.0,
				HeightRequest = 65.0,
				Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			image.SetBinding(Image.SourceProperty, "Immagine");
			// The 65x65 image, bound to Immagine, is wrapped in a PancakeView and centred in the
			// 85-wide first column.
			itemGrid.Children.Add(new PancakeView
			{
				WidthRequest = 65.0,
				HeightRequest = 65.0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = image
			});

			// Star row for the description and auto row for the offer icon below it.
			var descriptionGrid = new Grid
			{
				Margin = new Thickness(5.0, 0.0, 0.0, 0.0),
				VerticalOptions = LayoutOptions.StartAndExpand,
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Star },
					new RowDefinition { Height = GridLength.Auto }
				}
			};
			Grid.SetColumn(descriptionGrid, 1);

			var descriptionLabel = new Label
			{
				FontAttributes = FontAttributes.None,
				FontFamily = FindResource<string>("HelveticaNeue"),
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				LineBreakMode = LineBreakMode.TailTruncation,
				MaxLines = 2,
				TextColor = FindResource<Color>("ColoreTesto")
			};
			descriptionLabel.SetBinding(Label.TextProperty, "Descrizione");
			descriptionGrid.Children.Add(descriptionLabel);

			var offerIcon = new SvgCachedImage
			{
				WidthRequest = 30.0,
				HeightRequest = 30.0,
				Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start,
				DownsampleToViewSize = true
			};
			Grid.SetRow(offerIcon, 1);
			offerIcon.SetBinding(VisualElement.IsVisibleProperty, "InOfferta");
			// The icon comes from an embedded SVG through FFImageLoading's source converter and is
			// shown only while InOfferta is true.
			offerIcon.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Evdevio.Resources.onsaleyellow.svg"));
			descriptionGrid.Children.Add(offerIcon);
			itemGrid.Children.Add(descriptionGrid);

			var priceColumn = new StackLayout
			{
				Spacing = 5.0,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand
			};
			Grid.SetColumn(priceColumn, 2);

			// Shared label factory: the font family is fixed, while the size and colour resource
			// key vary per label.
			Label CreatePriceLabel(NamedSize size, string colorKey) => new Label
			{
				FontFamily = FindResource<string>("HelveticaNeue"),
				FontSize = Device.GetNamedSize(size, typeof(Label)),
				TextColor = FindResource<Color>(colorKey)
			};

			var regularPriceRow = new StackLayout
			{
				Spacing = 0.0,
				Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Orientation = StackOrientation.Horizontal
			};
			// NotBooleanConverter inverts InOfferta. With InOfferta false, this row shows and both
			// offer rows hide; with true, the reverse happens.
			regularPriceRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("InOfferta", converter: new NotBooleanConverter()));
			var regularPriceLabel = CreatePriceLabel(NamedSize.Medium, "Giallo");
			regularPriceLabel.SetBinding(Label.TextProperty, "PrezzoVendita");
			regularPriceRow.Children.Add(regularPriceLabel);
			var regularCurrencyLabel = CreatePriceLabel(NamedSize.Medium, "Giallo");
			regularCurrencyLabel.Text = " €";
			regularPriceRow.Children.Add(regularCurrencyLabel);
			priceColumn.Children.Add(regularPriceRow);

			var offerPriceRow = new StackLayout
			{
				Spacing = 0.0,
				Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Horizontal
			};
			offerPriceRow.SetBinding(VisualElement.IsVisibleProperty, "InOfferta");
			var offerPriceLabel = CreatePriceLabel(NamedSize.Medium, "Giallo");
			offerPriceLabel.SetBinding(Label.TextProperty, "PrezzoVenditaInOfferta");
			offerPriceRow.Children.Add(offerPriceLabel);
			var offerCurrencyLabel = CreatePriceLabel(NamedSize.Medium, "Giallo");
			offerCurrencyLabel.Text = " €";
			offerPriceRow.Children.Add(offerCurrencyLabel);
			priceColumn.Children.Add(offerPriceRow);

			var oldPriceRow = new StackLayout
			{
				Spacing = 0.0,
				Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Horizontal
			};
			oldPriceRow.SetBinding(VisualElement.IsVisibleProperty, "InOfferta");
			var oldPriceLabel = CreatePriceLabel(NamedSize.Micro, "ColoreTestoStrikethrough");
			oldPriceLabel.TextDecorations = TextDecorations.Strikethrough;
			// Unlike the bound prices above, the struck-through old price is formatted with two
			// decimals. For example, 1234.5 shows as 1234.50, without digit grouping.
			oldPriceLabel.SetBinding(Label.TextProperty, new Binding("PrezzoVendita", stringFormat: "{0:##0.00}"));
			oldPriceRow.Children.Add(oldPriceLabel);
			var oldCurrencyLabel = CreatePriceLabel(NamedSize.Micro, "ColoreTestoStrikethrough");
			oldCurrencyLabel.Text = " €";
			oldPriceRow.Children.Add(oldCurrencyLabel);
			priceColumn.Children.Add(oldPriceRow);

			itemGrid.Children.Add(priceColumn);

			// Empty grid spanning all three columns of the 20-high bottom row.
			var bottomGrid = new Grid();
			Grid.SetRow(bottomGrid, 1);
			Grid.SetColumnSpan(bottomGrid, 3);
			itemGrid.Children.Add(bottomGrid);

			return itemGrid;
		}

		/// <summary>
		/// Returns the value under the given key from the first parent whose resources hold it,
		/// otherwise from the application resources.
		/// </summary>
		private T FindResource<T>(string key)
		{
			T Convert(object value)
			{
				switch (value)
				{
					// OnPlatform and OnIdiom values convert implicitly to T, choosing the entry
					// for the current platform or idiom, so a plain cast would fail on them.
					case OnPlatform<T> onPlatform:
						return onPlatform;
					case OnIdiom<T> onIdiom:
						return onIdiom;
					default:
						return (T)value;
				}
			}

			foreach (object parent in parentValues)
			{
				// Checking IsResourcesCreated first avoids touching the Resources property on
				// parents that have no dictionary yet.
				if (parent is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out object value))
				{
					return Convert(value);
				}
			}
			// This fallback uses the dictionary indexer, which throws when the key is absent.
			return Convert(Application.Current.Resources[key]);
		}
	}
}
