using ElroTro.Localization;

namespace ElroTro.Models
{
    /// <summary>
    /// Локализованные строки
    /// </summary>
    internal static class LocalizableStrings
    {
        #region Private API

        /// <summary>
        /// Each property passes its own name as the key, so renaming a property changes the key.
        /// Every language dictionary must then use the new name too. The English text comes back
        /// when the key is missing or while no dictionary is loaded. Values are looked up on every
        /// access rather than cached, so they follow a language switch. Translations must keep the
        /// same {0} and {1} placeholders as the defaults.
        /// </summary>
        private static string Get(string key, string defaultValue)
            => LanguageContext.Instance.Dictionary.Translate<string>(key, defaultValue);

        #endregion

        #region Properties

        /// <summary>
        /// Локализованная строка для ключа Version
        /// </summary>
        public static string Version => Get(nameof(Version), "Version");

        /// <summary>
        /// Локализованная строка для ключа NotAvailable
        /// </summary>
        public static string NotAvailable => Get(nameof(NotAvailable), "N/A");

        /// <summary>
        /// Локализованная строка для ключа CheckingForUpdatesMessage
        /// </summary>
        public static string CheckingForUpdatesMessage => Get(nameof(CheckingForUpdatesMessage), "Checking for updates...");

        /// <summary>
        /// Локализованная строка для ключа NewVersionAvailableMessage
        /// </summary>
        public static string NewVersionAvailableMessage => Get(nameof(NewVersionAvailableMessage), "New version available: {0}");

        /// <summary>
        /// Локализованная строка для ключа YouHaveLatestVersionMessage
        /// </summary>
        public static string YouHaveLatestVersionMessage => Get(nameof(YouHaveLatestVersionMessage), "You have the latest version");

        /// <summary>
        /// Локализованная строка для ключа PreparingToDownloadMessage
        /// </summary>
        public static string PreparingToDownloadMessage => Get(nameof(PreparingToDownloadMessage), "Preparing to download...");

        /// <summary>
        /// Локализованная строка для ключа UpdatesInstalledMessage
        /// </summary>
        public static string UpdatesInstalledMessage => Get(nameof(UpdatesInstalledMessage), "Updates installed");

        /// <summary>
        /// Локализованная строка для ключа UpdateFailedMessage
        /// </summary>
        public static string UpdateFailedMessage => Get(nameof(UpdateFailedMessage), "Update failed");

        /// <summary>
        /// Локализованная строка для ключа StartingRimWorldMessage
        /// </summary>
        public static string StartingRimWorldMessage => Get(nameof(StartingRimWorldMessage), "Starting RimWorld...");

        /// <summary>
        /// Локализованная строка для ключа CouldNotStartRimWorldMessage
        /// </summary>
        public static string CouldNotStartRimWorldMessage => Get(nameof(CouldNotStartRimWorldMessage), "Could not start RimWorld");

        /// <summary>
        /// Локализованная строка для ключа CheckForUpdatesFailedMessage
        /// </summary>
        public static string CheckForUpdatesFailedMessage => Get(nameof(CheckForUpdatesFailedMessage), "Check for updates failed");

        /// <summary>
        /// Локализованная строка для ключа RimWorldIsRunningMessage
        /// </summary>
        public static string RimWorldIsRunningMessage => Get(nameof(RimWorldIsRunningMessage), "RimWorld is running.\n\nIt should be closed before installing updates.");

        /// <summary>
        /// Локализованная строка для ключа RimWorldIsNotSuitableMessage
        /// </summary>
        public static string RimWorldIsNotSuitableMessage => Get(nameof(RimWorldIsNotSuitableMessage), "VALLELOR ({0}) is not suitable for your RimWorld ({1})");

        /// <summary>
        /// Локализованная строка для ключа DownloadingHardCoreSKBytesMessage
        /// </summary>
        public static string DownloadingHardCoreSKBytesMessage => Get(nameof(DownloadingHardCoreSKBytesMessage), "Downloading Hardcore SK... ({0})");

        /// <summary>
        /// Локализованная строка для ключа DownloadingHardCoreSKPercentsMessage
        /// </summary>
        public static string DownloadingHardCoreSKPercentsMessage => Get(nameof(DownloadingHardCoreSKPercentsMessage), "Downloading Hardcore SK... ({0}%)");

        /// <summary>
        /// Локализованная строка для ключа InstallingHardCoreSKMessage
        /// </summary>
        public static string InstallingHardCoreSKMessage => Get(nameof(InstallingHardCoreSKMessage), "Installing Hardcore SK... ({0}%)");

        /// <summary>
        /// Локализованная строка для ключа DetectedAlreadyDownloadedVersionMessage
        /// </summary>
        public static string DetectedAlreadyDownloadedVersionMessage => Get(nameof(DetectedAlreadyDownloadedVersionMessage), "Detected downloaded VALLELOR version. Would you like to install it or redownload version and then install?\nYes – install downloaded version.\nNo – download and install.");

        /// <summary>
        /// Локализованная строка для ключа ModsConfigsDeletedMessage
        /// </summary>
        public static string ModsConfigsDeletedMessage => Get(nameof(ModsConfigsDeletedMessage), "Mods configuration has been deleted.");

        #endregion
    }
}
