using System.Collections.Generic;
using System.Xml.Serialization;

namespace ElroTro.Models
{
    /// <summary>
    /// Описывает данные конфигурации сборки модов игры
    /// </summary>
    public class ModsConfigData
    {
        #region Properties

        /// <summary>
        /// Номер сборки игры
        /// </summary>
        [XmlElement("buildNumber")]
        public string BuildNumber { get; set; }

        /// <summary>
        /// Список активных пакетов модов для сборки модов игры
        /// </summary>
        [XmlArray("activeMods")]
        [XmlArrayItem("li")]
        public List<string> ActiveMods { get; set; }

        #endregion
    }
}
