// One app, started through MainActivity, driven job by job as a user would drive it.
using System;
using System.Linq;
using System.Threading;
using EasyIoTCloud.CustomCells;
using EasyIoTCloud.Data;
using EasyIoTCloud.Pages;
using Xamarin.Forms;
using Xunit;

/// <summary>
/// The jobs run in name order and share one launched app, the server's accounts and values, and the
/// saved settings, so each job starts from the page and data the jobs before it left behind.
/// </summary>
public class Jobs
{
    /// <summary>
    /// Replaced on each launch, so that pausing and resuming reach the activity started last.
    /// </summary>
    static Android.App.Activity _activity;

    /// <summary>
    /// Texts go to the page's entries by position in the element tree; fewer texts leave the later
    /// entries as they were, more texts throw IndexOutOfRangeException.
    /// </summary>
    static void Type(Page page, params string[] texts) => Phone.Ui(() =>
    {
        var entries = page.Descendants().OfType<Entry>().ToArray();
        for (var i = 0; i < texts.Length; i++)
            entries[i].Text = texts[i];
    });

    /// <summary>
    /// With no text, the first button found is clicked; otherwise the first whose Text matches, and
    /// First throws when none does.
    /// </summary>
    static void Tap(Element element, string text = null) =>
        Phone.Ui(() => element.Descendants().OfType<Button>().First(b => text == null || b.Text == text).SendClicked());

    /// <summary>
    /// The page's last label in the tree is taken as its message line.
    /// </summary>
    static string Message(Page page) => Phone.Ui(() => page.Descendants().OfType<Label>().Last().Text);

    /// <summary>
    /// Selecting the item in the side menu's list stands for tapping it; Single throws unless
    /// exactly one item has the title.
    /// </summary>
    static void Menu(string title) => Phone.Ui(() =>
    {
        var menu = ((MasterPage)((MainPage)Application.Current.MainPage).Master).ListView;
        menu.SelectedItem = menu.ItemsSource.Cast<MasterPageItem>().Single(item => item.Title == title);
    });

    // The control page's cells, tab by tab, realised as a renderer would on showing them.
    static ListItemCS[][] Tabs(Page previous = null) => Phone.WaitFor(() =>
    {
        var page = Phone.Shown() as ControlPage;
        // A null result is what the WaitFor calls here use for "not yet": no control page is
        // shown, or the one shown is still the page passed in, so a caller can wait for a newly
        // built ControlPage after a reload.
        return page == null || page == previous ? null : page.Children.Select(tab =>
            tab.Descendants().OfType<ListView>().SelectMany(list => list.TemplatedItems).Cast<ListItemCS>().ToArray()).ToArray();
    });

    /// <summary>
    /// Looks across all tabs for the cell bound to the module id; Single throws when the id is
    /// missing or shown twice.
    /// </summary>
    static ListItemCS Cell(ListItemCS[][] tabs, string id) =>
        tabs.SelectMany(cells => cells).Single(cell => ((EasyIoTCloud.ViewModel.ModuleViewModel)cell.BindingContext).Id == id);

    // The cell's extra parameter lines come first, then name, status, #id, date and time.
    static string[] Texts(ListItemCS cell) => Phone.Ui(() => cell.View.Descendants().OfType<Label>().Select(l => l.Text).ToArray());

    [Fact]
    public void Job01_FirstRunShowsLoginPageWithSignUp()
    {
        // The activity is kept so that Job11 can pause and resume it.
        _activity = Phone.Launch();
        var login = Phone.Shown<LoginPage>();
        Assert.IsType<MainPage>(Phone.Ui(() => Application.Current.MainPage));
        Assert.Equal("Sign Up", Phone.Ui(() => login.ToolbarItems.Single().Text));
    }

    [Fact]
    public void Job02_SignUpRejectsInvalidOrTakenDetails()
    {
        // Activates the login page's only toolbar item, Sign Up, as a tap would.
        Phone.Ui(() => ((IMenuItemController)Phone.Shown().ToolbarItems.Single()).Activate());
        var signUp = Phone.Shown<SignUpPage>();
        // Each case breaks one rule while the others hold, and its message is checked at once with
        // no wait, unlike the taken-details case below, which needs the server's answer.
        foreach (var (fields, message) in new[]
        {
            (new[] { "abcd", "new@example.com", "pass123", "pass123" }, "Username too short"),
            (new[] { "newuser", "", "pass123", "pass123" }, "Email not valid"),
            (new[] { "newuser", "new@example", "pass123", "pass123" }, "Email not valid"),
            (new[] { "newuser", "new@example.com", "pass", "pass" }, "Password too short"),
            (new[] { "newuser", "new@example.com", "pass123", "pass124" }, "Password and confirmation do not match"),
        })
        {
            Type(signUp, fields);
            Tap(signUp);
            Assert.Equal(message, Message(signUp));
        }
        Type(signUp, "newuser", "homeowner@example.com", "pass123", "pass123");
        Tap(signUp);
        Phone.WaitFor(() => Message(signUp) == "Username or email address already taken." ? "" : null);
        Assert.True(Phone.Ui(() => signUp.Descendants().OfType<Button>().Single().IsEnabled));
    }

    [Fact]
    public void Job03_SignUpSignsInToTheNewAccount()
    {
        var signUp = Phone.Shown<SignUpPage>();
        Type(signUp, "newuser", "new@example.com", "pass123", "pass123");
        Tap(signUp);
        // A new account has no groups, so the control page holds a single blank tab with no cells.
        Assert.Empty(Tabs().Single());
        Assert.IsType<BlankTabPage>(Phone.Ui(() => ((ControlPage)Phone.Shown()).Children.Single()));
        Assert.True(AppSettings.Instance.SetupFinished);
    }

    [Fact]
    public void Job04_SignInWithAWrongPasswordFails()
    {
        Menu("Login");
        var login = Phone.Shown<LoginPage>();
        // Once setup has finished, the login page reached from the menu has no Sign Up item,
        // unlike in Job01.
        Assert.Empty(Phone.Ui(() => login.ToolbarItems));
        Type(login, "homeowner", "wrong");
        Tap(login);
        Phone.WaitFor(() => Message(login) == "Login failed" ? "" : null);
        // After the refusal the password, the last entry, is cleared and the login page stays
        // shown.
        Assert.Equal("", Phone.Ui(() => login.Descendants().OfType<Entry>().Last().Text));
        Assert.Same(login, Phone.Shown());
    }

    [Fact]
    public void Job05_SignInShowsOneTabPerGroup()
    {
        var login = Phone.Shown<LoginPage>();
        // Signing in by email works as well as by username; homeowner's three groups give tabs of
        // 3, 3 and 2 cells.
        Type(login, "homeowner@example.com", "secret1");
        Tap(login);
        Assert.Equal(new[] { 3, 3, 2 }, Tabs().Select(cells => cells.Length));
        Assert.Equal(new[] { "Living room", "Lights", "Outside" }, Phone.Ui(() => ((ControlPage)Phone.Shown()).Children.Select(tab => tab.Title)));
    }

    [Fact]
    public void Job06_CellsShowEachModule()
    {
        var tabs = Tabs();
        // Every module in the server's data carries the time 10:00 UTC, which cells show in local
        // time as dd/MM/yyyy and HH:mm:ss.
        var time = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc).ToLocalTime();
        var date = time.ToString("dd/MM/yyyy");
        var clock = time.ToString("HH:mm:ss");
        // Extra lines such as "Battery: 80 %" come before the name; module 8 has two of them and
        // an empty status label.
        Assert.Equal(new[] { "Battery: 80 %", "Front door", "OPEN", "#1", date, clock }, Texts(Cell(tabs, "1")));
        Assert.Equal(new[] { "Fan", "OFF", "#2", date, clock }, Texts(Cell(tabs, "2")));
        Assert.Equal(new[] { "Thermometer", "Temperature: 21.5 C", "#3", date, clock }, Texts(Cell(tabs, "3")));
        Assert.Equal(new[] { "Valve", "Level: 40 %", "#4", date, clock }, Texts(Cell(tabs, "4")));
        Assert.Equal(new[] { "Ceiling light", "Level: 60 %", "#5", date, clock }, Texts(Cell(tabs, "5")));
        Assert.Equal(new[] { "LED strip", "R: 255 G: 128 B: 16", "#6", date, clock }, Texts(Cell(tabs, "6")));
        Assert.Equal(new[] { "Humidity: 45 %", "Pressure: 1012 hPa", "Weather station", "", "#8", date, clock }, Texts(Cell(tabs, "8")));
        // The door icon is a full URI under the account's instance id, a1b2c3, and not a local
        // file.
        Assert.Equal("http://localhost//user/a1b2c3/images/door_open.png", Phone.Ui(() =>
            ((UriImageSource)Cell(tabs, "1").View.Descendants().OfType<Image>().First().Source).Uri.ToString()));
    }

    /// <summary>
    /// A cell's controls of one type in tree order, so index 0 is its first switch or slider.
    /// </summary>
    static T[] All<T>(ListItemCS cell) => Phone.Ui(() => cell.View.Descendants().OfType<T>().ToArray());

    // Waits until the cells' values may be sent: TabViewItem enables them 1.5 s after it is built.
    static void Settled(ListItemCS[][] tabs) => Phone.WaitFor(() => tabs.SelectMany(cells => cells)
        .SelectMany(cell => ((EasyIoTCloud.ViewModel.ModuleViewModel)cell.BindingContext).Parameters)
        .All(parameter => !parameter.DisableEvents) ? "" : null);

    /// <summary>
    /// OnServer answers "value timestamp", as 788 shows, so matching the value followed by a space
    /// keeps "1" from matching "10".
    /// </summary>
    static void ServerHas(string parameterId, string value) =>
        Phone.WaitFor(() => Phone.OnServer(parameterId).StartsWith(value + " ") ? "" : null);

    [Fact]
    public void Job07_ControlsSendTheirValues()
    {
        var tabs = Tabs();
        Settled(tabs);
        // Before any control moves, 401 still holds the value and time from the server's data, so
        // settling sent nothing.
        Assert.Equal("40 2026-12-01T10:00:00.0000000Z", Phone.OnServer("401"));
        Phone.Ui(() => All<Switch>(Cell(tabs, "2"))[0].IsToggled = true);
        ServerHas("201", "1");
        // The valve slider set to 62 arrives as 60, and the dimmer's 33 below as 30, so these two
        // send in steps of ten, while the RGB sliders send whole numbers, 10.4 giving 10.
        Phone.Ui(() => All<Slider>(Cell(tabs, "4"))[0].Value = 62);
        ServerHas("401", "60");
        // The dimmer, module 5, uses 502 for on/off and 501 for its level; the RGB dimmer, module
        // 6, uses 601 to 603 for its colours and 604 for on/off.
        Phone.Ui(() => All<Switch>(Cell(tabs, "5"))[0].IsToggled = false);
        ServerHas("502", "0");
        Phone.Ui(() => All<Slider>(Cell(tabs, "5"))[0].Value = 33);
        ServerHas("501", "30");
        var rgb = All<Slider>(Cell(tabs, "6"));
        Phone.Ui(() => rgb[0].Value = 10.4);
        ServerHas("601", "10");
        Phone.Ui(() => rgb[1].Value = 100);
        ServerHas("602", "100");
        Phone.Ui(() => rgb[2].Value = 7);
        ServerHas("603", "7");
        Phone.Ui(() => All<Switch>(Cell(tabs, "6"))[0].IsToggled = false);
        ServerHas("604", "0");
    }

    [Fact]
    public void Job08_CameraImageIsRenewed()
    {
        // The camera cell's image address carries a query that is expected to change, giving a new
        // URI, so the image is asked for again.
        var camera = All<Image>(Cell(Tabs(), "7"))[0];
        string Url() => Phone.Ui(() => ((UriImageSource)camera.Source).Uri.ToString());
        var first = Url();
        Assert.StartsWith("http://localhost/camera/7.jpg?", first);
        Phone.WaitFor(() => Url() != first ? "" : null, 5);
    }

    [Fact]
    public void Job09_ChartButtonOpensChart()
    {
        var control = Phone.Shown<ControlPage>();
        // The '>' button on thermometer cell 3 opens the chart on top of the control page, which
        // stays first in the detail's navigation stack.
        Tap(Cell(Tabs(), "3").View, ">");
        Phone.Shown<ChartPage>();
        Assert.Equal(new Page[] { control }, Phone.Ui(() => ((MainPage)Application.Current.MainPage).Detail.Navigation.NavigationStack.Take(1)));
    }

    [Fact]
    public void Job10_SideMenuOpensItsPages()
    {
        Menu("About");
        Phone.Shown<AboutPage>();
        Menu("Login");
        Phone.Shown<LoginPage>();
        Menu("Control");
        // Choosing Control again gives the three group tabs.
        Assert.Equal(3, Tabs().Length);
    }

    [Fact]
    public void Job11_SleepStopsUpdatesAndResumeReloads()
    {
        var tabs = Tabs();
        var control = Phone.Shown<ControlPage>();
        // Pausing sends Sleep to the app; a value changed on the server must then not reach the
        // old cells within a second.
        Phone.Ui(() => _activity.PerformPause());
        Phone.SetOnServer("301", "18.5");
        Thread.Sleep(1000);
        Assert.Equal("Temperature: 21.5 C", Texts(Cell(tabs, "3"))[1]);
        Phone.Ui(() => _activity.PerformResume());
        // Resuming reloads: Tabs(control) waits for a ControlPage other than the one shown before
        // sleep, and that page's cell has the new value.
        Assert.Equal("Temperature: 18.5 C", Texts(Cell(Tabs(control), "3"))[1]);
    }

    [Fact]
    public void Job12_ServerChangesReachTheCells()
    {
        var tabs = Tabs();
        Settled(tabs);
        // With the open connections dropped, these changes must still reach the cells, so the app
        // has to connect to its stream again.
        Phone.DropConnections();
        foreach (var (module, parameter, value, status) in new[]
        {
            ("2", "201", "0", "OFF"), ("2", "201", "1", "ON"), ("4", "401", "25", "Level: 25 %"), ("3", "301", "19", "Temperature: 19 C"),
        })
        {
            Phone.SetOnServer(parameter, value);
            var sent = Phone.OnServer(parameter);
            Phone.WaitFor(() => Texts(Cell(tabs, module))[1] == status ? "" : null);
            // The time shown is the server's timestamp for the change, the second field of
            // OnServer's text, in local time.
            Assert.Equal(DateTime.Parse(sent.Split(' ')[1]).ToLocalTime().ToString("HH:mm:ss"), Texts(Cell(tabs, module))[4]);
        }
        // A value that is not a number is still shown, with its unit.
        Phone.SetOnServer("801", "no data");
        Phone.WaitFor(() => Texts(Cell(tabs, "8"))[0] == "Humidity: no data %" ? "" : null);
        Assert.True(Phone.Ui(() => All<Switch>(Cell(tabs, "2"))[0].IsToggled));
        Assert.Equal(25, Phone.Ui(() => All<Slider>(Cell(tabs, "4"))[0].Value));
        // Values that come from the server move the switch and the slider without being sent back,
        // so 401 is unchanged a second later.
        var last = Phone.OnServer("401");
        Thread.Sleep(1000);
        Assert.Equal(last, Phone.OnServer("401"));
    }

    [Fact]
    public void Job13_OfflineShowsRetryPageUntilTheNetworkReturns()
    {
        var tabs = Tabs();
        var control = Phone.Shown<ControlPage>();
        // Losing the network shows the retry page; Retry while still offline keeps that page and
        // leaves the cells with their old value.
        Phone.Network(false);
        var offline = Phone.Shown<NoConnectionPage>();
        Phone.SetOnServer("301", "17");
        Tap(offline, "Retry");
        Thread.Sleep(1000);
        Assert.Same(offline, Phone.Shown());
        Assert.Equal("Temperature: 19 C", Texts(Cell(tabs, "3"))[1]);
        Phone.Network(true);
        // When the network returns, a new control page is built, and it shows the value set while
        // offline.
        Assert.Equal("Temperature: 17 C", Texts(Cell(Tabs(control), "3"))[1]);
    }

    [Fact]
    public void Job14_StartWithSavedSignInShowsTabs()
    {
        var control = Phone.Shown<ControlPage>();
        // Relaunching with the saved sign-in goes straight to a new control page with three tabs
        // and keeps the stored instance id.
        _activity = Phone.Launch();
        Assert.Equal(3, Tabs(control).Length);
        Assert.Equal("a1b2c3", AppSettings.Instance.InstanceId);
    }

    [Fact]
    public void Job15_StartWithRefusedSavedSignInShowsLogin()
    {
        // A saved password the server refuses sends the next launch to the login page and clears
        // the stored instance id.
        AppSettings.Instance.Password = "changed";
        _activity = Phone.Launch();
        Phone.Shown<LoginPage>();
        Assert.Equal("", AppSettings.Instance.InstanceId);
    }

    [Fact]
    public void Job16_SignInWithNoServerAnsweringFails()
    {
        var login = Phone.Shown<LoginPage>();
        // Asking the plain-http server over https gets no answer, so the sign-in is refused.
        AppSettings.Instance.Schema = "https";
        Type(login, "homeowner", "secret1");
        Tap(login);
        Phone.WaitFor(() => Message(login) == "Login failed" ? "" : null);
        AppSettings.Instance.Schema = "http";
        // The server stops answering between the sign-in and the group list: the tabs open all the same.
        WsHelper.LoginEventHandler unreachable = (sender, e) => AppSettings.Instance.Schema = "https";
        WsHelper.Instance.LoginEvent += unreachable;
        Type(login, "homeowner", "secret1");
        Tap(login);
        Phone.Shown<ControlPage>();
        // The handler is removed and http restored, so later jobs reach the server again.
        WsHelper.Instance.LoginEvent -= unreachable;
        AppSettings.Instance.Schema = "http";
    }

    // Last, since every app started here stays subscribed to the network's changes.
    [Fact]
    public void Job17_StartOfflineShowsRetryPage()
    {
        // Launched offline, the app opens on the retry page instead of any sign-in.
        Phone.Network(false);
        _activity = Phone.Launch();
        Phone.Shown<NoConnectionPage>();
    }
}
