// Stand-in for the web site's authentication and profile services (Authentication_JSON_AppService.axd,
// Profile_JSON_AppService.axd): an HttpListener server with the accounts of its command line and the
// profiles in memory, answering each call by the method name at the end of its path.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;

namespace AppServices
{
    public class Server
    {
        const string CookieName = ".ASPXAUTH";
        readonly Dictionary<string, string> _passwords = new Dictionary<string, string>();
        // sign-in cookie value to user name
        readonly Dictionary<string, string> _signedIn = new Dictionary<string, string>();
        readonly Dictionary<string, Dictionary<string, JsonElement>> _profiles = new Dictionary<string, Dictionary<string, JsonElement>>();

        /// <summary>
        /// Listens on args[0]; each other argument is an account, name:password. Answers one call at a
        /// time on a background thread of its own.
        /// </summary>
        public Server(string[] args)
        {
            foreach (string account in args.Skip(1))
                _passwords[account.Remove(account.IndexOf(':'))] = account.Substring(account.IndexOf(':') + 1);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    try
                    {
                        Answer(context);
                    }
                    catch (Exception)
                    {
                        try
                        {
                            context.Response.StatusCode = 400;
                            context.Response.Close();
                        }
                        catch (ObjectDisposedException)
                        {
                            // the listener has answered it already (411 Length Required)
                        }
                    }
                }
            }) { IsBackground = true }.Start();
        }

        static void Main(string[] args)
        {
            new Server(args);
            Console.WriteLine("Listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            JsonElement body = context.Request.HasEntityBody ? JsonDocument.Parse(context.Request.InputStream).RootElement : default;
            Cookie cookie = context.Request.Cookies[CookieName];
            string user = null;
            if (cookie != null)
                _signedIn.TryGetValue(cookie.Value, out user);
            int status = 200;
            object answer = null;
            switch (context.Request.Url.Segments.Last())
            {
                case "Login":
                    // Only userName and password are read from the Login body; a persistence flag
                    // sent along is ignored here, while the real service uses it to choose a
                    // persistent cookie.
                    string name = body.GetProperty("userName").GetString();
                    string password;
                    bool valid = _passwords.TryGetValue(name, out password) && password == body.GetProperty("password").GetString();
                    if (valid)
                    {
                        // Unlike ASP.NET forms authentication, whose .ASPXAUTH cookie carries an
                        // encrypted ticket, this stub's cookie is a random GUID that only this
                        // server's memory maps to a user, so sign-ins are lost when the process
                        // ends.
                        string token = Guid.NewGuid().ToString("N");
                        _signedIn[token] = name;
                        response.AppendCookie(new Cookie(CookieName, token, "/"));
                    }
                    answer = valid;
                    break;
                case "Logout":
                    if (cookie != null)
                        _signedIn.Remove(cookie.Value);
                    break;
                case "GetPropertiesForCurrentUser":
                    Dictionary<string, object> values = new Dictionary<string, object>();
                    if (user != null)
                        foreach (JsonElement property in body.GetProperty("properties").EnumerateArray())
                        {
                            JsonElement value;
                            values[property.GetString()] = Profile(user).TryGetValue(property.GetString(), out value) ? value : "";
                        }
                    answer = values;
                    break;
                case "SetPropertiesForCurrentUser":
                    if (user == null)
                    {
                        status = 401;
                        break;
                    }
                    int stored = 0;
                    foreach (JsonProperty property in body.GetProperty("values").EnumerateObject())
                    {
                        Profile(user)[property.Name] = property.Value;
                        stored++;
                    }
                    answer = stored;
                    break;
                default:
                    status = 404;
                    break;
            }
            response.StatusCode = status;
            if (status == 200)
            {
                response.ContentType = "application/json";
                response.OutputStream.Write(JsonSerializer.SerializeToUtf8Bytes(answer));
            }
            response.Close();
        }

        Dictionary<string, JsonElement> Profile(string user)
        {
            if (!_profiles.ContainsKey(user))
                _profiles[user] = new Dictionary<string, JsonElement>();
            return _profiles[user];
        }
    }
}
