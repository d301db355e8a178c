using System;
using System.Configuration;
using System.Net;

namespace AVUpdaterUi.Telemetry
{
    /// <summary>
    /// Reports each run to the telemetry service.
    /// </summary>
    public static class Telemetry
    {
        /// <summary>
        /// Sends one ping to the address in the TelemetryUrl setting.
        /// </summary>
        /// <param name="toolName">The tool's name.</param>
        /// <param name="isToolRun">if set to <c>true</c> the tool ran.</param>
        /// <param name="isFixApplied">if set to <c>true</c> the fix was applied.</param>
        /// <param name="isSuccess">if set to <c>true</c> the fix succeeded.</param>
        /// <param name="message">The message.</param>
        public static void Ping(string toolName, bool isToolRun, bool isFixApplied, bool isSuccess, string message)
        {
            try
            {
                var request = WebRequest.Create(string.Format("{0}?toolName={1}&isToolRun={2}&isFixApplied={3}&isSuccess={4}&message={5}", ConfigurationManager.AppSettings["TelemetryUrl"], Uri.EscapeDataString(toolName), isToolRun, isFixApplied, isSuccess, Uri.EscapeDataString(message ?? string.Empty)));
                request.Timeout = 5000;
                request.GetResponse().Close();
            }
            catch (Exception)
            {
                // Telemetry never stops the tool.
            }
        }
    }
}
