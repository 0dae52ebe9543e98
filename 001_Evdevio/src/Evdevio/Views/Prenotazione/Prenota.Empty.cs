using Evdevio.Models;
using Plugin.Calendars.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views;

public partial class Prenota : global::Xamarin.Forms.ContentPage
{
}
