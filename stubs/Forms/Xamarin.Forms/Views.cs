// Stand-in for Xamarin.Forms: views, layouts and controls as bindable property holders (nothing is measured or drawn).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class VisualElement : Element
    {
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        /// <summary>
        /// Any double is kept here, while Xamarin.Forms coerces Opacity into the range 0 to 1.
        /// </summary>
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement));
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement));
        /// <summary>
        /// The previous style's setters stay on the element here; Xamarin.Forms takes the old style
        /// off before applying the new one.
        /// </summary>
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement),
            propertyChanged: (b, o, n) => ((Style)n)?.Apply(b));

        public VisualElement()
        {
            Behaviors = new BehaviorCollection(this);
        }

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        /// <summary>
        /// Nothing sets this here, so it stays false; Xamarin.Forms updates it as the control gains
        /// and loses focus.
        /// </summary>
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public IList<Behavior> Behaviors { get; }
        public IList<TriggerBase> Triggers => triggers ?? (triggers = new TriggerCollection(this));
        /// <summary>
        /// Echoes HeightRequest here, so it is -1 until one is set; in Xamarin.Forms Height is the
        /// laid-out height.
        /// </summary>
        public double Height => HeightRequest;

        TriggerCollection triggers;

        // The triggers of one element: attached when added.
        sealed class TriggerCollection : ObservableCollection<TriggerBase>
        {
            readonly BindableObject owner;

            public TriggerCollection(BindableObject owner) => this.owner = owner;

            /// <summary>
            /// Only insertion is handled: a trigger removed from the list stays attached here,
            /// where Xamarin.Forms detaches it.
            /// </summary>
            protected override void InsertItem(int index, TriggerBase item)
            {
                base.InsertItem(index, item);
                item.Attach(owner);
            }
        }
    }

    public static class ViewExtensions
    {
        /// <summary>
        /// Only TranslationY changes, and at once; x, length and easing are ignored. Xamarin.Forms
        /// moves both axes over time and gives true only when the animation was cancelled.
        /// </summary>
        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
        {
            view.TranslationY = y;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Leaves the view's scale as it is and returns at once; Xamarin.Forms animates Scale to
        /// the given value.
        /// </summary>
        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) => Task.FromResult(true);
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        public View()
        {
            var gestures = new ObservableCollection<IGestureRecognizer>();
            gestures.CollectionChanged += (s, e) =>
            {
                // Only added recognizers are handled; one taken out of the list is not detached
                // here, unlike Xamarin.Forms.
                foreach (var g in e.NewItems ?? new List<object>())
                    if (g is Element element)
                        AddChild(element);
            };
            GestureRecognizers = gestures;
        }

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; }
    }

    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout));
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout));
        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout() => Children = new ElementCollection<T>(this);
        public IList<T> Children { get; }
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView),
            propertyChanged: (b, o, n) => ((ContentView)b).AddChild((View)n));
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
    }

    public class ScrollView : ContentView
    {
        /// <summary>
        /// Plain properties here, so they cannot be bound or styled; Xamarin.Forms makes them
        /// bindable.
        /// </summary>
        public ScrollOrientation Orientation { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
    }

    public class RefreshView : ContentView
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(RefreshView));
        /// <summary>
        /// Turning IsRefreshing on does not run Command here, as it does in Xamarin.Forms.
        /// </summary>
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(RefreshView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshColorProperty = BindableProperty.Create(nameof(RefreshColor), typeof(Color), typeof(RefreshView), Color.Default);
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public Color RefreshColor { get => (Color)GetValue(RefreshColorProperty); set => SetValue(RefreshColorProperty, value); }
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout));
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);
        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public class FlexLayout : Layout<View>
    {
        /// <summary>
        /// Plain properties here, not bindable as in Xamarin.Forms.
        /// </summary>
        public FlexDirection Direction { get; set; }
        public FlexWrap Wrap { get; set; }
        public FlexJustify JustifyContent { get; set; }
        public FlexAlignItems AlignItems { get; set; }
        public FlexAlignContent AlignContent { get; set; }
    }

    public sealed class RowDefinition { public GridLength Height { get; set; } = GridLength.Star; }
    public sealed class ColumnDefinition { public GridLength Width { get; set; } = GridLength.Star; }
    public sealed class RowDefinitionCollection : List<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : List<ColumnDefinition> { }

    // Grid's "100, Auto, *" texts in code, read as the XAML loader reads them.
    public class RowDefinitionCollectionTypeConverter
    {
        public object ConvertFromInvariantString(string value) => Xaml.ValueConverter.Convert(value, typeof(RowDefinitionCollection), null);
    }

    public class ColumnDefinitionCollectionTypeConverter
    {
        public object ConvertFromInvariantString(string value) => Xaml.ValueConverter.Convert(value, typeof(ColumnDefinitionCollection), null);
    }

    public class CornerRadiusTypeConverter
    {
        public object ConvertFromInvariantString(string value) => Xaml.ValueConverter.Convert(value, typeof(CornerRadius), null);
    }

    public class TextAlignmentConverter
    {
        public object ConvertFromInvariantString(string value) => Xaml.ValueConverter.Convert(value, typeof(TextAlignment), null);
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid));
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid));
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid));
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid));
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d);

        public Grid()
        {
            RowDefinitions = new RowDefinitionCollection();
            ColumnDefinitions = new ColumnDefinitionCollection();
        }

        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        public static void SetRow(BindableObject view, int value) => view.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject view, int value) => view.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject view, int value) => view.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(BindableObject view, int value) => view.SetValue(ColumnSpanProperty, value);
    }

    public static class GridExtensions
    {
        public static void Add(this IList<View> children, View view, int left, int top)
        {
            Grid.SetColumn(view, left);
            Grid.SetRow(view, top);
            children.Add(view);
        }
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Label), Color.Default);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(Label));
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Label), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Label));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(Label));
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(Label));
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(Label), LineBreakMode.WordWrap);
        public static readonly BindableProperty MaxLinesProperty = BindableProperty.Create(nameof(MaxLines), typeof(int), typeof(Label), -1);
        public static readonly BindableProperty TextDecorationsProperty = BindableProperty.Create(nameof(TextDecorations), typeof(TextDecorations), typeof(Label));
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Label));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        public int MaxLines { get => (int)GetValue(MaxLinesProperty); set => SetValue(MaxLinesProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Button));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Button), Color.Default);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(Button));
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Button), 14d);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Button));
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(Button), -1d);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Button), Color.Default);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(Button), -1);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        /// <summary>
        /// Command does not change IsEnabled here; Xamarin.Forms turns the button off while
        /// CanExecute is false.
        /// </summary>
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        /// <summary>
        /// Nothing here raises Clicked or runs Command; a tap in Xamarin.Forms does both.
        /// </summary>
        public event EventHandler Clicked;
    }

    /// <summary>
    /// Derives from Button here, so it carries Text and every other Button member; in Xamarin.Forms
    /// ImageButton derives from View.
    /// </summary>
    public class ImageButton : Button
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ImageButton));
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(ImageButton));
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)n)));
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(InputView));
        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(InputView), Color.Default);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(InputView), Color.Default);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(InputView));
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(InputView), 14d);
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(InputView), int.MaxValue);
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(InputView));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(InputView));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public Keyboard Keyboard { get; set; }
        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class TextChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Carries only the new text; Xamarin.Forms also passes OldTextValue.
        /// </summary>
        public TextChangedEventArgs(string newTextValue) => NewTextValue = newTextValue;
        public string NewTextValue { get; }
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(Entry));
        public ReturnType ReturnType { get => (ReturnType)GetValue(ReturnTypeProperty); set => SetValue(ReturnTypeProperty, value); }
    }

    public class Editor : InputView
    {
        public EditorAutoSizeOption AutoSize { get; set; }
    }

    public class SearchBar : InputView
    {
        public static readonly BindableProperty CancelButtonColorProperty = BindableProperty.Create(nameof(CancelButtonColor), typeof(Color), typeof(SearchBar), Color.Default);
        public Color CancelButtonColor { get => (Color)GetValue(CancelButtonColorProperty); set => SetValue(CancelButtonColorProperty, value); }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(Switch), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));
        public static readonly BindableProperty ThumbColorProperty = BindableProperty.Create(nameof(ThumbColor), typeof(Color), typeof(Switch), Color.Default);
        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
        public Color ThumbColor { get => (Color)GetValue(ThumbColorProperty); set => SetValue(ThumbColorProperty, value); }
        public event EventHandler<ToggledEventArgs> Toggled;
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value) => Value = value;
        public bool Value { get; }
    }

    public class Picker : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Picker));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null, BindingMode.TwoWay);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Picker), Color.Default);
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public BindingBase ItemDisplayBinding { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator));
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ActivityIndicator), Color.Default);
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(BoxView), Color.Default);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(BoxView));
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image));
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(Image));
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = stream };
        public static implicit operator ImageSource(Uri uri) => uri == null ? null : new UriImageSource { Uri = uri };
        public static implicit operator ImageSource(string source)
            => source == null ? null : Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file"
                ? new UriImageSource { Uri = uri } : new FileImageSource { File = source };
    }

    public sealed class FileImageSource : ImageSource { public string File { get; set; } public override string ToString() => File; }
    public sealed class UriImageSource : ImageSource { public Uri Uri { get; set; } public override string ToString() => Uri.ToString(); }
    public sealed class StreamImageSource : ImageSource { public Func<Stream> Stream { get; set; } public override string ToString() => "stream"; }

    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
    }
    public class UrlWebViewSource : WebViewSource { public string Url { get; set; } public override string ToString() => Url; }

    public class HtmlWebViewSource : WebViewSource
    {
        string html;
        // As in Xamarin.Forms, new Html makes the WebView that shows it load it again.
        public string Html { get => html; set { html = value; SourceChanged?.Invoke(this, EventArgs.Empty); } }
        internal event EventHandler SourceChanged;
        public override string ToString() => Html;
    }

    public class WebView : View
    {
        // The page "loads" and the view says it navigated, as a real WebView does once the page is there; a page that
        // posts its form at once goes to the form's address first, and from there where that site sends it.
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView),
            propertyChanged: (b, o, n) =>
            {
                var view = (WebView)b;
                if (o is HtmlWebViewSource vecchia)
                    vecchia.SourceChanged -= view.Ricarica;
                if (n is HtmlWebViewSource nuova)
                    nuova.SourceChanged += view.Ricarica;
                view.Ricarica(n, EventArgs.Empty);
            });
        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public event EventHandler<WebNavigatedEventArgs> Navigated;
        public event EventHandler<WebNavigatingEventArgs> Navigating;

        void Ricarica(object source, EventArgs e) => StandIn.Phone.Post(() =>
        {
            var pagina = source?.ToString();
            var form = source is HtmlWebViewSource ? System.Text.RegularExpressions.Regex.Match(pagina ?? "", "<form action=\"([^\"]+)\"") : null;
            if (form?.Success == true)
            {
                Navigating?.Invoke(this, new WebNavigatingEventArgs(form.Groups[1].Value));
                pagina = StandIn.CheckoutPayPal.Rispondi(form.Groups[1].Value, pagina) ?? form.Groups[1].Value;
                Navigating?.Invoke(this, new WebNavigatingEventArgs(pagina));
            }
            Navigated?.Invoke(this, new WebNavigatedEventArgs(pagina));
        });
    }

    /// <summary>
    /// Carries only Url; the Xamarin.Forms class also has NavigationEvent, Source and Cancel, so a
    /// handler cannot stop the load here.
    /// </summary>
    public class WebNavigatingEventArgs : EventArgs
    {
        public WebNavigatingEventArgs(string url) => Url = url;
        public string Url { get; }
    }

    /// <summary>
    /// Carries only Url; Xamarin.Forms also reports the navigation's Result.
    /// </summary>
    public class WebNavigatedEventArgs : EventArgs
    {
        public WebNavigatedEventArgs(string url) => Url = url;
        public string Url { get; }
    }

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer));
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        /// <summary>
        /// Not bindable here, and nothing raises Tapped or runs Command; Xamarin.Forms does both on
        /// a tap.
        /// </summary>
        public int NumberOfTapsRequired { get; set; } = 1;
        public event EventHandler Tapped;
    }

    public class SwipeGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SwipeGestureRecognizer));
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        /// <summary>
        /// Not bindable here, and nothing ever runs Command.
        /// </summary>
        public SwipeDirection Direction { get; set; }
    }

    public class Command : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;

        public Command(Action execute) : this(_ => execute()) { }
        public Command(Action<object> execute, Func<object, bool> canExecute = null) { this.execute = execute; this.canExecute = canExecute; }

        /// <summary>
        /// Never raised here: this stub has no ChangeCanExecute, which raises it in Xamarin.Forms.
        /// </summary>
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => canExecute?.Invoke(parameter) ?? true;
        public void Execute(object parameter) => execute(parameter);
    }
}

namespace Xamarin.Forms
{
    public abstract class Brush { }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) => Color = color;
        /// <summary>
        /// Fixed at construction here; in Xamarin.Forms Color is a bindable property that can
        /// change.
        /// </summary>
        public Color Color { get; }
    }
}

namespace Xamarin.Forms.Shapes
{
    // A filled ellipse (nothing is drawn).
    public class Ellipse : View
    {
        public Brush Fill { get; set; }
    }
}
