using ElroTro.Models;

namespace ElroTro.Services
{
    /// <summary>
    /// RimWorld service.
    /// </summary>
    internal interface IRimWorldService
    {
        /// <summary>
        /// RimWorld run uri for steam.
        /// </summary>
        string RimWorldSteamUri { get; }

        /// <summary>
        /// RimWorld mods directory path.
        /// </summary>
        string RimWorldModsDirectoryPath { get; }

        /// <summary>
        /// Opens the executable selection dialog.
        /// </summary>
        string SelectRimWorldLocation();

        /// <summary>
        /// Gets a value indicating whether the configured game executable runs.
        /// </summary>
        bool GetIsRimWorldRunning(ConfigurationModel configuration);

        /// <summary>
        /// Gets the installed game version, or null.
        /// </summary>
        string GetRimWorldVersion(ConfigurationModel configuration);

        /// <summary>
        /// Deletes the game's mod configuration files.
        /// </summary>
        void DeleteModsConfigs();
    }
}
