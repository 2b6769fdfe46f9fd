// Stand-in for the servers MAXState talks to, which can't be reached here: the provider's
// account statistics page, its access control service, the site the connection detector
// probes and the update publisher. One HttpListener on 127.0.0.1 plays all four; every page is
// computed from the data file and the state that earlier requests changed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace MaxServer
{
    public class ServiceStub : IDisposable
    {
        public const string SessionExpiredText = "Вы слишком долго не работали с системой";
        private static readonly Encoding Koi8 = Encoding.GetEncoding("koi8-r");
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly HttpListener _listener = new HttpListener();
        private readonly XElement _data;
        private readonly string _dataDir;
        private readonly Dictionary<string, KeyValuePair<XElement, DateTime>> _sessions = new Dictionary<string, KeyValuePair<XElement, DateTime>>();

        public int Port { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }
        public string AccountUrl { get { return BaseUrl + "cgi-bin/index.cgi"; } }
        public string AccessUrl { get { return BaseUrl + "cgi-bin/access.cgi"; } }
        public string ProbeUrl { get { return BaseUrl + "probe"; } }
        public string PublishUrl { get { return BaseUrl + "MAXState/publish.xml"; } }
        /// <summary>The data: accounts, subnets, passwords and the published update; requests change it.</summary>
        public XElement Data { get { return _data; } }

        public ServiceStub(string dataFile, int port)
        {
            _data = XElement.Load(dataFile);
            _dataDir = Path.GetDirectoryName(Path.GetFullPath(dataFile));
            Port = port;
            _listener.Prefixes.Add(BaseUrl);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(state => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = context.Request.Url.AbsolutePath;
                var ip = context.Request.RemoteEndPoint.Address;
                var setup = (string)_data.Element("Publish").Attribute("setup");
                var setupFile = Path.Combine(_dataDir, setup);
                response.Headers["Date"] = DateTime.UtcNow.ToString("R", Inv);
                lock (_data)
                {
                    // One listener answers all four services by path alone, whatever the request
                    // method; any other path, or the setup path when that file is missing beside
                    // the data file, gets 404.
                    if (path == "/cgi-bin/index.cgi")
                        Reply(response, AccountPage(context.Request, response), "text/html; charset=koi8-r", Koi8);
                    else if (path == "/cgi-bin/access.cgi")
                        Reply(response, AccessPage(ReadForm(context.Request), ip), "text/html; charset=koi8-r", Koi8);
                    else if (path == "/probe")
                    {
                        var subnet = FindSubnet(ip);
                        // The probe body is the same whether access is open or not; only the
                        // status tells them apart: 403 when the caller's address lies in no subnet
                        // or its subnet's access attribute is not "true".
                        if (subnet == null || (string)subnet.Attribute("access") != "true")
                            response.StatusCode = 403;
                        Reply(response, "<html><body>probe</body></html>", "text/html", Encoding.UTF8);
                    }
                    else if (path == "/MAXState/publish.xml")
                        Reply(response, new XElement("MAXState", new XElement("Version", (string)_data.Element("Publish").Attribute("version")),
                            new XElement("Url", BaseUrl + "MAXState/" + setup)).ToString(), "text/xml", Encoding.UTF8);
                    else if (path == "/MAXState/" + setup && File.Exists(setupFile))
                    {
                        var bytes = File.ReadAllBytes(setupFile);
                        response.ContentType = "application/octet-stream";
                        response.ContentLength64 = bytes.Length;
                        response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    else
                        response.StatusCode = 404;
                }
            }
            catch (IOException)
            {
                // The client went away mid-answer, as a cancelled update download does.
            }
            finally
            {
                response.Close();
            }
        }

        private static void Reply(HttpListenerResponse response, string text, string contentType, Encoding encoding)
        {
            var bytes = encoding.GetBytes(text);
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Form fields of a POST, sent URL-encoded in koi8-r as name=value pairs joined with '&amp;'.</summary>
        private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            var form = new Dictionary<string, string>();
            if (!request.HasEntityBody)
                return form;
            using (var reader = new StreamReader(request.InputStream, Koi8))
            {
                foreach (var pair in reader.ReadToEnd().Split('&'))
                {
                    var i = pair.IndexOf('=');
                    if (i > 0)
                        form[Decode(pair.Substring(0, i))] = Decode(pair.Substring(i + 1));
                }
            }
            return form;
        }

        private static string Decode(string text)
        {
            var bytes = Koi8.GetBytes(text);
            return Koi8.GetString(WebUtility.UrlDecodeToBytes(bytes, 0, bytes.Length));
        }

        private static string Field(Dictionary<string, string> form, string name)
        {
            string value;
            return form.TryGetValue(name, out value) ? value : "";
        }

        private string AccountPage(HttpListenerRequest request, HttpListenerResponse response)
        {
            var form = ReadForm(request);
            var action = Field(form, "action");
            if (action == "login")
            {
                // Login compares the contract number and password with the plain attributes of the
                // data file; any action other than login or reload gets the empty login page.
                var account = _data.Elements("Account").FirstOrDefault(a => (string)a.Attribute("id") == Field(form, "username"));
                if (account == null || (string)account.Attribute("password") != Field(form, "password"))
                    return LoginPage("Неверный номер договора или пароль");
                var sid = Guid.NewGuid().ToString("N");
                _sessions[sid] = new KeyValuePair<XElement, DateTime>(account, DateTime.UtcNow.AddSeconds((int)_data.Attribute("sessionSeconds")));
                return StatisticsPage(response, sid);
            }
            if (action == "reload")
            {
                // The session id is read from between "data=sid&" and the next '&', as
                // StatisticsPage writes it; the login part after it is not checked, so
                // "data=sid&abc&login&42&" reloads session abc whatever account follows.
                var match = Regex.Match(request.Headers["Cookie"] ?? "", "data=sid&([^&;]*)&");
                KeyValuePair<XElement, DateTime> session;
                if (!match.Success || !_sessions.TryGetValue(match.Groups[1].Value, out session) || session.Value < DateTime.UtcNow)
                    return LoginPage(SessionExpiredText);
                return StatisticsPage(response, match.Groups[1].Value);
            }
            return LoginPage(null);
        }

        private static string Page(string title, string body)
        {
            return "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=koi8-r\"><title>" + title + "</title></head><body>\n"
                + body + "</body></html>\n";
        }

        private static string LoginPage(string reason)
        {
            var sb = new StringBuilder();
            sb.Append("<form action=\"index.cgi\" method=\"post\"><table>\n");
            sb.Append("<tr><td bgcolor=\"#efefef\">Для просмотра статистики введите:</td></tr>\n");
            sb.Append("<tr><td bgcolor=\"#efefef\">номер договора и пароль</td></tr>\n");
            sb.Append("<tr><td>Номер договора:</td><td><input type=\"text\" name=\"username\"></td></tr>\n");
            sb.Append("<tr><td>Пароль:</td><td><input type=\"password\" name=\"password\"></td></tr>\n");
            sb.Append("<tr><td><input type=\"hidden\" name=\"action\" value=\"login\"><input type=\"submit\" value=\"Войти\"></td></tr>\n");
            sb.Append("</table></form>\n");
            if (reason != null)
                sb.AppendFormat("<table><tr><td bgcolor=\"#efefef\">Ошибка</td><td>{0}</td></tr></table>\n", reason);
            return Page("Статистика", sb.ToString());
        }

        private string StatisticsPage(HttpListenerResponse response, string sid)
        {
            var session = _sessions[sid];
            var account = session.Key;
            // The session cookie goes with every page, in the form and the expiry format the client reads.
            response.AppendHeader("Set-Cookie", string.Format(Inv, "data=sid&{0}&login&{1}; path=/cgi-bin/; expires={2:ddd MMM d HH:mm:ss yyyy}",
                sid, (string)account.Attribute("id"), session.Value));
            var sb = new StringBuilder();
            sb.AppendFormat("<form action=\"index.cgi\" method=\"post\"><table><tr><td>Договор:</td><td><b>{0}</b></td></tr></table></form>\n", (string)account.Attribute("id"));
            sb.AppendFormat(Inv, "<table><tr><td>Баланс Вашего счета:</td><td>{0:F2} Рублей</td></tr></table>\n", (double)account.Attribute("balance"));
            sb.Append("<table>\n<tr><td><center><b>Выделенный канал.</b></center></td></tr>\n");
            foreach (var subnet in account.Elements("Subnet"))
            {
                sb.AppendFormat("<tr><td>Подсеть:</td><td><b>{0}</b></td></tr>\n", (string)subnet.Attribute("name"));
                sb.AppendFormat("<tr><td>Статус:</td><td>{0}</td></tr>\n", (string)subnet.Attribute("status"));
                sb.AppendFormat("<tr><td>Адресное пространство:</td><td>{0}</td></tr>\n", string.Join("<br>", subnet.Elements("Address").Select(a => a.Value)));
                sb.Append("<tr><td><table><tr><td>Направление</td><td>Класс</td><td>Цена</td><td>Трафик</td></tr>\n");
                foreach (var traffic in subnet.Elements("Traffic"))
                {
                    // The price column is fixed text here, 0.00 for internal and 1.00 for external
                    // traffic; the data file holds no prices.
                    sb.AppendFormat(Inv, "<tr><td>внутренний</td><td>{0}</td><td>0.00</td><td>{1:F2} Мб</td></tr>\n", (string)traffic.Attribute("class"), (double)traffic.Attribute("internal"));
                    sb.AppendFormat(Inv, "<tr><td>внешний</td><td>{0}</td><td>1.00</td><td>{1:F2} Мб</td></tr>\n", (string)traffic.Attribute("class"), (double)traffic.Attribute("external"));
                }
                if (subnet.Attribute("total") != null)
                    sb.AppendFormat(Inv, "<tr><td>общий</td><td></td><td></td><td>{0:F2} Мб</td></tr>\n", (double)subnet.Attribute("total"));
                sb.Append("</table></td></tr>\n");
                if (subnet.Attribute("outgoing") != null)
                    sb.AppendFormat(Inv, "<tr><td>Исходящий трафик:</td><td>{0:F2} Мб</td></tr>\n", (double)subnet.Attribute("outgoing"));
                sb.Append("<tr><td>Настройки | Детализация</td></tr>\n");
            }
            sb.Append("</table>\n");
            return Page("Статистика", sb.ToString());
        }

        /// <summary>The subnet of any account whose address space holds the address.</summary>
        private XElement FindSubnet(IPAddress ip)
        {
            var bytes = ip.GetAddressBytes();
            foreach (var subnet in _data.Descendants("Subnet"))
            {
                foreach (var address in subnet.Elements("Address"))
                {
                    var parts = address.Value.Split('/');
                    var network = IPAddress.Parse(parts[0]).GetAddressBytes();
                    var prefix = int.Parse(parts[1]);
                    var inside = bytes.Length == network.Length;
                    for (var i = 0; inside && i < bytes.Length; i++)
                    {
                        var bits = Math.Max(0, Math.Min(8, prefix - i * 8));
                        var mask = (byte)(0xFF << (8 - bits));
                        inside = (bytes[i] & mask) == (network[i] & mask);
                    }
                    if (inside)
                        return subnet;
                }
            }
            return null;
        }

        private string AccessPage(Dictionary<string, string> form, IPAddress ip)
        {
            const string title = "Управление доступом";
            // One access password for every caller, taken from the root of the data file, not from
            // the caller's account.
            if (Field(form, "password") != (string)_data.Attribute("accessPassword"))
                return Page(title, "<p class=\"error\">Неверный пароль</p>\n");
            var subnet = FindSubnet(ip);
            var action = Field(form, "action");
            if (action == "enable" || action == "disable")
            {
                if (subnet == null)
                    return Page(title, "<p class=\"error\">Адрес " + ip + " не входит ни в одну подсеть</p>\n");
                // The change lives only in the loaded data; the data file is not written back, so
                // a restart brings back the access from the file.
                subnet.SetAttributeValue("access", action == "enable" ? "true" : "false");
            }
            var enabled = subnet != null && (string)subnet.Attribute("access") == "true";
            return Page(title, "<p>Ваш IP-адрес: <b>" + ip + "</b></p>\n<p>Доступ в Интернет: <b>" + (enabled ? "открыт" : "закрыт") + "</b></p>\n");
        }
    }
}
