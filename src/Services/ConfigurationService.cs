/*
 * Loads the launcher settings from the XML file in the data folder once, when the service is
 * built, and keeps that one object as Configuration for the rest of the run. Callers change it in
 * place and call WriteConfiguration to save it back. A missing, unreadable or malformed file falls
 * back to a fresh default set. Settings absent from an older file are filled with defaults after
 * reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ElroTro.Models;
namespace ElroTro.Services;

internal class ConfigurationService : IConfigurationService
{
    #region Fields: Private

    private readonly IApplicationService m_applicationService;
    private readonly Trace               m_trace = new Trace(nameof(ConfigurationService));

    #endregion

    #region Constructors: Public

    public ConfigurationService(IApplicationService applicationService)
    {
        m_applicationService = applicationService ?? throw new ArgumentNullException(nameof(applicationService));

        // Reading here cannot stop construction on a missing or broken file, and the result is
        // always a non-null object.
        Configuration = ReadConfiguration();
    }

    #endregion

    #region Properties: Public

    public ConfigurationModel Configuration { get; }
    #endregion

    #region Methods: Public

    /// <summary>
    /// Callers can reread the file with this, but the returned object is separate from
    /// Configuration, which this method does not replace.
    /// </summary>
    public ConfigurationModel ReadConfiguration()
    {
        if( !File.Exists(m_applicationService.ConfigurationFilePath) )
        {
            m_trace.Info($"Configuration now found. Using default.");
            return NewConfigurationFactory();
        }

        ConfigurationModel configuration = null;

        try
        {
            using( var fs = File.Open(m_applicationService.ConfigurationFilePath, FileMode.Open) )
            {
                if( new XmlSerializer(typeof(ConfigurationModel)).Deserialize(fs) is ConfigurationModel configurationModel )
                {
                    configuration = configurationModel;
                    // XmlSerializer sets each XxxSpecified flag only when the element was present.
                    // A false flag therefore marks a setting missing from the file, which then
                    // gets the same default the factory uses.
                    if( !configuration.UpdateModsConfigSpecified )
                        configuration.UpdateModsConfig = true;
                    if( !configuration.CheckRimWorldVersionSpecified )
                        configuration.CheckRimWorldVersion = true;
                    if( !configuration.LaunchGameViaSteamSpecified )
                        configuration.LaunchGameViaSteam = true;
                    if( !configuration.CheckLauncherUpdatesOnStartupSpecified )
                        configuration.CheckLauncherUpdatesOnStartup = true;
                    if( !configuration.LanguageSpecified )
                        configuration.Language = "en-US";
                    // Lists missing from the file come back null and are replaced with empty ones,
                    // so callers can add to them.
                    if( configuration.ForceIncludeMods == null )
                        configuration.ForceIncludeMods = new List<string>();
                    if( configuration.ForceExcludeMods == null )
                        configuration.ForceExcludeMods = new List<string>();
                }
                
                m_trace.Info($"Configuration is read.");
            }
        }
        catch( Exception e )
        {
            m_trace.Warn(e, "Configuration read error.");
        }

        // A file that deserializes to something other than ConfigurationModel also ends here with
        // the defaults.
        return configuration ?? NewConfigurationFactory();
    }

    /// <summary>
    /// Saves the live Configuration object, so every change made to it since startup is written.
    /// </summary>
    public void WriteConfiguration() => this.WriteConfiguration(this.Configuration);
    #endregion

    #region Methods: Private

    private void WriteConfiguration(ConfigurationModel configuration)
    {
        if( configuration == null )
            throw new ArgumentNullException(nameof(configuration));

        // The data folder is recreated if it was removed after startup, because FileMode.Create
        // needs the folder to exist.
        m_applicationService.EnsureDirectory(m_applicationService.DataDirectoryPath);

        try
        {
            // FileMode.Create truncates any existing file. A failure is logged and not thrown, so
            // callers get no signal that the save failed.
            using( var fs = File.Open(m_applicationService.ConfigurationFilePath, FileMode.Create) )
            {
                new XmlSerializer(typeof(ConfigurationModel)).Serialize(fs, configuration);
                m_trace.Info($"Configuration saved.");
            }
        }
        catch( Exception e )
        {
            m_trace.Warn(e, "Configuration write error.");
        }
    }

    /// <summary>
    /// Defaults for a first run: CheckUpdatesOnStartup and CloseLauncherAfterGameStartup start off,
    /// and the other switches start on.
    /// </summary>
    private static ConfigurationModel NewConfigurationFactory() => new ConfigurationModel
                                                                  {
                                                                      CheckUpdatesOnStartup = false,
                                                                      CheckLauncherUpdatesOnStartup = true,
                                                                      CheckRimWorldVersion = true,
                                                                      LaunchGameViaSteam = true,
                                                                      CloseLauncherAfterGameStartup = false,
                                                                      UpdateModsConfig = true,
                                                                      Language = "en-US"
                                                                  };
    #endregion
}
