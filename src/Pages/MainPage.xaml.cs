/*
 * Root master-detail page: the side menu picks a detail page by type, and OpenLogin, OpenControl
 * and OpenChart let other code switch the detail pane directly.
 */
using System;

using Xamarin.Forms;
using EasyIoTCloud.Data;

namespace EasyIoTCloud.Pages
{
	public partial class MainPage : MasterDetailPage
	{
		public MainPage ()
		{
			InitializeComponent ();

			masterPage.ListView.ItemSelected += OnItemSelected;

		}

		void OnItemSelected (object sender, SelectedItemChangedEventArgs e)
		{
			var item = e.SelectedItem as MasterPageItem;
			if (item != null) {
				// Each pick creates a new instance of the item's TargetType inside a fresh
				// NavigationPage, so every target page needs a public parameterless constructor.
				Detail = new NavigationPage ((Page)Activator.CreateInstance (item.TargetType));
				masterPage.ListView.SelectedItem = null;
				IsPresented = false;
			}
		}
			
		public void OpenLogin ()
		{
			Detail = new NavigationPage (new LoginPage ());
			// Clearing the selection lets the same menu entry be picked again, and closing the
			// menu reveals the new detail page.
			masterPage.ListView.SelectedItem = null;
			IsPresented = false;
		}

		public void OpenControl()
		{
			Detail = new NavigationPage (new ControlPage ());
			masterPage.ListView.SelectedItem = null;
			IsPresented = false;
		}

		public async void OpenChart()
		{
			await Detail.Navigation.PushAsync (new ChartPage());
			masterPage.ListView.SelectedItem = null;
		}
	}
}
