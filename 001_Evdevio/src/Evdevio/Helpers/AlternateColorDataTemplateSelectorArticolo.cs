/*
 * Picks one of two row templates for a CollectionView so that neighbouring rows alternate in look.
 * Each class applies the same rule to one item type. It casts the CollectionView's ItemsSource to
 * a specific collection type and finds the item's index with IndexOf. Odd indexes get
 * UnevenTemplate and all others get EvenTemplate. EvenTemplate and UnevenTemplate are plain
 * settable properties; if one is left unset, the selector returns null for the rows that need it.
 */
using Evdevio.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Evdevio.Helpers
{
	/// <summary>
	/// Needs the container to be a CollectionView whose ItemsSource is an
	/// ObservableCollection&lt;Articolo&gt;. Any other container makes the as cast null, which
	/// throws a NullReferenceException. Any other source type throws an InvalidCastException.
	/// </summary>
	internal class AlternateColorDataTemplateSelectorArticolo : DataTemplateSelector
    {
        public DataTemplate EvenTemplate { get; set; }
        public DataTemplate UnevenTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A null item gets EvenTemplate without ItemsSource being read.
            if (item != null)
            {
                // IndexOf scans the list on every call and returns the first match, so an item
                // listed twice uses the template of its first position. An item that is not found
                // gives -1, and -1 % 2 is -1 in C#, so it gets UnevenTemplate. Example: indexes 0,
                // 1 and 2 give Even, Uneven and Even.
                if (((ObservableCollection<Articolo>)(container as Xamarin.Forms.CollectionView).ItemsSource).IndexOf(item as Articolo) % 2 != 0)
                    return UnevenTemplate;
                else
                    return EvenTemplate;
            }
            else return EvenTemplate;
        }
    }

    /// <summary>
    /// Same rule for BarbiereInRicercaDaCliente rows held in an ObservableCollection.
    /// </summary>
    internal class AlternateColorDataTemplateSelectorBarbiere : DataTemplateSelector
    {
        public DataTemplate EvenTemplate { get; set; }
        public DataTemplate UnevenTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item != null)
            {
                if (((ObservableCollection<BarbiereInRicercaDaCliente>)(container as Xamarin.Forms.CollectionView).ItemsSource).IndexOf(item as BarbiereInRicercaDaCliente) % 2 != 0)
                    return UnevenTemplate;
                else
                    return EvenTemplate;
            }
            else return EvenTemplate;
        }
    }

    /// <summary>
    /// Here ItemsSource must be a List of Plugin.Calendars Calendar objects. Binding an
    /// ObservableCollection instead would fail the cast.
    /// </summary>
    internal class AlternateColorDataTemplateSelectorCalendario : DataTemplateSelector
    {
        public DataTemplate EvenTemplate { get; set; }
        public DataTemplate UnevenTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item != null)
            {
                if (((List<Plugin.Calendars.Abstractions.Calendar>)(container as Xamarin.Forms.CollectionView).ItemsSource).IndexOf(item as Plugin.Calendars.Abstractions.Calendar) % 2 != 0)
                    return UnevenTemplate;
                else
                    return EvenTemplate;
            }
            else return EvenTemplate;
        }
    }

    /// <summary>
    /// Expects a List&lt;Messaggio&gt; as ItemsSource.
    /// </summary>
    internal class AlternateColorDataTemplateSelectorMessaggio : DataTemplateSelector
    {
        public DataTemplate EvenTemplate { get; set; }
        public DataTemplate UnevenTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item != null)
            {
                if (((List<Messaggio>)(container as Xamarin.Forms.CollectionView).ItemsSource).IndexOf(item as Messaggio) % 2 != 0)
                    return UnevenTemplate;
                else
                    return EvenTemplate;
            }
            else return EvenTemplate;
        }

    }

    /// <summary>
    /// Expects a List&lt;PostazionePrestazione&gt; as ItemsSource.
    /// </summary>
    internal class AlternateColorDataTemplateSelectorPostazionePrestazione : DataTemplateSelector
    {
        public DataTemplate EvenTemplate { get; set; }
        public DataTemplate UnevenTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item != null)
            {
                if (((List<PostazionePrestazione>)(container as Xamarin.Forms.CollectionView).ItemsSource).IndexOf(item as PostazionePrestazione) % 2 != 0)
                    return UnevenTemplate;
                else
                    return EvenTemplate;
            }
            else return EvenTemplate;
        }
    }

    /// <summary>
    /// Handles PrenotazioneInChiaro rows in an ObservableCollection, while the class below handles
    /// the same item type in a List. The two are not interchangeable, because each casts to its own
    /// collection type.
    /// </summary>
    internal class AlternateColorDataTemplateSelectorPrenotazione : DataTemplateSelector
    {
        public DataTemplate EvenTemplate { get; set; }
        public DataTemplate UnevenTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item != null)
            {
                if (((ObservableCollection<PrenotazioneInChiaro>)(container as Xamarin.Forms.CollectionView).ItemsSource).IndexOf(item as PrenotazioneInChiaro) % 2 != 0)
                    return UnevenTemplate;
                else
                    return EvenTemplate;
            }
            else return EvenTemplate;
        }
    }

    internal class AlternateColorDataTemplateSelectorPrenotazioneList : DataTemplateSelector
    {
        public DataTemplate EvenTemplate { get; set; }
        public DataTemplate UnevenTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item != null)
            {
                if (((List<PrenotazioneInChiaro>)(container as Xamarin.Forms.CollectionView).ItemsSource).IndexOf(item as PrenotazioneInChiaro) % 2 != 0)
                    return UnevenTemplate;
                else
                    return EvenTemplate;
            }
            else return EvenTemplate;
        }
    }

    /// <summary>
    /// Public, unlike the selectors above, and expects a List&lt;Prestazione&gt;. Prestazione does
    /// not override Equals, so IndexOf matches by reference and finds only the exact instance
    /// stored in the list.
    /// </summary>
    public class AlternateColorDataTemplateSelectorPrestazione : DataTemplateSelector
    {
        public DataTemplate EvenTemplate { get; set; }
        public DataTemplate UnevenTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item != null)
            {
                if (((List<Prestazione>)(container as Xamarin.Forms.CollectionView).ItemsSource).IndexOf(item as Prestazione) % 2 != 0)
                    return UnevenTemplate;
                else
                    return EvenTemplate;
            }
            else return EvenTemplate;
        }
    }

    /// <summary>
    /// Expects an ObservableCollection&lt;RigaCarrello&gt; as ItemsSource.
    /// </summary>
    public class AlternateColorDataTemplateSelectorRigaCarrello : DataTemplateSelector
    {
        public DataTemplate EvenTemplate { get; set; }
        public DataTemplate UnevenTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item != null)
            {
                if (((ObservableCollection<RigaCarrello>)(container as Xamarin.Forms.CollectionView).ItemsSource).IndexOf(item as RigaCarrello) % 2 != 0)
                    return UnevenTemplate;
                else
                    return EvenTemplate;
            }
            else return EvenTemplate;
        }
    }
}
