using System;
using System.Windows.Forms;

namespace AVUpdaterUi
{
    /// <summary>
    /// Starts the tool.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The tool's short name, used for the log file and in telemetry.
        /// </summary>
        public const string ToolShortName = "AVUpdater";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
