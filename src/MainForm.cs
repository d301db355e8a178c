using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using AVUpdaterUi.Telemetry;

namespace AVUpdaterUi
{
    /// <summary>
    /// The main form is responsible for kicking off the operations
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainForm"/> class.
        /// </summary>
        public MainForm()
        {
            this.Initialize();
        }

        /// <summary>
        /// Gets or sets the dispatcher.
        /// </summary>
        /// <value>
        /// The dispatcher.
        /// </value>
        private Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is fix applied.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is fix applied; otherwise, <c>false</c>.
        /// </value>
        private bool IsFixApplied { get; set; }

        /// <summary>
        /// Gets or sets the upgrade paths.
        /// </summary>
        /// <value>
        /// The upgrade paths.
        /// </value>
        private string[] UpgradePaths { get; set; }

        /// <summary>
        /// Gets or sets the product root path.
        /// </summary>
        /// <value>
        /// The root path.
        /// </value>
        private string RootPath { get; set; }

        /// <summary>
        /// Gets or sets the error data.
        /// </summary>
        /// <value>
        /// The error data.
        /// </value>
        private string ErrorData { get; set; }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // Captured on the UI thread before anything else, because RegistryHelper messages and
            // the LogMessage call inside Task.Run in Run arrive on other threads and must be
            // marshalled back here.
            this.Dispatcher = Dispatcher.CurrentDispatcher;
            this.InitializeComponent();
            this.InitializeUi();
            RegistryHelper.Message += this.RegistryHelper_Message;
            Logger.Initialize();
            // The 500 ms timer starts Run only after the message loop is running, so the form is
            // visible while work proceeds.
            this.runTimer.Start();
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Form.Closing" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.ComponentModel.CancelEventArgs" /> that contains the event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            RegistryHelper.Message -= this.RegistryHelper_Message;
            if (!IsFixApplied)
            {
                this.SendTelemetry(false, ResourceManager.GetResourceById<string>("FixNotApplied", false));
            }
        }

        /// <summary>
        /// Handles the Message event of the registry helper.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MessageEventArgs"/> instance containing the event data.</param>
        private void RegistryHelper_Message(object sender, MessageEventArgs e)
        {
            // This event can be raised off the UI thread, so the append goes through the
            // Dispatcher.
            this.Dispatcher.Invoke(() => this.rtOutput.AppendText(e.Message + Environment.NewLine));
        }

        /// <summary>
        /// Displays the message.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="data">The data.</param>
        private void DisplayMessage(string id, string data = null)
        {
            // A null or empty id writes a blank line. Data, when present, fills the {0} of the
            // resource text.
            var message = string.Empty;
            if (!string.IsNullOrEmpty(id))
            {
                message = string.IsNullOrEmpty(data) ? ResourceManager.GetResourceById<string>(id, true) : string.Format(ResourceManager.GetResourceById<string>(id, true), data);
            }

            this.Dispatcher.Invoke(() => this.rtOutput.AppendText(message + Environment.NewLine));
        }

        /// <summary>
        /// Initializes the UI.
        /// </summary>
        private void InitializeUi()
        {
            // Arabic and Hebrew UIs are laid out right to left.
            if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName.Equals("ar") ||
                CultureInfo.CurrentCulture.TwoLetterISOLanguageName.Equals("he"))
            {
                this.RightToLeft = RightToLeft.Yes;
                this.rtOutput.RightToLeft = RightToLeft.Yes;
                this.btnClose.RightToLeft = RightToLeft.Yes;
            }

            this.Text = ResourceManager.GetResourceById<string>("FormTitle", true);
            this.btnClose.Text = ResourceManager.GetResourceById<string>("CloseButtonText", true);
        }

        /// <summary>
        /// Handles the Tick event of the runTimer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void runTimer_Tick(object sender, EventArgs e)
        {
            // One-shot: the timer is stopped, unhooked and disposed before Run, so Run executes
            // once.
            this.runTimer.Stop();
            this.runTimer.Tick -= this.runTimer_Tick;
            this.runTimer.Dispose();
            this.Run();
        }

        /// <summary>
        /// Runs this instance.
        /// </summary>
        private async void Run()
        {
            var upgradePath = string.Empty;
            // Set before any step runs, so every ping from Run reports the fix as applied.
            // OnClosing only sends its own ping when Run never started.
            this.IsFixApplied = true;
            try
            {
                upgradePath = this.GetUpgradePath();
            }
            catch (InvalidOperationException ex)
            {
                // The exception message is a resource id, not text. GetUpgradePath sets ErrorData
                // before it throws, and that value fills the {0} in the resource.
                this.SendTelemetry(false, string.Format(ResourceManager.GetResourceById<string>(ex.Message, false), this.ErrorData));
                this.LogMessage("UnexpectedError", string.Format(ResourceManager.GetResourceById<string>(ex.Message, true), this.ErrorData));
                this.AppendSupportLink();

                return;
            }

            Logger.Write("VerifyExe");
            if (!Launcher.Verify(upgradePath))
            {
                this.SendTelemetry(false, string.Format(ResourceManager.GetResourceById<string>("VerificationFailed", false), upgradePath));
                this.LogMessage("VerificationFailed", upgradePath);
                this.AppendSupportLink();

                return;
            }

            Logger.Write("SearchRegistry");
            // A failed key removal is only logged and does not stop the upgrade.
            if (!RegistryHelper.RemoveAvKeys())
            {
                Logger.Write("RegistryErrors");
            }

            this.DisplayMessage(null);

            this.LogMessage("UpgradeConfirmation");

            // Launch runs off the UI thread so the form keeps pumping messages. Any exception
            // becomes false, and LogMessage reaches the box through the Dispatcher.
            var result = await Task.Run(() =>
            {
                try
                {
                    Launcher.Launch(upgradePath);
                    return true;
                }
                catch (Exception ex)
                {
                    this.LogMessage("UnexpectedError", ex.Message);
                    return false;
                }
            });

            var message = string.Empty;
            // Only the message id depends on the result. The support URL depends only on whether
            // the ISP product is installed.
            var isIspInstalled = RegistryHelper.IsIspProductInstalled();
            var supportUrl = string.Empty;
            if (!result)
            {
                message = isIspInstalled ? "UpgradeFailedISP" : "UpgradeFailed";
                supportUrl = isIspInstalled ? ResourceManager.GetResourceById<string>("SupportUrlISP", true) : ResourceManager.GetResourceById<string>("SupportUrl", true);
            }
            else
            {
                message = isIspInstalled ? "SupportMessageISP" : "SupportMessage";
                supportUrl = isIspInstalled ? ResourceManager.GetResourceById<string>("SupportUrlISP", true) : ResourceManager.GetResourceById<string>("SupportUrl", true);
            }

            this.DisplayMessage(null);
            this.LogMessage(message, supportUrl);
            // On success the telemetry lists the executed file and any others found. On failure it
            // sends the formatted failure text.
            this.SendTelemetry(result, result ? this.GenerateSuccessMessage(upgradePath) : string.Format(ResourceManager.GetResourceById<string>(message, false), supportUrl));
        }

        /// <summary>
        /// Generates the success message.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The success message to log/send telemetry.</returns>
        private string GenerateSuccessMessage(string path)
        {
            var message = new StringBuilder(string.Format("Success. Executed \"{0}\".", AppendCreationDate(path)));
            if (this.UpgradePaths.Length > 1)
            {
                // Each found path other than the executed one gets its creation date, and the
                // RootPath prefix plus its separator is cut. For example, after running
                // "…\AV\B\Upgrade.exe" this adds " The following were also found in "…\AV":
                // A\Upgrade.exe (date), ".
                var discartedList = this.UpgradePaths.Aggregate(string.Format(" The following were also found in \"{0}\": ", this.RootPath), (current, item) => !item.Contains(path) ? current + AppendCreationDate(item).Substring(this.RootPath.Length + 1) + ", " : current);
                // Drops the trailing ", " and ends the sentence with a period.
                message.AppendLine(discartedList.Substring(0, discartedList.Length - 2) + ".");
            }

            return message.ToString();
        }

        /// <summary>
        /// Appends the support link.
        /// </summary>
        private void AppendSupportLink()
        {
            // The RichTextBox turns this into a link, which rtOutput_LinkClicked opens.
            this.rtOutput.AppendText(Environment.NewLine + "http://support.example/setup?inid=hho_fixtool_account_win10nu1.7.2.0");
        }

        /// <summary>
        /// Gets the file with its creation date.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The formatted file with its creation date.</returns>
        private static string AppendCreationDate(string path)
        {
            // A missing or empty path is returned unchanged, with no date.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return path;
            }

            return string.Format("{0} ({1})", path, new FileInfo(path).CreationTimeUtc);
        }

        /// <summary>
        /// Gets the upgrade path to execute.
        /// </summary>
        /// <returns>The upgrade path.</returns>
        /// <exception cref="System.InvalidOperationException">The upgrade executable could not be found.</exception>
        private string GetUpgradePath()
        {
            // A 32-bit process on a 64-bit OS gets the "(x86)" folder here. The Replace maps it to
            // the 64-bit one, so "C:\Program Files (x86)\Common Files\AV" becomes "C:\Program
            // Files\Common Files\AV".
            this.RootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "AV");
            if (Environment.Is64BitOperatingSystem)
            {
                this.RootPath = this.RootPath.Replace(" (x86)\\", "\\");
            }

            if (!Directory.Exists(this.RootPath))
            {
                this.ErrorData = this.RootPath;
                throw new InvalidOperationException("UpgradeDirectoryNotFound");
            }

            var upgradePath = string.Empty;
            // The search is recursive, so copies in any subfolder under RootPath count.
            this.UpgradePaths = Directory.GetFiles(this.RootPath, "Upgrade.exe", SearchOption.AllDirectories);
            switch (this.UpgradePaths.Length)
            {
                case 0:
                    this.ErrorData = this.RootPath;
                    throw new InvalidOperationException("UpgradeNotFound");
                case 1:
                    upgradePath = this.UpgradePaths[0];
                    break;
                default:
                    upgradePath = GetTargetPath(this.UpgradePaths);
                    // When several are found, the newest must have "Selsarex" somewhere in its
                    // full path, in any case. Otherwise ErrorData names its folder, so
                    // "…\AV\Foo\Upgrade.exe" gives "Foo (…\AV\Foo)".
                    if (upgradePath.IndexOf("Selsarex", StringComparison.InvariantCultureIgnoreCase) < 0)
                    {
                        var directoryName = new FileInfo(upgradePath).DirectoryName;
                        var index = directoryName.LastIndexOf("\\");
                        var data = directoryName.Substring(index + 1, directoryName.Length - index - 1);
                        this.ErrorData = string.Format("{0} ({1})", data, directoryName);
                        throw new InvalidOperationException("SelsarexUpgradeNotFound");
                    }

                    break;
            }

            return upgradePath;
        }

        /// <summary>
        /// Gets the target path.
        /// </summary>
        /// <param name="upgradePaths">The upgrade paths.</param>
        /// <returns>The path to execute.</returns>
        private static string GetTargetPath(string[] upgradePaths)
        {
            // Keys sort by UTC creation time, so Last is the newest file. A file that shares a
            // creation time with an earlier one takes its place.
            var upgradePathSet = new SortedDictionary<DateTime, string>();
            foreach (var upgradePath in upgradePaths)
            {
                upgradePathSet[new FileInfo(upgradePath).CreationTimeUtc] = upgradePath;
            }

            return upgradePathSet.Last().Value;
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="data">The data.</param>
        private void LogMessage(string id, string data = null)
        {
            // The same id is shown in the output box and written to the log.
            this.DisplayMessage(id, data);
            Logger.Write(id, data);
        }

        /// <summary>
        /// Sends the telemetry.
        /// </summary>
        /// <param name="success">if set to <c>true</c> [success].</param>
        /// <param name="message">The message.</param>
        private void SendTelemetry(bool success, string message = null)
        {
            AVUpdaterUi.Telemetry.Telemetry.Ping(Program.ToolShortName, true, this.IsFixApplied, success, message);
        }

        /// <summary>
        /// Handles the Click event of the btnClose control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Handles the LinkClicked event of the rtOutput control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="LinkClickedEventArgs"/> instance containing the event data.</param>
        private void rtOutput_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            // Opens the clicked link with the system's default handler.
            Process.Start(e.LinkText);
        }
    }
}
