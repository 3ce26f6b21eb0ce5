// Stand-in for WebView2 (Microsoft.Web.WebView2.Core), the Windows browser that FormSamlAuth2
// hosts; the real package is used on Windows. A browser with no script engine and no page
// rendering: it loads pages over HTTP(S) with its own cookie store, follows redirects, submits a
// page's form when its body's onload does, and raises the events FormSamlAuth2 uses on the UI thread.
// A certificate refused with the Default action gets a warning page from which the user may go on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2WebResourceContext { All = 0 }

    public enum CoreWebView2ServerCertificateErrorAction { AlwaysAllow = 0, Cancel = 1, Default = 2 }

    public enum CoreWebView2WebErrorStatus { Unknown = 0, CertificateCommonNameIsIncorrect = 1, CertificateIsInvalid = 5 }

    public class CoreWebView2EnvironmentOptions
    {
        /// <summary>
        /// Language, target browser version and single sign-on are ignored here, and of the browser
        /// arguments only --ignore-certificate-errors has any effect; the real environment passes
        /// all of them to the browser.
        /// </summary>
        public CoreWebView2EnvironmentOptions(string additionalBrowserArguments = null, string language = null, string targetCompatibleBrowserVersion = null, bool allowSingleSignOnUsingOSPrimaryAccount = false)
        {
            AdditionalBrowserArguments = additionalBrowserArguments ?? string.Empty;
        }

        public string AdditionalBrowserArguments { get; set; }
    }

    public class CoreWebView2Environment
    {
        internal CookieContainer Cookies = new CookieContainer();
        internal readonly HashSet<string> AllowedCertificates = new HashSet<string>();
        internal readonly bool IgnoreCertificateErrors;
        internal readonly string UserDataFolder;

        private CoreWebView2Environment(string userDataFolder, CoreWebView2EnvironmentOptions options)
        {
            UserDataFolder = userDataFolder;
            IgnoreCertificateErrors = options != null && options.AdditionalBrowserArguments.Contains("--ignore-certificate-errors");
        }

        /// <summary>
        /// Never fails and ignores browserExecutableFolder, whereas the real CreateAsync throws
        /// when no WebView2 runtime can be found.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null, CoreWebView2EnvironmentOptions options = null)
        {
            return Task.FromResult(new CoreWebView2Environment(userDataFolder, options));
        }

        public CoreWebView2WebResourceRequest CreateWebResourceRequest(string uri, string Method, Stream postData, string Headers)
        {
            byte[] body = null;
            if (postData != null)
            {
                var buffer = new MemoryStream();
                postData.CopyTo(buffer);
                body = buffer.ToArray();
            }
            return new CoreWebView2WebResourceRequest(new Uri(uri), Method, body, Headers ?? string.Empty);
        }
    }

    public class CoreWebView2WebResourceRequest
    {
        internal readonly Uri Uri;
        internal readonly string Method;
        internal readonly byte[] Body;
        internal readonly string Headers;

        internal CoreWebView2WebResourceRequest(Uri uri, string method, byte[] body, string headers)
        {
            Uri = uri;
            Method = method;
            Body = body;
            Headers = headers;
        }

        public Stream Content => Body == null ? null : new MemoryStream(Body, false);
    }

    public class CoreWebView2Cookie
    {
        internal CoreWebView2Cookie(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }

    public class CoreWebView2CookieManager
    {
        private readonly CoreWebView2Environment environment;

        internal CoreWebView2CookieManager(CoreWebView2Environment environment)
        {
            this.environment = environment;
        }

        public Task<List<CoreWebView2Cookie>> GetCookiesAsync(string uri)
        {
            // A null or empty uri throws here, while the real cookie manager returns all of the
            // profile's cookies for it.
            var cookies = environment.Cookies.GetCookies(new Uri(uri)).Cast<Cookie>();
            return Task.FromResult(cookies.Select(c => new CoreWebView2Cookie(c.Name, c.Value)).ToList());
        }

        public void DeleteAllCookies()
        {
            environment.Cookies = new CookieContainer();
        }
    }

    public class CoreWebView2Certificate
    {
        private readonly X509Certificate certificate;

        internal CoreWebView2Certificate(X509Certificate certificate)
        {
            this.certificate = certificate;
        }

        public X509Certificate2 ToX509Certificate2() => new X509Certificate2(certificate);
    }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2InitializationCompletedEventArgs(bool isSuccess)
        {
            IsSuccess = isSuccess;
        }

        public bool IsSuccess { get; }
    }

    public class CoreWebView2ContentLoadingEventArgs : EventArgs
    {
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess)
        {
            IsSuccess = isSuccess;
        }

        public bool IsSuccess { get; }
    }

    public class CoreWebView2ContextMenuRequestedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        internal CoreWebView2WebResourceRequestedEventArgs(CoreWebView2WebResourceRequest request)
        {
            Request = request;
        }

        public CoreWebView2WebResourceRequest Request { get; }
    }

    public class CoreWebView2ServerCertificateErrorDetectedEventArgs : EventArgs
    {
        internal CoreWebView2ServerCertificateErrorDetectedEventArgs(CoreWebView2WebErrorStatus errorStatus, string requestUri, CoreWebView2Certificate certificate)
        {
            ErrorStatus = errorStatus;
            RequestUri = requestUri;
            ServerCertificate = certificate;
            Action = CoreWebView2ServerCertificateErrorAction.Default;
        }

        public CoreWebView2WebErrorStatus ErrorStatus { get; }
        public string RequestUri { get; }
        public CoreWebView2Certificate ServerCertificate { get; }
        public CoreWebView2ServerCertificateErrorAction Action { get; set; }
    }

    public class CoreWebView2
    {
        private readonly SynchronizationContext ui;
        private readonly Action<string, Action> showText;
        private bool filterAdded;
        private string refusedCertificate;
        private string html = string.Empty;

        internal CoreWebView2(CoreWebView2Environment environment, SynchronizationContext ui, Action<string, Action> showText)
        {
            Environment = environment;
            CookieManager = new CoreWebView2CookieManager(environment);
            this.ui = ui;
            this.showText = showText;
        }

#pragma warning disable 67 // there are no context menus
        public event EventHandler<CoreWebView2ContextMenuRequestedEventArgs> ContextMenuRequested;
#pragma warning restore 67
        public event EventHandler<object> DocumentTitleChanged;
        public event EventHandler<CoreWebView2ContentLoadingEventArgs> ContentLoading;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2ServerCertificateErrorDetectedEventArgs> ServerCertificateErrorDetected;
        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;

        public CoreWebView2Environment Environment { get; }
        public CoreWebView2CookieManager CookieManager { get; }
        public string Source { get; private set; } = "about:blank";
        public string DocumentTitle { get; private set; } = string.Empty;

        /// <summary>
        /// The pattern and context are ignored: once any filter is added, WebResourceRequested is
        /// raised for every top-level request and every redirect hop. The real browser matches the
        /// pattern and also reports subresources.
        /// </summary>
        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext ResourceContext)
        {
            filterAdded = true;
        }

        /// <summary>There is no script engine: only the page's HTML can be asked for.</summary>
        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            // Any other script gives the JSON text null without being run, and the HTML returned
            // is the response as received rather than the live DOM, because nothing here changes
            // it.
            if (javaScript.Trim() != "document.documentElement.outerHTML;")
                return Task.FromResult("null");
            var literal = new StringBuilder("\"");
            foreach (char c in html)
            {
                switch (c)
                {
                    case '"': literal.Append("\\\""); break;
                    case '\\': literal.Append("\\\\"); break;
                    case '\n': literal.Append("\\n"); break;
                    case '\r': literal.Append("\\r"); break;
                    case '\t': literal.Append("\\t"); break;
                    case '<': literal.Append("\\u003C"); break;
                    default: literal.Append(c); break;
                }
            }
            return Task.FromResult(literal.Append('"').ToString());
        }

        public void NavigateWithWebResourceRequest(CoreWebView2WebResourceRequest Request)
        {
            Task.Run(() => Load(Request));
        }

        private void Load(CoreWebView2WebResourceRequest request)
        {
            try
            {
                for (int redirects = 0; redirects < 20; redirects++)
                {
                    if (filterAdded)
                        ui.Send(_ => WebResourceRequested?.Invoke(this, new CoreWebView2WebResourceRequestedEventArgs(request)), null);

                    using (var response = Send(request))
                    {
                        int status = (int)response.StatusCode;
                        string location = response.Headers[HttpResponseHeader.Location];
                        if (status >= 300 && status < 400 && !string.IsNullOrEmpty(location))
                        {
                            var target = new Uri(request.Uri, location);
                            request = status <= 303
                                ? new CoreWebView2WebResourceRequest(target, "GET", null, string.Empty)
                                : new CoreWebView2WebResourceRequest(target, request.Method, request.Body, request.Headers);
                            continue;
                        }
                        string page;
                        using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                            page = reader.ReadToEnd();
                        ui.Send(_ => Loaded(request.Uri, page), null);
                        return;
                    }
                }
                throw new WebException("too many redirects");
            }
            catch (Exception)
            {
                string refused = refusedCertificate;
                refusedCertificate = null;
                ui.Send(_ =>
                {
                    if (refused != null)
                        ShowCertificateWarning(request, refused);
                    NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(false));
                }, null);
            }
        }

        private HttpWebResponse Send(CoreWebView2WebResourceRequest request)
        {
            var web = (HttpWebRequest)WebRequest.Create(request.Uri);
            web.Method = request.Method;
            web.AllowAutoRedirect = false;
            web.CookieContainer = Environment.Cookies;
            web.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => CertificateAccepted(request.Uri, certificate, errors);
            foreach (var line in request.Headers.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon <= 0)
                    continue;
                string name = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
                if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    web.ContentType = value;
                else
                    web.Headers[name] = value;
            }
            if (request.Body != null)
            {
                web.ContentLength = request.Body.Length;
                using (var stream = web.GetRequestStream())
                    stream.Write(request.Body, 0, request.Body.Length);
            }
            try
            {
                return (HttpWebResponse)web.GetResponse();
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                return response;
            }
        }

        private bool CertificateAccepted(Uri uri, X509Certificate certificate, SslPolicyErrors errors)
        {
            string hash = certificate.GetCertHashString();
            if (errors == SslPolicyErrors.None || Environment.IgnoreCertificateErrors || Environment.AllowedCertificates.Contains(hash))
                return true;
            // Every error other than a name mismatch is reported as CertificateIsInvalid, so an
            // expired certificate does not get the real browser's CertificateExpired status.
            var status = errors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch)
                ? CoreWebView2WebErrorStatus.CertificateCommonNameIsIncorrect
                : CoreWebView2WebErrorStatus.CertificateIsInvalid;
            var args = new CoreWebView2ServerCertificateErrorDetectedEventArgs(status, uri.ToString(), new CoreWebView2Certificate(certificate));
            ui.Send(_ => ServerCertificateErrorDetected?.Invoke(this, args), null);
            if (args.Action == CoreWebView2ServerCertificateErrorAction.Default)
                refusedCertificate = hash;
            if (args.Action != CoreWebView2ServerCertificateErrorAction.AlwaysAllow)
                return false;
            Environment.AllowedCertificates.Add(hash);
            return true;
        }

        private void Loaded(Uri uri, string page)
        {
            Source = uri.ToString();
            html = page;
            ContentLoading?.Invoke(this, new CoreWebView2ContentLoadingEventArgs());
            var title = Regex.Match(page, @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            SetTitle(title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value.Trim()) : string.Empty);
            showText(PageText(page), null);
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(true));

            var autoSubmit = AutoSubmittedForm(uri, page);
            if (autoSubmit != null)
                NavigateWithWebResourceRequest(autoSubmit);
        }

        private void SetTitle(string newTitle)
        {
            if (newTitle != DocumentTitle)
            {
                DocumentTitle = newTitle;
                DocumentTitleChanged?.Invoke(this, null);
            }
        }

        /// <summary>The browser's warning page: going on trusts the certificate for this session and loads the request again.</summary>
        private void ShowCertificateWarning(CoreWebView2WebResourceRequest request, string hash)
        {
            Source = request.Uri.ToString();
            SetTitle("Privacy error");
            showText("Your connection to " + request.Uri.Host + " is not private: its certificate is not trusted.", () =>
            {
                Environment.AllowedCertificates.Add(hash);
                NavigateWithWebResourceRequest(request);
            });
        }

        /// <summary>The form that the body's onload submits (an HTTP-POST binding page), as its POST request.</summary>
        private static CoreWebView2WebResourceRequest AutoSubmittedForm(Uri uri, string page)
        {
            if (!Regex.IsMatch(page, @"<body[^>]*onload\s*=\s*""[^""]*submit\(\)", RegexOptions.IgnoreCase))
                return null;
            var form = Regex.Match(page, @"<form([^>]*)>(.*?)</form>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!form.Success)
                return null;
            string action = Attribute(form.Groups[1].Value, "action");
            var fields = new List<string>();
            foreach (Match input in Regex.Matches(form.Groups[2].Value, @"<input([^>]*)>", RegexOptions.IgnoreCase))
            {
                string name = Attribute(input.Groups[1].Value, "name");
                if (name != null && !"submit".Equals(Attribute(input.Groups[1].Value, "type"), StringComparison.OrdinalIgnoreCase))
                    fields.Add(WebUtility.UrlEncode(name) + "=" + WebUtility.UrlEncode(Attribute(input.Groups[1].Value, "value") ?? string.Empty));
            }
            var body = Encoding.UTF8.GetBytes(string.Join("&", fields));
            return new CoreWebView2WebResourceRequest(new Uri(uri, action ?? string.Empty), "POST", body, "Content-Type: application/x-www-form-urlencoded");
        }

        private static string Attribute(string attributes, string name)
        {
            var match = Regex.Match(attributes, @"\b" + name + @"\s*=\s*(?:""([^""]*)""|'([^']*)')", RegexOptions.IgnoreCase);
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value) : null;
        }

        private static string PageText(string page)
        {
            string text = Regex.Replace(page, @"<(script|style|title)[^>]*>.*?</\1>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = WebUtility.HtmlDecode(Regex.Replace(text, @"<[^>]*>", "\n"));
            return string.Join("\r\n", text.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0));
        }
    }
}
