/*
 * Holds one tab's data: the group name used as the tab title and its module list, which starts
 * empty rather than null so a list can bind to it at once.
 */
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace EasyIoTCloud.ViewModel
{
	public class TabViewModel : BaseViewModel
	{
		public string GroupName{ get; set;}

		private ObservableCollection<ModuleViewModel> _moduleList;
		public ObservableCollection<ModuleViewModel> Modules
		{
			get{ return _moduleList;}
			set{ _moduleList = value; RaisePropertyChanged ("Modules");}
		}

		public TabViewModel()
		{
			GroupName = "";
			_moduleList = new ObservableCollection<ModuleViewModel>();
		}
	}
}
