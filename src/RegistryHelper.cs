using System;
using System.Linq;
using Microsoft.Win32;

namespace AVUpdaterUi
{
    /// <summary>
    /// Finds and removes the product's registry entries.
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// Raised with each step's text for the output box.
        /// </summary>
        public static event EventHandler<MessageEventArgs> Message;

        /// <summary>
        /// Removes the AV keys under HKEY_LOCAL_MACHINE, in both registry views.
        /// </summary>
        /// <returns><c>true</c> when every key found was removed; otherwise, <c>false</c>.</returns>
        public static bool RemoveAvKeys()
        {
            var result = true;
            foreach (var name in new[] { @"SOFTWARE\AV", @"SOFTWARE\WOW6432Node\AV" })
            {
                using (var key = Registry.LocalMachine.OpenSubKey(name))
                {
                    if (key == null)
                    {
                        continue;
                    }
                }

                var fullName = Registry.LocalMachine.Name + "\\" + name;
                OnMessage("RemovingKey", fullName);
                try
                {
                    Registry.LocalMachine.DeleteSubKeyTree(name);
                }
                catch (Exception ex)
                {
                    OnMessage("KeyNotRemoved", fullName, ex.Message);
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Determines whether a product with "ISP" in its display name is installed.
        /// </summary>
        /// <returns><c>true</c> if one is installed; otherwise, <c>false</c>.</returns>
        public static bool IsIspProductInstalled()
        {
            return new[] { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall" }.Any(path =>
            {
                using (var key = Registry.LocalMachine.OpenSubKey(path))
                {
                    return key != null && key.GetSubKeyNames().Any(name =>
                    {
                        using (var entry = key.OpenSubKey(name))
                        {
                            return entry?.GetValue("DisplayName") is string displayName && displayName.Contains("ISP");
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Raises the Message event with the localized text of a resource.
        /// </summary>
        /// <param name="id">The resource id.</param>
        /// <param name="args">The values for its placeholders.</param>
        private static void OnMessage(string id, params object[] args)
        {
            Message?.Invoke(null, new MessageEventArgs(string.Format(ResourceManager.GetResourceById<string>(id, true), args)));
        }
    }
}
