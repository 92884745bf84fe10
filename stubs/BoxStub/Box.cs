// Stand-in for the box (a device gateway to a fire alarm panel): answers the HTTP API that
// TabCommon's ApiCalls calls, announces itself over UDP to 127.0.0.1 and hands out the events
// it is given. It keeps its data in memory, starting from boxdata.json. It has no display
// licence: only a test's own call to SetLicences gives it some.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BoxStub
{
    public partial class Box : IDisposable
    {
        private const string ValidCheck = "832fj3912dkl9312";
        private const string ClientFile = "DigitalTab.exe";

        private class Session
        {
            public string AppId, Password, EventPass;
            public int Salt;
        }

        private readonly object m_lock = new object();
        private readonly RSACryptoServiceProvider m_rsa = new RSACryptoServiceProvider(2048);
        private readonly Dictionary<string, Session> m_sessions = new Dictionary<string, Session>();
        private readonly HashSet<string> m_registeredCodes = new HashSet<string>();
        private readonly HashSet<string> m_licensedDevices = new HashSet<string>();
        private readonly List<JObject> m_events = new List<JObject>();
        private readonly string m_announceHost;
        private readonly int m_announcePort;
        private HttpListener m_listener;
        private CancellationTokenSource m_stop;
        private int m_licences;
        private int m_historyId;
        private int m_nextId = 1000;

        public int Port { get; }
        public JObject Data { get; }
        public byte[] ClientZip { get; }
        public string ClientVersion { get; }

        /// <summary>
        /// Seconds of explore time sent with the events; -1 sends none.
        /// </summary>
        public int ExploreTime { get; set; } = -1;

        public event Action<string> Logged;

        public Box(int _port = 80, string _announceHost = "127.0.0.1", int _announcePort = 8513, string _dataFile = null)
        {
            Port = _port;
            m_announceHost = _announceHost;
            m_announcePort = _announcePort;
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Data = JObject.Parse(File.ReadAllText(_dataFile ?? Path.Combine(folder, "boxdata.json")));
            string client = Path.Combine(folder, ClientFile);
            ClientVersion = FileVersionInfo.GetVersionInfo(client).ProductVersion;
            using (var zip = new MemoryStream())
            {
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
                    archive.CreateEntryFromFile(client, ClientFile);
                ClientZip = zip.ToArray();
            }
        }

        public void Start()
        {
            m_stop = new CancellationTokenSource();
            m_listener = new HttpListener();
            m_listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            m_listener.Start();
            _ = Serve(m_listener);
            if (m_announcePort > 0)
                _ = Announce(m_stop.Token);
        }

        public void Stop()
        {
            m_stop?.Cancel();
            m_listener?.Close();
            m_listener = null;
        }

        public void Dispose() => Stop();

        /// <summary>
        /// Gives the box display licences. Only for a test's own call: no setting reaches it.
        /// </summary>
        public void SetLicences(int _count)
        {
            m_licences = _count;
        }

        /// <summary>
        /// Registers a device code, as a person does at the box.
        /// </summary>
        public void Register(string _code)
        {
            lock (m_lock)
                m_registeredCodes.Add(_code);
        }

        /// <summary>
        /// Adds an event that the pings hand out from now on; returns its history id.
        /// </summary>
        public int AddEvent(int _eventCode, int _bmz, int _gruppe, int _melder, int _typ, string _text = "")
        {
            lock (m_lock)
            {
                m_historyId++;
                m_events.Add(new JObject
                {
                    ["id"] = m_historyId, ["eventCode"] = _eventCode, ["bmzNr"] = _bmz, ["melder"] = _melder,
                    ["typ"] = _typ, ["text"] = _text, ["outGoing"] = 0, ["gruppe"] = _gruppe
                });
                return m_historyId;
            }
        }

        public void ClearEvents()
        {
            lock (m_lock)
            {
                m_historyId++;
                m_events.Clear();
            }
        }

        private async Task Announce(CancellationToken _token)
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                while (!_token.IsCancellationRequested)
                {
                    string json = JsonConvert.SerializeObject(new
                    {
                        BoxInfo = new { Mac = "00:00:00:00:00:00", Count = 1, Hostname = "BoxStub", Firmware = "stub", Webware = "stub", Events = m_events.Count, Display = m_licences }
                    });
                    byte[] datagram = Encoding.UTF8.GetBytes(json);
                    try
                    {
                        await udp.SendAsync(datagram, datagram.Length, m_announceHost, m_announcePort);
                        await Task.Delay(1000, _token);
                    }
                    catch (Exception) when (_token.IsCancellationRequested)
                    {
                    }
                }
            }
        }

        private async Task Serve(HttpListener _listener)
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext _context)
        {
            int status = 200;
            byte[] body = new byte[0];
            try
            {
                string path = _context.Request.Url.AbsolutePath;
                var query = _context.Request.Url.Query.TrimStart('?').Split('&').Where(p => p != "").ToList();
                Logged?.Invoke($"{_context.Request.HttpMethod} {_context.Request.Url.PathAndQuery}");
                Dictionary<string, string> form = ReadForm(_context.Request);
                if (path == "/publicApi.php" && query.Contains("Handshake=4"))
                    body = Json(new { System = "IRASDisplay", LicenseCount = m_licences, DisVer = ClientVersion });
                else if (path == "/publicApi.php" && query.Contains("Handshake=5"))
                    body = Encoding.ASCII.GetBytes(Crypto.PublicKeyPem(m_rsa.ExportParameters(false)));
                else if (path == "/publicApi.php" && query.Contains("Handshake=1"))
                    body = Json(Login(form));
                else if (path == "/publicApi.php" && query.Contains("ApplicationDownload=1"))
                    body = ClientZip;
                else if (path == "/publicApi.php" || path == "/ApiCallsTableau.php")
                    body = Encrypted(_context.Request, form, query, out status);
                else
                    status = 404;
            }
            catch (Exception ex)
            {
                Logged?.Invoke("Fehler: " + ex.Message);
                status = 500;
            }
            try
            {
                _context.Response.StatusCode = status;
                _context.Response.ContentLength64 = body.Length;
                _context.Response.OutputStream.Write(body, 0, body.Length);
                _context.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        private static byte[] Json(object _value) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(_value));

        /// <summary>
        /// Handshake=1: RSA-encrypted login data. 511 while the device's code is not registered,
        /// 429 when no licence is left for it, else the session token encrypted with the
        /// device's password and salt.
        /// </summary>
        private object Login(Dictionary<string, string> _form)
        {
            JObject login = JObject.Parse(Encoding.UTF8.GetString(m_rsa.Decrypt(Convert.FromBase64String(_form["CONTENT"]), false)));
            string appId = (string)login["APPID"];
            lock (m_lock)
            {
                if (!m_registeredCodes.Contains((string)login["PIN"] ?? ""))
                    return new { state = 511, Content = "" };
                if (!m_licensedDevices.Contains(appId) && m_licensedDevices.Count >= m_licences)
                    return new { state = 429, Content = "" };
                m_licensedDevices.Add(appId);
                var session = new Session
                {
                    AppId = appId, Password = (string)login["PASSWORD"], Salt = int.Parse((string)login["Salt"]), EventPass = Crypto.RandomText(16)
                };
                string token = Crypto.RandomText(32);
                m_sessions[token] = session;
                EnsureDevice(appId);
                return new { state = 200, Content = Crypto.Encrypt(token, Crypto.Key(session.Password), Crypto.IV(session.Salt, 1)) };
            }
        }

        private byte[] Encrypted(HttpListenerRequest _request, Dictionary<string, string> _form, List<string> _query, out int _status)
        {
            _status = 200;
            Match cookie = Regex.Match(_request.Headers["Cookie"] ?? "", @"(?:^|;\s*)Token=([^;]*)");
            Session session;
            lock (m_lock)
            {
                if (!cookie.Success || !m_sessions.TryGetValue(cookie.Groups[1].Value, out session))
                {
                    _status = 401;
                    return new byte[0];
                }
            }
            byte[] key = Crypto.Key(session.Password);
            byte[] iv = Crypto.IV(session.Salt, int.Parse(_form["IT"]));
            var data = JsonConvert.DeserializeObject<Dictionary<string, string>>(Crypto.Decrypt(_form["CONTENT"], key, iv));
            if (data == null || !data.TryGetValue("check", out string check) || check != ValidCheck)
            {
                _status = 400;
                return new byte[0];
            }
            int state = 200;
            string content;
            lock (m_lock)
                content = Call(session, new HashSet<string>(_query), data, ref state);
            string result = JsonConvert.SerializeObject(new { state, Content = content ?? "" });
            return Encoding.ASCII.GetBytes(Crypto.Encrypt(result, key, iv));
        }

        private static Dictionary<string, string> ReadForm(HttpListenerRequest _request)
        {
            var form = new Dictionary<string, string>();
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                _request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            Match boundary = Regex.Match(_request.ContentType ?? "", "boundary=\"?([^\";]+)\"?");
            if (!boundary.Success)
                return form;
            Encoding latin1 = Encoding.GetEncoding(28591);
            string text = latin1.GetString(body);
            foreach (string part in text.Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                Match name = Regex.Match(part, "name=\"?([^\";\r\n]+)\"?");
                if (headerEnd < 0 || !name.Success)
                    continue;
                string value = part.Substring(headerEnd + 4);
                if (value.EndsWith("\r\n"))
                    value = value.Substring(0, value.Length - 2);
                form[name.Groups[1].Value] = Encoding.UTF8.GetString(latin1.GetBytes(value));
            }
            return form;
        }
    }
}
