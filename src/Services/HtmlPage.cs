/*
 * Sends GET and form POST requests through HttpWebRequest, decodes response bodies with a fixed
 * encoding and carries cookies from each response into the next request. Every request replaces
 * the stored cookies when a Set-Cookie header is present, records the server's Date header as
 * local time and is kept in a field so Abort can cancel it from another thread. The constructor
 * also installs a process-wide certificate check that accepts only certificates with no SSL policy
 * errors. Each request goes through the system default proxy unless that proxy bypasses the
 * target. A static helper detects a page's charset from its meta tag and falls back to code page
 * 1251.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml.XPath;
using log4net;

namespace Obritix.MAXState.Services
{
    /// <summary>
    /// Provides working with HTML web pages
    /// </summary>
    /// <remarks>
    /// This component implements ability to abort HTTP requests by another thread
    /// </remarks>
    public class HtmlPage : IWebPage
    {
        /// <summary>
        /// Matches a meta attribute such as content="text/html; charset=koi8-r" and captures the
        /// charset name in group 1. The \s requires exactly one whitespace character after the
        /// semicolon.
        /// </summary>
        private const string _regexCharset = "content=\"text/html;\\scharset=([^\"]*)\"";
        /// <summary>
        /// Expected cookie expiry form: abbreviated day and month names, the day without a leading
        /// zero, 24-hour time, then a four-digit year.
        /// </summary>
        private const string fmtCookieExpires = "ddd MMM d HH:mm:ss yyyy";
        /// <summary>
        /// "R" is the RFC 1123 pattern used by the HTTP Date header. The Kind check after each
        /// parse marks the result as UTC, because that header is given in GMT.
        /// </summary>
        private const string fmtDate = "R";
        private Encoding _encoding;
        /// <summary>
        /// Holds the request most recently started by Post or Get, so Abort cancels only the latest
        /// one.
        /// </summary>
        private HttpWebRequest _request;

        private CookieCollection _cookies;
        /// <summary>
        /// Cookies issued by web-server
        /// </summary>
        public CookieCollection Cookies
        {
            get { return _cookies; }
            set { _cookies = value; }
        }

        private DateTime _lastRequested;
        /// <summary>
        /// Request time returned from web-server
        /// </summary>
        public DateTime LastRequested
        {
            get { return _lastRequested; }
        }
 
        /// <summary>
        /// Create new instance with known encoding
        /// </summary>
        /// <param name="encoding">Code page of parsing HTML documents</param>
        public HtmlPage(Encoding encoding)
        {
            if (encoding == null)
                throw new ArgumentNullException("encoding");

            _encoding = encoding;
            // This sets a static ServicePointManager property, so the check applies to every HTTPS
            // request in the process, and the most recently created HtmlPage's callback is the one
            // used.
            ServicePointManager.ServerCertificateValidationCallback = _CertChecker;
            _cookies = new CookieCollection();
        }

        /// <summary>
        /// Post user data to web-server and receive result page
        /// </summary>
        /// <param name="page">Web-page address</param>
        /// <param name="data">Collection of user data</param>
        /// <param name="millisecondsTimeout">Timeout interval for HTTP request</param>
        public string Post(Uri page, IDictionary<string, string> data, int millisecondsTimeout)
        {
            var sb = new StringBuilder();
            // Each value is encoded with the page encoding and then percent-encoded; with koi8-r,
            // for example, a Cyrillic letter becomes a single %XX. Keys are not encoded, and the
            // body keeps a trailing &.
            foreach (string key in data.Keys)
            {
                var value = _encoding.GetBytes(data[key]);
                sb.AppendFormat("{0}={1}&", key, Encoding.ASCII.GetString(WebUtility.UrlEncodeToBytes(value, 0, value.Length)));
            }
            // After URL encoding the values are plain ASCII, so the page encoding here affects
            // only the keys.
            var buffer = _encoding.GetBytes(sb.ToString());

            _request = (HttpWebRequest)WebRequest.Create(page);
            _request.Timeout = millisecondsTimeout;
            _request.Proxy = _GetProxy(_request.RequestUri);
            _request.Method = "POST";
            _request.ContentType = "application/x-www-form-urlencoded";
            // ContentLength must equal the number of bytes written below, or the request fails.
            _request.ContentLength = buffer.Length;
            // A fresh container is built for every request and seeded with the cookies from the
            // previous response. _ParseCookie gives each cookie the host as its domain, which the
            // container needs in order to accept it.
            _request.CookieContainer = new CookieContainer();
            _request.CookieContainer.Add(_cookies);

            // The body must be written and its stream closed before GetResponse completes the
            // request.
            var stream = _request.GetRequestStream();
            stream.Write(buffer, 0, buffer.Length);
            stream.Close();

            var resp = (HttpWebResponse)_request.GetResponse();
            // Stored cookies are replaced only when the server sent Set-Cookie; otherwise the
            // earlier ones stay for the next request.
            _ParseCookie(page, resp.Headers[HttpResponseHeader.SetCookie]);
            // ParseExact throws when the Date header is missing or not in RFC 1123 form, and the
            // whole call then fails.
            var date = DateTime.ParseExact(resp.Headers[HttpResponseHeader.Date],
                                           fmtDate, CultureInfo.InvariantCulture);
            if (date.Kind == DateTimeKind.Unspecified)
                date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
            // LastRequested therefore reports the server's clock in local time, not the local
            // clock.
            _lastRequested = date.ToLocalTime();
            // The body stream is read to the end and closed inside _ConvertStream before decoding.
            return _ToString(resp.GetResponseStream(), _encoding);
        }

        /// <summary>
        /// Get web-page content via GET request
        /// </summary>
        /// <param name="page">Web-page address</param>
        /// <param name="millisecondsTimeout">Timeout interval for HTTP request</param>
        public string Get(Uri page, int millisecondsTimeout)
        {
            // Uses the same cookie, proxy, timeout, date and decoding handling as Post, without a
            // request body.
            _request = (HttpWebRequest)WebRequest.Create(page);
            _request.CookieContainer = new CookieContainer();
            _request.CookieContainer.Add(_cookies);
            _request.Proxy = _GetProxy(_request.RequestUri);
            _request.Timeout = millisecondsTimeout;

            var resp = (HttpWebResponse)_request.GetResponse();
            _ParseCookie(page, resp.Headers[HttpResponseHeader.SetCookie]);
            var date = DateTime.ParseExact(resp.Headers[HttpResponseHeader.Date],
                                           fmtDate, CultureInfo.InvariantCulture);
            if (date.Kind == DateTimeKind.Unspecified)
                date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
            _lastRequested = date.ToLocalTime();
            return _ToString(resp.GetResponseStream(), _encoding);
        }

        /// <summary>
        /// Instantly finish processing HTML pages.
        /// </summary>
        public void Abort()
        {
            // Does nothing before the first Get or Post.
            if (_request != null)
            {
                _request.Abort();
            }
        }

        /// <summary>
        /// Auto detect encoding for specified HTML page
        /// </summary>
        public static Encoding DetectEncoding(Uri page, int millisecondsTimeout)
        {
            // Uses its own request without cookies and leaves _request untouched, so Abort cannot
            // cancel it.
            var request = (HttpWebRequest)WebRequest.Create(page);
            request.Proxy = _GetProxy(request.RequestUri);
            request.Timeout = millisecondsTimeout;
            // Disposing the response also closes its stream once detection is done.
            using (var response = request.GetResponse())
                return _DetectEncoding(response.GetResponseStream());
        }

        private bool _CertChecker( Object sender, X509Certificate certificate,
                                   X509Chain chain, SslPolicyErrors errors )
        {
            // Accepts a certificate only when the platform reported no name mismatch, chain error
            // or missing certificate.
            return errors == SslPolicyErrors.None;
        }

        private static IWebProxy _GetProxy(Uri resource)
        {
            // The default proxy chooses per address. When GetProxy returns the address itself, the
            // proxy is bypassed, and returning null makes the request connect directly.
            var proxy = WebRequest.DefaultWebProxy;
            var current = proxy.GetProxy(resource);
            if (current == resource)
                return null;

            // Credentials are set on the shared default proxy object, so they apply to every
            // request that uses that proxy.
            proxy.Credentials = CredentialCache.DefaultCredentials;
            return proxy;
        }

        private static MemoryStream _ConvertStream(Stream stream)
        {
            var ms = new MemoryStream();
            // Copies 10 KB at a time until Read returns 0 at the end of the stream.
            byte[] buffer = new byte[10240];
            int read;

            while ((read = stream.Read(buffer, 0, buffer.Length)) != 0)
                ms.Write(buffer, 0, read);
            // Closing the response stream hands the connection back; unclosed responses use up
            // the two connections allowed per host and later requests time out.
            stream.Close();
            // Rewound so that the reader starts at the first byte.
            ms.Position = 0;

            return ms;
        }

        private static Encoding _DetectEncoding(Stream stream)
        {
            // Read with StreamReader's default decoding. That is enough here because only the
            // ASCII charset name in the meta tag is needed.
            var sr = new StreamReader(stream);
            var page = sr.ReadToEnd();
            var regxp = new Regex(_regexCharset);
            var m = regxp.Match(page);
            if (!m.Success)
                return Encoding.GetEncoding(1251);

            // The stream is rewound only when it supports seeking.
            if (stream.CanSeek)
                stream.Position = 0;

            // GetEncoding throws ArgumentException for a charset name the platform does not know.
            return Encoding.GetEncoding(m.Groups[1].Value);
        }

        private static string _ToString(Stream stream, Encoding encoding)
        {
            // The whole body is buffered in memory first, so the network stream is closed before
            // decoding begins.
            var ms = _ConvertStream(stream);
            var sr = new StreamReader(ms, encoding);
            return sr.ReadToEnd();
        }

        private void _ParseCookie(Uri page, string cookiesHeader)
        {
            if (cookiesHeader == null)
                return;

            // The whole collection is replaced, so cookies from earlier responses that this
            // response does not set again are dropped.
            _cookies = new CookieCollection();

            // Cookies are split on commas, so "a=1; path=/, b=2" yields two cookies, a and b.
            foreach (string cookieHeader in cookiesHeader.Split(','))
            {
                var cookie = new Cookie();
                // The domain is always the requested host, whatever the header says.
                cookie.Domain = page.Host;

                foreach (string attrList in cookieHeader.Split(';'))
                {
                    string[] kv = attrList.Split('=');
                    // Pieces without exactly one '=', such as a bare "secure" flag or a value
                    // containing '=', are skipped.
                    if (kv.Length != 2)
                        continue;

                    // A new Cookie starts with an empty Name, so the first name=value pair becomes
                    // the cookie itself and the remaining pairs are read as attributes.
                    if (cookie.Name == String.Empty)
                    {
                        cookie.Name = kv[0].Trim();
                        cookie.Value = kv[1].Trim();
                        continue;
                    }

                    string attrValue = kv[1].Trim();
                    // Only path and expires are recognised; any other attribute, such as domain,
                    // is ignored.
                    switch (kv[0].Trim().ToLower())
                    {
                    case "path":
                        {
                            cookie.Path = attrValue;
                            break;
                        }
                    case "expires":
                        {
                            try
                            {
                                DateTime date = DateTime.ParseExact(attrValue,
                                                 fmtCookieExpires,
                                                 CultureInfo.InvariantCulture);
                                if (date.Kind == DateTimeKind.Unspecified)
                                    date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
                                // The expiry is read as UTC and converted to local time. A value
                                // in any other format leaves Expires at DateTime.MinValue, which
                                // the Cookie class treats as having no expiry.
                                cookie.Expires = date.ToLocalTime();
                            }
                            catch (Exception)
                            {
                                cookie.Expires = DateTime.MinValue;
                            }
                            break;
                        }
                    }
                }
                _cookies.Add(cookie);
            }
        }
    }
}
