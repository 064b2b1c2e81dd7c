/*
 * Reads read-only, application-scoped settings by property name through one shared instance; each
 * setting falls back to its DefaultSettingValue when the config file gives none.
 */
using System.Configuration;

namespace CALVIVAN.Application.Properties
{
    /// <summary>
    /// Application settings; values come from the application's config file, else the defaults below.
    /// DirectoryDataFile "" means none; DataFolder "" means %LOCALAPPDATA%\Security.
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so settings can be read from several threads; every
        /// caller shares this one object.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        [DefaultSettingValue("Security")]
        public string applicationName => (string)this[nameof(applicationName)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseDevCam => (bool)this[nameof(UseDevCam)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:5080/")]
        public string ValkyrieUrl => (string)this[nameof(ValkyrieUrl)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string DirectoryDataFile => (string)this[nameof(DirectoryDataFile)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string DataFolder => (string)this[nameof(DataFolder)];
    }
}
