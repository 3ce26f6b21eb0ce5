/*
 * Parses command-line switches into static fields, then runs one authentication form: SAML
 * (through a browser form or, when a WebView2 environment can be created, a WebView2 form), basic,
 * or two-factor. Missing or bad parameters end the process with one of the FCT_AUTH_ codes as the
 * exit code, and no form is shown. WriteResult encrypts a result string with a key taken from
 * Receiver and copies it into the file mapping whose handle Receiver names. The folder helpers
 * give WebView2 a data folder per object type, and the certificate helpers find and show entries
 * from the personal store.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace PelvoVo
{
    static class Program
    {
        /// <summary>
        /// Several names share a value: Deny and Min are 0, Warn and Default are 1, Allow and Max
        /// are 2. Main's range check against Min and Max therefore accepts exactly 0 to 2, and a
        /// parsed 1 equals both Warn and Default.
        /// </summary>
        public enum InvalidCertAction { Default = 1, Min = 0, Max = 2, Deny = 0, Warn = 1, Allow = 2 };

        public static int FCT_AUTH_SUCCEED = 0;
        /// <summary>
        /// Base of the failure codes. Each code below adds an offset from 1 to 8, and unchecked
        /// lets the high-bit constant become a negative int. Main passes these codes to
        /// Environment.Exit.
        /// </summary>
        public static int FCT_AUTH_UNKNOWN = unchecked((int)0xA6FF0000);
        public static int FCT_AUTH_PROVIDER_NOTREADY = FCT_AUTH_UNKNOWN + 1;
        public static int FCT_AUTH_INVALIDPARAMETER = FCT_AUTH_UNKNOWN + 2;
        public static int FCT_AUTH_TIMEOUT = FCT_AUTH_UNKNOWN + 3;
        public static int FCT_AUTH_CHANNEL_NOTREADY = FCT_AUTH_UNKNOWN + 4;
        public static int FCT_AUTH_REPEATAUTH = FCT_AUTH_UNKNOWN + 5;
        public static int FCT_AUTH_CANCELLED_BY_USER = FCT_AUTH_UNKNOWN + 6;
        public static int FCT_AUTH_CANCELLED_BY_CALLER = FCT_AUTH_UNKNOWN + 7;
        public static int FCT_AUTH_INVALID_CERT_DENIED = FCT_AUTH_UNKNOWN + 8;

        /// <summary>
        /// Chooses the flow in Main: a 'saml:' prefix, exactly 'basic', or exactly '2fa'. For SAML,
        /// GetObjectType also reads the rest of the prefix to name the WebView2 data subfolder.
        /// </summary>
        public static string AuthObject = string.Empty;
        public static string AuthObjectName = string.Empty;
        public static string AuthProviderName = string.Empty;
        public static string Url = string.Empty;
        public static string Username = string.Empty;
        public static string CertificateThumbprint = string.Empty;
        public static string TokenString = string.Empty;
        public static string Title = string.Empty;
        public static string Description = string.Empty;
        /// <summary>
        /// Default 60, replaced by --timeout. Non-numeric text makes Int32.Parse throw, and Main
        /// then exits with FCT_AUTH_INVALIDPARAMETER.
        /// </summary>
        public static int Timeout = 60;
        public static InvalidCertAction TrustServerCert = InvalidCertAction.Warn;
        public static bool DeleteCookies = false;
        public static bool RequireUsername = false;
        public static bool RequireCertificate = false;
        /// <summary>
        /// Decimal text of a file-mapping handle. WriteResult parses it with uint.Parse to map the
        /// view and also uses its UTF-8 bytes as the encryption key, so whoever decrypts the
        /// mapping needs the same string.
        /// </summary>
        public static string Receiver = string.Empty;

        /// <summary>
        /// Written only by CheckWebView2Availability; Main reads it only after that task has
        /// completed.
        /// </summary>
        private static bool WebView2Availability = false;

        /// <summary>
        /// In any session other than 0, the result is a fixed subfolder under the user's local
        /// application data folder. Neither branch creates the directory.
        /// </summary>
        public static string GetForticlientStoreFolder()
        {
            // if our process is running on session0, we use the exe folder instead.
            string userProfileStoreFolder = string.Empty;
            if (Process.GetCurrentProcess().SessionId == 0)
            {
                userProfileStoreFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            else
            {
                userProfileStoreFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                userProfileStoreFolder = Path.Combine(userProfileStoreFolder, "Forticlient");
            }
            return userProfileStoreFolder;
        }

        /// <summary>
        /// Checks the prefixes in order, and an unmatched object such as 'saml:other' yields an
        /// empty string. 'saml:sslvpn' and 'saml:ztna' have no trailing colon, so 'saml:sslvpnX'
        /// also maps to sslvpn. A null argument throws.
        /// </summary>
        public static string GetObjectType(string authObject)
        {
            var objectType = string.Empty;
            if (authObject.StartsWith("saml:ipsecvpn:"))
            {
                objectType = "ipsecvpn";
            }
            else if (authObject.StartsWith("saml:sslvpn"))
            {
                objectType = "sslvpn";
            }
            else if (authObject.StartsWith("saml:ztna"))
            {
                objectType = "ztna";
            }
            return objectType;
        }

        /// <summary>
        /// Example: object 'saml:ztna:1' in session 1 gives &lt;LocalAppData&gt;\&lt;fixed
        /// subfolder&gt;\SamlAuth\ztna. If GetObjectType returns empty, Path.Combine skips the
        /// empty segment and the result is the SamlAuth folder itself.
        /// </summary>
        public static string GetForticlientSamlAuthStoreFolder(string postfix)
        {
            var userProfileStoreFolder = Program.GetForticlientStoreFolder();
            return Path.Combine(userProfileStoreFolder, "SamlAuth", postfix);
        }

        /// <summary>
        /// WebView2Availability is set once the environment creation finishes; Main waits for the
        /// returned task.
        /// </summary>
        private static async System.Threading.Tasks.Task CheckWebView2Availability()
        {
            // Creating the environment is the probe itself. Any exception from the folder lookup
            // or CreateAsync is caught and recorded as false, so the returned task never faults.
            try
            {
                var webview2UserDataFolder = Program.GetForticlientSamlAuthStoreFolder(Program.GetObjectType(AuthObject));
                Log.Write("samlAuthStoreFolder->{0}", webview2UserDataFolder);

                // No extra browser arguments, language or target version, and single sign-on with
                // the OS primary account is off. The environment that CreateAsync returns is
                // discarded; only its success matters.
                var options = new Microsoft.Web.WebView2.Core.CoreWebView2EnvironmentOptions(null, null, null, false);
                await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, webview2UserDataFolder, options);

                Log.Write("WebView2 is available.");
                WebView2Availability = true;
            }
            catch (Exception e)
            {
                // The failure text goes to the console, not to Log.
                Console.WriteLine("WebView2 is not available: " + e.Message);
                WebView2Availability = false;
            }
        }

        /// <summary>
        /// Returns the text after the first 'CN=' up to the next comma; for the sample this gives
        /// '7BED00079'. A name with no 'CN=' gives an empty string, and a CN with no comma after it
        /// runs to the end of the string.
        /// </summary>
        public static string ExtractCertificateCN(string s)
        {
            // sample:
            // 'CN=7BED00079, OU=GaldaviaGate (FG)'
            System.Text.RegularExpressions.Match RegexMatch = System.Text.RegularExpressions.Regex.Match(s, @"CN=([^,]+)");
            if (!RegexMatch.Success)
                return string.Empty;

            return RegexMatch.Groups[1].Value;
        }

        /// <summary>
        /// Copies every certificate of the personal ('My') store at the given location into a list,
        /// then closes the store. Callers can enumerate the list with the store already closed.
        /// </summary>
        public static System.Collections.Generic.List<System.Security.Cryptography.X509Certificates.X509Certificate2> GetCertificates(System.Security.Cryptography.X509Certificates.StoreLocation location)
        {
            var systemMyStore = new System.Collections.Generic.List<System.Security.Cryptography.X509Certificates.X509Certificate2>();
            System.Security.Cryptography.X509Certificates.X509Store x509Store = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreName.My, location);
            x509Store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
            foreach (System.Security.Cryptography.X509Certificates.X509Certificate2 x509Certificate2 in x509Store.Certificates)
            {
                systemMyStore.Add(x509Certificate2);
            }
            x509Store.Close();
            return systemMyStore;
        }

        /// <summary>
        /// Shows the first certificate whose subject CN equals issuedTo and whose issuer CN equals
        /// issuedBy, both compared case-sensitively. If nothing matches, no dialog appears and the
        /// caller is not told.
        /// </summary>
        public static void ShowCertificateDetail(IntPtr hWnd, System.Security.Cryptography.X509Certificates.StoreLocation location, string issuedTo, string issuedBy)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert = null;
            foreach (System.Security.Cryptography.X509Certificates.X509Certificate2 Item in GetCertificates(location))
            {
                var cn_issuedTo = ExtractCertificateCN(Item.Subject);
                var cn_issuedBy = ExtractCertificateCN(Item.Issuer);
                if ((issuedTo == cn_issuedTo) &&
                    (issuedBy == cn_issuedBy))
                {
                    cert = Item;
                    break;
                }
            }

            if (cert != null)
            {
                // Context type for CryptUIDlgViewContext, which reads cert.Handle as a certificate
                // context. hWnd is passed as the dialog's parent window.
                uint X509CERT_CONTEXT = 1;
                Win.Api.CryptUIDlgViewContext(X509CERT_CONTEXT, cert.Handle, hWnd, "Certificate Details", 0, IntPtr.Zero);
            }
        }

        /// <summary>
        /// The 16-byte digest serves in EncryptData and DecryptData as the AES key, so a key of any
        /// length becomes an AES-128 key. Its length also sets the IV size.
        /// </summary>
        public static byte[] GetMd5Hash(byte[] inputBytes)
        {
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                return md5.ComputeHash(inputBytes);
            }
        }

        /// <summary>
        /// Output is a fresh random 16-byte IV followed by the ciphertext from the Aes defaults
        /// (CBC with PKCS7 padding). For example, 20 input bytes give 16 + 32 = 48 output bytes.
        /// Because each call draws a new IV, equal inputs encrypt differently.
        /// </summary>
        public static byte[] EncryptData(byte[] input, byte[] key)
        {
            using (RNGCryptoServiceProvider randGen = new RNGCryptoServiceProvider())
            {
                byte[] hash = GetMd5Hash(key);
                byte[] iv = new byte[hash.Length];
                randGen.GetBytes(iv);

                using (Aes aesAlg = Aes.Create())
                {
                    using (ICryptoTransform encryptor = aesAlg.CreateEncryptor(hash, iv))
                    {
                        byte[] encrypted = encryptor.TransformFinalBlock(input, 0, input.Length);
                        return iv.Concat(encrypted).ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Reverses EncryptData: the first 16 bytes are the IV and the rest is ciphertext,
        /// decrypted with the same MD5-derived key. Input shorter than 16 bytes gives a negative
        /// array length and throws. A wrong key or altered bytes usually fail at padding removal
        /// with a CryptographicException.
        /// </summary>
        public static byte[] DecryptData(byte[] input, byte[] key)
        {
            // Get hash from key
            byte[] hash = GetMd5Hash(key);

            // Split into iv and encrypted bytes
            byte[] iv = new byte[hash.Length];
            byte[] encrypted = new byte[input.Length - hash.Length];
            Array.Copy(input, 0, iv, 0, iv.Length);
            Array.Copy(input, iv.Length, encrypted, 0, encrypted.Length);

            using (Aes aesAlg = Aes.Create())
            {
                using (ICryptoTransform decryptor = aesAlg.CreateDecryptor(hash, iv))
                {
                    return decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length);
                }
            }
        }

        /// <summary>
        /// Encodes as UTF-8, encrypts, then encodes as Base64. DecryptString undoes these steps in
        /// reverse order, and Convert.FromBase64String throws FormatException on text that is not
        /// Base64.
        /// </summary>
        public static string EncryptString(string input, byte[] key)
        {
            var buffer = System.Text.Encoding.UTF8.GetBytes(input);
            var encrypted = Program.EncryptData(buffer, key);
            return Convert.ToBase64String(encrypted);
        }

        public static string DecryptString(string input, byte[] key)
        {
            var bytes = Convert.FromBase64String(input);
            var decrypted = Program.DecryptData(bytes, key);
            return System.Text.Encoding.UTF8.GetString(decrypted);
        }

        /// <summary>
        /// Joins the foreground thread's input to this thread, then brings hWnd forward and sends
        /// it messages 6 and 7 directly. Finally it detaches again; the attach and detach calls
        /// must stay paired. Nothing happens when hWnd is already the foreground window.
        /// </summary>
        public static void BringWindowToTop(IntPtr hWnd)
        {
            IntPtr foregroundHwnd = Win.Api.GetForegroundWindow();
            if (foregroundHwnd != hWnd)
            {
                uint lpdwProcessId = 0;
                uint foregroundThreadId = Win.Api.GetWindowThreadProcessId(foregroundHwnd, out lpdwProcessId);
                uint curThreadId = Win.Api.GetCurrentThreadId();

                Win.Api.AttachThreadInput(foregroundThreadId, curThreadId, true);
                Win.Api.SetForegroundWindow(hWnd);
                Win.Api.BringWindowToTop(hWnd);
                Win.Api.SendMessage(hWnd, 6u, IntPtr.Zero, IntPtr.Zero);
                Win.Api.SendMessage(hWnd, 7u, IntPtr.Zero, IntPtr.Zero);
                Win.Api.AttachThreadInput(foregroundThreadId, curThreadId, false);
            }
        }

        /// <summary>
        /// Returns FCT_AUTH_SUCCEED only after the view is mapped and written. A failed map returns
        /// FCT_AUTH_CHANNEL_NOTREADY. Any exception, such as a Receiver that is not a decimal uint,
        /// is logged and returns FCT_AUTH_UNKNOWN.
        /// </summary>
        public static int WriteResult(string s)
        {
            int rc = FCT_AUTH_UNKNOWN;

            try
            {
                // The handle comes from Receiver's decimal text. The view starts at offset 0, and
                // a length of zero maps through to the end of the mapping.
                IntPtr hSharedMemFile = Win.Api.MapViewOfFile(new IntPtr(uint.Parse(Receiver)), Win.Api.FILE_MAP_WRITE, 0/*sh*/, 0/*sl*/, IntPtr.Zero);
                if (hSharedMemFile == IntPtr.Zero)
                {
                    rc = FCT_AUTH_CHANNEL_NOTREADY;
                    Log.Write("saml auth, Program.FCT_AUTH_CHANNEL_NOTREADY");
                }
                else
                {
                    // The key is the Receiver text itself. The bytes copied are the Base64 text,
                    // with no length field or terminator after them.
                    byte[] key = System.Text.Encoding.UTF8.GetBytes(Receiver);
                    s = Program.EncryptString(s, key);
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
                    Marshal.Copy(bytes, 0, hSharedMemFile, bytes.Length);
                    Win.Api.UnmapViewOfFile(hSharedMemFile);
                    rc = FCT_AUTH_SUCCEED;
                }
            }
            catch (Exception e)
            {
                Log.Write("WriteResult failed: {0}", e.Message);
            }
            return rc;
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Used only for the startup log line; GetForticlientStoreFolder reads the session
            // through Process.SessionId instead.
            uint SessionID = 0;

            Process currentProc = Process.GetCurrentProcess();
            Win.Api.ProcessIdToSessionId((uint)currentProc.Id, out SessionID);

            // Logs seconds since system start, then the session and process ids.
            Log.Write("[{0}s] [{1}:{2}] Auth start", Win.Api.GetTickCount64() / 1000, SessionID, currentProc.Id);

            // The assignment replaces the protocol set, so ServicePointManager-based requests in
            // this process use TLS 1.2 only.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                // Each argument is matched by prefix in this order, and unknown arguments are
                // ignored. A repeated switch keeps its last value. The value is everything after
                // the first '=', so '--url=a=b' gives 'a=b'. '--object-name=' cannot match
                // '--object=' because the character after 'object' differs.
                for (int i = 0; i < args.Length; i++)
                {
                    string arg = args[i];
                    // The receiver value is masked because it is also the encryption key in
                    // WriteResult.
                    Log.Write("{0}", arg.StartsWith("--receiver=") ? "--receiver=***" : arg);
                    if (arg.StartsWith("--object="))
                    {
                        AuthObject = arg.Substring("--object=".Length);
                    }
                    else if (arg.StartsWith("--description="))
                    {
                        Description = arg.Substring("--description=".Length);
                    }
                    else if (arg.StartsWith("--object-name="))
                    {
                        AuthObjectName = arg.Substring("--object-name=".Length);
                    }
                    else if (arg.StartsWith("--provider-name="))
                    {
                        AuthProviderName = arg.Substring("--provider-name=".Length);
                    }
                    else if (arg.StartsWith("--timeout="))
                    {
                        Timeout = Int32.Parse(arg.Substring("--timeout=".Length));
                    }
                    else if (arg.StartsWith("--receiver="))
                    {
                        Receiver = arg.Substring("--receiver=".Length);
                    }
                    else if (arg.StartsWith("--url="))
                    {
                        Url = arg.Substring("--url=".Length);
                    }
                    else if (arg.StartsWith("--ignore-certificate="))
                    {
                        // Values outside 0 to 2 are logged and ignored, leaving Warn. Non-numeric
                        // text throws into the catch below.
                        int i_option = Int32.Parse(arg.Substring("--ignore-certificate=".Length));
                        if ((i_option >= (int)InvalidCertAction.Min) && (i_option <= (int)InvalidCertAction.Max))
                        {
                            TrustServerCert = (InvalidCertAction)i_option;
                        }
                        else
                        {
                            Log.Write("--ignore-certificate value invalid{0}.", i_option);
                        }
                    }
                    else if (arg.Equals("--delete-cookies"))
                    {
                        DeleteCookies = true;
                    }
                    else if (arg.StartsWith("--require-username="))
                    {
                        // The flag depends only on the switch being present, so an empty value
                        // after '=' still sets it.
                        RequireUsername = true;
                        Username = arg.Substring("--require-username=".Length);
                    }
                    else if (arg.StartsWith("--require-certificate="))
                    {
                        RequireCertificate = true;
                        CertificateThumbprint = arg.Substring("--require-certificate=".Length);
                    }
                }
            }
            catch (Exception e)
            {
                // Any parse exception ends the process before a form is created.
                Log.Write("Program.FCT_AUTH_INVALIDPARAMETER e.Message=" + e.Message);
                Environment.Exit(FCT_AUTH_INVALIDPARAMETER);
            }

            // Every 'saml:' object needs Url and Receiver. 'basic' and '2fa' must match exactly
            // under a case-sensitive culture comparison and need Receiver. Anything else exits
            // with FCT_AUTH_INVALIDPARAMETER.
            if (AuthObject.StartsWith("saml:"))
            {
                if (Url.Length == 0)
                {
                    Log.Write("Program.FCT_AUTH_INVALIDPARAMETER -> Url");
                    Environment.Exit(FCT_AUTH_INVALIDPARAMETER);
                }

                if (Receiver.Length == 0)
                {
                    Log.Write("Program.FCT_AUTH_INVALIDPARAMETER -> Receiver");
                    Environment.Exit(FCT_AUTH_INVALIDPARAMETER);
                }

                // Only the provider name 'WebBrowser' skips the WebView2 probe. Any other name,
                // including an empty one, goes through the probe.
                if (AuthProviderName == "WebBrowser")
                {
                    Application.Run(new FormSamlAuth());
                }
                else
                {
                    // Keep processing this thread's messages while WebView2 creates its environment.
                    var check = CheckWebView2Availability();
                    // Checks every 10 ms until the task finishes. There is no time limit, so an
                    // environment creation that never completes keeps this loop running.
                    while (!check.IsCompleted)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(10);
                    }
                    if (WebView2Availability)
                    {
                        // DPI awareness is set only on the WebView2 path, just before its form is
                        // created.
                        Win.Api.SetProcessDPIAware();
                        Application.Run(new FormSamlAuth2());
                    }
                    else
                    {
                        Log.Write("Program.FCT_AUTH_PROVIDER_NOTREADY");
                        Environment.Exit(FCT_AUTH_PROVIDER_NOTREADY);
                    }
                }
            }
            else if (String.Compare(AuthObject, "basic") == 0)
            {
                if (Receiver.Length == 0)
                {
                    Log.Write("Program.FCT_AUTH_INVALIDPARAMETER -> Receiver");
                    Environment.Exit(FCT_AUTH_INVALIDPARAMETER);
                }

                // Basic auth needs at least one of --require-username or --require-certificate.
                if (!RequireUsername && !RequireCertificate)
                {
                    Log.Write("Program.FCT_AUTH_INVALIDPARAMETER -> Required Object Missing");
                    Environment.Exit(FCT_AUTH_INVALIDPARAMETER);
                }

                Application.Run(new FormBasicAuth());
            }
            else if (String.Compare(AuthObject, "2fa") == 0)
            {
                if (Receiver.Length == 0)
                {
                    Log.Write("Program.FCT_AUTH_INVALIDPARAMETER -> Receiver");
                    Environment.Exit(FCT_AUTH_INVALIDPARAMETER);
                }

                Application.Run(new Form2FactorAuth());
            }
            else
            {
                Log.Write("Program.FCT_AUTH_INVALIDPARAMETER");
                Environment.Exit(FCT_AUTH_INVALIDPARAMETER);
            }
        }
    }
}
