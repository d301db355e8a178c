using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace AVUpdaterUi.Tests
{
    /// <summary>
    /// Runs MainForm in a folder holding AV/, against a registry in a temp folder.
    /// Upgrade.exe writes "upgrade.ran" and exits with UPGRADE_EXIT_CODE; it was made with
    /// mcs from that one line and signed by osslsigncode with a throw-away certificate.
    /// </summary>
    public sealed class MainFormTests : IDisposable
    {
        /// <summary>
        /// The support link that the finding and verification errors end with.
        /// </summary>
        private const string SupportLink = "http://support.example/setup?inid=hho_fixtool_account_win10nu1.7.2.0";

        /// <summary>
        /// A control on the one UI thread: Mono's Windows Forms marshals every window through
        /// the first one.
        /// </summary>
        private static readonly Control Ui = StartUi();

        /// <summary>
        /// The working folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// Stands in for the telemetry service at the App.config address.
        /// </summary>
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// The signed Upgrade.exe beside the tests.
        /// </summary>
        private readonly string signed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Upgrade.exe");

        /// <summary>
        /// The output box's text when the window was closed.
        /// </summary>
        private string output;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainFormTests"/> class.
        /// </summary>
        public MainFormTests()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "AVUpdaterUi.Tests.registry"));
            Directory.CreateDirectory(this.folder);
            Environment.CurrentDirectory = this.folder;
            this.listener.Prefixes.Add("http://localhost:8765/");
            this.listener.Start();
        }

        /// <summary>
        /// Removes what the test made.
        /// </summary>
        public void Dispose()
        {
            this.listener.Close();
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            Environment.SetEnvironmentVariable("UPGRADE_EXIT_CODE", null);
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(this.folder, true);
        }

        /// <summary>
        /// The whole fix, with an ISP product installed.
        /// </summary>
        [Fact]
        public void RunsTheNewestSelsarexUpgradeAndRemovesTheAvKeys()
        {
            this.AddUpgrade("Old", this.signed, 2);
            this.AddUpgrade("Selsarex", this.signed, 1);
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\AV\Sub").Close();
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Product"))
            {
                key.SetValue("DisplayName", "AV ISP Edition");
            }

            var ping = this.Run();

            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\AV"));
            Assert.StartsWith(@"Removing HKEY_LOCAL_MACHINE\SOFTWARE\AV", this.output);
            Assert.EndsWith(string.Format(Text("SupportMessageISP"), Text("SupportUrlISP")), this.output.TrimEnd());
            Assert.True(File.Exists("upgrade.ran"));
            var log = File.ReadAllText(Path.Combine(Path.GetTempPath(), "AVUpdater.log"));
            Assert.Contains(Text("VerifyExe"), log);
            Assert.Contains(Text("SearchRegistry"), log);
            Assert.Contains(Text("UpgradeConfirmation"), log);
            Assert.Equal("True", ping["isSuccess"]);
            Assert.Contains("Selsarex", ping["message"]);
            Assert.Contains("also found in \"AV\": Old", ping["message"]);
        }

        /// <summary>
        /// Each finding error shows its text and the support link.
        /// </summary>
        [Theory]
        [InlineData("UpgradeDirectoryNotFound", null)]
        [InlineData("UpgradeNotFound", "")]
        [InlineData("SelsarexUpgradeNotFound", "Selsarex Other")]
        public void ReportsAnUpgradeThatCannotBeFound(string id, string folders)
        {
            var names = folders?.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) ?? new string[0];
            for (var i = 0; i < names.Length; i++)
            {
                this.AddUpgrade(names[i], this.signed, names.Length - i);
            }

            Directory.CreateDirectory(folders == null ? "NotAV" : "AV");
            var ping = this.Run();

            var text = Text(id).Split('{')[0];
            Assert.Contains(text, this.output);
            Assert.EndsWith(SupportLink, this.output);
            Assert.Equal("False", ping["isSuccess"]);
            Assert.StartsWith(text, ping["message"]);
        }

        /// <summary>
        /// Two upgrades made in the same instant do not stop the run.
        /// </summary>
        [Fact]
        public void TakesEitherUpgradeOfATie()
        {
            this.AddUpgrade("Selsarex", this.signed);
            this.AddUpgrade("Selsarex2", this.signed);

            Assert.Equal("True", this.Run()["isSuccess"]);
            Assert.True(File.Exists("upgrade.ran"));
        }

        /// <summary>
        /// An unsigned upgrade is reported and not run.
        /// </summary>
        [Fact]
        public void DoesNotLaunchAnUnsignedUpgrade()
        {
            this.AddUpgrade("Selsarex", typeof(MainFormTests).Assembly.Location);

            var ping = this.Run();

            Assert.Contains(string.Format(Text("VerificationFailed"), "AV/Selsarex/Upgrade.exe"), this.output);
            Assert.EndsWith(SupportLink, this.output);
            Assert.Equal("False", ping["isSuccess"]);
            Assert.False(File.Exists("upgrade.ran"));
        }

        /// <summary>
        /// An upgrade that exits with a code other than 0 is reported as failed.
        /// </summary>
        [Fact]
        public void ReportsAnUpgradeThatFails()
        {
            this.AddUpgrade("Selsarex", this.signed);
            Environment.SetEnvironmentVariable("UPGRADE_EXIT_CODE", "3");

            var ping = this.Run();

            Assert.Contains(string.Format(Text("UnexpectedError"), string.Format(Text("UpgradeExitCode"), 3)), this.output);
            Assert.EndsWith(string.Format(Text("UpgradeFailed"), Text("SupportUrl")), this.output.TrimEnd());
            Assert.Equal("False", ping["isSuccess"]);
        }

        /// <summary>
        /// The window starts right to left in Hebrew, and closing it before the run pings FixNotApplied.
        /// </summary>
        [Fact]
        public void StartsRightToLeftAndReportsAnEarlyClose()
        {
            var ping = this.Run("he-IL");

            Assert.Equal(string.Join("|", RightToLeft.Yes, Text("FormTitle"), true, Text("CloseButtonText")), this.output);
            Assert.Equal("False", ping["isFixApplied"]);
            Assert.Equal(Text("FixNotApplied"), ping["message"]);
        }

        /// <summary>
        /// Gets the neutral text of a resource.
        /// </summary>
        private static string Text(string id)
        {
            return ResourceManager.GetResourceById<string>(id, false);
        }

        /// <summary>
        /// Starts the UI thread.
        /// </summary>
        private static Control StartUi()
        {
            Control ui = null;
            var ready = new ManualResetEventSlim();
            new Thread(() =>
            {
                ui = new Control();
                ui.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true }.Start();
            ready.Wait();
            return ui;
        }

        /// <summary>
        /// Copies a file to AV/folder/Upgrade.exe, made days ago when given. Under Mono a file's
        /// creation time is its last write time, which File.Copy keeps.
        /// </summary>
        private void AddUpgrade(string folder, string file, int daysAgo = 0)
        {
            var path = "AV/" + folder + "/Upgrade.exe";
            Directory.CreateDirectory("AV/" + folder);
            File.Copy(file, path);
            if (daysAgo > 0)
            {
                File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddDays(-daysAgo));
            }
        }

        /// <summary>
        /// Shows the window, waits for its ping and closes it with its Close button.
        /// </summary>
        /// <param name="culture">A culture to start in and close at once.</param>
        /// <returns>The ping's fields.</returns>
        private NameValueCollection Run(string culture = null)
        {
            MainForm form = null;
            Action close = () => ((Button)form.Controls["btnClose"]).PerformClick();
            Ui.Invoke(new Action(() =>
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(culture ?? "en-US");
                form = new MainForm();
                form.Show();
                if (culture != null)
                {
                    this.output = string.Join("|", form.RightToLeft, form.Text, form.Icon != null, form.Controls["btnClose"].Text);
                    close();
                }
            }));
            var ping = this.listener.GetContextAsync();
            Assert.True(ping.Wait(30000));
            ping.Result.Response.Close();
            if (culture == null)
            {
                Ui.Invoke(new Action(() => this.output = form.Controls["rtOutput"].Text));
                Ui.Invoke(close);
            }

            return ping.Result.Request.QueryString;
        }
    }
}
