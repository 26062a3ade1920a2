/*
 * Holds one device's display state: id, name, type, image URL, parameters and the last update date
 * and time as text. Each setter raises PropertyChanged so the cells bound to it refresh.
 * UpdateDateTime only moves the shown time forward, then raises a change for Self, which makes
 * cells bound to the whole module redraw.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using EasyIoTCloud.Data;

namespace EasyIoTCloud.ViewModel
{
	public class ModuleViewModel : BaseViewModel
	{
		private string _id;
		private string _name;
		private string _moduleType;
		private string _imageUrl;
		private ObservableCollection<ParameterViewModel> _parameters;
		private string _updateDate;
		private string _updateTime;
		private DateTime _updateDateTime;


		public DataTemplate ModuleTemplate { get; set; }

		public string Id
		{
			// Setting Id also assigns IdTxt, whose setter only raises the change event, so views
			// bound to the prefixed text refresh too; for example, Id "7" shows as "#7".
			set{ _id = value; RaisePropertyChanged ("Id"); IdTxt = "#" + _id;}
			get{ return _id;}
		}

		public string IdTxt
		{
			get{ return "#" + _id;}
			set{ RaisePropertyChanged ("IdTxt");}
		}

		public string Name
		{
			set{ _name = value; RaisePropertyChanged ("Name");}
			get{ return _name;}
		}

		public string ModuleType
		{
			set{ _moduleType = value; RaisePropertyChanged ("ModuleType");}
			get{ return _moduleType;}
		}

		public string ImageUrl
		{
			get{ return _imageUrl;}
			set{ _imageUrl = value; RaisePropertyChanged ("ImageUrl");}
		}

		public ObservableCollection<ParameterViewModel> Parameters
		{
			set{ _parameters = value; RaisePropertyChanged ("Parameters"); }
			get{ return _parameters; }
		}

		public ModuleViewModel Self
		{
			get{ return this;}
			// A change is raised only for MT_IMAGE modules, and ModuleType must already be set
			// because Equals is called on it.
			set{ 
				if (ModuleType.Equals("MT_IMAGE"))
					RaisePropertyChanged ("Self"); }
		}

		public DateTime LastImageRefresh { get; set; }

		public ModuleViewModel ()
		{
			_parameters = new ObservableCollection<ParameterViewModel>();
			// The default image path uses the instance id current at construction, so that id must
			// be stored before modules are created.
			_imageUrl = GetBasePicUrl () + "generic.png";
			_updateDateTime = DateTime.MinValue;
			UpdateDate = "-/-/-";
			UpdateTime="-:-:-";
			LastImageRefresh = DateTime.UtcNow;
		}

		public string UpdateDate
		{
			get{ return _updateDate;}
			set{ _updateDate = value; RaisePropertyChanged ("UpdateDate");}
		}

		public string UpdateTime
		{
			get{ return _updateTime;}
			set{ _updateTime = value; RaisePropertyChanged ("UpdateTime");}
		}

		public void UpdateDateTime(DateTime dt)
		{
			// Older or equal timestamps are ignored: after 10:00:05 is shown, a 10:00:03 update
			// leaves the text alone, but Self is still raised.
			if (dt > _updateDateTime) {
				_updateDateTime = dt;
				UpdateDate = dt.ToString ("dd/MM/yyyy");
				UpdateTime = dt.ToString ("HH:mm:ss");
			}
			RaisePropertyChanged ("Self");
		}

		public string GetBasePicUrl()
		{
			return WsHelper.Instance.getBaseUrl () + "/user/" + AppSettings.Instance.InstanceId + "/images/";
		}
	}
}
