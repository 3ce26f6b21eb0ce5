/*
 * Runs PelvoVo.exe as a child process for the tests: bash execs Mono with the quoted arguments and
 * a result file opened read-write on descriptor 9. It then lets a test wait for the exit code,
 * read back and decrypt what the program wrote to that file, wait for its window, and run shell
 * commands such as xdotool. Test parallelization is turned off because xdotool types into
 * whichever window has the focus, and some tests share the user's certificate store and Program's
 * static state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PelvoVo.Tests
{
    /// <summary>
    /// Starts PelvoVo.exe as the VPN client does: under Mono, through bash, with a zero-filled
    /// result file open on descriptor 9; types into its dialog with xdotool.
    /// </summary>
    sealed class Caller : IDisposable
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        readonly string resultFile = Path.GetTempFileName();
        readonly Process process;

        public Caller(params string[] args)
        {
            // The zero bytes mark where the written answer ends, because Answer reads only up to
            // the first NUL.
            File.WriteAllBytes(resultFile, new byte[65536]);
            // Wraps each argument in single quotes and turns an embedded quote into '\'' so that
            // bash passes it through unchanged, for example it's becomes 'it'\''s'.
            var quoted = string.Join(" ", args.Select(a => "'" + a.Replace("'", "'\\''") + "'"));
            // exec makes Mono replace bash, so the exit code seen here is the program's own, and
            // 9<> opens the file on descriptor 9 for reading and writing without truncating it.
            var psi = new ProcessStartInfo("bash", "-c \"exec mono PelvoVo.exe " + quoted.Replace("\"", "\\\"") + " 9<>'" + resultFile + "'\"")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
            };
            // Makes Mono resolve paths without regard to case or backslashes.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            process = Process.Start(psi);
        }

        /// <summary>
        /// A Linux exit status keeps only the low byte, so a code of 0x1234 is seen as 0x34;
        /// expected codes go through this mask before they are compared.
        /// </summary>
        public static int Status(int fctCode) => fctCode & 0xFF;

        public int Wait(int seconds = 60)
        {
            if (!process.WaitForExit(seconds * 1000))
            {
                process.Kill();
                throw new TimeoutException("PelvoVo.exe did not exit");
            }
            return process.ExitCode;
        }

        public string Answer()
        {
            var text = new string(File.ReadAllText(resultFile).TakeWhile(c => c != '\0').ToArray());
            // The key is the UTF-8 bytes of "9", the same text the tests pass as --receiver.
            return text.Length == 0 ? string.Empty : Program.DecryptString(text, System.Text.Encoding.UTF8.GetBytes("9"));
        }

        /// <summary>Waits until a window whose title holds the text is mapped, then gives it the time to take the focus.</summary>
        public void WaitForWindow(string title = "second")
        {
            // Polls up to 200 times, 100 ms apart (about 20 seconds plus the time xdotool takes),
            // and stops early if the program has already exited.
            for (int i = 0; i < 200 && !process.HasExited; i++)
            {
                if (Shell("xdotool search --onlyvisible --name '" + title + "'").Trim().Length > 0)
                {
                    Thread.Sleep(1500);
                    return;
                }
                Thread.Sleep(100);
            }
            throw new InvalidOperationException("no window '" + title + "'");
        }

        public static string Shell(string command)
        {
            // Only double quotes are escaped, so bash still expands $ and backticks in the
            // command.
            var psi = new ProcessStartInfo("bash", "-c \"" + command.Replace("\"", "\\\"") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var p = Process.Start(psi))
            {
                var output = p.StandardOutput.ReadToEnd();
                // The output is read to the end before waiting, so a child that fills the pipe
                // cannot block both processes.
                p.WaitForExit();
                return output;
            }
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            File.Delete(resultFile);
        }
    }
}
