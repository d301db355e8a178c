using System.Globalization;

namespace AVUpdaterUi
{
    /// <summary>
    /// Reads the texts in Resources.resx.
    /// </summary>
    public static class ResourceManager
    {
        /// <summary>
        /// The resources of this assembly.
        /// </summary>
        private static readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager("AVUpdaterUi.Resources", typeof(ResourceManager).Assembly);

        /// <summary>
        /// Gets a resource by its id.
        /// </summary>
        /// <typeparam name="T">The resource's type.</typeparam>
        /// <param name="id">The id.</param>
        /// <param name="localized">true for the current UI culture; false for the neutral text that the log and telemetry use.</param>
        /// <returns>The resource.</returns>
        public static T GetResourceById<T>(string id, bool localized)
        {
            return (T)Resources.GetObject(id, localized ? CultureInfo.CurrentUICulture : CultureInfo.InvariantCulture);
        }
    }
}
