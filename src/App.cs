/*
 * Starts the app and routes it between the retry page, the sign-in page and the device tabs.
 * Online, OnStart and OnResume call openControl, as does a return to online. openControl installs a fresh
 * MainPage, then either signs in with saved settings or opens the login page. A successful sign-in
 * stores the instance id, marks setup finished and requests groups and modules; when they load,
 * MainPage shows the control tabs. Each handler unsubscribes itself when it fires, so every Login
 * or ReadGroupsAndModules call meets exactly one response. Going offline or to sleep stops
 * WsHelper.
 */
using System;
using Plugin.Connectivity;
using Xamarin.Forms;
using EasyIoTCloud.Data;
using Plugin.Connectivity.Abstractions;
using EasyIoTCloud.Pages;

namespace EasyIoTCloud
{
	public class App : Application
	{
		public App()
		{
			// The root page of your application
			MainPage = new ContentPage
			{
				Content = new StackLayout
				{
					VerticalOptions = LayoutOptions.Center,
					Children = {
						new Label {
							HorizontalTextAlignment = TextAlignment.Center,
							Text = "EasyIoT Cloud!"
						}
					}
				}
			};
			// Subscribed once for the app's lifetime; every later change rebuilds the root page
			// through Current_ConnectivityChanged.
			CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
			Resources = new ResourceDictionary();
			var cellLayoutStyle = new Style(typeof(StackLayout))
			{
				Setters = {
					new Setter {Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal},
					new Setter {Property = StackLayout.PaddingProperty, Value=new Thickness(10)}
					}
			};
			Resources.Add("cellLayout", cellLayoutStyle);

			var labelCelIdStyle = new Style(typeof(Label))
			{
				Setters = {
					new Setter {Property = Label.HorizontalTextAlignmentProperty, Value=TextAlignment.Center},
					new Setter {Property = Label.FontSizeProperty, Value= Device.GetNamedSize (NamedSize.Medium, typeof (Label))}
				}
			};
			Resources.Add("labelCelIdStyle", labelCelIdStyle);

			var labelCelStatusStyle = new Style(typeof(Label))
			{
				Setters = {
					new Setter {Property = Label.FontSizeProperty, Value= Device.GetNamedSize (NamedSize.Large, typeof (Label))}
				}
			};
			Resources.Add("labelCelStatusStyle", labelCelStatusStyle);

			var buttonChartStyle = new Style(typeof(Button))
			{
				Setters = {
					new Setter {Property = Button.WidthRequestProperty, Value=30}
				}
			};
			Resources.Add("buttonChartStyle", buttonChartStyle);

			var labelCelAdditionalStyle = new Style(typeof(Label))
			{
				Setters = {
					new Setter {Property = Label.FontSizeProperty, Value= Device.GetNamedSize(NamedSize.Medium, typeof (Label))},
					new Setter {Property = Label.MarginProperty, Value= new Thickness(55,0,0,0) }
					}
			};
			Resources.Add("labelCelAdditionalStyle", labelCelAdditionalStyle);
		}

		void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
		{
			// Coming back online restarts the whole sign-in path instead of restoring the page
			// shown before the drop.
			if (e.IsConnected) {
				openControl ();
			} else {
				WsHelper.Instance.Stop ();
				// The page swap is posted to the main thread so that this UI change does not run
				// on the event's calling thread.
				Device.BeginInvokeOnMainThread (() => {
					MainPage = new NoConnectionPage ();
				});
			}
		}

		void openControl(){
			MainPage = new MainPage();
			// SetupFinished is set true here and in LoginPage after a successful sign-in, so a
			// first run goes to the login page instead.
			if (AppSettings.Instance.SetupFinished) {
				WsHelper.Instance.LoginEvent += Instance_LoginEvent;
				WsHelper.Instance.Login ();
			}else{
				openLogin ();
			}
		}

		void openLogin()
		{
			Device.BeginInvokeOnMainThread (() => {
				// The type check skips the switch when the root page has since been replaced, for
				// example by NoConnectionPage after a drop.
				if (MainPage.GetType () == typeof(MainPage)) {
					var mpage = (MainPage)MainPage;
					mpage.OpenLogin();
				}
			});
		}

		public void Instance_LoginEvent(object sender, AuthItem e)
		{
			WsHelper.Instance.LoginEvent -= Instance_LoginEvent;
			// IsAuthenticated is a string, and only "1" counts as success; any other value clears
			// the stored instance id and returns to login.
			if (e.IsAuthenticated.Equals("1"))
			{
				AppSettings.Instance.InstanceId = e.InstanceId;
				AppSettings.Instance.SetupFinished = true;

				WsHelper.Instance.GroupsAndModulesLoadEvent += Instance_GroupsAndModulesLoadEvent;
				WsHelper.Instance.ReadGroupsAndModules ();
			}
			else
			{
				AppSettings.Instance.InstanceId = "";
				openLogin();
			}
		}

		void Instance_GroupsAndModulesLoadEvent (object sender)
		{
			WsHelper.Instance.GroupsAndModulesLoadEvent -= Instance_GroupsAndModulesLoadEvent;
			Device.BeginInvokeOnMainThread (() => {
				if (MainPage.GetType () == typeof(MainPage)) {
					var mpage = (MainPage)MainPage;
					mpage.OpenControl();
				}
			});
		}

		protected override void OnStart ()
		{
			if (CrossConnectivity.Current.IsConnected) {
				openControl ();
			}else{
				MainPage = new NoConnectionPage();
			}
		}

		protected override void OnSleep ()
		{
			WsHelper.Instance.Stop ();
		}

		protected override void OnResume ()
		{
			// Resuming re-runs the full sign-in path, because OnSleep stopped WsHelper; offline it
			// shows NoConnectionPage, as OnStart does.
			if (CrossConnectivity.Current.IsConnected) {
				openControl ();
			}else{
				MainPage = new NoConnectionPage();
			}
		}
	}
}
