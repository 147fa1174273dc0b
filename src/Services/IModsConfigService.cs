using System.Collections.Generic;

namespace ElroTro.Services
{
    /// <summary>
    /// ModsConfig.xml service.
    /// </summary>
    internal interface IModsConfigService
    {
        /// <summary>
        /// Adds the included mods to the active mods of the file and removes the excluded ones.
        /// </summary>
        void Modify(string path, List<string> includeMods, List<string> excludeMods);
    }
}
