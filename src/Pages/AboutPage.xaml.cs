/*
 * About page whose layout is loaded from XAML by InitializeComponent.
 */
using Xamarin.Forms;

namespace EasyIoTCloud.Pages
{
	public partial class AboutPage : ContentPage
	{
		public AboutPage ()
		{
			InitializeComponent ();
		}
	}
}
