using System;
using System.Xml.Serialization;

namespace ElroTro.Models
{
    /// <summary>
    /// Описывает данные игры (RimWorld), которые требуются для корректной работы лаунчера 
    /// </summary>
    [XmlRoot("GameConfigData")]
    [Serializable]
    public sealed class GameConfigData
    {
        #region Properties

        /// <summary>
        /// Путь к локальной папке с данными игры
        /// </summary>
        [XmlElement("GameFolderPath")]
        public string GameFolderPath { get; set; }

        #endregion
    }
}
