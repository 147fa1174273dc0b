using ElroTro.Models;

namespace ElroTro.Services
{
    /// <summary>
    /// Launcher configuration service.
    /// </summary>
    internal interface IConfigurationService
    {
        /// <summary>
        /// Current configuration.
        /// </summary>
        ConfigurationModel Configuration { get; }

        /// <summary>
        /// Reads the configuration file.
        /// </summary>
        ConfigurationModel ReadConfiguration();

        /// <summary>
        /// Writes the current configuration to the configuration file.
        /// </summary>
        void WriteConfiguration();
    }
}
