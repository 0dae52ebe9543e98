// Stand-in for Syncfusion Essential Studio for Xamarin.Forms (Licensing, Core.XForms): validates no key; on the first
// control it shows the licence notice that an unlicensed build shows, and the controls then work.
using StandIn;
using Xamarin.Forms;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        static bool noticeShown;

        public static void RegisterLicense(string licenseKey) { }

        internal static void ValidateLicense()
        {
            if (noticeShown)
                return;
            noticeShown = true;
            Phone.Show("alert: Syncfusion License | This application was built using a trial version of Syncfusion Essential Studio. Please include a valid license to permanently remove this license validation message. | OK");
        }
    }
}

namespace Syncfusion.XForms.Border
{
    public class SfBorder : ContentView
    {
        public SfBorder() => Licensing.SyncfusionLicenseProvider.ValidateLicense();

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfBorder), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(SfBorder), 1d);
        public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(nameof(BorderThickness), typeof(Thickness), typeof(SfBorder));
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(SfBorder));
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }
}

namespace Syncfusion.SfCalendar.XForms
{
    public class SfCalendar : View
    {
        public SfCalendar() => Licensing.SyncfusionLicenseProvider.ValidateLicense();
    }
}

namespace Syncfusion.XForms.Buttons
{
    public class SfButton : Button
    {
        public SfButton() => Licensing.SyncfusionLicenseProvider.ValidateLicense();
    }
}
