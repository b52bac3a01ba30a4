// Stand-in for the SailPlay loyalty server (an outside service that can't be had here): an HTTP server on
// 127.0.0.1 with its guests in memory and its store department, cashier PIN code and promocodes from a data file.
// Start: mono SailPlay.exe <port> <data file>
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace SailPlay
{
    public class Server
    {
        static readonly string[] Profile = { "birthDate", "lastName", "firstName", "middleName", "gender" };
        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, string> _store = new Dictionary<string, string>();
        readonly Dictionary<string, bool> _promocodes = new Dictionary<string, bool>();
        readonly List<Dictionary<string, object>> _users = new List<Dictionary<string, object>>();
        readonly HashSet<string> _tokens = new HashSet<string>();
        readonly Random _random = new Random();

        public Server(int port, string dataFile)
        {
            foreach (var words in File.ReadAllLines(dataFile).Select(line => line.Split(' ')))
            {
                if (words[0] == "promocode") _promocodes[words[1]] = words[2] == "usable";
                else if (words.Length == 2) _store[words[0]] = words[1];
            }
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public static void Main(string[] args)
        {
            new Server(int.Parse(args[0]), args[1]).Start();
            Console.WriteLine($"SailPlay stand-in on http://127.0.0.1:{args[0]}/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (true) Reply(_listener.GetContext());
            }) { IsBackground = true }.Start();
        }

        void Reply(HttpListenerContext context)
        {
            Dictionary<string, object> answer;
            lock (_users) answer = Answer(context.Request.Url.AbsolutePath.Trim('/'), context.Request.QueryString);
            var bytes = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(answer));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        Dictionary<string, object> Answer(string path, NameValueCollection query)
        {
            if (path == "api/v2/login")
            {
                if (_store.Keys.Any(key => query[key] != _store[key])) return Error("wrong store department or pin code");
                var token = Guid.NewGuid().ToString("N");
                _tokens.Add(token);
                return Ok(new Dictionary<string, object> { ["token"] = token });
            }
            if (!_tokens.Contains(query["token"] ?? "")) return Error("wrong token");

            var phone = query["phone"];
            var card = query["card"];
            var user = Find("phone", phone);
            switch (path)
            {
                case "api/v2/users/info":
                    user = phone == null ? Find("card", card) : user;
                    return user == null ? Error("user not found") : Ok(user);
                case "api/v2/users/add":
                    if (phone == null || user != null || Find("card", card) != null) return Error("user exists");
                    user = new Dictionary<string, object> { ["phone"] = phone, ["card"] = card };
                    _users.Add(user);
                    return Ok(user);
                case "api/v2/users/add-card":
                    if (user == null || card == null || Find("card", card) != null) return Error("card not added");
                    user["card"] = card;
                    return Ok(user);
                case "api/v2/users/update":
                    if (user == null) return Error("user not found");
                    foreach (var key in Profile) user[key] = query[key];
                    return Ok(user);
                case "api/v2/users/sms-code":
                    return phone == null ? Error("no phone") : Ok(new Dictionary<string, object> { ["smsCode"] = _random.Next(1000, 10000).ToString() });
                case "api/v2/promocodes/check":
                    var found = _promocodes.TryGetValue(query["promocode"] ?? "", out var usable);
                    return Ok(new Dictionary<string, object> { ["found"] = found, ["available"] = usable });
            }
            return Error("unknown method");
        }

        Dictionary<string, object> Find(string key, string value) =>
            value == null ? null : _users.FirstOrDefault(user => Equals(user[key], value));

        static Dictionary<string, object> Ok(Dictionary<string, object> content) =>
            new Dictionary<string, object>(content) { ["status"] = "Success" };

        static Dictionary<string, object> Error(string message) =>
            new Dictionary<string, object> { ["status"] = "Error", ["message"] = message };
    }
}
