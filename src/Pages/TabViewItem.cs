/*
 * One tab listing a group's modules, with a footer label below the list. Cells come from
 * ModuleDataTemplateSelector, and each row sizes to its content. About 1.5 s after construction, a
 * background task clears DisableEvents on every parameter of the tab's modules.
 */
using System;
using Xamarin.Forms;
using EasyIoTCloud.ViewModel;
using System.Threading.Tasks;

namespace EasyIoTCloud.Pages
{
	public class TabViewItem : ContentPage
	{
		private TabViewModel _tabViewModel;

		public TabViewItem (TabViewModel tabViewModel)
		{
			Title = tabViewModel.GroupName;
			_tabViewModel = tabViewModel;
						
			var stack = new StackLayout { Orientation = StackOrientation.Vertical };

			var listView = new ListView();
			listView.ItemsSource = _tabViewModel.Modules;
			// RowHeight -1 together with HasUnevenRows lets each row take its own cell's height.
			listView.RowHeight = -1;
			listView.HasUnevenRows = true;
			listView.ItemTemplate = new ModuleDataTemplateSelector();

			var label = new Label { Text = "devicehub.example" };
			label.Margin = new Thickness(10,0,0,0);
			

			stack.Children.Add (listView);
			stack.Children.Add (label);
			this.Content = stack;

			Task.Run(async () => {
				await Task.Delay(TimeSpan.FromMilliseconds(1500));
				foreach (ModuleViewModel mod in _tabViewModel.Modules) {
					foreach (ParameterViewModel par in mod.Parameters) {
						par.DisableEvents = false;
					}
				}
			});
		}
	}
}
