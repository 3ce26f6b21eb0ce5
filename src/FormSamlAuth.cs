/*
 * Runs a SAML sign-in inside an embedded browser and reports the outcome through
 * Program.WriteResult and the process exit code. The constructor sets the browser emulation
 * registry value, parks the form off-screen and starts a one-second countdown. Load installs a
 * certificate callback, starts a thread that clicks control 1 of this process's dialog windows,
 * and fetches the first page with HttpWebRequest before handing its HTML to webBrowserAuth.
 * Navigating and DocumentCompleted then look for a finishing URL according to Program.AuthObject,
 * while recorded certificate errors switch the view to a warning page in webBrowserInvalidCert.
 * Each end path goes through ExitApp.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Linq;
using Microsoft.Win32;
using PelvoVo.Properties;
using Timer = System.Windows.Forms.Timer;

namespace PelvoVo
{
    public partial class FormSamlAuth : Form
    {
        /// <summary>
        /// Substituted into the warning page template as {2}; webBrowserInvalidCert_Navigating
        /// matches it with IndexOf &gt; 0, so it must follow the scheme rather than start the URL.
        /// </summary>
        private const string SamlAuthContinueUrl = "www.fct-saml-auth-using-webbrowser.com/continue";
        /// <summary>
        /// Path whose presence at an index above 0 marks the finish of the SSL VPN and IPsec flows.
        /// </summary>
        private const string SamlAuthFinishPage = "/remote/saml/login";
        private const string DialogClassName = "#32770";
        /// <summary>
        /// Runs KillWarningDialog, which loops forever on a foreground thread, so the process ends
        /// through Environment.Exit in ExitApp rather than by the form closing.
        /// </summary>
        private Thread KillWarningDialogThread;
        /// <summary>
        /// Ticks every second, decrementing Program.Timeout; reaching zero ends the app with the
        /// timeout code.
        /// </summary>
        private Timer CountdownTimer;
        /// <summary>
        /// Delays revealing the certificate warning by 500 ms after a page completes; its tick
        /// handler stops it, so each Start fires once.
        /// </summary>
        private Timer InvalidCertTimer;
        public FormSamlAuth()
        {
            InitializeComponent();
            this.Icon = PelvoVo.Properties.Resources.logo;
            // Writes the emulation value before any navigation, keyed by the installed browser
            // control's major version.
            CreateWebBrowserKeyEmulation(webBrowserAuth.Version.Major);
            Log.Write("WebBrowserMajorVersion={0}", webBrowserAuth.Version.Major);
            this.StartPosition = FormStartPosition.Manual;
            this.Resize += FormAuth_Resize;
            this.FormClosing += FormAuth_FormClosing;
            this.ShowInTaskbar = false;
            // Starts off-screen with the warning browser in front; only DocumentCompleted or
            // InvalidCertTimer brings the form on screen.
            ShowForm(false);
            ShowWebBrowserAuth(false);
            webBrowserAuth.DocumentCompleted += webBrowserAuth_DocumentCompleted;
            webBrowserAuth.Navigating += webBrowserAuth_Navigating;
            webBrowserAuth.DocumentTitleChanged += webBrowserAuth_DocumentTitleChanged;
            webBrowserInvalidCert.Navigating += webBrowserInvalidCert_Navigating;
            CountdownTimer = new Timer();
            CountdownTimer.Interval = 1000;
            CountdownTimer.Tick += CountdownTimer_Tick;
            // The countdown starts at construction, so time before Load counts against the timeout
            // too.
            CountdownTimer.Start();
            InvalidCertTimer = new Timer();
            InvalidCertTimer.Interval = 500;
            InvalidCertTimer.Tick += InvalidCertTimer_Tick;
        }

        void FormAuth_Resize(object sender, EventArgs e)
        {
            // webBrowserAuth at Left 0 means the sign-in view is showing; re-applying that view
            // resizes whichever browser is visible to the new client area.
            ShowWebBrowserAuth(webBrowserAuth.Left == 0);
        }

        /// <summary>
        /// Returns the page's visible text with each line trimmed and blank lines dropped, e.g. "
        /// Error \r\n\r\n Denied " becomes "Error", a newline, then "Denied". Any exception, such
        /// as no document or body yet, yields an empty string.
        /// </summary>
        private string GetWebBrowserAuthText()
        {
            string s = string.Empty;
            try
            {
                s = webBrowserAuth.Document.Body.InnerText;
                s = String.Join(Environment.NewLine, s.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Trim()).Where(line => !String.IsNullOrWhiteSpace(line)));
            }
            catch (Exception) { }
            return s;
        }

        private void FormAuth_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Reports the page text as a hint only when no SAML response was captured, then exits
            // with the cancel code.
            Program.WriteResult(SAMLResponse.Length > 0 ? "" : GetWebBrowserAuthText());
            Log.Write("Program.FCT_AUTH_CANCELLED");
            ExitApp(Program.FCT_AUTH_CANCELLED_BY_USER);
        }

        private void webBrowserAuth_DocumentTitleChanged(object sender, EventArgs e)
        {
            Log.Write("document title changed to -> '{0}'", webBrowserAuth.DocumentTitle);
            UpdateWindowText();
            this.Activate();
        }

        /// <summary>
        /// Builds "&lt;title&gt; &lt;description&gt; (N seconds)"; e.g. title "Login", empty
        /// description and Timeout 1 give "Login (1 second)". Any Timeout not above 1, including 0,
        /// uses the singular.
        /// </summary>
        private void UpdateWindowText()
        {
            string s = webBrowserAuth.DocumentTitle;
            if (s.Length > 0)
            {
                s += " ";
            }
            if (Program.Description.Length > 0)
            {
                s += Program.Description + " ";
            }
            string t = Program.Timeout > 1 ? "s" : "";
            s += "(" + Convert.ToString(Program.Timeout) + " second" + t + ")";
            this.Text = s;
        }

        private string TextLineBreak2HtmlLineBreak(string text)
        {
            // CRLF is replaced first; doing "\n" first would turn each "\r\n" into "\r<br>".
            text = text.Replace("\r\n", "<br>");
            text = text.Replace("\n", "<br>");
            return text;
        }

        /// <summary>
        /// Fills the warning template: {0} the system warning icon as base64 PNG, {1} the host, {2}
        /// the continue URL, {3} the policy errors and {4} the HTML-encoded certificate text, the
        /// last two with line breaks turned into &lt;br&gt;.
        /// </summary>
        private void PrepareWebBrowserInvalidCert(string host)
        {
            Bitmap warningIcon = SystemIcons.Warning.ToBitmap();
            byte[] imageData;
            using(MemoryStream stream = new MemoryStream())
            {
                warningIcon.Save(stream, System.Drawing.Imaging.ImageFormat.Png);                
                imageData = stream.ToArray();
            }
            string imageDataBase64 = Convert.ToBase64String(imageData);
            
            string webpage = PelvoVo.Properties.Resources.InvalidCertWebPageTemplate;
            webpage = webpage.Replace("{0}", imageDataBase64);
            webpage = webpage.Replace("{1}", host);
            webpage = webpage.Replace("{2}", SamlAuthContinueUrl);
            webpage = webpage.Replace("{3}", TextLineBreak2HtmlLineBreak(SslPolicyErrors));
            webpage = webpage.Replace("{4}", TextLineBreak2HtmlLineBreak(WebUtility.HtmlEncode(CertificateString)));
            webBrowserInvalidCert.DocumentText = webpage;
        }

        private void CountdownTimer_Tick(object sender, EventArgs e)
        {
            // Decrements before testing, so a Timeout of 30 exits on the 30th tick; the exit test
            // is equality with 0, so a value already at or below 0 keeps decreasing.
            Program.Timeout--;
            UpdateWindowText();
            if (Program.Timeout == 0)
            {
                Program.WriteResult(SAMLResponse.Length>0 ? "" : GetWebBrowserAuthText());
                Log.Write("Program.FCT_AUTH_TIMEOUT");
                ExitApp(Program.FCT_AUTH_TIMEOUT);
            }
        }

        private void InvalidCertTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the warning is revealed once per Start.
            InvalidCertTimer.Stop();
            ShowForm(true);
            ShowWebBrowserAuth(false);
        }

        /// <summary>
        /// Swaps views by moving the other browser to twice the client width, outside the client
        /// area, instead of hiding it; the shown browser fills the client area.
        /// </summary>
        private void ShowWebBrowserAuth(bool show)
        {
            if (show)
            {
                webBrowserAuth.Left = 0;
                webBrowserAuth.Top = 0;
                webBrowserAuth.ClientSize = this.ClientSize;
                webBrowserInvalidCert.Left = this.ClientSize.Width * 2;
            }
            else
            {
                webBrowserInvalidCert.Left = 0;
                webBrowserInvalidCert.Top = 0;
                webBrowserInvalidCert.ClientSize = this.ClientSize;
                webBrowserAuth.Left = this.ClientSize.Width * 2;
            }
        }
        
        void webBrowserInvalidCert_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            string urlString = e.Url.ToString();
            Log.Write("WebBrowserInvalidCert Navigating->{0} SAMLResponse Length: {1}", urlString, SAMLResponse.Length);
            // Only the warning page's continue link matters. With a captured SAMLResponse it is
            // written and the app exits with success; otherwise the recorded errors are cleared,
            // so later events treat the connection as accepted and the sign-in browser is shown.
            if (urlString.IndexOf(SamlAuthContinueUrl) > 0)
            {
                if (SAMLResponse.Length > 0)
                {
                    Log.Write("Finish auth");
                    Program.WriteResult(SAMLResponse);
                    Log.Write("Program.FCT_AUTH_SUCCEED");
                    ExitApp(Program.FCT_AUTH_SUCCEED);
                }
                else
                {
                    SslPolicyErrors = CertificateString = string.Empty;
                    Log.Write("Show auth window");
                    ShowWebBrowserAuth(true);
                }
            }
        }

        /// <summary>
        /// Builds "Cookie:&lt;user&gt;@&lt;host&gt;/", e.g. user u and host h give "Cookie:u@h/"; a
        /// null URL or empty host gives an empty string.
        /// </summary>
        private string GenerateCookieName(Uri url)
        {
            string cookieName = string.Empty;
            if (url != null)
            {
                string host = url.Host;
                if (host != null && host.Length > 0)
                {
                    string userName = Environment.UserName;
                    cookieName = "Cookie:" + userName + "@" + host + "/";
                }
            }
            return cookieName;
        }

        private void Document_ContextMenuShowing(object sender, HtmlElementEventArgs e)
        {
            // Suppresses the browser's context menu on the page.
            e.ReturnValue = false;
        }

        /// <summary>
        /// Hides the form, optionally deletes each cookie name recorded during navigation, then
        /// ends the process; code after an ExitApp call does not run.
        /// </summary>
        private void ExitApp(int exitCode)
        {
            this.Visible = false;
            if (Program.DeleteCookies)
            {
                FormAuth_DeleteCookies();
            }
            Environment.Exit(exitCode);
        }

        /// <summary>
        /// Maps the control's major version to a FEATURE_BROWSER_EMULATION value, e.g. 11 or any
        /// unlisted version gives 11001, or 11000 when IgnoreIDocDirective is false, and stores it
        /// under HKEY_CURRENT_USER for this process's executable name so the control renders in
        /// that mode.
        /// </summary>
        private void CreateWebBrowserKeyEmulation(int majorVersion, bool IgnoreIDocDirective = true)
        {
            int value = 0;
            string BrowserEmulationKey = @"\SOFTWARE\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION";
            switch (majorVersion)
            {
                case 8:
                    value = IgnoreIDocDirective ? 8888 : 8000;
                    break;
                case 9:
                    value = IgnoreIDocDirective ? 9999 : 9000;
                    break;
                case 10:
                    value = IgnoreIDocDirective ? 10001 : 10000;
                    break;
                case 11:
                default:
                    value = IgnoreIDocDirective ? 11001 : 11000;
                    break;
            }
            string appName = Process.GetCurrentProcess().ProcessName + ".exe";
            // Concatenation uses the key's name, giving a full path that begins with
            // HKEY_CURRENT_USER, the form Registry.SetValue takes.
            Registry.SetValue(Registry.CurrentUser + BrowserEmulationKey, appName, value);
        }

        /// <summary>
        /// Set only by CheckSslVpnAuthDone; non-empty means a SAML response was captured.
        /// </summary>
        private string SAMLResponse = string.Empty;
        private string CertificateString = string.Empty;
        /// <summary>
        /// Set by the certificate callback and cleared on continue; non-empty switches page loads
        /// to the warning view.
        /// </summary>
        private string SslPolicyErrors = string.Empty;
        /// <summary>
        /// Cookie names seen while Program.DeleteCookies is set; each is deleted at first sight and
        /// again at exit.
        /// </summary>
        private HashSet<string> DeletedCookieNames = new HashSet<string>();

        private void FormAuth_DeleteCookies()
        {
            Log.Write("----- FormAuth_DeleteCookies -----");
            foreach(string s in this.DeletedCookieNames)
            {
                UrlCookies.Delete(s);
            }
        }

        private void CheckIPSecVpnAuthDone(string urlString)
        {
            // Called from DocumentCompleted, so DocumentText is the loaded finish page. An empty
            // username/token result exits with the unknown code; otherwise it is written and the
            // app exits with success.
            if (urlString.IndexOf(SamlAuthFinishPage) > 0)
            {
                Log.Write("-----IPSEC SAML is Completed -----");
                string samlResult = SamlHelper.GetUsernameAndTokenId(webBrowserAuth.DocumentText);
                if (string.IsNullOrEmpty(samlResult))
                {
                    Log.Write("Program.FCT_AUTH_UNKNOWN SAMLResponse Length:{0}", 0);
                    ExitApp(Program.FCT_AUTH_UNKNOWN);
                    return;
                }
                Program.WriteResult(samlResult);
                Log.Write("Program.FCT_AUTH_SUCCEED SAMLResponse Length:{0}", samlResult.Length);
                ExitApp(Program.FCT_AUTH_SUCCEED);
            }
        }

        private void CheckZtnaAuthDone(string urlString)
        {
            // Completes when the browser returns to exactly Program.Url and the cookie string
            // holds a pair whose name contains FTNT-EP with a non-empty value; e.g. "a=1;
            // FTNT-EP-x=abc" yields "FTNT-EP-x=abc".
            if (urlString == Program.Url)
            {
                string cookies = webBrowserAuth.Document?.Cookie ?? string.Empty;
                foreach (string cookie in cookies.Split(';'))
                {
                    // Splitting with a limit of 2 keeps any '=' inside the value.
                    string[] pair = cookie.Trim().Split(new[] { '=' }, 2);
                    if (pair.Length == 2 && pair[0].Contains("FTNT-EP") && !string.IsNullOrEmpty(pair[1]))
                    {
                        Log.Write("-----ZTNA SAML is Completed -----");
                        string samlResult = pair[0] + "=" + pair[1];
                        Program.WriteResult(samlResult);
                        Log.Write("Program.FCT_AUTH_SUCCEED SAMLResponse Length:{0}", samlResult.Length);
                        ExitApp(Program.FCT_AUTH_SUCCEED);
                        return;
                    }
                }
            }
        }

        private void CheckSslVpnAuthDone(string urlString)
        {
            // A URL carrying ?SAMLRequest= returns early even if it also contains the finish path.
            if (urlString.IndexOf("?SAMLRequest=") > 0)
            {
                return;
            }
            if (urlString.IndexOf(SamlAuthFinishPage) > 0)
            {
                // In Navigating, DocumentText is still the page being left, which is where the
                // response and relay state are read.
                string s = SamlHelper.GetSamlResponseAndRelayState(webBrowserAuth.DocumentText);
                if (s.Length > 0)
                {
                    SAMLResponse = s;
                    Program.WriteResult(SAMLResponse);
                    Log.Write("Program.FCT_AUTH_SUCCEED SAMLResponse Length:{0}", SAMLResponse.Length);
                    ExitApp(Program.FCT_AUTH_SUCCEED);
                }
                // When nothing was extracted, the form comes forward and navigation continues.
                Activate();
            }
        }

        #region KillWarningDialog
        /// <summary>
        /// Every 10 ms walks top-level windows of class DialogClassName and, for each owned by this
        /// process, sends a click to its control with ID 1, so dialogs raised by the browser
        /// control close without user input.
        /// </summary>
        private void KillWarningDialog()
        {
            int pid = Process.GetCurrentProcess().Id;
            while (true)
            {
                // A null parent with the previous handle as the starting child steps through
                // matching top-level windows one by one.
                for (IntPtr hDlg = Win.Api.FindWindowEx(IntPtr.Zero, IntPtr.Zero, DialogClassName, null);
                        hDlg != IntPtr.Zero;
                        hDlg = Win.Api.FindWindowEx(IntPtr.Zero, hDlg, DialogClassName, null))
                {
                    uint dialogPid = 0;

                    Win.Api.GetWindowThreadProcessId(hDlg, out dialogPid);
                    if (dialogPid > 0)
                    {
                        if (Convert.ToInt32(dialogPid) == pid)
                        {
                            Win.Api.SendMessage(Win.Api.GetDlgItem(hDlg, 1), Win.Api.BM_CLICK, IntPtr.Zero, IntPtr.Zero);
                        }
                    }

                }
                Thread.Sleep(10);
            }
        }
        #endregion

        /// <summary>
        /// After each page loads: hooks context-menu suppression, checks IPsec completion, then
        /// either schedules the certificate warning or reveals the form.
        /// </summary>
        void webBrowserAuth_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            string urlString = e.Url.ToString();
            Log.Write("DocumentCompleted->{0}", urlString);

            // Each loaded page has a new Document object, so the handler is attached again every
            // time.
            webBrowserAuth.Document.ContextMenuShowing += new HtmlElementEventHandler(Document_ContextMenuShowing);
            if (Program.AuthObject.StartsWith("saml:ipsecvpn:"))
            {
                CheckIPSecVpnAuthDone(urlString);
            }

            // Errors recorded by the callback: build the warning for Program.Url's host and reveal
            // it after InvalidCertTimer's 500 ms.
            if (SslPolicyErrors.Length > 0)
            {
                Log.Write("Ready to show auth window");
                var url = new Uri(Program.Url);
                PrepareWebBrowserInvalidCert(url.Host);
                InvalidCertTimer.Start();
            }
            else
            {
                this.ShowForm(true);
            }
            
            this.Activate();
        }

        void webBrowserAuth_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            //find saml response or token
            string urlString = e.Url.ToString();

            // URLs without a host, such as about:blank produced by setting DocumentText, are
            // ignored.
            if (e.Url.Host.Length == 0)
            {
                return;
            }

            string cookieName = GenerateCookieName(e.Url);
            bool cookieExist = UrlCookies.Exist(cookieName);
            Log.Write("WebBrowserAuth {0}={1} Navigating->{2}", cookieName, cookieExist, urlString);
            
            if (Program.DeleteCookies)
            {
                // Deleted only at first sight, so cookies the server sets later in the same flow
                // survive until ExitApp.
                if (!this.DeletedCookieNames.Contains(cookieName))
                {
                    UrlCookies.Delete(cookieName);
                }
                this.DeletedCookieNames.Add(cookieName);
            }

            // Without certificate errors, any navigation brings the sign-in browser into view.
            if (SslPolicyErrors.Length == 0)
            {
                ShowWebBrowserAuth(true);
            }

            // IPsec completion is checked in DocumentCompleted; SSL VPN and ZTNA are checked here.
            if (!Program.AuthObject.StartsWith("saml:ipsecvpn:"))
            {
                if (Program.AuthObject == "saml:sslvpn")
                {
                    CheckSslVpnAuthDone(urlString);
                }
                else if (Program.AuthObject == "saml:ztna")
                {
                    CheckZtnaAuthDone(urlString);
                }
            }
        }

        /// <summary>
        /// Left &gt; 0 serves as the visible flag, since hiding moves the form to -8192. Centring
        /// on a 1920x1080 screen with a 1024x930 client area gives Left 448 and Top 75.
        /// </summary>
        private void ShowForm(bool visible)
        {
            Log.Write("ShowForm={0}", visible);

            if (visible)
            {
                // do nothing if already visible
                if (this.Left > 0)
                {
                    return;
                }
                this.Hide();
                var screenWidth = Screen.PrimaryScreen.Bounds.Width;
                var screenHeight = Screen.PrimaryScreen.Bounds.Height;
                this.Left = (screenWidth - this.ClientSize.Width) / 2;
                this.Top = (screenHeight - this.ClientSize.Height) / 2;
                base.Show();
                this.TopMost = true;
                Program.BringWindowToTop(this.Handle);
            }
            else
            {
                // Moved off-screen rather than hidden, so the browsers keep loading and raising
                // events.
                this.Left = -8192;
                this.TopMost = false;
            }
        }

        /// <summary>
        /// Fetches with a 5-second timeout and a fresh cookie container, then loads the HTML into
        /// webBrowserAuth; exceptions reach FormAuth_Load's catch.
        /// </summary>
        void AuthGetRequest(string url)
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.Timeout = 5000;
            request.CookieContainer = new CookieContainer();
            using (StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream()))
            {
                string webHtml = sr.ReadToEnd();
                webBrowserAuth.DocumentText = webHtml;
            }
        }

        /// <summary>
        /// Posts UTF-8 form data, setting ContentLength before writing the body; exceptions reach
        /// FormAuth_Load's catch.
        /// </summary>
        void AuthPostRequest(string url, string formData)
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.Method = "POST";
            byte[] bytes = Encoding.UTF8.GetBytes(formData);
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = bytes.Length;
            request.Timeout = 5000;
            request.CookieContainer = new CookieContainer();
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (StreamReader sr = new StreamReader(stream))
            {
                string responseString = sr.ReadToEnd();
                webBrowserAuth.DocumentText = responseString;
            }
        }

        private void FormAuth_Load(object sender, EventArgs e)
        {
            UpdateWindowText();
            // Started before the first request so dialogs raised while loading are covered.
            KillWarningDialogThread = new Thread(KillWarningDialog);
            KillWarningDialogThread.Start();
            // Added to the process-wide callback, so it also covers these HttpWebRequest calls.
            // Allow accepts silently; any other setting records the error and accepts, and Deny
            // first exits with the denied code.
            ServicePointManager.ServerCertificateValidationCallback += ((senderObj, certificate, chain, sslPolicyErrors) =>
            {
                if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                {
                    Log.Write("RemoteCertificateValidation succeed");
                    return true;
                }
                else
                {
                    if (Program.TrustServerCert != Program.InvalidCertAction.Allow)
                    {
                        this.SslPolicyErrors = sslPolicyErrors.ToString();
                        this.CertificateString = certificate.ToString();
                        Log.Write("RemoteCertificateValidation failed with error {0}", this.SslPolicyErrors);
                        if (Program.TrustServerCert == Program.InvalidCertAction.Deny)
                        {
                            ExitApp(Program.FCT_AUTH_INVALID_CERT_DENIED);
                        }
                    }
                    return true;
                }

            });
            
            try
            { 
                // IPsec posts the username after the prefix, e.g. "saml:ipsecvpn:u" sends "UID=u";
                // an unrecognised AuthObject sends nothing, and any exception exits with the
                // unknown code.
                if (Program.AuthObject.StartsWith("saml:ipsecvpn:"))
                {
                    string username = Program.AuthObject.Substring("saml:ipsecvpn:".Length);
                    string formdata = "UID=" + WebUtility.UrlEncode(username);
                    AuthPostRequest(Program.Url, formdata);
                }
                else if (Program.AuthObject == "saml:sslvpn")
                {
                    AuthGetRequest(Program.Url);
                }
                else if (Program.AuthObject == "saml:ztna")
                {
                    AuthGetRequest(Program.Url);
                }
            }
            catch(Exception ex)
            {
                Log.Write("Program.FCT_AUTH_UNKNOWN->{0}", ex.Message);
                ExitApp(Program.FCT_AUTH_UNKNOWN);
            }
        }
    }
}
