/*
 * Code-behind for a Xamarin.Forms page that tracks the enabled state of its tappable controls. The
 * constructor enables every control. Each tap handler disables the control that was tapped, and
 * for the four numbered commands it also disables that command's partner view.
 * ClosePopupSocial_Tapped is the one handler that turns them all back on, so each control accepts
 * a single tap until it runs.
 */
namespace Evdevio.Views
{
	[global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\Altro\\MainPage.xaml")]
	public partial class MainPage : global::Xamarin.Forms.ContentPage
	{
		private bool Execute { get; set; }
		private string SplitMsgMarquee { get; set; }

		public MainPage()
		{
			// InitializeComponent creates the named XAML elements, so it must run before the
			// assignments below or those fields would still be null.
			InitializeComponent();

			Execute = true;
			// This list of controls must match the one in ClosePopupSocial_Tapped, so a control
			// added here also has to be added there.
			ImageNuovaPrenotazioneIsEnabled.IsEnabled = true;
			ImageCommand1IsEnabled.IsEnabled = true;
			StackLayoutCommand1IsEnabled.IsEnabled = true;
			ImageCommand2IsEnabled.IsEnabled = true;
			StackLayoutCommand2IsEnabled.IsEnabled = true;
			ImageCommand3IsEnabled.IsEnabled = true;
			StackLayoutCommand3IsEnabled.IsEnabled = true;
			ImageCommand4IsEnabled.IsEnabled = true;
			StackLayoutCommand4IsEnabled.IsEnabled = true;

			BoxViewCmd1.IsEnabled = true;
			BoxViewCmd2.IsEnabled = true;
			BoxViewCmd3.IsEnabled = true;
			BoxViewCmd4.IsEnabled = true;

		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		/// <summary>
		/// This control has no partner view, so only the image itself is disabled.
		/// </summary>
		void ImageNuovaPrenotazioneIsEnabled_Tapped(object sender, System.EventArgs e)
		{
			ImageNuovaPrenotazioneIsEnabled.IsEnabled = false;
		}

		/// <summary>
		/// Each command has an image and a stack layout that act as a pair. Tapping either one
		/// disables both, so the command cannot fire twice from its other view.
		/// </summary>
		void ImageCommand1IsEnabled_Tapped(object sender, System.EventArgs e)
		{
			ImageCommand1IsEnabled.IsEnabled = false;
			StackLayoutCommand1IsEnabled.IsEnabled = false;
		}

		void ImageCommand2IsEnabled_Tapped(object sender, System.EventArgs e)
		{
			ImageCommand2IsEnabled.IsEnabled = false;
			StackLayoutCommand2IsEnabled.IsEnabled = false;
		}

		void ImageCommand3IsEnabled_Tapped(object sender, System.EventArgs e)
		{
			ImageCommand3IsEnabled.IsEnabled = false;
			StackLayoutCommand3IsEnabled.IsEnabled = false;
		}

		void ImageCommand4IsEnabled_Tapped(object sender, System.EventArgs e)
		{
			ImageCommand4IsEnabled.IsEnabled = false;
			StackLayoutCommand4IsEnabled.IsEnabled = false;
		}

		/// <summary>
		/// This mirrors ImageCommand1IsEnabled_Tapped and sets the same two flags in the opposite
		/// order.
		/// </summary>
		void StackLayoutCommand1IsEnabled_Tapped(object sender, System.EventArgs e)
		{
			StackLayoutCommand1IsEnabled.IsEnabled = false;
			ImageCommand1IsEnabled.IsEnabled = false;
		}

		void StackLayoutCommand2IsEnabled_Tapped(object sender, System.EventArgs e)
		{
			StackLayoutCommand2IsEnabled.IsEnabled = false;
			ImageCommand2IsEnabled.IsEnabled = false;
		}

		void StackLayoutCommand3IsEnabled_Tapped(object sender, System.EventArgs e)
		{
			StackLayoutCommand3IsEnabled.IsEnabled = false;
			ImageCommand3IsEnabled.IsEnabled = false;
		}

		void StackLayoutCommand4IsEnabled_Tapped(object sender, System.EventArgs e)
		{
			StackLayoutCommand4IsEnabled.IsEnabled = false;
			ImageCommand4IsEnabled.IsEnabled = false;
		}

		/// <summary>
		/// This re-enables every control the constructor enabled, including the box views and the
		/// new-booking image.
		/// </summary>
		void ClosePopupSocial_Tapped(object sender, System.EventArgs e)
		{
			ImageCommand1IsEnabled.IsEnabled = true;
			StackLayoutCommand1IsEnabled.IsEnabled = true;
			ImageCommand2IsEnabled.IsEnabled = true;
			StackLayoutCommand2IsEnabled.IsEnabled = true;
			ImageCommand3IsEnabled.IsEnabled = true;
			StackLayoutCommand3IsEnabled.IsEnabled = true;
			ImageCommand4IsEnabled.IsEnabled = true;
			StackLayoutCommand4IsEnabled.IsEnabled = true;
			ImageNuovaPrenotazioneIsEnabled.IsEnabled = true;
			BoxViewCmd1.IsEnabled = true;
			BoxViewCmd2.IsEnabled = true;
			BoxViewCmd3.IsEnabled = true;
			BoxViewCmd4.IsEnabled = true;
		}

		/// <summary>
		/// Each box view disables only itself and is re-enabled only by ClosePopupSocial_Tapped.
		/// </summary>
		void BoxViewCmd1_Tapped(object sender, System.EventArgs e)
		{
			BoxViewCmd1.IsEnabled = false;
		}

		void BoxViewCmd2_Tapped(object sender, System.EventArgs e)
		{
			BoxViewCmd2.IsEnabled = false;
		}

		void BoxViewCmd3_Tapped(object sender, System.EventArgs e)
		{
			BoxViewCmd3.IsEnabled = false;
		}

		void BoxViewCmd4_Tapped(object sender, System.EventArgs e)
		{
			BoxViewCmd4.IsEnabled = false;
		}
	}
}
