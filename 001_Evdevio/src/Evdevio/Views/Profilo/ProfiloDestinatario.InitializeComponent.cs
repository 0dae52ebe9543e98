/*
 * Builds in code the page for editing the goods recipient. It has a header with a back swipe or
 * tap and an info icon, a scrolling form of bound, length-limited entries, a horizontal list of
 * payment options, a save button, and a waiting animation spanning all three rows. Styles and
 * colours come from LookupResource, which checks the page's own dictionary before the
 * application's. Texts come from translation bindings. The page dictionary is set first so that
 * later lookups can find its converter.
 */
using Evdevio.Behaviors;
using Evdevio.Converters;
using Evdevio.CustomControls;
using Evdevio.Helpers;
using FFImageLoading.Svg.Forms;
using Prism.Mvvm;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlFilePath("Views\\Profilo\\ProfiloDestinatario.xaml")]
    public partial class ProfiloDestinatario : ContentPage
    {
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "DateTimeOffsetToDateString", new DateTimeOffsetToDateStringConverter() }
            };

            BackgroundColor = LookupResource<Color>("Nero");
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            ViewModelLocator.SetAutowireViewModel(this, true);
            NavigationPage.SetHasNavigationBar(this, false);

            var rootGrid = new Grid
            {
                Margin = new Thickness(0, -1, 0, 0),
                BackgroundColor = LookupResource<Color>("ColoreBgPagina")
            };
            rootGrid.Children.Add(new SvgCachedImage { Style = LookupResource<Style>("Sfumatura") });

            var contentGrid = new Grid
            {
                Margin = new Thickness(0),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(100) },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var backSwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            backSwipe.SetBinding(SwipeGestureRecognizer.CommandProperty, "BackCommand");
            contentGrid.GestureRecognizers.Add(backSwipe);

            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(50) }
                }
            };

            var backButton = new Grid { HorizontalOptions = LayoutOptions.EndAndExpand };
            backButton.Behaviors.Add(CreateTapBehavior("BackCommand"));
            var backIcon = new SvgCachedImage { Style = LookupResource<Style>("Back") };
            backIcon.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, SvgResource("resource://Evdevio.Resources.back.svg"));
            backButton.Children.Add(backIcon);
            headerGrid.Children.Add(backButton, 0, 0);

            var titleLabel = new Label { Style = LookupResource<Style>("Titolo") };
            titleLabel.SetBinding(Label.TextProperty, Translate("DestinatarioMerce"));
            headerGrid.Children.Add(titleLabel, 1, 0);

            var infoIcon = new SvgCachedImage
            {
                WidthRequest = 40,
                HeightRequest = 40,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            infoIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleConferma", converter: new NotBooleanConverter()));
            infoIcon.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, SvgResource("resource://Evdevio.Resources.info2.svg"));
            infoIcon.Behaviors.Add(CreateTapBehavior("AboutCommand"));
            headerGrid.Children.Add(infoIcon, 2, 0);

            contentGrid.Children.Add(headerGrid, 0, 0);

            var formScroll = new ScrollView
            {
                Margin = new Thickness(20, 0, 20, 0),
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            var formStack = new StackLayout
            {
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Start
            };

            var hintLabel = new Label
            {
                Style = LookupResource<Style>("StandarLabel"),
                Margin = new Thickness(5, 10, 5, 5),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = LookupResource<Color>("Giallo")
            };
            hintLabel.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleConferma");
            hintLabel.SetBinding(Label.TextProperty, Translate("CampiVuoitiSeDestinatarioCorrispondeAOrdinante"));
            formStack.Children.Add(hintLabel);

            var detailsGrid = new Grid
            {
                Margin = new Thickness(5, 10, 5, 5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            detailsGrid.Children.Add(CreateFieldLabel("Destinatario"), 0, 0);
            detailsGrid.Children.Add(CreateEntryBorder(CreateEntry("Destinatario", 50)), 1, 0);

            detailsGrid.Children.Add(CreateFieldLabel("Indirizzo"), 0, 1);
            detailsGrid.Children.Add(CreateEntryBorder(CreateEntry("DestinatarioIndirizzo", 25)), 1, 1);

            detailsGrid.Children.Add(CreateFieldLabel("Comune"), 0, 2);
            var townEntry = CreateEntry("DestinatarioComune", 20);
            townEntry.Behaviors.Add(new NoNumbers());
            detailsGrid.Children.Add(CreateEntryBorder(townEntry), 1, 2);

            detailsGrid.Children.Add(CreateFieldLabel("CAPEProvincia"), 0, 3);
            var postalGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            var postalCodeEntry = CreateEntry("DestinatarioCAP", 5);
            postalCodeEntry.Keyboard = Keyboard.Numeric;
            postalCodeEntry.Behaviors.Add(new PlainNumericEntryBehavior());
            postalGrid.Children.Add(CreateEntryBorder(postalCodeEntry), 0, 0);
            postalGrid.Children.Add(CreateEntryBorder(CreateEntry("DestinatarioProvincia", 2)), 1, 0);
            detailsGrid.Children.Add(postalGrid, 1, 3);

            formStack.Children.Add(detailsGrid);

            var paymentScroll = new ScrollView
            {
                HeightRequest = 50,
                Margin = new Thickness(10, 15, 10, 15),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = ScrollOrientation.Horizontal,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            var paymentStack = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal
            };
            paymentStack.SetBinding(BindableLayout.ItemsSourceProperty, "ListaPagamentoMerce");
            var paymentTemplate = new DataTemplate();
            var paymentTemplateLoader = new OrdinamentoTemplateLoader
            {
                parentValues = new object[] { paymentTemplate, paymentStack, paymentScroll, formStack, formScroll, contentGrid, rootGrid, this },
                root = this
            };
            ((IDataTemplate)paymentTemplate).LoadTemplate = paymentTemplateLoader.LoadDataTemplate;
            BindableLayout.SetItemTemplate(paymentStack, paymentTemplate);
            paymentScroll.Content = paymentStack;
            formStack.Children.Add(paymentScroll);

            var saveBorder = new SfBorder
            {
                HeightRequest = 70,
                Margin = new Thickness(0, 20, 0, 30),
                BorderColor = LookupResource<Color>("Giallo"),
                BorderWidth = 0.5
            };
            saveBorder.SetValue(SfBorder.BackgroundColorProperty, Color.Transparent);

            var saveLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent,
                FontAttributes = FontAttributes.Bold,
                FontFamily = LookupResource<string>("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = LookupResource<Color>("Giallo")
            };
            saveLabel.SetBinding(Label.TextProperty, Translate("Salva"));
            saveLabel.Behaviors.Add(CreateTapBehavior("SaveCommand"));
            saveBorder.Content = saveLabel;
            formStack.Children.Add(saveBorder);

            formScroll.Content = formStack;
            contentGrid.Children.Add(formScroll, 0, 1);

            var waitingAnimation = new Lottie.Forms.AnimationView();
            Grid.SetRowSpan(waitingAnimation, 3);
            waitingAnimation.SetBinding(VisualElement.IsVisibleProperty, "IsWaiting");
            waitingAnimation.Style = LookupResource<Style>("Waiting");
            waitingAnimation.SetBinding(VisualElement.IsEnabledProperty, "IsWaiting");
            contentGrid.Children.Add(waitingAnimation);

            rootGrid.Children.Add(contentGrid);
            Content = rootGrid;
        }

        private T LookupResource<T>(string key)
        {
            // Page resources take precedence over application ones. A key missing from both makes
            // the application indexer throw, and a value of another type fails the cast.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }

        private static BindingBase Translate(string key, string stringFormat = null)
        {
            var translation = new TranslateExtension { Text = key };
            if (stringFormat != null)
                translation.StringFormat = stringFormat;
            // The extension is evaluated with no service provider, and the binding it yields is
            // passed straight to SetBinding.
            return ((IMarkupExtension<BindingBase>)translation).ProvideValue(null);
        }

        private static object SvgResource(string uri)
        {
            return new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(uri);
        }

        private static ViewTappedButtonBehavior CreateTapBehavior(string commandPath)
        {
            var behavior = new ViewTappedButtonBehavior();
            behavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            behavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, commandPath);
            return behavior;
        }

        private Label CreateFieldLabel(string textKey)
        {
            var label = new Label
            {
                Style = LookupResource<Style>("StandarLabel"),
                Margin = new Thickness(0, 15, 0, 0)
            };
            // The format appends a colon, so a translated text T shows as "T:".
            label.SetBinding(Label.TextProperty, Translate(textKey, "{0}:"));
            return label;
        }

        private EntryWithoutBorders CreateEntry(string textPath, int maxLength)
        {
            var entry = new EntryWithoutBorders
            {
                Style = LookupResource<Style>("StileEntry"),
                MaxLength = maxLength
            };
            // Entry.Text binds two-way by default, so typing writes back to the view model
            // property.
            entry.SetBinding(Entry.TextProperty, textPath);
            return entry;
        }

        private SfBorder CreateEntryBorder(View content)
        {
            return new SfBorder
            {
                Style = LookupResource<Style>("StileBorderEntry"),
                Margin = new Thickness(0, 15, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BorderWidth = 0.5,
                Content = content
            };
        }
    }
}
