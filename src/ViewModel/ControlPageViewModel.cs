/*
 * A shared, lazily created holder of the tab list that ControlPage reads when it builds its tabs.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Reactive.Linq;

namespace EasyIoTCloud.ViewModel
{
	public class ControlPageViewModel : BaseViewModel
	{
		private static object syncRoot = new Object();

		private static volatile ControlPageViewModel instance;
		public static ControlPageViewModel Instance
		{
			get{
				// Double-checked locking: the outer check avoids the lock once the instance
				// exists, and the inner check stops two threads from each creating one. volatile
				// keeps the stored reference visible across threads.
				if (instance == null)
				{
					lock (syncRoot)
					{
						if (instance == null) {
							instance = new ControlPageViewModel();				
						}
					}
				}
				return instance;
			}
		}

		private ObservableCollection<TabViewModel> _tabViewList;
		public ObservableCollection<TabViewModel> Tabs
		{
			get{ return _tabViewList;}
			set{ _tabViewList = value; RaisePropertyChanged ("Tabs");}
		}

		public ControlPageViewModel ()
		{
			Tabs = new ObservableCollection<TabViewModel>();
		}

	}
}
