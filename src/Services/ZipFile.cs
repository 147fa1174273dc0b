using System.IO.Compression;
namespace ElroTro.Services;

/// <summary>
///   A file of a zip archive with its entry.
/// </summary>
internal class ZipFile
{
    #region Constructors: Public

    public ZipFile(ZipEntryInfo info, ZipArchiveEntry entry)
    {
        Path = info.Path;
        Name = info.Name;
        Entry = entry;
    }

    #endregion

    #region Properties: Public

    public string Path { get; }

    public string Name { get; }

    public ZipArchiveEntry Entry { get; }

    #endregion
}
