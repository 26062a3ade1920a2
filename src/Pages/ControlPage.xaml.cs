/*
 * Builds one tab per TabViewModel in the shared ControlPageViewModel. If building throws or there
 * are no groups, a blank tab is added so the page always has a tab.
 */
using System;

using Xamarin.Forms;
using EasyIoTCloud.ViewModel;

namespace EasyIoTCloud.Pages
{
	public class ControlPage : Xamarin.Forms.TabbedPage
	{
		public ControlPage ()
		{
			try {
				foreach (TabViewModel tab in ControlPageViewModel.Instance.Tabs) {
					var item = new TabViewItem (tab);
					Children.Add (item);	
				}
			}catch(Exception){
				Children.Add (new BlankTabPage ());
			}

			if (ControlPageViewModel.Instance.Tabs.Count == 0) {
				Children.Add (new BlankTabPage ());
			}
		}
	}
}
