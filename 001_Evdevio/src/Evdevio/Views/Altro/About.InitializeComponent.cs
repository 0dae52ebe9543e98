/*
 * Builds the About page in code, binding its texts, lists and tap commands to the page's binding
 * context.
 */
using Evdevio.Behaviors;
using Evdevio.Helpers;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Lottie.Forms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    public partial class About : ContentPage
    {
        /// <summary>
        /// The waiting animation is added last and spans all three rows, so it draws above the
        /// other content.
        /// </summary>
        private void InitializeComponent()
        {
            ViewTappedButtonBehavior TapBehavior(string commandPath)
            {
                var behavior = new ViewTappedButtonBehavior();
                behavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
                behavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, commandPath);
                return behavior;
            }

            BindingBase Translate(string text)
            {
                var extension = new TranslateExtension { Text = text };
                return ((IMarkupExtension<BindingBase>)extension).ProvideValue(null);
            }

            object SvgSource(string resource)
            {
                return new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(resource);
            }

            BackgroundColor = (Color)Application.Current.Resources["Nero"];
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

            var pageGrid = new Grid();
            pageGrid.BackgroundColor = (Color)Application.Current.Resources["ColoreBgPagina"];

            var shading = new SvgCachedImage();
            shading.Margin = new Thickness(0, -1, 0, 0);
            shading.Aspect = Aspect.AspectFill;
            shading.SetValue(CachedImage.SourceProperty, SvgSource("resource://Evdevio.Resources.sfumatura.svg"));
            pageGrid.Children.Add(shading);

            var mainGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(100) },
                    new ColumnDefinition { Width = new GridLength(50) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(100) },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(80) }
                }
            };

            var swipeBack = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipeBack.SetBinding(SwipeGestureRecognizer.CommandProperty, "BackCommand");
            mainGrid.GestureRecognizers.Add(swipeBack);

            // Header
            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(50) }
                }
            };
            Grid.SetColumnSpan(headerGrid, 3);

            var backGrid = new Grid { HorizontalOptions = LayoutOptions.EndAndExpand };
            backGrid.Behaviors.Add(TapBehavior("BackCommand"));

            var backImage = new SvgCachedImage();
            backImage.Style = (Style)Application.Current.Resources["Back"];
            backImage.SetValue(CachedImage.SourceProperty, SvgSource("resource://Evdevio.Resources.back.svg"));
            backGrid.Children.Add(backImage);
            headerGrid.Children.Add(backGrid);

            var titleLabel = new Label();
            Grid.SetColumn(titleLabel, 1);
            titleLabel.Style = (Style)Application.Current.Resources["Titolo"];
            titleLabel.SetBinding(Label.TextProperty, Translate("FattaDaNoi"));

            var tokenTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tokenTap.SetBinding(TapGestureRecognizer.CommandProperty, "TokenCommand");
            titleLabel.GestureRecognizers.Add(tokenTap);
            headerGrid.Children.Add(titleLabel);

            mainGrid.Children.Add(headerGrid);

            // Version
            var versionLabel = new Label
            {
                Margin = new Thickness(0, 10, 10, 10),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                FontFamily = (string)Application.Current.Resources["HelveticaNeue"],
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = (Color)Application.Current.Resources["Giallo"]
            };
            Grid.SetColumnSpan(versionLabel, 3);
            versionLabel.SetBinding(Label.TextProperty, "Versione");
            mainGrid.Children.Add(versionLabel);

            // Team and credits
            var contentGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) }
                }
            };
            Grid.SetRow(contentGrid, 1);
            Grid.SetColumnSpan(contentGrid, 3);

            var peopleView = new CollectionView
            {
                Margin = new Thickness(0, 0, 10, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                SelectionMode = SelectionMode.None,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            peopleView.SetBinding(ItemsView.ItemsSourceProperty, "PersoneInAzienda");
            peopleView.ItemTemplate = CreatePersonaTemplate();
            contentGrid.Children.Add(peopleView);

            var creditsStack = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(creditsStack, 1);

            var thanksLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                FontFamily = (string)Application.Current.Resources["HelveticaNeue"],
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)Application.Current.Resources["Giallo"]
            };
            thanksLabel.SetBinding(Label.TextProperty, Translate("Ringraziamenti"));
            creditsStack.Children.Add(thanksLabel);

            var creditsView = new CollectionView
            {
                WidthRequest = 200,
                BackgroundColor = Color.Transparent,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                SelectionMode = SelectionMode.None,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            creditsView.SetBinding(ItemsView.ItemsSourceProperty, "CreditsToDisplay");
            creditsView.ItemTemplate = CreateCreditTemplate();
            creditsStack.Children.Add(creditsView);

            contentGrid.Children.Add(creditsStack);
            mainGrid.Children.Add(contentGrid);

            // Footer
            var footerGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(15, 0, 15, 0)
            };
            Grid.SetRow(footerGrid, 2);
            Grid.SetColumnSpan(footerGrid, 3);

            var footerStack = new StackLayout
            {
                Spacing = 15,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            var siteStack = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            siteStack.Behaviors.Add(TapBehavior("SitoCommand"));

            var appNameLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End,
                FontFamily = (string)Application.Current.Resources["TitleFontFamily"],
                FontSize = 40d,
                TextColor = (Color)Application.Current.Resources["ColoreTesto"]
            };
            appNameLabel.SetBinding(Label.TextProperty, "NomeAppPerProfessionista");
            siteStack.Children.Add(appNameLabel);

            var sloganLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                FontFamily = (string)Application.Current.Resources["TitleFontFamily"],
                FontSize = 20d,
                TextColor = (Color)Application.Current.Resources["ColoreTesto"]
            };
            sloganLabel.SetBinding(Label.TextProperty, Translate("GestisciPianificaCresci"));
            siteStack.Children.Add(sloganLabel);

            footerStack.Children.Add(siteStack);

            var facebookImage = new SvgCachedImage
            {
                WidthRequest = 40,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            facebookImage.SetValue(IconTintColorEffect.TintColorProperty, (Color)Application.Current.Resources["ColoreTesto"]);
            facebookImage.SetValue(CachedImage.SourceProperty, SvgSource("resource://Evdevio.Resources.facebookwhite.svg"));
            facebookImage.Behaviors.Add(TapBehavior("FacebookCommand"));
            footerStack.Children.Add(facebookImage);

            var instagramImage = new SvgCachedImage
            {
                WidthRequest = 40,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            instagramImage.SetValue(IconTintColorEffect.TintColorProperty, (Color)Application.Current.Resources["ColoreTesto"]);
            instagramImage.SetValue(CachedImage.SourceProperty, SvgSource("resource://Evdevio.Resources.instagramwhite.svg"));
            instagramImage.Behaviors.Add(TapBehavior("InstagramCommand"));
            footerStack.Children.Add(instagramImage);

            footerGrid.Children.Add(footerStack);
            mainGrid.Children.Add(footerGrid);

            // Waiting animation
            var waitingAnimation = new AnimationView();
            Grid.SetRowSpan(waitingAnimation, 3);
            waitingAnimation.SetBinding(VisualElement.IsVisibleProperty, "IsWaiting");
            waitingAnimation.Style = (Style)Application.Current.Resources["Waiting"];
            waitingAnimation.SetBinding(VisualElement.IsEnabledProperty, "IsWaiting");
            mainGrid.Children.Add(waitingAnimation);

            pageGrid.Children.Add(mainGrid);
            Content = pageGrid;
        }
    }
}
