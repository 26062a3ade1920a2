// Stand-in for the cloud API that src/Data/WsHelper.cs calls, which can't be had here: accounts
// (sign-up, sign-in by username or email), each account's groups and modules (one account ships
// in data.json), values set with SetValue, and the live event stream that carries them to every
// open stream of the account. Plain http on port 80; "//Api/x" is taken as "/Api/x".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading;

public static class CloudServer
{
    public class Parameter
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; } = "";
        public string Unit { get; set; } = "";
        public DateTime Timestamp { get; set; }
        public string Value { get; set; } = "";
    }

    public class Module
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ModuleType { get; set; }
        public List<Parameter> Parameters { get; set; } = new List<Parameter>();
    }

    public class Group
    {
        public string GroupName { get; set; }
        public List<Module> Modules { get; set; } = new List<Module>();
    }

    public class Account
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public bool Confirmed { get; set; }
        public string InstanceId { get; set; }
        public List<Group> Groups { get; set; } = new List<Group>();
        public List<Module> Modules { get; set; } = new List<Module>();
        [JsonIgnore] public List<(long Id, string Text)> Events { get; } = new List<(long, string)>();
        [JsonIgnore] public List<BlockingCollection<string>> Streams { get; } = new List<BlockingCollection<string>>();
    }

    static List<Account> _accounts;
    static long _lastEventId;

    static void Main() => Run("http://+:80/", Path.Combine(AppContext.BaseDirectory, "data.json"));

    public static void Run(string prefix, string dataFile)
    {
        _accounts = JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(dataFile));
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        while (true)
        {
            var context = listener.GetContext();
            new Thread(() => Handle(context)) { IsBackground = true }.Start();
        }
    }

    static void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        var path = Regex.Replace(request.Url.AbsolutePath, "/+", "/");
        var body = new StreamReader(request.InputStream).ReadToEnd();
        var account = Authorized(request.Headers["x-token"] ?? request.QueryString["authorization"]);
        var setValue = Regex.Match(path, "^/Api/Control/Parameter/SetValue/([^/]+)/([^/]*)$");
        object answer;
        if (path == "/Api/Authenticate/Login")
            answer = Login(JsonSerializer.Deserialize<Dictionary<string, string>>(body));
        else if (path == "/Api/Authenticate/Register")
            answer = Register(JsonSerializer.Deserialize<Dictionary<string, string>>(body));
        else if (account == null)
            answer = HttpStatusCode.Unauthorized;
        else if (path == "/Api/Control/Group/List")
            answer = new { Groups = account.Groups.Select(g => new { g.GroupName, Modules = g.Modules.Select(m => new { m.Id }) }) };
        else if (path == "/Api/Control/Module/List")
            answer = new { account.Modules };
        else if (setValue.Success)
            answer = SetValue(account, setValue.Groups[1].Value, Uri.UnescapeDataString(setValue.Groups[2].Value));
        else if (path == "/Api/Realtime/EventStream")
        {
            long.TryParse(request.QueryString["lastEventId"], out var lastEventId);
            EventStream(context, account, lastEventId);
            return;
        }
        else
            answer = HttpStatusCode.NotFound;

        if (answer is HttpStatusCode status)
            context.Response.StatusCode = (int)status;
        else
        {
            context.Response.ContentType = "application/json";
            var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer));
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
        context.Response.Close();
    }

    static Account Find(string name, string password)
    {
        lock (_accounts)
            return _accounts.FirstOrDefault(a => (a.Username == name || a.Email == name) && a.Password == password && a.Confirmed);
    }

    static Account Authorized(string token)
    {
        try
        {
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(token)).Split(':', 2);
            return Find(pair[0], pair[1]);
        }
        catch (Exception)
        {
            return null;
        }
    }

    static object Login(Dictionary<string, string> form)
    {
        var account = Find(form.GetValueOrDefault("email"), form.GetValueOrDefault("password"));
        if (account == null)
            return new { IsAuthenticated = "0", Username = "", Email = "", InstanceId = "", AuthToken = "", Role = "" };
        var token = Convert.ToBase64String(Encoding.UTF8.GetBytes(account.Username + ":" + account.Password));
        return new { IsAuthenticated = "1", account.Username, account.Email, account.InstanceId, AuthToken = token, Role = "User" };
    }

    static object Register(Dictionary<string, string> form)
    {
        var account = new Account
        {
            Username = form.GetValueOrDefault("Username"),
            Email = form.GetValueOrDefault("Email"),
            Password = form.GetValueOrDefault("Password"),
            Confirmed = form.GetValueOrDefault("EmailConfirmationToken") == "instantregistration",
            InstanceId = Guid.NewGuid().ToString("N")
        };
        lock (_accounts)
        {
            if (_accounts.Any(a => a.Username == account.Username || a.Email == account.Email))
                return new { ResponseValue = "0" };
            _accounts.Add(account);
        }
        return new { ResponseValue = "1" };
    }

    static object SetValue(Account account, string parameterId, string value)
    {
        lock (account)
        {
            var module = account.Modules.FirstOrDefault(m => m.Parameters.Any(p => p.Id == parameterId));
            if (module == null)
                return HttpStatusCode.NotFound;
            var parameter = module.Parameters.First(p => p.Id == parameterId);
            parameter.Value = value;
            parameter.Timestamp = DateTime.UtcNow;
            var id = Interlocked.Increment(ref _lastEventId);
            var data = JsonSerializer.Serialize(new { Address = module.Id, Property = parameterId, Value = value, parameter.Timestamp });
            var text = "id:" + id + "\ndata:" + data + "\n\n";
            account.Events.Add((id, text));
            foreach (var stream in account.Streams)
                stream.Add(text);
        }
        return new { ResponseValue = "1" };
    }

    static void EventStream(HttpListenerContext context, Account account, long lastEventId)
    {
        var stream = new BlockingCollection<string>();
        stream.Add("retry:1000\n\n");
        lock (account)
        {
            foreach (var e in account.Events.Where(e => e.Id > lastEventId))
                stream.Add(e.Text);
            account.Streams.Add(stream);
        }
        context.Response.ContentType = "text/event-stream";
        context.Response.SendChunked = true;
        try
        {
            foreach (var text in stream.GetConsumingEnumerable())
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.OutputStream.Flush();
            }
        }
        catch (Exception)
        {
            lock (account)
                account.Streams.Remove(stream);
            context.Response.Abort();
        }
    }
}
