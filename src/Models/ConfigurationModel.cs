using System.Collections.Generic;
using System.Xml.Serialization;

namespace ElroTro.Models
{
    /// <summary>
    /// Описывает конфигурацию пользователя
    /// </summary>
    [XmlType("Configuration")]
    public class ConfigurationModel
    {
        #region Fields

        /// <summary>
        /// Следует ли обновлять modsconfig.xml
        /// </summary>
        private bool m_updateModsConfig;

        /// <summary>
        /// Следует ли проверять версию RimWorld перед запуском игры
        /// </summary>
        private bool m_checkRimWorldVersion;

        /// <summary>
        /// Следует ли запускать игру через Steam
        /// </summary>
        private bool m_launchGameViaSteam;

        /// <summary>
        /// Следует ли закрывать лаунчер после запуска игры
        /// </summary>
        private bool m_closeLauncherAfterGameStartup;

        /// <summary>
        /// Код выбранного языка
        /// </summary>
        private string m_language;

        /// <summary>
        /// Следует ли проверять обновления лаунчера при его запуске
        /// </summary>
        private bool m_checkLauncherUpdatesOnStartup;

        #endregion

        #region Constructor

        /// <summary>
        /// Создает экземпляр класса <see cref="ConfigurationModel"/>
        /// </summary>
        public ConfigurationModel()
        {
            // XmlSerializer calls this constructor and then sets only the elements present in the
            // file, so these values are the defaults for a missing or older file.
            UpdateModsConfig = true;
            CheckRimWorldVersion = true;
            CheckLauncherUpdatesOnStartup = true;
            LaunchGameViaSteam = true;
            CloseLauncherAfterGameStartup = false;
            // A culture name such as "en-US" is expected here.
            Language = "en-US";
            SelectedBranch = BranchTypeModel.Stable;
            // Lists are created here so that a file without these elements gives empty lists
            // rather than null.
            ForceIncludeMods = new List<string>();
            ForceExcludeMods = new List<string>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Путь к исполняемому файлу RimWorld
        /// </summary>
        public string RimWorldExecutablePath { get; set; }

        /// <summary>
        /// Следует ли обновлять modsconfig.xml
        /// </summary>
        public bool UpdateModsConfig
        {
            get => m_updateModsConfig;
            set
            {
                m_updateModsConfig = value;
                // By XmlSerializer convention, a matching XxxSpecified property decides whether
                // Xxx is written. Because every assignment sets it, the constructor defaults make
                // these values always written, even when unchanged. Reading a file also sets it
                // through this setter. The flag itself is excluded from the XML by XmlIgnore.
                UpdateModsConfigSpecified = true;
            }
        }

        /// <summary>
        /// Признак того, задано ли значение <see cref="UpdateModsConfig"/>
        /// </summary>
        [XmlIgnore]
        public bool UpdateModsConfigSpecified { get; set; }

        /// <summary>
        /// Следует ли проверять версию RimWorld перед запуском игры
        /// </summary>
        public bool CheckRimWorldVersion
        {
            get => m_checkRimWorldVersion;
            set
            {
                m_checkRimWorldVersion = value;
                CheckRimWorldVersionSpecified = true;
            }
        }

        /// <summary>
        /// Признак того, задано ли значение <see cref="CheckRimWorldVersion"/>
        /// </summary>
        [XmlIgnore]
        public bool CheckRimWorldVersionSpecified { get; set; }

        /// <summary>
        /// Следует ли запускать игру через Steam
        /// </summary>
        public bool LaunchGameViaSteam
        {
            get => m_launchGameViaSteam;
            set
            {
                m_launchGameViaSteam = value;
                LaunchGameViaSteamSpecified = true;
            }
        }

        /// <summary>
        /// Признак того, задано ли значение <see cref="LaunchGameViaSteam"/>
        /// </summary>
        [XmlIgnore]
        public bool LaunchGameViaSteamSpecified { get; set; }

        /// <summary>
        /// Следует ли закрывать лаунчер после запуска игры
        /// </summary>
        public bool CloseLauncherAfterGameStartup
        {
            get => m_closeLauncherAfterGameStartup;
            set
            {
                m_closeLauncherAfterGameStartup = value;
                CloseLauncherAfterGameStartupSpecified = true;
            }
        }

        /// <summary>
        /// Признак того, задано ли значение <see cref="CloseLauncherAfterGameStartup"/>
        /// </summary>
        [XmlIgnore]
        public bool CloseLauncherAfterGameStartupSpecified { get; set; }

        /// <summary>
        /// Код выбранного языка
        /// </summary>
        public string Language
        {
            get => m_language;
            set
            {
                m_language = value;
                // Language follows the same Specified rule as the flags, so a null assigned here
                // still marks it as specified.
                LanguageSpecified = true;
            }
        }

        /// <summary>
        /// Признак того, задано ли значение <see cref="Language"/>
        /// </summary>
        [XmlIgnore]
        public bool LanguageSpecified { get; set; }

        /// <summary>
        /// Следует ли проверять обновления лаунчера при его запуске
        /// </summary>
        public bool CheckLauncherUpdatesOnStartup
        {
            get => m_checkLauncherUpdatesOnStartup;
            set
            {
                m_checkLauncherUpdatesOnStartup = value;
                // This is the flag the bootstrapper reads before the main window is shown.
                CheckLauncherUpdatesOnStartupSpecified = true;
            }
        }

        /// <summary>
        /// Признак того, задано ли значение <see cref="CheckLauncherUpdatesOnStartup"/>
        /// </summary>
        [XmlIgnore]
        public bool CheckLauncherUpdatesOnStartupSpecified { get; set; }

        /// <summary>
        /// Следует ли проверять обновления лаунчера при его запуске
        /// </summary>
        public bool CheckUpdatesOnStartup { get; set; }

        /// <summary>
        /// Версия последней установленной версии VALLELOR
        /// </summary>
        public string LastInstalledVersion { get; set; }

        /// <summary>
        /// SHA последней установленной версии VALLELOR
        /// </summary>
        public string LastInstalledVersionSha { get; set; }

        /// <summary>
        /// Выбранная ветка GitHub
        /// </summary>
        public BranchTypeModel SelectedBranch { get; set; }

        /// <summary>
        /// Моды, которые нужно принудительно включить в ModsConfig.xml при выходе из игры
        /// </summary>
        public List<string> ForceIncludeMods { get; set; }

        /// <summary>
        /// Моды, которые нужно принудительно выключить в ModsConfig.xml при выходе из игры
        /// </summary>
        public List<string> ForceExcludeMods { get; set; }

        /// <summary>
        /// Путь к исполняемому файлу, который запускается после установки/обновления VALLELOR
        /// </summary>
        public string PostInstallExecutablePath { get; set; }

        /// <summary>
        /// Аргументы запуска, которые будут переданы исполняемому файлу <see cref="PostInstallExecutablePath"/>
        /// </summary>
        public string PostInstallExecutableArguments { get; set; }

        #endregion
    }
}
