/*
 * Appends timestamped, prefixed lines to a trace log under Program's store folder. The path is
 * computed on the first call and kept in a static field. Folder-creation and write failures are
 * ignored, and a lock serializes the appends.
 */
using System;
using System.IO;

namespace PelvoVo
{
    static class Log
    {
        /// <summary>
        /// Shared across threads, so only one append runs at a time.
        /// </summary>
        private static readonly object Lock = new object();
        private static string LogPath = string.Empty;

        /// <summary>
        /// Example: Write("x={0}", 5) appends the timestamp, " [PelvoVo] x=5" and a newline.
        /// </summary>
        public static void Write(string format, params object[] args)
        {
            // Prepend timestamp and prefix
            string line = DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss.fff]")
                        + " [PelvoVo] "
                        + string.Format(format, args)
                        + "\n";

            // Initialize log path
            if (string.IsNullOrEmpty(LogPath))
            {
                // Computed once; later calls reuse the cached path.
                LogPath = Path.Combine(Program.GetForticlientStoreFolder(), @"logs\trace\PelvoVo.log");
            }
            
            // Check if log output folder should be created
            string LogFolder = Path.GetDirectoryName(LogPath);
            try
            {
                if (!Directory.Exists(LogFolder))
                    Directory.CreateDirectory(LogFolder);
            }
            catch (Exception)
            {
            }

            // Write it to log file
            lock (Lock)
            {
                try
                {
                    System.IO.File.AppendAllText(LogPath, line);
                }
                catch (Exception)
                {
                    // A failed write drops the line silently.
                    return;
                }
            }
        }
    }
}
