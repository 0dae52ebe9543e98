/*
 * Builds in code, without XAML, the detail page of a booking, where the user sets a reminder
 * notification, adds the booking to a calendar with up to two reminders, writes notes, and
 * confirms or cancels. Every control is bound by property name to DettaglioPrenotazioneViewModel
 * members, so values, visibility and actions live in the view model that the page receives as
 * BindingContext. The form sits in a scroll view inside a grid, with a busy indicator laid over it
 * in the same cell.
 */
using Evdevio.ViewModels;
using Xamarin.Forms;

namespace Evdevio.Views
{
   public partial class DettaglioPrenotazione : ContentPage
   {
      /// <summary>
      /// These four switches are assigned only inside CreaLayoutDettaglio, so they stay null until
      /// the constructor has run it.
      /// </summary>
      Switch SwitchNotifica, SwitchCalendario, SwitchPrimaNotificaCalendario, SwitchSecondaNotificaCalendario;

      /// <summary>
      /// The layout is built once, here; bindings set up before a BindingContext is assigned have
      /// no source and show control defaults until the context arrives.
      /// </summary>
      public DettaglioPrenotazione()
      {
         Content = CreaLayoutDettaglio();
      }

      private View CreaLayoutDettaglio()
      {
         //Indietro
         var pulsanteIndietro = new ImageButton { Source = "back.png", BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Start };
         // The image button and the label tap below bind to the same BackCommand, so tapping
         // either the arrow or the "Indietro" text triggers the same back action.
         pulsanteIndietro.SetBinding(ImageButton.CommandProperty, nameof(DettaglioPrenotazioneViewModel.BackCommand));

         var etichettaIndietro = new Label { Text = "Indietro", VerticalOptions = LayoutOptions.Center };
         var tapIndietro = new TapGestureRecognizer();
         tapIndietro.SetBinding(TapGestureRecognizer.CommandProperty, nameof(DettaglioPrenotazioneViewModel.BackCommand));
         etichettaIndietro.GestureRecognizers.Add(tapIndietro);

         var barraIndietro = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { pulsanteIndietro, etichettaIndietro } };

         //Notifica
         SwitchNotifica = new Switch { HorizontalOptions = LayoutOptions.End };
         // TwoWay makes a toggle by the user write AttivaNotifica in the view model, and a change
         // made by the view model move the switch.
         SwitchNotifica.SetBinding(Switch.IsToggledProperty, nameof(DettaglioPrenotazioneViewModel.AttivaNotifica), BindingMode.TwoWay);

         var minutiNotifica = new Entry { Keyboard = Keyboard.Numeric, Placeholder = "Minuti" };
         // The numeric keyboard only sets the on-screen keyboard; the bound value is still the
         // Entry's text, passed to NMinutiNotifica through the binding.
         minutiNotifica.SetBinding(Entry.TextProperty, nameof(DettaglioPrenotazioneViewModel.NMinutiNotifica), BindingMode.TwoWay);

         var sezioneNotifica = new StackLayout
         {
            Children =
            {
               new StackLayout { Orientation = StackOrientation.Horizontal, Children = { new Label { Text = "Notifica", VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand }, SwitchNotifica } },
               minutiNotifica
            }
         };
         // The whole notification block, switch and minutes field together, is shown or hidden by
         // IsVisibleNotifica.
         sezioneNotifica.SetBinding(VisualElement.IsVisibleProperty, nameof(DettaglioPrenotazioneViewModel.IsVisibleNotifica), BindingMode.TwoWay);

         //Calendario
         SwitchCalendario = new Switch { HorizontalOptions = LayoutOptions.End };
         SwitchCalendario.SetBinding(Switch.IsToggledProperty, nameof(DettaglioPrenotazioneViewModel.AttivaCalendario), BindingMode.TwoWay);

         var nomeCalendario = new Label { TextDecorations = TextDecorations.Underline };
         nomeCalendario.SetBinding(Label.TextProperty, nameof(DettaglioPrenotazioneViewModel.NomeCalendarioScelto), BindingMode.TwoWay);
         var tapCalendario = new TapGestureRecognizer();
         // The calendar name is underlined and tappable, so the label itself acts as the control
         // that runs CalendarioCommand.
         tapCalendario.SetBinding(TapGestureRecognizer.CommandProperty, nameof(DettaglioPrenotazioneViewModel.CalendarioCommand));
         nomeCalendario.GestureRecognizers.Add(tapCalendario);

         //Prima Notifica
         SwitchPrimaNotificaCalendario = new Switch { HorizontalOptions = LayoutOptions.End };
         SwitchPrimaNotificaCalendario.SetBinding(Switch.IsToggledProperty, nameof(DettaglioPrenotazioneViewModel.AttivaPrimaNotificaCalendario), BindingMode.TwoWay);

         var minutiPrimaNotifica = new Entry { Keyboard = Keyboard.Numeric, Placeholder = "Minuti" };
         minutiPrimaNotifica.SetBinding(Entry.TextProperty, nameof(DettaglioPrenotazioneViewModel.NMinutiPrimaNotificaCalendario), BindingMode.TwoWay);

         //Seconda Notifica
         SwitchSecondaNotificaCalendario = new Switch { HorizontalOptions = LayoutOptions.End };
         SwitchSecondaNotificaCalendario.SetBinding(Switch.IsToggledProperty, nameof(DettaglioPrenotazioneViewModel.AttivaSecondaNotificaCalendario), BindingMode.TwoWay);

         var minutiSecondaNotifica = new Entry { Keyboard = Keyboard.Numeric, Placeholder = "Minuti" };
         minutiSecondaNotifica.SetBinding(Entry.TextProperty, nameof(DettaglioPrenotazioneViewModel.NMinutiSecondaNotificaCalendario), BindingMode.TwoWay);

         var sezioneCalendario = new StackLayout
         {
            Children =
            {
               new StackLayout { Orientation = StackOrientation.Horizontal, Children = { new Label { Text = "Aggiungi al calendario", VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand }, SwitchCalendario } },
               nomeCalendario,
               new StackLayout { Orientation = StackOrientation.Horizontal, Children = { new Label { Text = "Prima notifica", VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand }, SwitchPrimaNotificaCalendario } },
               minutiPrimaNotifica,
               new StackLayout { Orientation = StackOrientation.Horizontal, Children = { new Label { Text = "Seconda notifica", VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand }, SwitchSecondaNotificaCalendario } },
               minutiSecondaNotifica
            }
         };
         // IsVisibleCalendario hides or shows the calendar switch, the calendar name and both
         // reminder rows as a single unit.
         sezioneCalendario.SetBinding(VisualElement.IsVisibleProperty, nameof(DettaglioPrenotazioneViewModel.IsVisibleCalendario), BindingMode.TwoWay);

         //Note
         var note = new Editor { Placeholder = "Note", AutoSize = EditorAutoSizeOption.TextChanges };
         // With TextChanges auto-size, the editor grows as lines are added, and the outer
         // ScrollView keeps the buttons below it reachable.
         note.SetBinding(Editor.TextProperty, nameof(DettaglioPrenotazioneViewModel.Note), BindingMode.TwoWay);

         //Conferma / Annulla
         var pulsanteConferma = new Button { Text = "Conferma" };
         pulsanteConferma.SetBinding(Button.CommandProperty, nameof(DettaglioPrenotazioneViewModel.ConfermaCommand));

         var pulsanteAnnulla = new Button { Text = "Annulla" };
         // In the row below, Annulla is added before Conferma, so cancel sits on the left and
         // confirm on the right.
         pulsanteAnnulla.SetBinding(Button.CommandProperty, nameof(DettaglioPrenotazioneViewModel.AnnullaCommand));

         //Attesa
         var attesa = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
         attesa.SetBinding(ActivityIndicator.IsRunningProperty, nameof(DettaglioPrenotazioneViewModel.IsWaiting), BindingMode.TwoWay);
         // Both IsRunning and IsVisible follow IsWaiting, so the spinner appears and animates only
         // while the view model reports waiting.
         attesa.SetBinding(VisualElement.IsVisibleProperty, nameof(DettaglioPrenotazioneViewModel.IsWaiting), BindingMode.TwoWay);

         var contenuto = new StackLayout
         {
            Padding = new Thickness(10),
            Children =
            {
               barraIndietro,
               sezioneNotifica,
               sezioneCalendario,
               note,
               new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Children = { pulsanteAnnulla, pulsanteConferma } }
            }
         };

         var griglia = new Grid();
         // Neither child is given a row or column, so both land in cell 0,0 and overlap.
         griglia.Children.Add(new ScrollView { Content = contenuto });
         // Added after the scroll view, the indicator is drawn on top of it, centred over the
         // form.
         griglia.Children.Add(attesa);
         return griglia;
      }
   }
}
