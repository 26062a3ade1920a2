/*
 * Sign-in page that follows the same flow as App but reports failure on screen. The login button
 * subscribes to LoginEvent and then calls Login. On success the instance id is stored, setup is
 * marked finished and groups and modules are requested. Once they load, the root MainPage switches
 * to the control tabs.
 */
using System;

using Xamarin.Forms;
using EasyIoTCloud.Data;

namespace EasyIoTCloud.Pages
{
	public partial class LoginPage : ContentPage
	{
		public LoginPage ()
		{
			// The Sign Up toolbar button is added only while setup has not finished.
			if (!AppSettings.Instance.SetupFinished) {
				var item = new ToolbarItem () {
					Text="Sign Up"
				};
				item.Clicked += OnSignUpButtonClicked;
				ToolbarItems.Add (item);
			}

			InitializeComponent ();
		}

		async void OnSignUpButtonClicked (object sender, EventArgs e)
		{
			await Navigation.PushAsync(new SignUpPage());
		}

		async void OnLoginButtonClicked (object sender, EventArgs e)
		{
			WsHelper.Instance.LoginEvent += Instance_LoginEvent;
			WsHelper.Instance.Login ();
		}

		void Instance_LoginEvent (object sender, AuthItem e)
		{
			WsHelper.Instance.LoginEvent -= Instance_LoginEvent;
			if(e.IsAuthenticated.Equals("1"))
			{
				AppSettings.Instance.InstanceId = e.InstanceId;
				AppSettings.Instance.SetupFinished = true;

				WsHelper.Instance.GroupsAndModulesLoadEvent += Instance_GroupsAndModulesLoadEvent;
				WsHelper.Instance.ReadGroupsAndModules ();
			}else{
				// On failure the stored id is cleared, and the message and emptied password box
				// are set on the main thread.
				AppSettings.Instance.InstanceId = "";
				Device.BeginInvokeOnMainThread (() => {
					messageLabel.Text = "Login failed";
					passwordEntry.Text = string.Empty;
				});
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
