/*
 * Action entries and unhandled exceptions both go through Write, which appends one line per call
 * and sets up the log path on first use if SetupExceptionLog has not been called.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace WelsaVik
{
    /// <summary>
    /// The program's action and exception log: one file under the data folder's "Exception Log"
    /// folder, each line stamped with the time and the user's name.
    /// </summary>
    public static class ExceptionHandler
    {
        private static readonly object fileLock = new object();
        private static string user = "-";
        private static string logPath;

        public static void SetUser(string name)
        {
            // Null or empty names fall back to "-", so each line keeps a non-empty user field.
            user = string.IsNullOrEmpty(name) ? "-" : name;
        }

        public static void SetupExceptionLog()
        {
            string folder = Path.Combine(Directory.GetParent(Application.LocalUserAppDataPath).ToString(), "Exception Log");
            Directory.CreateDirectory(folder);
            logPath = Path.Combine(folder, "ExceptionLog.txt");
        }

        public static void LogAction(string action)
        {
            Write("Action: " + action);
        }

        public static void HandleUnhandledExceptions(object sender, UnhandledExceptionEventArgs args)
        {
            // Concatenation writes the object's ToString(), which for an Exception includes its
            // type, message and stack trace.
            Write("Exception: " + args.ExceptionObject);
        }

        private static void Write(string text)
        {
            if (logPath == null)
                SetupExceptionLog();
            // The lock keeps appends from different threads of this process from running at the
            // same time.
            lock (fileLock)
                File.AppendAllText(logPath, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}{3}", DateTime.Now, user, text, Environment.NewLine));
        }
    }
}
