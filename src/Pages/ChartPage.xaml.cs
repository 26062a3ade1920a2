/*
 * Chart page whose layout is loaded from XAML by InitializeComponent.
 */
using Xamarin.Forms;

namespace EasyIoTCloud.Pages
{
	public partial class ChartPage : ContentPage
	{
		public ChartPage()
		{
			InitializeComponent();
		}
	}
}
