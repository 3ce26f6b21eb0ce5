/*
 * Starts a Python script from the repository's stubs folder as a child process on a loopback port
 * picked at construction, and gathers each line it writes to standard error into a locked list.
 * Tests read that list through Log to check which requests arrived, and through Issued to learn
 * the values the script printed. Dispose kills the process. The two subclasses differ only in
 * whether the script is given the --https flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace PelvoVo.Tests
{
    /// <summary>Runs the gateway's stand-in (stubs/gateway.py) on a free port and collects its log.</summary>
    public abstract class Gateway : IDisposable
    {
        readonly Process process;
        readonly List<string> log = new List<string>();

        protected Gateway(bool https)
        {
            // Binding port 0 lets the operating system choose a free port. The listener is stopped
            // at once so that the script can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var root = new DirectoryInfo(Caller.Folder);
            // Walks up from Caller.Folder until it reaches a folder that contains
            // stubs/gateway.py, which becomes the script's working directory.
            while (!File.Exists(Path.Combine(root.FullName, "stubs", "gateway.py")))
                root = root.Parent;
            var psi = new ProcessStartInfo("python3", "stubs/gateway.py " + port + (https ? " --https" : ""))
            {
                WorkingDirectory = root.FullName,
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            process = Process.Start(psi);
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (log) log.Add(e.Data); };
            process.BeginErrorReadLine();
            // Polls up to 100 times at 100 ms, about 10 s in all, for a line starting with
            // "listening". If no such line appears, the constructor carries on anyway.
            for (int i = 0; i < 100 && !Log.Any(l => l.StartsWith("listening")); i++)
                Thread.Sleep(100);
            StartUrl = (https ? "https" : "http") + "://127.0.0.1:" + port + "/remote/saml/start";
        }

        public string StartUrl { get; }

        public string[] Log
        {
            // The copy is made under the lock, so callers can enumerate it while the handler is
            // still adding lines.
            get { lock (log) return log.ToArray(); }
        }

        /// <summary>The last value that the gateway logged as issued under this name.</summary>
        public string Issued(string name)
        {
            // For name "tokenid" and a line "issued tokenid=t1", the result is "t1". When several
            // lines match, the last one wins; when none match, the result is null.
            var match = Log.Select(l => Regex.Match(l, @"\b" + name + @"=(\S+)")).LastOrDefault(m => m.Success);
            return match?.Groups[1].Value;
        }

        public void Dispose()
        {
            process.Kill();
        }
    }

    public class HttpGateway : Gateway
    {
        public HttpGateway() : base(false) { }
    }

    public class HttpsGateway : Gateway
    {
        public HttpsGateway() : base(true) { }
    }
}
