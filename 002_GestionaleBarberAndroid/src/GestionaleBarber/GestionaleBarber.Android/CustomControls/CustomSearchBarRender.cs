/*
 * Android renderer for the shared SearchBarWithoutBorders control. After the base renderer creates
 * the native SearchView, it makes the framework search plate transparent, keeps the field expanded
 * and swaps the magnifier image.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Evdevio.Droid.CustomControls;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Evdevio.CustomControls.SearchBarWithoutBorders), typeof(SearchBarWithoutBordersRender))]

namespace Evdevio.Droid.CustomControls
{
    class SearchBarWithoutBordersRender : SearchBarRenderer
    {
        public SearchBarWithoutBordersRender(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.SearchBar> e)
        {
            base.OnElementChanged(e);

            // Control is the native SearchView and exists only after the base call has created it.
            // The framework's child views are found through ids looked up by name at run time.
            if (Control != null)
            {
                //Remove bottom line border from searchbar
                int searchPlateId = Resources.GetIdentifier("android:id/search_plate", null, null);
                View searchPlate = Control.FindViewById(searchPlateId);
                searchPlate.SetBackgroundColor(Android.Graphics.Color.Transparent);

                //Search icon and Delete icon are aligned inside searchbar instead of at left and right edge.
                //Use below code to fix this issue

                SearchView searchView = Control;

                // Turning off iconified-by-default after this keeps the field always expanded
                // rather than collapsed to a single icon.
                searchView.Iconified = true;
                searchView.SetIconifiedByDefault(false);

                int searchMagIconId = Resources.GetIdentifier("android:id/search_mag_icon", null, null);
                ImageView magImage = searchView.FindViewById(searchMagIconId) as ImageView;

                // The replacement image comes from a fixed numeric resource id, not from a
                // generated Resource constant.
                magImage.SetImageResource(2131231084);
            }
        }
    }
}
