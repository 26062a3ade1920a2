/*
 * Validates the sign-up form and then chains three server calls through WsHelper events: Register,
 * then Login with the new credentials on success, then loading groups and modules before opening
 * the control view. Each handler unsubscribes itself first, so it runs once per attempt. UI
 * changes from these handlers go through Device.BeginInvokeOnMainThread because the events are
 * raised from request callbacks. The sign-up button stays disabled from submission until a failure
 * or the end of the load.
 */
using System;
using System.Text.RegularExpressions;
using EasyIoTCloud.Data;
using EasyIoTCloud.ViewModel;
using Xamarin.Forms;

namespace EasyIoTCloud.Pages
{
    public partial class SignUpPage : ContentPage
    {
        public SignUpPage()
        {
            InitializeComponent();
            messageLabel.Text = "";
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which shows a message and focuses
        /// that entry. The order is: username of at least 5 characters, non-empty email matching
        /// the pattern, password of at least 5 characters, and confirmation equal to the password.
        /// </summary>
        private async void OnSignUpButtonClicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(usernameEntry.Text) || usernameEntry.Text.Length < 5)
            {
                messageLabel.Text = "Username too short";
                usernameEntry.Focus();
                return;
            }
            if (string.IsNullOrEmpty(emailEntry.Text))
            {
                messageLabel.Text = "Email not valid";
                emailEntry.Focus();
                return;
            }
            string pattern = "^[a-z][a-z|0-9|]*([_][a-z|0-9]+)*([.][a-z|0-9]+([_][a-z|0-9]+)*)?@[a-z][a-z|0-9|]*\\.([a-z][a-z|0-9]*(\\.[a-z][a-z|0-9]*)?)$";
            Match match = Regex.Match(emailEntry.Text.Trim(), pattern, RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                messageLabel.Text = "Email not valid";
                emailEntry.Focus();
                return;
            }
            if (string.IsNullOrEmpty(passwordEntry.Text) || passwordEntry.Text.Length < 5)
            {
                messageLabel.Text = "Password too short";
                passwordEntry.Focus();
                return;
            }
            if (string.IsNullOrEmpty(passwordConfirmEntry.Text) || string.IsNullOrEmpty(passwordEntry.Text) || !passwordEntry.Text.Equals(passwordConfirmEntry.Text))
            {
                messageLabel.Text = "Password and confirmation do not match";
                passwordConfirmEntry.Focus();
                return;
            }
            messageLabel.Text = "";
            signUp.IsEnabled = false;
            // The handler is subscribed before Register is called, so the response is not missed.
            WsHelper.Instance.RegisterEvent += Instance_RegisterEvent;
            WsHelper.Instance.Register(usernameEntry.Text, passwordEntry.Text, emailEntry.Text);
        }

        private void Instance_RegisterEvent(object sender, SimpleResponse e)
        {
            WsHelper.Instance.RegisterEvent -= Instance_RegisterEvent;
            // Only "1" counts as success. Any other value, including the empty one left by a
            // failed request, is shown as a taken username or email.
            if (e.ResponseValue.Equals("1"))
            {
                // The new credentials are stored first because Login reads them from AppSettings.
                AppSettings.Instance.Username = usernameEntry.Text;
                AppSettings.Instance.Password = passwordEntry.Text;
                WsHelper.Instance.LoginEvent += Instance_LoginEvent;
                WsHelper.Instance.Login();
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    messageLabel.Text = "Username or email address already taken.";
                    signUp.IsEnabled = true;
                });

            }
        }

        void Instance_LoginEvent(object sender, AuthItem e)
        {
            WsHelper.Instance.LoginEvent -= Instance_LoginEvent;

            if (e.IsAuthenticated.Equals("1"))
            {
                // InstanceId is kept in memory only, while SetupFinished is persisted before the
                // data load starts.
                AppSettings.Instance.InstanceId = e.InstanceId;
                AppSettings.Instance.SetupFinished = true;
                WsHelper.Instance.GroupsAndModulesLoadEvent += Instance_GroupsAndModulesLoadEvent;
                WsHelper.Instance.ReadGroupsAndModules();
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    messageLabel.Text = "Login failed";
                    signUp.IsEnabled = true;
                });
            }
        }

        private void Instance_GroupsAndModulesLoadEvent(object sender)
        {
            WsHelper.Instance.GroupsAndModulesLoadEvent -= Instance_GroupsAndModulesLoadEvent;

            Device.BeginInvokeOnMainThread(() =>
            {
                signUp.IsEnabled = true;
                // The control view opens only when the main page is a MainPage. This step runs
                // even after a failed load, because the load event fires on both outcomes.
                if (Application.Current.MainPage.GetType() == typeof(MainPage))
                {
                    ((MainPage)Application.Current.MainPage).OpenControl();
                }
            });

        }
    }
}
