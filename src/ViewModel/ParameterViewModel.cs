/*
 * Holds one reading of a module: its id, name, description, unit, value and timestamp, and each
 * setter raises PropertyChanged.
 */
using System;

namespace EasyIoTCloud.ViewModel
{
	public class ParameterViewModel : BaseViewModel
	{
		private string _id;
		public string Id{ set{ _id = value; RaisePropertyChanged ("Id");}get{ return _id;}}

		private string _name;
		public string Name{ set{ _name = value; RaisePropertyChanged ("Name");}get{ return _name;}}

		private string _description;
		public string Description{ set{ _description = value; RaisePropertyChanged ("Description");}get{ return _description;}}

		private string _unit;
		public string Unit{ set{ _unit = value; RaisePropertyChanged ("Unit");}get{ return _unit;}}

		private DateTime _timestamp;
		public DateTime Timestamp{ set{ _timestamp = value; RaisePropertyChanged ("Timestamp");}get{ return _timestamp;}}

		private string _value;
		public string Value{ set{ _value = value; RaisePropertyChanged ("Value");}get{ return _value;}}

		/// <summary>
		/// A plain flag that raises no change event; TabViewItem clears it on every parameter of
		/// its modules about 1.5 s after building the tab.
		/// </summary>
		public bool DisableEvents{ get; set;}

	}
}
