/*
 * Reads, writes and edits RimWorld's ModsConfig.xml through XmlSerializer. Read and Write do not
 * throw for I/O or XML problems: Read logs and returns null, while Write logs and returns. Modify
 * chains them: it reads the file, adds and removes mod ids in ActiveMods, and writes the result
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ElroTro.Models;

namespace ElroTro.Services
{
    /// <summary>
    /// ModsConfig.xml service.
    /// </summary>
    internal class ModsConfigService : IModsConfigService
    {
        /// <summary>
        /// Reads ModsConfig.xml and returns it as Mods config data.
        /// </summary>
        /// <param name="path">File path. Must be not null nor empty.</param>
        public ModsConfigData Read(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            if (!File.Exists(path))
            {
                m_trace.Info("ModsConfig.xml ('" + path + "') not found.");
                // A missing file is not an error here; null is also the result when
                // deserialization fails.
                return null;
            }

            ModsConfigData result = null;
            try
            {
                using (var fileStream = File.Open(path, FileMode.Open))
                {
                    // The as cast yields null if the deserialized object is not a ModsConfigData.
                    result = new XmlSerializer(typeof(ModsConfigData)).Deserialize(fileStream) as ModsConfigData;
                    m_trace.Info("ModsConfig.xml is read.");
                }
            }
            catch (Exception e)
            {
                m_trace.Warn(e, "ModsConfig.xml read error.");
            }
            return result;
        }

        /// <summary>
        /// Writes Mods config data to ModsConfig.xml.
        /// </summary>
        /// <param name="path">File path. Must be not null nor empty.</param>
        /// <param name="data">Mods config data. Must be not null.</param>
        public void Write(string path, ModsConfigData data)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            if (data == null)
                throw new ArgumentNullException(nameof(data));

            try
            {
                // FileMode.Create truncates an existing file before the serializer writes to it.
                using (var fileStream = File.Open(path, FileMode.Create))
                {
                    new XmlSerializer(typeof(ModsConfigData)).Serialize(fileStream, data);
                    m_trace.Info("ModsConfig.xml saved.");
                }
            }
            catch (Exception e)
            {
                m_trace.Warn(e, "ModsConfig.xml write error.");
            }
        }

        public void Modify(string path, List<string> includeMods, List<string> excludeMods)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            if (includeMods == null)
                throw new ArgumentNullException(nameof(includeMods));

            if (excludeMods == null)
                throw new ArgumentNullException(nameof(excludeMods));

            // With both lists empty, the file is neither read nor rewritten.
            if (includeMods.Count == 0 && excludeMods.Count == 0)
                return;

            var data = Read(path);
            if (data == null)
                return;

            var includedMods = new List<string>();
            // Ids are compared ignoring case, and missing ones are appended at the end. A second
            // copy of the same id in includeMods is skipped because the first is already present
            // by then.
            foreach (var modId in includeMods)
            {
                if (!data.ActiveMods.Contains(modId, StringComparer.OrdinalIgnoreCase))
                {
                    data.ActiveMods.Add(modId);
                    includedMods.Add(modId);
                }
            }

            if (includedMods.Count > 0)
                m_trace.Info("Including mods: " + string.Join(", ", includedMods) + ".");

            var excludedMods = new List<string>();
            // Only the first case-insensitive match is removed for each id. Exclusion runs after
            // inclusion, so an id in both lists ends up removed. Example: ActiveMods [Core, A]
            // with include [b] and exclude [a] gives [Core, b].
            foreach (var modId in excludeMods)
            {
                var index = data.ActiveMods.FindIndex(activeModId => string.Equals(activeModId, modId, StringComparison.OrdinalIgnoreCase));
                if (index != -1)
                {
                    data.ActiveMods.RemoveAt(index);
                    excludedMods.Add(modId);
                }
            }

            if (excludedMods.Count > 0)
                m_trace.Info("Excluding mods: " + string.Join(", ", excludedMods) + ".");

            // The file is rewritten even when no id was added or removed.
            Write(path, data);
        }


        private readonly Trace m_trace = new Trace("ModsConfigService");
    }
}
