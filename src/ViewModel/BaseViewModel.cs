/*
 * Base for the view models, which store their properties and raise PropertyChanged whenever a
 * setter runs so that bound views refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EasyIoTCloud.ViewModel
{
	public class BaseViewModel : INotifyPropertyChanged
	{
		private string title;
		public string Title
		{
			get{ return title;}
			set
			{
				title = value;
				RaisePropertyChanged();
			}
		}

		private bool isBusy;
		public bool IsBusy
		{
			get{ return isBusy;}
			set
			{
				isBusy = value;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// CallerMemberName fills in the calling property's name, so Title and IsBusy need not pass
		/// it; they raise the event even when the value is unchanged.
		/// </summary>
		protected void RaisePropertyChanged ([CallerMemberName] string propertyName = "")
		{
			if (PropertyChanged != null)
				PropertyChanged (this, new PropertyChangedEventArgs (propertyName));
		}

		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		public BaseViewModel ()
		{
		}
	}
}
