using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace AVUpdaterUi
{
    /// <summary>
    /// Verifies and runs the upgrade executable.
    /// </summary>
    public static class Launcher
    {
        /// <summary>
        /// Verifies that the file carries an Authenticode signature.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns><c>true</c> if the file is signed; otherwise, <c>false</c>.</returns>
        public static bool Verify(string path)
        {
            try
            {
                X509Certificate.CreateFromSignedFile(path);
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the file and waits for it to end.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <exception cref="InvalidOperationException">The file exited with a code other than 0.</exception>
        public static void Launch(string path)
        {
            using (var process = Process.Start(path))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(string.Format(ResourceManager.GetResourceById<string>("UpgradeExitCode", true), process.ExitCode));
                }
            }
        }
    }
}
