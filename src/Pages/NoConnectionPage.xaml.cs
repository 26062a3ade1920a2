/*
 * Retry page shown while offline. The retry button does nothing until connectivity returns; then
 * it signs in and loads groups and modules. Once they load, the control tabs open if the root page
 * is a MainPage. A failed sign-in leaves this page as it is.
 */
using System;

using Xamarin.Forms;
using EasyIoTCloud.Data;
using Plugin.Connectivity;

namespace EasyIoTCloud.Pages
{
	public partial class NoConnectionPage : ContentPage
	{
		public NoConnectionPage ()
		{
			InitializeComponent ();
		}

		async void OnConnectRetry (object sender, EventArgs e)
		{
			if (!CrossConnectivity.Current.IsConnected) {
				return;
			}
			try
			{				
				WsHelper.Instance.LoginEvent += Instance_LoginEvent;
				WsHelper.Instance.Login ();
			}catch(Exception){
				// If Login throws, the handler is removed so that a later retry does not subscribe
				// it a second time.
				WsHelper.Instance.LoginEvent -= Instance_LoginEvent;
			}
		}

		void Instance_LoginEvent (object sender, AuthItem e)
		{
			WsHelper.Instance.LoginEvent -= Instance_LoginEvent;
			if(e.IsAuthenticated.Equals("1"))
			{
				WsHelper.Instance.GroupsAndModulesLoadEvent += Instance_GroupsAndModulesLoadEvent;
				WsHelper.Instance.ReadGroupsAndModules ();
			}
		}

		void Instance_GroupsAndModulesLoadEvent (object sender)
		{
			WsHelper.Instance.GroupsAndModulesLoadEvent -= Instance_GroupsAndModulesLoadEvent;
			Device.BeginInvokeOnMainThread (() => {
				if (Application.Current.MainPage.GetType () == typeof(MainPage)) {
					var mpage = (MainPage)Application.Current.MainPage;
					mpage.OpenControl();
				}
			});
		}
	}
}
