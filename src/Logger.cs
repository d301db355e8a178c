using System;
using System.IO;

namespace AVUpdaterUi
{
    /// <summary>
    /// Writes the log file in the temp folder.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Guards the file: Run writes from the UI thread and from its Task.
        /// </summary>
        private static readonly object Sync = new object();

        /// <summary>
        /// The log file's path.
        /// </summary>
        private static readonly string LogPath = Path.Combine(Path.GetTempPath(), Program.ToolShortName + ".log");

        /// <summary>
        /// Starts the log file anew.
        /// </summary>
        public static void Initialize()
        {
            lock (Sync)
            {
                File.WriteAllText(LogPath, string.Empty);
            }
        }

        /// <summary>
        /// Appends the neutral text of a resource, its {0} filled with data when given.
        /// </summary>
        /// <param name="id">The resource id.</param>
        /// <param name="data">The data.</param>
        public static void Write(string id, string data = null)
        {
            var text = ResourceManager.GetResourceById<string>(id, false);
            text = string.IsNullOrEmpty(data) ? text : string.Format(text, data);
            lock (Sync)
            {
                File.AppendAllText(LogPath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}{2}", DateTime.Now, text, Environment.NewLine));
            }
        }
    }
}
