/*
 * Side menu listing Login, Control and About. MainPage reads ListView to handle picks and builds
 * each page from the entry's TargetType.
 */
using System.Collections.Generic;

using Xamarin.Forms;

namespace EasyIoTCloud.Pages
{
	public partial class MasterPage : ContentPage
	{
		public ListView ListView { get { return listView; } }

		public MasterPage ()
		{
			InitializeComponent ();
			var titleMenu = new List<MasterPageItem> ();

			// Entries appear in the menu in the order they are added.
			titleMenu.Add (new MasterPageItem { Title = "Login", TargetType = typeof(LoginPage) }); 
			titleMenu.Add (new MasterPageItem { Title = "Control", TargetType = typeof(ControlPage) }); 
			titleMenu.Add (new MasterPageItem { Title = "About", TargetType = typeof(AboutPage) });

			listView.ItemsSource = titleMenu;
		}
	}
}
