using System.IO;
using System.Threading.Tasks;
using ElroTro.Models;

namespace ElroTro.Services
{
    /// <summary>
    /// Archive service. Unpacks repository archives.
    /// </summary>
    internal interface IArchiveService
    {
        /// <summary>
        /// Unpacks the archive file into the directory.
        /// </summary>
        Task Unpack(string archivePath, string unpackDirectoryPath, ProgressObserver observer = null);

        /// <summary>
        /// Unpacks the archive stream into the directory.
        /// </summary>
        Task Unpack(Stream archiveStream, string unpackDirectoryPath, ProgressObserver observer = null);

        /// <summary>
        /// Gets the comment of a zip archive, or null when it can't be read.
        /// </summary>
        string GetZipFileComment(Stream stream);
    }
}
