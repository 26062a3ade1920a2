/*
 * Placeholder tab that ControlPage shows when no group tabs are built; its layout is loaded from
 * XAML.
 */
using Xamarin.Forms;

namespace EasyIoTCloud.Pages
{
	public partial class BlankTabPage : ContentPage
	{
		public BlankTabPage ()
		{
			InitializeComponent ();
		}
	}
}
