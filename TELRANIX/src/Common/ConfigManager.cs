using System.Configuration;
using System.Reflection;

namespace TELRANIX.Common
{
    /// <summary>
    /// Provides methods to access the application configuration.
    /// </summary>
    public static class ConfigManager
    {

        /// <summary>
        /// Gets the string value of the given appSetting.
        /// </summary>
        /// <param name="key">The key of the requested Key/Value pair.</param>
        /// <returns>Returns value of the appSetting with the given key.</returns>
        public static string GetAppSetting(string key)
        {
            // Reads the host configuration of the running process rather than a file next to the
            // library.
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// Gets the value of the given appSetting.
        /// </summary>
        /// <param name="key">The key of the requested Key/Value pair.</param>
        /// <returns>Returns value of the appSetting with the given key.</returns>
        public static string GetLibrarySetting(string key)
        {
            // The name is taken from the assembly that called this method, so a helper placed
            // between the caller and this method would change which file is read.
            AssemblyName assemblyName = Assembly.GetCallingAssembly().GetName();
            // A calling assembly named "Foo" looks for "Foo.dll.config" in the program's folder.
            string fileName = System.IO.Path.Combine(System.AppContext.BaseDirectory, string.Format("{0}.dll.config", assemblyName.Name));
            return GetLibrarySetting(fileName, key);
        }

        /// <summary>
        /// Gets the value of the given appSetting from a library's config file (X.dll.config).
        /// </summary>
        /// <param name="fileName">The path of the config file.</param>
        /// <param name="key">The key of the requested Key/Value pair.</param>
        /// <returns>Returns value of the appSetting with the given key.</returns>
        public static string GetLibrarySetting(string fileName, string key)
        {
            ExeConfigurationFileMap cfgMap = new ExeConfigurationFileMap();
            cfgMap.ExeConfigFilename = fileName;

            Configuration libConfig = ConfigurationManager.OpenMappedExeConfiguration(cfgMap, ConfigurationUserLevel.None);
            // A missing key makes the indexer return null, and then the value is null too.
            return libConfig.AppSettings.Settings[key]?.Value;
        }

    }

}
