/*
 * Adds a bindable ScrollToItem that scrolls the list to the item it is set to.
 */
using Xamarin.Forms;

namespace Evdevio.CustomControls
{
    // A CollectionView that brings ScrollToItem into view whenever it is set.
    public class CollectionViewEx : CollectionView
    {
        /// <summary>
        /// The callback fires only when the value changes, so setting the same item again does not
        /// scroll. Setting null scrolls nowhere and lets that item scroll again next time.
        /// </summary>
        public static readonly BindableProperty ScrollToItemProperty = BindableProperty.Create(nameof(ScrollToItem), typeof(object), typeof(CollectionViewEx), null,
            propertyChanged: (b, o, n) =>
            {
                if (n != null)
                {
                    ((CollectionViewEx)b).ScrollTo(n);
                }
            });

        public object ScrollToItem
        {
            get => GetValue(ScrollToItemProperty);
            set => SetValue(ScrollToItemProperty, value);
        }
    }
}
