using System;
namespace ElroTro.Services;

/// <summary>
///   Path parts of a zip entry whose root folder is already dropped: "Mods/A/" is a folder,
///   "Mods/A/x.txt" a file and "" the root.
/// </summary>
internal class ZipEntryInfo
{
    #region Constructors: Public

    public ZipEntryInfo(string path)
    {
        if( path == null )
            throw new ArgumentNullException(nameof(path));

        IsDirectory = path == String.Empty || path.EndsWith("/", StringComparison.Ordinal);
        Path = path.TrimEnd('/');

        int slashIndex = Path.LastIndexOf('/');
        Name = Path.Substring(slashIndex + 1);
        ParentDirectoryPath = slashIndex == -1 ? String.Empty : Path.Substring(0, slashIndex);
    }

    #endregion

    #region Properties: Public

    /// <summary>
    ///   Path without a trailing slash; a folder's path is what its children give as parent.
    /// </summary>
    public string Path { get; }

    public string Name { get; }

    public string ParentDirectoryPath { get; }

    public bool IsDirectory { get; }

    #endregion
}
