/*
 * Talks to the cloud API through HttpWebRequest Begin/End callbacks. It logs in and registers by
 * posting JSON, sets parameter values, and loads groups and then modules to rebuild
 * ControlPageViewModel's tabs. After a load it opens a long-lived server-sent-events stream; lines
 * are parsed into data, id and retry fields, and each blank line dispatches the buffered data to
 * update matching parameter view models. When the stream ends it reconnects after the retry delay,
 * and a one-second loop refreshes image modules. Results reach callers only through the Login,
 * Register and GroupsAndModulesLoad events, raised from the request callbacks.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using EasyIoTCloud.ViewModel;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Threading;

namespace EasyIoTCloud.Data
{
    public partial class WsHelper
    {
        #region Fields

        private const string EMPTY_STRING = "";

        private const string DATA = "data";

        private const string ID = "id";

        private const string EVENT = "event";

        private const string RETRY = "retry";

        /// <summary>
        /// Anchored pattern matching a whole string made of one or more digits. isNumber removes
        /// the match and checks that nothing is left.
        /// </summary>
        private const string DIGITS_ONLY = @"^[\d]+$";

        private static volatile WsHelper instance;

        private static object syncRoot = new object();

        /// <summary>
        /// Groups from the first request, held until the module response arrives so the two can be
        /// joined.
        /// </summary>
        private List<GroupItem> _groupsInt;

        private List<ModuleItem> _modulesInt;

        /// <summary>
        /// Collects the data lines of the current event until a blank line dispatches it.
        /// </summary>
        private StringBuilder _dataSb;

        /// <summary>
        /// Last id field seen in the stream; it is sent as the lastEventId query value on every
        /// reconnect.
        /// </summary>
        private string _lastEventId = "";

        /// <summary>
        /// Milliseconds to wait before reconnecting the stream. It starts at 1000 and is replaced
        /// by a valid retry field.
        /// </summary>
        private long _reconnectTime = 1000;

        /// <summary>
        /// The live stream request. Callbacks compare their own request against it to tell whether
        /// they are still current, and Stop aborts and clears it.
        /// </summary>
        private HttpWebRequest _httpWebRequest;

        /// <summary>
        /// Set by Start and cleared by Stop; the reconnect and image-refresh loops check it before
        /// scheduling another round.
        /// </summary>
        private bool _running;

        /// <summary>
        /// Stop cancels this source to cut short a pending reconnect delay; Start and each
        /// reconnect replace it with a new one.
        /// </summary>
        private CancellationTokenSource _reconnectSource;

        /// <summary>
        /// Stop cancels this source to end the image-refresh loop's one-second wait.
        /// </summary>
        private CancellationTokenSource _imgRefreshSource;

        #endregion

        #region Constructors

        public WsHelper()
        {
            _groupsInt = new List<GroupItem>();
            _modulesInt = new List<ModuleItem>();
            _dataSb = new StringBuilder();
        }

        #endregion

        #region Methods

        #region Events

        public event LoginEventHandler LoginEvent;

        public event RegisterEventHandler RegisterEvent;

        public event GroupsAndModulesLoadEventHandler GroupsAndModulesLoadEvent;

        #endregion

        #region Read Modules and Groups from Server

        public void ReadGroupsAndModules()
        {
            // The stream and refresh loop are stopped before the tabs are rebuilt.
            // getModulesCallback calls Start again only when the rebuild succeeds.
            Stop();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(getBaseUrl() + "/Api/Control/Group/List");
            // The x-token header is the Base64 of the UTF-8 string "username:password"; for
            // example, "ab:cd" becomes "YWI6Y2Q=".
            request.Headers["x-token"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(AppSettings.Instance.Username + ":" + AppSettings.Instance.Password));
            request.BeginGetResponse(new AsyncCallback(getGroupsCallback), request);
        }

        private void getGroupsCallback(IAsyncResult result)
        {
            HttpWebRequest request = result.AsyncState as HttpWebRequest;
            if (request != null)
            {
                try
                {
                    string resultString = readResponse(result);

                    // A failed request, unreadable JSON or a null result lands in the catch. In
                    // that case the module request is skipped, the tabs stay as they were, and the
                    // load event fires at once.
                    _groupsInt = JsonConvert.DeserializeObject<GroupList>(resultString).Groups;

                    readModules();
                }
                catch (Exception)
                {
                    if (GroupsAndModulesLoadEvent != null)
                    {
                        GroupsAndModulesLoadEvent(this);
                    }
                }
            }
        }

        private void readModules()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(getBaseUrl() + "/Api/Control/Module/List");
            request.Headers["x-token"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(AppSettings.Instance.Username + ":" + AppSettings.Instance.Password));
            request.BeginGetResponse(new AsyncCallback(getModulesCallback), request);
        }

        private void getModulesCallback(IAsyncResult result)
        {
            HttpWebRequest request = result.AsyncState as HttpWebRequest;
            if (request != null)
            {
                try
                {
                    string resultString = readResponse(result);

                    _modulesInt = JsonConvert.DeserializeObject<ModuleList>(resultString).Modules;

                    // The tabs are cleared and rebuilt inside this response callback, after the
                    // module JSON has been read.
                    ControlPageViewModel.Instance.Tabs.Clear();

                    // Each group becomes one tab, in group order. Each module id the group lists
                    // is looked up in the full module list, and the first match supplies name,
                    // type and parameters. Ids with no match add nothing to the tab.
                    foreach (GroupItem group in _groupsInt)
                    {
                        TabViewModel tab = new TabViewModel
                        {
                            GroupName = group.GroupName
                        };
                        for (int j = 0; j < group.Modules.Count; j ++ )
                        {
                            if (j < group.Modules.Count)
                            {
                                ModuleItem grpModule = group.Modules[j];
                                foreach (ModuleItem module in _modulesInt)
                                {
                                    if (grpModule.Id.Equals(module.Id))
                                    {
                                        ModuleViewModel moduleVm = new ModuleViewModel
                                        {
                                            Id = module.Id,
                                            ModuleType = module.ModuleType,
                                            Name = module.Name
                                        };
                                        // The module time starts at DateTime.MinValue, and each
                                        // parameter's local timestamp is then passed to
                                        // UpdateDateTime.
                                        moduleVm.UpdateDateTime(DateTime.MinValue);

                                        foreach (ParameterItem param in module.Parameters)
                                        {
                                            // Parameters are created with DisableEvents set to
                                            // true. dispatchEvent later sets it to true and then
                                            // back to false 300 ms after it updates a parameter.
                                            ParameterViewModel paramVm = new ParameterViewModel
                                            {
                                                Id = param.Id,
                                                Value = param.Value,
                                                Unit = param.Unit,
                                                Description = param.Description,
                                                Name = param.Name,
                                                Timestamp = param.Timestamp.ToLocalTime(),
                                                DisableEvents = true
                                            };
                                            moduleVm.Parameters.Add(paramVm);
                                            moduleVm.UpdateDateTime(param.Timestamp.ToLocalTime());
                                        }
                                        tab.Modules.Add(moduleVm);
                                        break;
                                    }

                                }
                            }
                        }
                        ControlPageViewModel.Instance.Tabs.Add(tab);
                    }
                    // Start runs only if the whole rebuild succeeded. The load event below fires
                    // on success and on failure alike.
                    Start();
                }
                catch (Exception) { }
                if (GroupsAndModulesLoadEvent != null)
                {
                    GroupsAndModulesLoadEvent(this);
                }
            }
        }

        #endregion

        #region Register/Login

        public string getBaseUrl()
        {
            UriBuilder uri = new UriBuilder();
            uri.Host = AppSettings.Instance.Hostname;
            uri.Scheme = AppSettings.Instance.Schema;
            return uri.ToString();
        }

        /// <summary>
        /// Ends the async request and reads the whole body as text. EndGetResponse throws
        /// WebException on network failures and error statuses, and every caller catches it.
        /// </summary>
        private string readResponse(IAsyncResult result)
        {
            HttpWebRequest request = (HttpWebRequest)result.AsyncState;
            using (StreamReader streamRead = new StreamReader(request.EndGetResponse(result).GetResponseStream()))
            {
                return streamRead.ReadToEnd();
            }
        }

        /// <summary>
        /// A two-step async POST: the request-stream callback writes the JSON body, then the
        /// response callback raises LoginEvent. Credentials are read from AppSettings when the body
        /// is written, so they must be stored before this call.
        /// </summary>
        public void Login()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(getBaseUrl() + "/Api/Authenticate/Login");
            request.Method = "POST";
            request.ContentType = "application/json";
            request.BeginGetRequestStream(loginGetRequestStreamCallback, request);

        }

        private void loginGetRequestStreamCallback(IAsyncResult callbackResult)
        {
            try
            {
                // The stored username is sent as the email field, and null credentials become
                // empty strings.
                string postData = JsonConvert.SerializeObject(new { email = AppSettings.Instance.Username ?? "", password = AppSettings.Instance.Password ?? "" });
                HttpWebRequest request = (HttpWebRequest)callbackResult.AsyncState;
                Stream postStream = request.EndGetRequestStream(callbackResult);
                byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                postStream.Write(byteArray, 0, byteArray.Length);
                postStream.Dispose();
                request.BeginGetResponse(new AsyncCallback(loginGetResponseStreamCallback), request);
            }
            catch (Exception)
            {

                // A failure while writing the body raises LoginEvent with a default AuthItem,
                // whose IsAuthenticated is "0".
                if (LoginEvent != null)
                {
                    LoginEvent(this, new AuthItem());
                }
            }
        }

        private void loginGetResponseStreamCallback(IAsyncResult result)
        {
            AuthItem authItem = new AuthItem();
            try
            {
                // A failed request, bad JSON or a null result all keep the default AuthItem, so
                // handlers always get a non-null item.
                authItem = JsonConvert.DeserializeObject<AuthItem>(readResponse(result)) ?? authItem;
            }
            catch (Exception) { }
            if (LoginEvent != null)
            {
                LoginEvent(this, authItem);
            }
        }

        public void Register(string username, string password, string email)
        {
            // The arguments are kept in private properties, which registerGetRequestStreamCallback
            // reads later when it builds the body.
            regEmail = email;
            regPassword = password;
            regUsername = username;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(getBaseUrl() + "/Api/Authenticate/Register");
            request.Method = "POST";
            request.ContentType = "application/json";

            request.BeginGetRequestStream(registerGetRequestStreamCallback, request);
        }

        private string regUsername { get; set; }

        private string regPassword { get; set; }

        private string regEmail { get; set; }

        private void registerGetRequestStreamCallback(IAsyncResult callbackResult)
        {
            try
            {
                // Nulls become empty strings. InstantRegistrationToken lives only in memory, so it
                // is sent empty unless something set it during this run.
                string postData = JsonConvert.SerializeObject(new
                {
                    Email = regEmail ?? "",
                    Username = regUsername ?? "",
                    Password = regPassword ?? "",
                    EmailConfirmationToken = AppSettings.Instance.InstantRegistrationToken ?? ""
                });
                HttpWebRequest request = (HttpWebRequest)callbackResult.AsyncState;
                Stream postStream = request.EndGetRequestStream(callbackResult);
                byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                postStream.Write(byteArray, 0, byteArray.Length);
                postStream.Dispose();
                request.BeginGetResponse(new AsyncCallback(registerGetResponseStreamCallback), request);
            }
            catch (Exception)
            {
                if (RegisterEvent != null)
                {
                    RegisterEvent(this, new SimpleResponse());
                }
            }
        }

        private void registerGetResponseStreamCallback(IAsyncResult result)
        {
            SimpleResponse response = new SimpleResponse();
            try
            {
                // As with login, any failure leaves ResponseValue empty, which the sign-up page
                // does not treat as "1".
                response = JsonConvert.DeserializeObject<SimpleResponse>(readResponse(result)) ?? response;
            }
            catch (Exception) { }
            if (RegisterEvent != null)
            {
                RegisterEvent(this, response);
            }
        }

        #endregion

        #region Control Level

        /// <summary>
        /// Sets a parameter by putting the id and level in the URL path and posting an empty body;
        /// paramId "p7" with level "50" posts to .../Api/Control/Parameter/SetValue/p7/50. The
        /// response is read and discarded, and errors are swallowed, so callers get no result.
        /// </summary>
        public void ControlLevel(string paramId, string level)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(getBaseUrl() + "/Api/Control/Parameter/SetValue/" + paramId + "/" + level);
            request.Headers["x-token"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(AppSettings.Instance.Username + ":" + AppSettings.Instance.Password));
            request.Method = "POST";
            request.ContentType = "application/json";
            request.BeginGetRequestStream(controlLevelGetRequestStreamCallback, request);
        }

        private void controlLevelGetRequestStreamCallback(IAsyncResult callbackResult)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)callbackResult.AsyncState;
                Stream postStream = request.EndGetRequestStream(callbackResult);
                string postValue = "";
                byte[] byteArray = Encoding.UTF8.GetBytes(postValue);
                postStream.Write(byteArray, 0, byteArray.Length);
                postStream.Dispose();
                request.BeginGetResponse(new AsyncCallback(getControlLevelCallback), request);
            }
            catch (Exception) { }
        }

        private void getControlLevelCallback(IAsyncResult result)
        {
            HttpWebRequest request = result.AsyncState as HttpWebRequest;
            if (request != null)
            {
                try
                {
                    readResponse(result);

                }
                catch (Exception) { }
            }
        }

        #endregion

        #region Handle Events

        /// <summary>
        /// New token sources are made each time, so a previous Stop's cancellation does not carry
        /// over. Then the event stream and the image-refresh loop are started.
        /// </summary>
        public void Start()
        {
            _running = true;
            _reconnectSource = new CancellationTokenSource();
            _imgRefreshSource = new CancellationTokenSource();
            eventStreamTask();
            imgRefreshTask();
        }

        /// <summary>
        /// Cancels pending delays and aborts the stream request. Clearing _httpWebRequest makes
        /// eventsCallback stop reading and skip its reconnect.
        /// </summary>
        public void Stop()
        {
            _running = false;
            if (_reconnectSource != null)
            {
                _reconnectSource.Cancel();
            }
            if (_imgRefreshSource != null)
            {
                _imgRefreshSource.Cancel();
            }
            if (_httpWebRequest != null)
            {
                _httpWebRequest.Abort();
                _httpWebRequest = null;
            }

        }

        private void eventStreamTask()
        {
            string token = Convert.ToBase64String(Encoding.UTF8.GetBytes(AppSettings.Instance.Username + ":" + AppSettings.Instance.Password));

            // The token goes in the query string rather than a header, and r carries the current
            // ticks, so each connection URL differs.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(getBaseUrl() + "/Api/Realtime/EventStream?authorization=" + token + "&lastEventId=" + _lastEventId + "&r=" + DateTime.Now.Ticks.ToString());
            _httpWebRequest = request;
            request.BeginGetResponse(new AsyncCallback(eventsCallback), request);
        }

        private void eventsCallback(IAsyncResult result)
        {
            HttpWebRequest request = result.AsyncState as HttpWebRequest;
            if (request != null)
            {
                try
                {
                    using (StreamReader streamRead = new StreamReader(request.EndGetResponse(result).GetResponseStream()))
                    {
                        string line = streamRead.ReadLine();
                        // Reading goes on only while this request is still the current one, so
                        // Stop or a newer connection ends the loop at the next line.
                        while (line != null && request == _httpWebRequest)
                        {
                            processLine(line);
                            line = streamRead.ReadLine();
                        }
                    }

                }
                catch (Exception) { }
            }
            // A reconnect is scheduled only if the helper is still running and this request is
            // still current, so an aborted or superseded stream never starts a second loop. The
            // delay uses the latest retry value. Stop's Cancel throws inside the delay and skips
            // the reconnect.
            if (_running && request == _httpWebRequest)
            {
                _reconnectSource = new CancellationTokenSource();
                Task.Run(async () =>
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(_reconnectTime), _reconnectSource.Token);
                    if (_running)
                    {
                        eventStreamTask();
                    }
                });
            }
        }

        /// <summary>
        /// Parses one server-sent-events line. A blank or whitespace-only line dispatches the
        /// buffered event, and a line starting with a colon is a comment and is ignored. Otherwise
        /// the line splits at the first colon, with one leading space dropped from the value; a
        /// line with no colon is a field with an empty value. For example, "data: {x}" gives field
        /// "data" and value "{x}".
        /// </summary>
        private void processLine(string line)
        {

            if (line.Trim().Equals(""))
            {
                dispatchEvent();
                return;
            }

            if (!line.Substring(0, 1).Equals(":"))
            {

                int colonPosition;
                if ((colonPosition = line.IndexOf(":")) != -1)
                {
                    string field = line.Substring(0, colonPosition);
                    string value = line.Substring(colonPosition + 1);
                    value = value.StartsWith(" ") ? value.Substring(1) : value;
                    processField(field, value);
                    return;
                }

                processField(line.Trim(), "");
            }

        }

        private void processField(string field, string value)
        {

            // Multiple data lines for one event are joined with newlines; dispatchEvent strips the
            // last one.
            if (DATA.Equals(field))
            {
                _dataSb.Append(value).Append("\n");
                return;
            }

            if (ID.Equals(field))
            {
                _lastEventId = value;
                return;
            }

            // retry is used only when the value is all digits. TryParse still guards against
            // overflow, so "2500" sets 2500 ms, while "99999999999999999999" keeps the old delay.
            if (RETRY.Equals(field) && isNumber(value))
            {
                long retry = 0;
                if (long.TryParse(value, out retry))
                {
                    _reconnectTime = retry;
                }
                return;
            }

            // Ignore other fields
        }

        /// <summary>
        /// True when the anchored pattern consumes the whole value: "123" becomes "" and gives
        /// true, while "12a" is unchanged and gives false. An empty value also gives true, but
        /// TryParse then fails, so the delay stays.
        /// </summary>
        private bool isNumber(string value)
        {
            return Regex.Replace(value, DIGITS_ONLY, string.Empty).Equals("");
        }

        /// <summary>
        /// Parses the buffered data as an EventItem and copies its value and timestamp into every
        /// parameter, across all tabs, whose Id equals the event's Property. An empty buffer
        /// returns early. Otherwise the buffer is cleared whether parsing succeeds or not.
        /// </summary>
        private void dispatchEvent()
        {
            if (_dataSb.Length == 0)
            {
                return;
            }

            string data = _dataSb.ToString();
            if (data.EndsWith("\n"))
            {
                data = data.Substring(0, _dataSb.Length - 1);
            }

            try
            {
                EventItem eventItem = JsonConvert.DeserializeObject<EventItem>(data);
                if (eventItem != null)
                {
                    if (!eventItem.Property.Equals(""))
                    {
                        foreach (TabViewModel tab in ControlPageViewModel.Instance.Tabs)
                        {
                            foreach (ModuleViewModel module in tab.Modules)
                            {
                                foreach (ParameterViewModel param in module.Parameters)
                                {
                                    if (param.Id.Equals(eventItem.Property))
                                    {
                                        // DisableEvents is raised before Value changes and lowered
                                        // 300 ms later on a background task.
                                        param.DisableEvents = true;
                                        param.Value = eventItem.Value;
                                        // The timestamp string is parsed with Convert.ToDateTime
                                        // under the current culture. A parse failure throws to the
                                        // catch below and skips any later matches for this event.
                                        param.Timestamp = Convert.ToDateTime(eventItem.Timestamp).ToLocalTime();
                                        module.UpdateDateTime(param.Timestamp);
                                        Task.Run(async () =>
                                        {
                                            await Task.Delay(TimeSpan.FromMilliseconds(300));
                                            param.DisableEvents = false;
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            _dataSb.Clear();
        }

        #endregion

        #region Image Refresh

        /// <summary>
        /// Each second, checks every MT_IMAGE module. Its interval comes from the
        /// Settings.RefreshInterval parameter, 1 s by default, or 0 when the value does not parse.
        /// When LastImageRefresh plus the interval lies in the past, module.Self is reassigned and
        /// the time is stamped; for example, interval "5" after a refresh at 12:00:00 UTC fires on
        /// the first tick after 12:00:05. The loop schedules itself again until Stop.
        /// </summary>
        private void imgRefreshTask()
        {
            try
            {
                Task.Run(async () =>
                {
                    try
                    {
                        foreach (TabViewModel tab in ControlPageViewModel.Instance.Tabs)
                        {
                            foreach (ModuleViewModel module in tab.Modules)
                            {
                                if (module.ModuleType.Equals("MT_IMAGE"))
                                {
                                    int interval = 1;
                                    foreach (ParameterViewModel param in module.Parameters)
                                    {
                                        if (param.Name.Equals("Settings.RefreshInterval"))
                                        {
                                            int.TryParse(param.Value, out interval);
                                            break;
                                        }
                                    }

                                    if (module.LastImageRefresh.AddSeconds(interval) < DateTime.UtcNow)
                                    {
                                        module.Self = module;
                                        module.LastImageRefresh = DateTime.UtcNow;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception) { }
                    // Stop cancels this wait, which throws out of the task before the next round
                    // is scheduled.
                    await Task.Delay(TimeSpan.FromSeconds(1), _imgRefreshSource.Token);
                    if (_running)
                    {
                        imgRefreshTask();
                    }
                });
            }
            catch (Exception) { }
        }

        #endregion

        #endregion

        #region Properties

        public static WsHelper Instance
        {
            get
            {
                // Same double-checked locking as AppSettings.Instance: one shared helper, created
                // on first use.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new WsHelper();
                        }
                    }
                }

                return instance;
            }
        }

        #endregion

        public delegate void LoginEventHandler(object sender, AuthItem e);

        public delegate void RegisterEventHandler(object sender, SimpleResponse e);

        public delegate void GroupsAndModulesLoadEventHandler(object sender);
    }
}
