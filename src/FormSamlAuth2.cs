/*
 * Runs a SAML sign-in inside an embedded WebView2 browser form, then ends the process with a
 * result code once a response is captured, the user closes the form or the countdown runs out. The
 * constructor hides the form, sets the certificate cache path, starts browser setup in the
 * background and starts two timers. When setup completes, handlers are attached and StartSamlAuth
 * navigates to Program.Url. Depending on Program.AuthObject, the response comes from a posted
 * request body (sslvpn), the page HTML (ipsecvpn) or a cookie (ztna), and Program.WriteResult
 * turns it into the exit code. Certificate errors follow Program.TrustServerCert and a per-user
 * file of accepted certificate hashes.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System.Security.Cryptography;
using System.IO;
using System.Threading.Tasks;

namespace PelvoVo
{
    public class FormSamlAuth2 : Form
    {
        /// <summary>
        /// Left coordinate that marks the form as hidden; IsMainWindowVisible counts any other Left
        /// value as visible.
        /// </summary>
        private const int InvisiblePosition = -8192;
        /// <summary>
        /// Path that marks the end of login for sslvpn and ipsecvpn. It is matched with IndexOf
        /// &gt; 0, so it must appear after the first character of the URL.
        /// </summary>
        private const string SamlAuthFinishPage = "/remote/saml/login";
        private WebView2 WebViewAuth;
        private System.Windows.Forms.Timer CountdownTimer;
        private System.Windows.Forms.Timer ShowWindowTimer;
        /// <summary>
        /// True while the browser's warning for an uncached certificate is pending. While it is
        /// set, ContentLoading and NavigationCompleted skip response extraction.
        /// NavigationCompleted clears it at its end.
        /// </summary>
        private bool ReportingCertificateError;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Last request body that carried both SAMLResponse and RelayState. If none was seen, the
        /// empty string is still written at the finish page.
        /// </summary>
        private string SamlSslVpnResponse = string.Empty;
        private string SamlIpsecVpnResponse = string.Empty;
        private string SamlZtnaResponse = string.Empty;
        /// <summary>
        /// Set by InitCertCache before any handler can run; all three cache methods open this file.
        /// </summary>
        private string CertCachePath = string.Empty;
        /// <summary>
        /// Hash and request URI held until the user's decision on the browser warning. A later
        /// successful navigation to exactly that URI adds the hash to the cache.
        /// </summary>
        private string PendingCertHash = string.Empty;
        private string PendingCertUrl = string.Empty;

        /// <summary>
        /// Constructor de la clase
        /// </summary>
        #region public FormSamlAuth2()
        public FormSamlAuth2()
        {
            InitializeComponent();

            this.Icon = Properties.Resources.logo;

            // Starts hidden, so the form only appears when ShowWindowTimer fires, after pages load
            // or after the 3 second fallback.
            ShowMainWindow(false);
            // Runs before browser setup so CertCachePath is set before the init-completed handler
            // calls ClearIgnoredCerts.
            InitCertCache();
            // Async void: this returns at its first await, so the constructor goes on while the
            // environment is still being created. Its failures are handled inside it.
            InitializeWebView2();
            // WebViewAuth already exists here, but CoreWebView2 is still null, so the title shows
            // only the description and the timeout.
            UpdateWindowText();

            ShowWindowTimer = new System.Windows.Forms.Timer();
            ShowWindowTimer.Tick += new EventHandler(this.ShowWindowTimer_Tick);
            // Fallback: the window appears after 3 seconds even if no page event restarts this
            // timer first.
            RestartTimer(ShowWindowTimer, 3000);

            CountdownTimer = new System.Windows.Forms.Timer();
            CountdownTimer.Interval = 1000;
            CountdownTimer.Tick += new EventHandler(CountdownTimer_Tick);
            // Each tick takes one second off Program.Timeout.
            CountdownTimer.Start();
        }
        #endregion 

        /// <summary>
        /// Cierra la app con el código exitCode
        /// </summary>
        #region private void ExitApp(int exitCode)
        private void ExitApp(int exitCode)
        {
            // Hides the form before cleanup and process exit.
            this.Visible = false;

            // Empties both the certificate cache and the cookies, so the next run starts without
            // trust decisions or sessions.
            if (Program.DeleteCookies)
            {
                ClearIgnoredCerts();
                // Null-conditional because this can run before the browser is ready, for example
                // on timeout or on a failed setup.
                WebViewAuth.CoreWebView2?.CookieManager.DeleteAllCookies();
            }

            Environment.Exit(exitCode);
        }
        #endregion 
        
        /// <summary>
        /// Devuelve true si la ventana está visible, o false en caso contrario
        /// </summary>
        #region private bool IsMainWindowVisible()
        private bool IsMainWindowVisible()
        {
            return (this.Left != InvisiblePosition);
        }
        #endregion 

        /// <summary>
        /// Reinicio del temporizador indicado 
        /// </summary>
        #region private void RestartTimer(System.Windows.Forms.Timer timer, int interval)
        private void RestartTimer(System.Windows.Forms.Timer timer, int interval)
        {
            Log.Write("RestartTimer interval={0}", interval);
            // Stopping before setting Interval restarts the count, so each call delays the tick to
            // a full interval from now.
            timer.Stop();
            timer.Interval = interval;
            timer.Start();
        }
        #endregion 

        /// <summary>
        /// Muestra u oculta la ventana principal de acuerdo al argumento 
        /// </summary>
        #region private void ShowMainWindow(bool show)
        private void ShowMainWindow(bool show)
        {
            if (show) 
            {
                Log.Write("ShowMainWindow");
                // Recenters only when the form is hidden, so a window the user moved stays in
                // place on later calls. Example: on a 1920 wide screen with a form 1139 wide, x =
                // 960 - 569 = 391.
                if (!IsMainWindowVisible())
                {
                    ShowInTaskbar = true;

                    int w = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / 2;
                    int h = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / 2;
                    int x = w - this.Width / 2;
                    int y = h - this.Height / 2;
                    this.Location = new System.Drawing.Point(x, y);
                }
            }
            else
            {
                ShowInTaskbar = false;
                // Hiding only changes Left; Top and the size are kept.
                this.Left = InvisiblePosition;
            }
        }
        #endregion 

        /// <summary>
        /// Inicialización del WebView2 
        /// </summary>
        #region private async void InitializeWebView2()
        private async void InitializeWebView2()
        {
            try
            {
                WebViewAuth = new WebView2();
                WebViewAuth.Dock = DockStyle.Fill;
                this.Controls.Add(WebViewAuth);

                // Subscribed before EnsureCoreWebView2Async so the completion event cannot be
                // missed.
                WebViewAuth.CoreWebView2InitializationCompleted += WebViewAuth_CoreWebView2InitializationCompleted;

                // Ignore server certification errors
                string additionalBrowserArguments = string.Empty;
                // Only Allow adds the browser switch. Deny and Warn are handled in
                // CoreWebViewAuth_ServerCertificateErrorDetected.
                if (Program.TrustServerCert == Program.InvalidCertAction.Allow)
                {
                    additionalBrowserArguments += " --ignore-certificate-errors";
                }

                // All browser columns are isolated from another browser environment, with their own browser cache.
                CoreWebView2EnvironmentOptions EnvOptions = new CoreWebView2EnvironmentOptions(additionalBrowserArguments, null, null, false);
                // The user data folder depends on the type taken from AuthObject, so each type
                // keeps its own cookies and cache.
                var GaldaviaClientSamlAuthStoreFolder = Program.GetForticlientSamlAuthStoreFolder(Program.GetObjectType(Program.AuthObject));
                var environment = await CoreWebView2Environment.CreateAsync(null, GaldaviaClientSamlAuthStoreFolder, EnvOptions);
                await WebViewAuth.EnsureCoreWebView2Async(environment);
            }
            catch (Exception ex)
            {
                Log.Write("[Error] Initialize WebView2: {0}", ex.Message);
                // Any exception while creating the environment or the control ends the process
                // with the not-ready code.
                ExitApp(Program.FCT_AUTH_PROVIDER_NOTREADY);
            }
        }
        #endregion 

        /// <summary>
        /// Si se ha completado la inicialización de WebView2, se inician los eventos y se ejecuta la autenticación SAML 2
        /// </summary>
        #region private void WebViewAuth_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        private void WebViewAuth_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // A failed setup reported by the event exits with the unknown-error code.
            if (!e.IsSuccess)
            {
                Log.Write("[Error] CoreWebView2InitializationCompleted failed");
                ExitApp(Program.FCT_AUTH_UNKNOWN);
                return;
            }

            if (Program.DeleteCookies)
            {
                ClearIgnoredCerts();
                WebViewAuth.CoreWebView2.CookieManager.DeleteAllCookies();
            }

            WebViewAuth.CoreWebView2.ContextMenuRequested += CoreWebView2_ContextMenuRequested;
            WebViewAuth.CoreWebView2.DocumentTitleChanged += CoreWebView2_DocumentTitleChanged;
            WebViewAuth.CoreWebView2.ContentLoading += CoreWebViewAuth_ContentLoading;
            WebViewAuth.CoreWebView2.NavigationCompleted += CoreWebViewAuth_NavigationCompleted;
            WebViewAuth.CoreWebView2.ServerCertificateErrorDetected += CoreWebViewAuth_ServerCertificateErrorDetected;

            // Requests are intercepted only for sslvpn, the one flow that reads a posted body. The
            // "*" filter with All routes every request through the handler.
            if (Program.AuthObject == "saml:sslvpn")
            {
                WebViewAuth.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
                // WebView2 only triggers a WebResourceRequested event if the URI matches a filter,
                // and the specified CoreWebView2WebResourceContext applies to the request
                WebViewAuth.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            }

            // Covers failures while building or sending the first request.
            try
            {
                // Iniciar la autenticación SAML 2
                StartSamlAuth();
            }
            catch (Exception ex)
            {
                Log.Write("[Error] StartSamlAuth: {0}", ex.Message);
                ExitApp(Program.FCT_AUTH_UNKNOWN);
            }
        }
        #endregion 

        /// <summary>
        /// Intercepta los mensajes Web request 
        /// </summary>
        #region private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            // Only requests with a body are read. Each match overwrites the stored value, so the
            // last posted SAML response wins.
            if ((e.Request.Content != null) && (e.Request.Content.Length > 0))
            {
                var requestBody = new StreamReader(e.Request.Content).ReadToEnd();
                string resp = ExtractSslVpnAuthResponse(requestBody);
                if (!string.IsNullOrEmpty(resp))
                {
                    SamlSslVpnResponse = resp;
                }
            }
        }
        #endregion 

        /// <summary>
        /// Gestión de eventos 
        /// </summary>
        #region private void CoreWebView2_ContextMenuRequested(object sender, CoreWebView2ContextMenuRequestedEventArgs e)
        private void CoreWebView2_ContextMenuRequested(object sender, CoreWebView2ContextMenuRequestedEventArgs e)
        {
            e.Handled = true;
        }

        private void CoreWebView2_DocumentTitleChanged(object sender, object e)
        {
            UpdateWindowText();
        }
        #endregion 

        /// <summary>
        /// Gestión de eventos 
        /// </summary>
        #region Auth responses
        private string JsonDeserializeHtml(string html)
        {
            // ExecuteScriptAsync returns the HTML as a JSON string. These replacements undo the <,
            // newline, quote and backslash escapes. The enclosing quotes are kept.
            html = html.Replace("\\u003C", "<");
            html = html.Replace("\\n", "\n");
            html = html.Replace("\\\"", "\"");
            html = html.Replace("\\\\", "\\");

            return html;
        }

        private string ExtractSslVpnAuthResponse(string s)
        {
            string resp = string.Empty;
            // Returns the whole body unchanged only when both markers are present; for example
            // "SAMLResponse=a&RelayState=b" comes back as is. Otherwise it returns empty.
            if (s.Contains("SAMLResponse=") && s.Contains("RelayState="))
            {
                resp = s;
            }

            return resp;
        }

        private async Task<string> ExtractIpsecVpnAuthResponse()
        {
            string html_script = "document.documentElement.outerHTML;";
            // Reads the current page's full markup, which arrives JSON-encoded, and decodes it
            // before the helper parses it.
            string html = await WebViewAuth.CoreWebView2.ExecuteScriptAsync(html_script);
            html = JsonDeserializeHtml(html);
            return SamlHelper.GetUsernameAndTokenId(html);
        }

        private async Task<string> ExtractZtnaAuthResponse(string url)
        {
            string response = string.Empty;
            IReadOnlyList<CoreWebView2Cookie> cookieList = await WebViewAuth.CoreWebView2.CookieManager.GetCookiesAsync(url);
            foreach (CoreWebView2Cookie cookie in cookieList)
            {
                // Takes the first cookie whose name contains the marker and has a value, returned
                // as "name=value". It returns empty if there is none.
                if (cookie.Name.Contains("FTNT-EP") && !string.IsNullOrEmpty(cookie.Value))
                {
                    response = cookie.Name + "=" + cookie.Value;
                    break;
                }
            }

            return response;
        }
        #endregion 

        /// <summary>
        /// Inicialización de la caché de certificados 
        /// </summary>
        #region private void InitCertCache()
        private void InitCertCache()
        {
            // Uses an empty type, so the cache file is shared by all auth types, unlike the
            // per-type browser data folder.
            var GaldaviaClientSamlAuthStoreFolder = Program.GetForticlientSamlAuthStoreFolder("");
            CertCachePath = Path.Combine(GaldaviaClientSamlAuthStoreFolder, "PelvoVoCertCache.bin");
            try
            {
                  if (!Directory.Exists(GaldaviaClientSamlAuthStoreFolder))
                      Directory.CreateDirectory(GaldaviaClientSamlAuthStoreFolder);
            }
            catch (Exception exc)
            {
                Log.Write("Error in InitCertCache: {0}", exc.Message);
                // If the folder cannot be created, the path is still set; later cache calls then
                // hit the same problem when they open the file.
                return;
            }
        }
        #endregion 

        /// <summary>
        /// Gestión de la caché de certificados 
        /// </summary>
        #region private bool IgnoredCertsContains(string cert)
        private bool IgnoredCertsContains(string cert)
        {
            // OpenOrCreate makes a missing cache read as empty. Each record is a 2-byte length in
            // machine byte order, followed by that many bytes of protected UTF-16 text.
            using (FileStream stream = new FileStream(CertCachePath, FileMode.OpenOrCreate))
            {
                byte[] headerBuf = new byte[2];
                // Sized to Int16.MaxValue, the largest positive length a header can hold.
                byte[] protectedData = new byte[Int16.MaxValue];
                string data = string.Empty;

                while (stream.Read(headerBuf, 0, headerBuf.Length) > 0)
                {
                    try
                    {
                        int dataBufLength = BitConverter.ToInt16(headerBuf, 0);
                        stream.Read(protectedData, 0, dataBufLength);
                        byte[] record = new byte[dataBufLength];
                        Array.Copy(protectedData, record, dataBufLength);
                        // CurrentUser scope: only the same Windows user can unprotect records. A
                        // record that fails is logged and skipped, and reading goes on with the
                        // next header.
                        data = System.Text.Encoding.Unicode.GetString(System.Security.Cryptography.ProtectedData.Unprotect(record, null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
                        if (data.Equals(cert))
                        {
                            // Stops at the first matching hash.
                            return true;
                        }
                    }
                    catch(Exception exc)
                    {
                        Log.Write("Error in IgnoredCertsContains: {0}", exc.Message);
                    }
                }
            }

            return false;
        }

        private void AddIgnoredCert(string cert)
        {
            // Append puts the new record after the existing ones without checking for duplicates.
            using (FileStream stream = new FileStream(CertCachePath, FileMode.Append))
            {
                try 
                {
                    byte[] protectedData = System.Security.Cryptography.ProtectedData.Protect(System.Text.Encoding.Unicode.GetBytes(cert), null, System.Security.Cryptography.DataProtectionScope.CurrentUser);
                    // The length is cast to Int16 and written as the 2-byte header that
                    // IgnoredCertsContains reads back.
                    byte[] headerBuf = BitConverter.GetBytes((Int16)protectedData.Length);

                    stream.Write(headerBuf, 0, headerBuf.Length);
                    stream.Write(protectedData, 0, protectedData.Length);
                }
                catch(Exception exc) 
                {
                    Log.Write("Error in AddIgnoredCert: {0}", exc.Message);
                }
            }
        }

        private void ClearIgnoredCerts()
        {
            // FileMode.Create truncates the cache to zero length, or creates it empty.
            using (new FileStream(CertCachePath, FileMode.Create))
            {
            }
        }
        #endregion 
        
        /// <summary>
        /// Gestión de eventos 
        /// </summary>
        #region private void CoreWebViewAuth_ContentLoading(object sender, CoreWebView2ContentLoadingEventArgs e)
        private void CoreWebViewAuth_ContentLoading(object sender, CoreWebView2ContentLoadingEventArgs e)
        {
            string url = (sender as CoreWebView2).Source;
            Log.Write("CoreWebViewAuth_ContentLoading Url={0}", url);

            if (!ReportingCertificateError)
            {
                // Process SAML SSL VPN authentication if URL is /remote/saml/login
                if ((Program.AuthObject == "saml:sslvpn") && url.IndexOf(SamlAuthFinishPage) > 0)
                {
                    Log.Write("Url={0} SamlSslVpnResponse length {1}", url, SamlSslVpnResponse.Length);
                    ExitApp(Program.WriteResult(SamlSslVpnResponse));
                }
            }
            
            // While the form is hidden, each load moves the reveal to 2 seconds after the latest
            // load.
            if (!IsMainWindowVisible())
            {
                RestartTimer(ShowWindowTimer, 2000);
            }
        }
        #endregion 

        /// <summary>
        /// Evento 
        /// </summary>
        #region private async void CoreWebViewAuth_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        private async void CoreWebViewAuth_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            CoreWebView2 cw = sender as CoreWebView2;
            string url = cw.Source;
            Log.Write("CoreWebViewAuth_NavigationCompleted Url={0}", url);

            // The user went on past the browser's warning for this certificate: trust it from now on
            if (e.IsSuccess && url == PendingCertUrl)
            {
                // The browser let this navigation through after its warning, so the certificate is
                // cached and is allowed directly next time.
                AddIgnoredCert(PendingCertHash);
                // Cleared so the same hash is not appended again on later navigations to that URI.
                PendingCertUrl = string.Empty;
            }

            if (!ReportingCertificateError)
            {
                // Process SAML IPSEC VPN authentication if URL is /remote/saml/login
                if (Program.AuthObject.StartsWith("saml:ipsecvpn:"))
                {
                    // ipsecvpn reads the username and token from the finish page's HTML once
                    // navigation has completed.
                    if (url.IndexOf(SamlAuthFinishPage) > 0)
                    {
                        SamlIpsecVpnResponse = await ExtractIpsecVpnAuthResponse();
                        Log.Write("Url={0} SamlIpsecVpnResponse length {1}", url, SamlIpsecVpnResponse.Length);
                        ExitApp(Program.WriteResult(SamlIpsecVpnResponse));
                    }
                }

                // Process SAML ZTNA authentication if URL is start page
                else if ((Program.AuthObject == "saml:ztna") && (url == Program.Url))
                {
                    SamlZtnaResponse = await ExtractZtnaAuthResponse(url);
                    if (!string.IsNullOrEmpty(SamlZtnaResponse))
                    {
                        Log.Write("Url={0} SamlZtnaResponse length {1}", url, SamlZtnaResponse.Length);
                        ExitApp(Program.WriteResult(SamlZtnaResponse));
                    }
                }
            }

            if (!IsMainWindowVisible())
            {
                // Shows the form 1 second after a completed navigation if it is still hidden.
                RestartTimer(ShowWindowTimer, 1000);
            }

            // Reset at the end, so the next navigation is processed normally.
            ReportingCertificateError = false;
        }

        /// <summary>
        /// Toma de decisión si se detecta un error de certificado
        /// </summary>
        private void CoreWebViewAuth_ServerCertificateErrorDetected(object sender, CoreWebView2ServerCertificateErrorDetectedEventArgs e)
        {
            Log.Write("Certificate error: status={0}, uri={1}", e.ErrorStatus, e.RequestUri);
            Log.Write("Action for invalid cert: {0}", Program.TrustServerCert);
            // Hex hash string of the server certificate, used as the cache key.
            string ServerCertHash = e.ServerCertificate.ToX509Certificate2().GetCertHashString();

            switch (Program.TrustServerCert)
            {
                case Program.InvalidCertAction.Deny:
                    // The modal box blocks until the user confirms; then navigation is cancelled
                    // and the process exits.
                    MessageBox.Show(string.Format("Certificate error detected: {0}. Navigation cancelled.", e.ErrorStatus), "Certificate Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Action = CoreWebView2ServerCertificateErrorAction.Cancel;
                    ExitApp(Program.FCT_AUTH_INVALID_CERT_DENIED);
                    break;
                case Program.InvalidCertAction.Warn:
                default:
                    if (IgnoredCertsContains(ServerCertHash))
                    {
                        // A cached hash lets the browser continue without a warning.
                        e.Action = CoreWebView2ServerCertificateErrorAction.AlwaysAllow;
                    }
                    else
                    {
                        ReportingCertificateError = true;
                        PendingCertHash = ServerCertHash;
                        PendingCertUrl = e.RequestUri;
                        // Default leaves the decision to the browser's own warning. The values are
                        // stored so that a later successful navigation to the same URI caches the
                        // hash.
                        e.Action = CoreWebView2ServerCertificateErrorAction.Default;
                        // Brings the form up within 1 second so the warning can be seen.
                        RestartTimer(ShowWindowTimer, 1000);
                    }
                    break;
            }
        }
        #endregion 

        /// <summary>
        /// Inicio de la autenticación SAML.
        /// </summary>
        #region private void StartSamlAuth()
        private void StartSamlAuth()
        {
            Log.Write("StartSamlAuth Url={0}", Program.Url);
            CoreWebView2 CW = WebViewAuth.CoreWebView2;
            CoreWebView2WebResourceRequest request;

            if (Program.AuthObject.StartsWith("saml:ipsecvpn:"))
            {
                // Ejemplo: saml:ipsecvpn:usuario@dominio

                string UID = Program.AuthObject.Substring("saml:ipsecvpn:".Length);
                // UrlEncode turns "a b@c" into "a+b%40c", giving the body "UID=a+b%40c".
                string UIDBody = "UID=" + System.Net.WebUtility.UrlEncode(UID);
                var postData = System.Text.Encoding.UTF8.GetBytes(UIDBody);

                request = CW.Environment.CreateWebResourceRequest(
                    Program.Url,
                    "POST",
                    new MemoryStream(postData),
                    "Content-Type: application/x-www-form-urlencoded"
                );
            }
            else
            {
                // The other types send a plain GET with no body and no extra headers.
                request = CW.Environment.CreateWebResourceRequest(
                    Program.Url,
                    "GET",
                    null,
                    ""
                );
            }
            // This navigation starts the load events that the handlers above watch for the end of
            // login.
            CW.NavigateWithWebResourceRequest(request);
        }
        #endregion 

        /// <summary>
        /// Actualiza el texto de la ventana, título, mensaje de timeout 
        /// </summary>
        #region private void UpdateWindowText()
        private void UpdateWindowText()
        {
            // Example: description "VPN", page title "Login", Timeout 30 gives "VPN [Login] (30
            // seconds)".
            var text = Program.Description;

            if (WebViewAuth.CoreWebView2 != null &&
                !string.IsNullOrEmpty(WebViewAuth.CoreWebView2.DocumentTitle))
            {
                text += text.Length > 0 ? " " : "";
                text += "[" + WebViewAuth.CoreWebView2.DocumentTitle + "]";
            }

            // A Timeout of 1 or less gives the singular "second".
            string plural = Program.Timeout > 1 ? "s" : "";

            text += " (" + Convert.ToString(Program.Timeout) + " second" + plural + ")";

            this.Text = text;
        }
        #endregion 

        /// <summary>
        /// Decrementa el temporizador en 1 segundo 
        /// </summary>
        #region private void CountdownTimer_Tick(object sender, EventArgs e)
        private void CountdownTimer_Tick(object sender, EventArgs e)
        {
            Program.Timeout--;
            UpdateWindowText();

            // Exits on the tick that brings the count to 0; a start value of 30 exits after 30
            // ticks.
            if (Program.Timeout == 0)
            {
                Log.Write("Auth Timeout");
                ExitApp(Program.FCT_AUTH_TIMEOUT);
            }
        }
        #endregion 

        /// <summary>
        /// Muestra la ventana en primer plano 
        /// </summary>
        #region private void ShowWindowTimer_Tick(object sender, EventArgs e)
        private void ShowWindowTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first, so the tick fires once per RestartTimer call.
            ShowWindowTimer.Stop();
            ShowMainWindow(true);
            Program.BringWindowToTop(this.Handle);
        }

        // La autenticación ha sido cancelada por el usuario
        private void FormAuth2_FormClosing(object sender, FormClosingEventArgs e)
        {
            Log.Write("Auth Cancelled");
            // Any close, including the window's close button, is reported as a user cancel.
            ExitApp(Program.FCT_AUTH_CANCELLED_BY_USER);
        }
        #endregion 

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        #region protected override void Dispose(bool disposing)
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion 

        /// <summary>
        /// Inicialización del formulario 
        /// </summary>
        #region private void InitializeComponent()
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // FormSamlAuth2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1139, 820);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSamlAuth2";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Saml Auth 2";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormAuth2_FormClosing);
            this.ResumeLayout(false);
        }
        #endregion 
    }
}
