/*
 * Builds the page's whole visual tree in code instead of markup. A root grid holds a gradient
 * image behind a four-row main grid. That grid contains a header with a back button and translated
 * title, a horizontal steps strip, a scrolling area (horizontal postazioni list, chip group,
 * empty-state panel), a bordered action label and a waiting animation. Almost every visibility
 * flag, item source and command is a string-path binding resolved against the view model that
 * Prism autowires. Item templates come from small loader objects that keep a reference back to the
 * page, and Content is assigned only once the tree is complete.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Svg.Forms;
using Lottie.Forms;
using Prism.Mvvm;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Evdevio.Behaviors;
using Evdevio.CustomControls;
using Evdevio.Helpers;

namespace Evdevio.Views
{
	public partial class PrenotaQuando : ContentPage
	{
		/// <summary>
		/// Builds a fresh TranslateExtension for each key and asks it for its binding, with a null
		/// service provider. This gives code the same binding that markup would get from the
		/// extension, and each label gets its own binding instance.
		/// </summary>
		static BindingBase Translate (string key) => ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue (null);

		private void InitializeComponent ()
		{
			// Resources come back as object and are unboxed. A resource of another type throws
			// InvalidCastException, and a missing one unboxed to Color throws
			// NullReferenceException.
			BackgroundColor = (Color)FindResource ("Nero");
			SetValue (Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
			// With autowiring on, Prism's ViewModelLocator sets the BindingContext, and every
			// string path bound below, such as BackCommand or IsWaiting, is looked up on that
			// context.
			SetValue (ViewModelLocator.AutowireViewModelProperty, (bool?)true);
			SetValue (NavigationPage.HasNavigationBarProperty, false);

			var rootGrid = new Grid { Margin = new Thickness (0, -1, 0, 0) };
			rootGrid.BackgroundColor = (Color)FindResource ("ColoreBgPagina");

			var sfumatura = new SvgCachedImage { Style = (Style)FindResource ("Sfumatura"), Margin = new Thickness (0, -2, 0, 0) };
			rootGrid.Children.Add (sfumatura);

			// Rows from top to bottom: a 100-unit header, 80 units for the steps strip, the
			// remaining space for the scroll area, and an auto-sized row for the bordered action
			// at the bottom.
			var mainGrid = new Grid ();
			mainGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (100) });
			mainGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (80) });
			mainGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
			mainGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

			var header = new Grid ();
			Grid.SetColumnSpan (header, 5);
			header.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (50) });
			header.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			header.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (50) });

			// Tapping anywhere in this area, not only on the image, runs BackCommand through the
			// behavior with a scale animation.
			var backArea = new Grid { HorizontalOptions = LayoutOptions.EndAndExpand };
			var backBehavior = new ViewTappedButtonBehavior ();
			backBehavior.SetValue (ViewTappedButtonBehavior.AnimationTypeProperty, Evdevio.Behaviors.AnimationType.Scale);
			backBehavior.SetBinding (ViewTappedButtonBehavior.CommandProperty, "BackCommand");
			backArea.Behaviors.Add (backBehavior);

			var backImage = new SvgCachedImage { Style = (Style)FindResource ("Back"), HorizontalOptions = LayoutOptions.CenterAndExpand };
			// The string goes through the FFImageLoading converter, as a markup attribute would,
			// so the back SVG loads from an embedded resource.
			backImage.SetValue (FFImageLoading.Forms.CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter ().ConvertFromInvariantString ("resource://Evdevio.Resources.back.svg"));
			backArea.Children.Add (backImage);
			header.Children.Add (backArea);

			var title = new Label ();
			Grid.SetColumn (title, 1);
			title.Style = (Style)FindResource ("Titolo");
			title.SetBinding (Label.TextProperty, Translate ("Quando"));
			header.Children.Add (title);
			mainGrid.Children.Add (header);

			// The steps are drawn by BindableLayout from ListaStepsDaVisualizzare, one template
			// instance per item, laid out horizontally.
			var steps = new StackLayout
			{
				HeightRequest = 2,
				Margin = new Thickness (10, 30, 10, 0),
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetRow (steps, 1);
			Grid.SetColumnSpan (steps, 5);
			steps.SetBinding (BindableLayout.ItemsSourceProperty, "ListaStepsDaVisualizzare");
			steps.Orientation = StackOrientation.Horizontal;
			// The loader gets root before the DataTemplate exists, because the template's factory
			// calls root.CreateStepTemplate for every item. parentValues is filled afterwards
			// since it includes the template itself.
			var stepsLoader = new StepTemplateLoader { root = this };
			var stepsTemplate = new DataTemplate (stepsLoader.LoadDataTemplate);
			stepsLoader.parentValues = new object[] { stepsTemplate, steps, mainGrid, rootGrid, this };
			BindableLayout.SetItemTemplate (steps, stepsTemplate);
			mainGrid.Children.Add (steps);

			var scroll = new ScrollView { Margin = new Thickness (5, 0, 5, 0) };
			Grid.SetRow (scroll, 2);
			Grid.SetColumnSpan (scroll, 5);

			var content = new StackLayout { Margin = new Thickness (0) };

			// The horizontal GridItemsLayout makes the list scroll sideways within its fixed
			// 120-unit height, inside the vertical ScrollView.
			var postazioni = new CollectionViewEx { HeightRequest = 120 };
			postazioni.SetBinding (CollectionViewEx.ScrollToItemProperty, "PostazioneDaRendereVisibile");
			postazioni.SetBinding (ItemsView.ItemsSourceProperty, "PostazioniDaVisualizzare");
			postazioni.ItemsLayout = new GridItemsLayout (ItemsLayoutOrientation.Horizontal);
			var postazioniLoader = new PostazioneTemplateLoader { root = this };
			var postazioniTemplate = new DataTemplate (postazioniLoader.LoadDataTemplate);
			// Ancestors are listed from the template outward to the page, in the same order as for
			// the steps loader.
			postazioniLoader.parentValues = new object[] { postazioniTemplate, postazioni, content, scroll, mainGrid, rootGrid, this };
			postazioni.ItemTemplate = postazioniTemplate;
			content.Children.Add (postazioni);

			// An Action-type chip group shows each item of ListaDisponibili by its Descrizione and
			// sends taps to ChipsCommand.
			var fasce = new SfChipGroup ();
			fasce.SetBinding (VisualElement.IsVisibleProperty, "IsVisibleList");
			fasce.SetValue (SfChipGroup.ChipBackgroundColorProperty, Color.Transparent);
			fasce.SetValue (SfChipGroup.ChipPaddingProperty, new Thickness (10, 20, 0, 0));
			fasce.SetValue (SfChipGroup.ChipTextColorProperty, Color.White);
			fasce.SetValue (SfChipGroup.ChipTextSizeProperty, Device.GetNamedSize (NamedSize.Medium, typeof (SfChipGroup)));
			fasce.SetValue (SfChipGroup.DisplayMemberPathProperty, "Descrizione");
			fasce.SetValue (SfChipGroup.TypeProperty, SfChipsType.Action);
			fasce.SetBinding (SfChipGroup.CommandProperty, "ChipsCommand");
			fasce.SetBinding (SfChipGroup.ItemsSourceProperty, "ListaDisponibili");
			var fasceLayout = new FlexLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				AlignContent = FlexAlignContent.Start,
				AlignItems = FlexAlignItems.Start,
				Direction = FlexDirection.Row,
				JustifyContent = FlexJustify.Start,
				Wrap = FlexWrap.Wrap
			};
			// The wrapping row FlexLayout lets chips flow onto further lines instead of
			// overflowing horizontally.
			fasce.SetValue (SfChipGroup.ChipLayoutProperty, fasceLayout);
			content.Children.Add (fasce);

			// The empty-state panel, with its animation, message and button, appears only when
			// IsEmptyList is true.
			var vuoto = new StackLayout ();
			vuoto.SetBinding (VisualElement.IsVisibleProperty, "IsEmptyList");
			vuoto.Margin = new Thickness (0);

			var vuotoAnimazione = new AnimationView ();
			vuotoAnimazione.Style = (Style)FindResource ("Waiting");
			vuotoAnimazione.SetValue (AnimationView.AnimationProperty, "empty.json");
			vuotoAnimazione.IsEnabled = true;
			vuoto.Children.Add (vuotoAnimazione);

			var vuotoLabel = new Label
			{
				Margin = new Thickness (0, 10, 0, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			vuotoLabel.FontFamily = (string)FindResource ("HelveticaNeue");
			vuotoLabel.FontSize = Device.GetNamedSize (NamedSize.Large, typeof (Label));
			vuotoLabel.TextColor = (Color)FindResource ("Giallo");
			vuotoLabel.SetBinding (Label.TextProperty, Translate ("NessunaDisponibilita"));
			vuoto.Children.Add (vuotoLabel);

			var seSiLibera = new Button ();
			seSiLibera.SetBinding (VisualElement.IsVisibleProperty, "IsVisibleSeSiLibera");
			seSiLibera.Style = (Style)FindResource ("BottoneSecondario");
			seSiLibera.Margin = new Thickness (10, 20, 10, 25);
			seSiLibera.Opacity = 1;
			seSiLibera.SetBinding (Button.CommandProperty, "SeSiLiberaCommand");
			seSiLibera.SetBinding (Button.TextProperty, Translate ("NonTroviLOra"));
			// Each click runs ExpandButtonTriggerAction through the trigger, in addition to the
			// bound SeSiLiberaCommand.
			var espandi = new EventTrigger { Event = "Clicked" };
			espandi.Actions.Add (new ExpandButtonTriggerAction ());
			seSiLibera.Triggers.Add (espandi);
			vuoto.Children.Add (seSiLibera);

			content.Children.Add (vuoto);
			scroll.Content = content;
			mainGrid.Children.Add (scroll);

			// This border shares IsVisibleSeSiLibera and SeSiLiberaCommand with the button above,
			// so both entry points appear and act together.
			var bordo = new SfBorder ();
			Grid.SetRow (bordo, 3);
			Grid.SetColumnSpan (bordo, 5);
			bordo.SetBinding (VisualElement.IsVisibleProperty, "IsVisibleSeSiLibera");
			bordo.HeightRequest = 70;
			bordo.Margin = new Thickness (10, 20, 10, 25);
			bordo.SetValue (SfBorder.BackgroundColorProperty, Color.Transparent);
			bordo.BorderColor = (Color)FindResource ("Giallo");
			bordo.SetValue (SfBorder.BorderWidthProperty, 0.5);

			var bordoLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				BackgroundColor = Color.Transparent,
				FontAttributes = FontAttributes.Bold
			};
			bordoLabel.FontFamily = (string)FindResource ("HelveticaNeue");
			bordoLabel.FontSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label));
			bordoLabel.TextColor = (Color)FindResource ("Giallo");
			bordoLabel.SetBinding (Label.TextProperty, Translate ("NonTroviLOra"));
			// The tap behavior sits on the label that fills the border, so taps on the visible
			// text run the command.
			var bordoBehavior = new ViewTappedButtonBehavior ();
			bordoBehavior.SetValue (ViewTappedButtonBehavior.AnimationTypeProperty, Evdevio.Behaviors.AnimationType.Scale);
			bordoBehavior.SetBinding (ViewTappedButtonBehavior.CommandProperty, "SeSiLiberaCommand");
			bordoLabel.Behaviors.Add (bordoBehavior);
			bordo.Content = bordoLabel;
			mainGrid.Children.Add (bordo);

			// Spanning all four rows and added last, the waiting animation is drawn above every
			// other child. Both its visibility and its enabled state follow IsWaiting.
			var attesa = new AnimationView ();
			Grid.SetRowSpan (attesa, 4);
			Grid.SetColumnSpan (attesa, 5);
			attesa.SetBinding (VisualElement.IsVisibleProperty, "IsWaiting");
			attesa.Style = (Style)FindResource ("Waiting");
			attesa.SetBinding (VisualElement.IsEnabledProperty, "IsWaiting");
			attesa.SetValue (AnimationView.RepeatModeProperty, RepeatMode.Reverse);
			mainGrid.Children.Add (attesa);

			// The main grid is added after the gradient image, so the image renders behind it.
			rootGrid.Children.Add (mainGrid);
			Content = rootGrid;
		}

		private sealed partial class StepTemplateLoader
		{
			/// <summary>
			/// The page that supplies the template. It must be set before the layout renders any
			/// item, or LoadDataTemplate dereferences null.
			/// </summary>
			internal PrenotaQuando root;
			/// <summary>
			/// Holds the template, its host and their ancestors up to the page. LoadDataTemplate
			/// does not read this array.
			/// </summary>
			internal object[] parentValues;

			/// <summary>
			/// Runs once per item and asks the page for a template, then creates new content from
			/// it each time.
			/// </summary>
			internal object LoadDataTemplate () => root.CreateStepTemplate ().CreateContent ();
		}

		private sealed partial class PostazioneTemplateLoader
		{
			/// <summary>
			/// Assigned before postazioniTemplate is built, so the page reference is available once
			/// items start rendering.
			/// </summary>
			internal PrenotaQuando root;
			/// <summary>
			/// Lists the template, the CollectionViewEx and each ancestor up to the page.
			/// </summary>
			internal object[] parentValues;
		}
	}
}
