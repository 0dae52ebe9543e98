/*
 * Android renderer registered for the shared CustomLabel. After the base renderer builds the
 * native view, it turns on underlined text when the element's IsUnderlined property is true.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Evdevio.Droid.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Label = Xamarin.Forms.Label;

[assembly: ExportRenderer(typeof(Evdevio.CustomControls.CustomLabel), typeof(CustomLabelRender))]

namespace Evdevio.Droid.CustomControls
{
    class CustomLabelRender : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            // The base call must run first, because it creates Control, the native text view whose
            // paint flags are set below.
            base.OnElementChanged(e);

            if (Control != null && Element != null && ((Evdevio.CustomControls.CustomLabel)Element).IsUnderlined)
            {
                Control.PaintFlags = PaintFlags.UnderlineText;
            }
        }
       
    }
}
