/*
 * A zip folder as a tree node: its Path comes from the entry info, and callers fill the two child
 * lists.
 */
using System.Collections.Generic;
using System.Linq;
namespace ElroTro.Services;

/// <summary>
///   A folder of a zip archive with its folders and files.
/// </summary>
internal class ZipDirectory
{
    #region Constructors: Public

    public ZipDirectory(ZipEntryInfo info)
    {
        Path = info.Path;
    }

    #endregion

    #region Properties: Public

    public string Path { get; }

    public List<ZipDirectory> Directories { get; } = new List<ZipDirectory>();

    public List<ZipFile> Files { get; } = new List<ZipFile>();

    #endregion

    #region Methods: Public

    /// <summary>
    /// A folder with 2 files and one subfolder holding 3 files gives 2 + 3 = 5, and folders
    /// themselves are not counted.
    /// </summary>
    public int GetFilesCountRecursive() => Files.Count + Directories.Sum(directory => directory.GetFilesCountRecursive());

    #endregion
}
