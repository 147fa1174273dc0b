/*
 * Installs a zip archive into a folder and keeps that folder in step with the archive across
 * repeated installs. Unpack first reads the entries into a folder tree with the archive's top
 * folder level stripped. It then deletes files listed by the previous install but absent now,
 * removes folders left empty, extracts every file, and writes the new file list to a marker file
 * in the target folder for the next run. Progress goes to the observer on one 0–100 scale: 0–20
 * for file deletion, 20–30 for folder cleanup and 30–100 for extraction. GetZipFileComment
 * separately reads the archive comment by scanning back from the end of a stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ElroTro.Models;
namespace ElroTro.Services;

internal class ArchiveService : IArchiveService
{
    #region Fields: Private

    private readonly Trace m_trace = new Trace(nameof(ArchiveService));

    /// <summary>
    /// Names are compared without regard to case. A file whose extraction fails is skipped, instead
    /// of aborting the install, only when its bare name is in this set.
    /// </summary>
    private readonly HashSet<string> m_ignoredFiles = new HashSet<string>(new string[]
        {
            "ElroTro.exe",
            "Caliburn.Micro.dll",
            "Caliburn.Micro.Platform.Core.dll",
            "Caliburn.Micro.Platform.dll",
            "NLog.dll",
            "Octokit.dll",
            "System.Windows.Interactivity.dll",
            "ElroTro.exe.config",
        },
        StringComparer.OrdinalIgnoreCase);

    #endregion

    #region Methods: Public

    /// <summary>
    /// The file is opened here and closed after the stream overload finishes. FileMode.Open throws
    /// if the archive is missing.
    /// </summary>
    public async Task Unpack(string archivePath, string unpackDirectoryPath, ProgressObserver observer = null)
    {
        if( String.IsNullOrEmpty(archivePath) )
            throw new ArgumentNullException(nameof(archivePath));
        if( String.IsNullOrEmpty(unpackDirectoryPath) )
            throw new ArgumentNullException(nameof(unpackDirectoryPath));

        if( !Directory.Exists(unpackDirectoryPath) )
            Directory.CreateDirectory(unpackDirectoryPath);

        using( var fs = File.Open(archivePath, FileMode.Open) )
        {
            await this.Unpack(fs, unpackDirectoryPath, observer);
        }
    }

    public async Task Unpack(Stream archiveStream, string unpackDirectoryPath, ProgressObserver observer = null)
    {
        if( archiveStream == null )
            throw new ArgumentNullException(nameof(archiveStream));
        if( String.IsNullOrEmpty(unpackDirectoryPath) )
            throw new ArgumentNullException(nameof(unpackDirectoryPath));

        if( !Directory.Exists(unpackDirectoryPath) )
            Directory.CreateDirectory(unpackDirectoryPath);

        // leaveOpen is true, so the caller's stream stays open after the archive is disposed and
        // the caller remains its owner.
        using( ZipArchive zip = new ZipArchive(archiveStream, ZipArchiveMode.Read, true) )
        {
            ZipDirectory hierarchy = GetHierarchy(zip);

            // Extract zip hierarchy structure
            string[] hierarchyStructure = GetNewInstallationStructure(hierarchy);

            // Synchronize existed installation and remove deleted files
            m_trace.Info($"Synchronizing installation '{unpackDirectoryPath}'.");
            // Deletion runs before extraction and reads the marker file from the previous install.
            // That file is only replaced after extraction finishes, so if extraction throws, the
            // old list stays on disk.
            await this.SynchronizeInstallation(unpackDirectoryPath,
                                          hierarchyStructure,
                                          observer);
            m_trace.Info("Synchronization is complete.");

            // Unpack files
            m_trace.Info($"Unpacking archive to '{unpackDirectoryPath}'.");
            await this.UnpackFiles(unpackDirectoryPath,
                                   hierarchy,
                                   observer);
            m_trace.Info("Unpacking is complete.");

            // Save new installation structure
            SaveInstallationStructure(unpackDirectoryPath,
                                      hierarchyStructure);
        }
    }

    /// <summary>
    /// Returns null when the end record is not found or anything throws while reading. In every
    /// case the stream is rewound to position 0, so callers can read it from the start afterwards.
    /// </summary>
    public string GetZipFileComment(Stream stream)
    {
        if( stream == null )
            throw new ArgumentNullException(nameof(stream));

        // 0x06054b50 is the signature that opens the ZIP end-of-central-directory record, stored
        // little-endian in the file.
        const uint zipSignature = 0x06054b50;

        try
        {
            stream.Seek(-18, SeekOrigin.End);
            if( !SeekBackwardsToSignature(stream, zipSignature) )
                return null;

            using( var reader = new BinaryReader(stream, Encoding.Default, true) )
            {
                if( reader.ReadUInt32() != zipSignature )
                    return null;

                // These fields are read in the record's order so the reader arrives at the comment
                // length and then the comment bytes.
                var diskNumber = reader.ReadUInt16();
                var centralDirectoryDisk = reader.ReadUInt16();
                var directoryEntriesOnThisDisk = reader.ReadUInt16();
                var directoryEntries = reader.ReadUInt16();
                var directorySize = reader.ReadUInt32();
                var directoryOffset = reader.ReadUInt32();
                var zipCommentLength = reader.ReadUInt16();
                var zipCommentBuffer = reader.ReadBytes(zipCommentLength);
                // The comment is decoded as UTF-8. A zero length yields an empty string, not null.
                return Encoding.UTF8.GetString(zipCommentBuffer);
            }
        }
        catch
        {
            return null;
        }
        finally
        {
            stream.Position = 0;
        }
    }
    #endregion

    #region Methods: Private

    /// <summary>
    /// Strips everything up to the first '/' from each entry name. For example,
    /// 'pack-1a2b/Mods/a.xml' becomes 'Mods/a.xml', while the top folder entry 'pack-1a2b/' becomes
    /// empty and is skipped; an entry with no '/' keeps its full name. The returned root is the
    /// node stored under the empty path.
    /// </summary>
    internal static ZipDirectory GetHierarchy(ZipArchive archive)
    {
        Dictionary<string, ZipDirectory> directoryLookup = new Dictionary<string, ZipDirectory>();
        foreach( ZipArchiveEntry entry in archive.Entries )
        {
            string path = entry.FullName;
            int slashIndex = path.IndexOf('/');
            if( slashIndex != -1 )
                path = path.Substring(slashIndex + 1);
            if( path == String.Empty )
                continue;
            var entryInfo = new ZipEntryInfo(path);

            if( entryInfo.IsDirectory )
            {
                // Folder entries only make sure their node exists. Files attach to their parent
                // node, which GetDirectory creates together with any missing ancestors.
                GetDirectory(directoryLookup, entryInfo.Path);
            }
            else
            {
                var file = new ZipFile(entryInfo, entry);
                GetDirectory(directoryLookup, entryInfo.ParentDirectoryPath).Files.Add(file);
            }
        }

        return directoryLookup[String.Empty];
    }

    /// <summary>
    ///   Gives the folder of the path, made and linked to its parent (made the same way) on first
    ///   use, so one folder object serves its own entry, if any, and all its children in any order.
    /// </summary>
    private static ZipDirectory GetDirectory(Dictionary<string, ZipDirectory> directoryLookup, string path)
    {
        if( directoryLookup.TryGetValue(path, out ZipDirectory directory) )
            return directory;

        var info = new ZipEntryInfo(path);
        directoryLookup[path] = directory = new ZipDirectory(info);
        // Only the node under the empty path is not linked to a parent, which stops the upward
        // recursion there.
        if( path != String.Empty )
            GetDirectory(directoryLookup, info.ParentDirectoryPath).Directories.Add(directory);
        return directory;
    }

    /// <summary>
    /// Runs on a worker thread, so each progress report goes through the WPF dispatcher at
    /// background priority to reach the observer on the UI thread. Without a marker file from a
    /// previous install, nothing is deleted.
    /// </summary>
    private Task SynchronizeInstallation(string unpackDirectoryPath,
                                         string[] hierarchyStructure,
                                         ProgressObserver observer)
    {
        return Task.Run(() =>
            {
                // Get existed installation structure
                string[] existedStructure = GetExistedInstallationStructure(unpackDirectoryPath);
                if( existedStructure == null )
                {
                    m_trace.Info("Existed VALLELOR installation structure is not found. Skipping synchronization.");
                    return;
                }

                // Matching ignores case, so an old entry that differs from a new one only in
                // letter case is kept, not deleted.
                var hashedStructure = new HashSet<string>(hierarchyStructure, StringComparer.OrdinalIgnoreCase);

                // Delete files
                for( int i = 0; i < existedStructure.Length; i++ )
                {
                    string existedFile = existedStructure[i];
                    if( !hashedStructure.Contains(existedFile) )
                    {
                        string filePath = Path.Combine(unpackDirectoryPath, existedFile);
                        try
                        {
                            // Each old path is joined to the target folder and deleted only when
                            // the full path still lies inside it. A listed entry such as
                            // '..\x.dll' is therefore logged and skipped.
                            if( IsWithinDirectory(unpackDirectoryPath, filePath) )
                                File.Delete(filePath);
                            else
                                m_trace.Info($"Skipping '{filePath}' outside of installation directory.");
                        }
                        catch( Exception e )
                        {
                            // A failed delete is logged and the loop goes on, so one locked file
                            // does not stop the install.
                            m_trace.Warn(e, $"Unable to delete: '{filePath}'.");
                        }
                    }

                    // Maps the loop fraction onto 0–20. With 10 listed files, i = 5 gives 50,
                    // which becomes 10. The last file reports 18, because i starts at 0.
                    double progress = InterpolateValue(0, 100, i * 100.0 / existedStructure.Length, 0, 20);
                    Application.Current.Dispatcher.Invoke(() => { observer?.Report(false, progress); }, System.Windows.Threading.DispatcherPriority.Background);
                }

                // Delete empty directories
                var directoryPaths = new string[0];
                try
                {
                    // The key is 100 minus the number of backslashes, so an ascending sort puts
                    // deeper paths first: 'C:\a\b\c' (key 97) comes before 'C:\a\b' (key 98).
                    directoryPaths = Directory.EnumerateDirectories(unpackDirectoryPath, "*.*", SearchOption.AllDirectories)
                                              .OrderBy(directoryPath => 100 - directoryPath.Count(c => c == '\\')) // Sort by directory level: deeper directory level is first
                                              .ToArray();
                }
                catch( Exception e )
                {
                    // If enumeration fails, the array stays empty and folder cleanup is skipped.
                    m_trace.Warn(e, "Unable to enumerate directories.");
                }

                for( int i = 0; i < directoryPaths.Length; i++ ) // Deeper directories are handled before their parents
                {
                    string directoryPath = directoryPaths[i];
                    // Because children come first, a folder emptied by removing its last empty
                    // child is seen as empty when its own turn comes. The Exists check covers
                    // folders that are already gone.
                    if( Directory.Exists(directoryPath) && !Directory.EnumerateFileSystemEntries(directoryPath).Any() )
                    {
                        try
                        {
                            Directory.Delete(directoryPath, true);
                        }
                        catch( Exception e )
                        {
                            m_trace.Warn(e, $"Unable to delete empty directory '{directoryPath}'.");
                        }
                    }

                    // The same mapping as the file pass, onto 20–30 for the folder pass.
                    double progress = InterpolateValue(0, 100, i * 100.0 / directoryPaths.Length, 20, 30);
                    Application.Current.Dispatcher.Invoke(() => { observer?.Report(false, progress); }, System.Windows.Threading.DispatcherPriority.Background);
                }
            });
    }

    /// <summary>
    /// Extracts files in tree order, each folder's files before its subfolders. Existing files are
    /// overwritten through FileMode.Create, missing parent folders are created, and entries that
    /// would land outside the target folder are skipped.
    /// </summary>
    private async Task UnpackFiles(string unpackDirectoryPath, ZipDirectory hierarchy, ProgressObserver observer)
    {
        int entryCounter = 0;
        var entriesCount = hierarchy.GetFilesCountRecursive();
        foreach( ZipFile zipFile in GetFilesRecursive(hierarchy) )
        {
            string fileDstPath = Path.Combine(unpackDirectoryPath, zipFile.Path);
            if( String.IsNullOrEmpty(fileDstPath) )
            {
                m_trace.Info($"Unable to get destination path for '{zipFile.Path}'.");
                continue;
            }
            if( !IsWithinDirectory(unpackDirectoryPath, fileDstPath) )
            {
                m_trace.Info($"Entry '{zipFile.Path}' is outside of unpack directory and was skipped.");
                continue;
            }

            // Create directory
            string dstDir = Path.GetDirectoryName(fileDstPath);
            if( !Directory.Exists(dstDir) && !String.IsNullOrEmpty(dstDir) )
                Directory.CreateDirectory(dstDir);

            // Unpack file
            try
            {
                using( var entryStream = zipFile.Entry.Open() )
                using( var dstStream = File.Open(fileDstPath, FileMode.Create) )
                {
                    await entryStream.CopyToAsync(dstStream);
                    // The counter rises only after a file is copied. For example, the 3rd of 4
                    // files gives 75, which maps to 30 + 0.75 × 70 = 82.5. Skipped or ignored
                    // files never advance it, so the overall value reaches 100 only when every
                    // file is written.
                    var pct = ++entryCounter * 100.0 / entriesCount;
                    observer?.Report(false, InterpolateValue(0, 100, pct, 30, 100));
                }
            }
            catch( Exception )
            {
                // Any failure for a file whose name is in m_ignoredFiles is logged and skipped.
                // Every other failure propagates and stops Unpack before the new file list is
                // saved.
                if( m_ignoredFiles.Contains(zipFile.Name) )
                {
                    m_trace.Info($"File '{zipFile.Path}' was ignored.");
                    continue;
                }
                throw;
            }
        }
    }

    /// <summary>
    /// The list holds the stripped archive paths in the order UnpackFiles writes them, and becomes
    /// the marker file's lines.
    /// </summary>
    private static string[] GetNewInstallationStructure(ZipDirectory hierarchy)
    {
        return GetFilesRecursive(hierarchy).Select(x => x.Path).ToArray();
    }

    private const string StructureFileName = @".VALLELORInstallation";

    /// <summary>
    /// A missing or unreadable marker file gives null, which tells SynchronizeInstallation to
    /// delete nothing.
    /// </summary>
    private string[] GetExistedInstallationStructure(string unpackDirectoryPath)
    {
        string filePath = Path.Combine(unpackDirectoryPath, StructureFileName);
        if( !File.Exists(filePath) )
            return null;
        try
        {
            return File.ReadAllLines(filePath);
        }
        catch( Exception e )
        {
            m_trace.Info(e, "Unable to read VALLELOR Installation structure file.");
            return null;
        }
    }

    /// <summary>
    /// Write failures are logged and not thrown, because the extracted files are already in place
    /// by this point.
    /// </summary>
    private void SaveInstallationStructure(string unpackDirectoryPath, IEnumerable<string> hierarchyStructure)
    {
        string filePath = Path.Combine(unpackDirectoryPath, StructureFileName);
        try
        {
            File.WriteAllLines(filePath, hierarchyStructure);
        }
        catch( Exception e )
        {
            m_trace.Info(e, "Unable to write VALLELOR Installation structure file.");
        }
    }

    /// <summary>
    /// The trailing separator turns this into a folder-boundary test. With base 'C:\Game',
    /// 'C:\Game2\x' is rejected because it does not start with 'C:\Game\'. Both sides are made
    /// absolute first, which resolves any '..'.
    /// </summary>
    private static bool IsWithinDirectory(string directoryPath, string path)
    {
        string basePath = Path.GetFullPath(directoryPath);
        if( !basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) )
            basePath += Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A lazy depth-first walk: a folder's own files first, then each subfolder in the order it was
    /// added.
    /// </summary>
    private static IEnumerable<ZipFile> GetFilesRecursive(ZipDirectory root)
    {
        foreach( ZipFile file in root.Files )
            yield return file;
        foreach( ZipDirectory dir in root.Directories )
            foreach( ZipFile file in GetFilesRecursive(dir) )
                yield return file;
    }

    /// <summary>
    ///   Linearly maps a value from [lowValue, highValue] to [lowLimit, highLimit]
    /// </summary>
    private static double InterpolateValue(double lowValue,
                                           double highValue,
                                           double value,
                                           double lowLimit,
                                           double highLimit)
    {
        // Example: value 50 on 0–100 mapped into 30–100 gives 30 + 0.5 × 70 = 65.
        return lowLimit +
               (value - lowValue) / (highValue - lowValue) *
               (highLimit - lowLimit);
    }

    /// <summary>
    /// Scans backwards from the current position in 32-byte chunks, feeding bytes into signature
    /// from the end of each chunk toward its start. The file stores the signature as 50 4B 05 06;
    /// read backwards that is 06, 05, 4B, 50, and shifting each into the low byte builds
    /// 0x06054B50. The signature value persists between chunks, so a match split over a chunk
    /// boundary is still found. On success, the final Seek moves from the chunk start to the
    /// signature's first byte.
    /// </summary>
    private static bool SeekBackwardsToSignature(Stream stream, uint signatureToFind)
    {
        uint signature = 0;

        int foundAtPointer = 0;
        var buffer = new byte[32];
        var hitEndOfStream = false;
        var foundSignature = false;

        while( !foundSignature && !hitEndOfStream )
        {
            // The flag turns true once the chunk reached the start of the stream. That last chunk
            // is still scanned before the loop stops.
            hitEndOfStream = SeekBackwardsAndRead(stream, buffer, out foundAtPointer);

            // shift the buffer backwards byte by byte until we find the signature
            while( foundAtPointer >= 0 && !foundSignature )
            {
                signature = (signature << 8) | buffer[foundAtPointer];
                if( signature == signatureToFind ) foundSignature = true;
                else foundAtPointer--;
            }
        }

        // if we got to the end of the stream without finding it, clearly
        // something bad happened, and the file is probably not even a zip file
        if( !foundSignature )
            return false;

        // otherwise, move the stream to the start of the zip file signature
        // so that the rest of the zip file header can be read.
        stream.Seek(foundAtPointer, SeekOrigin.Current);
        return true;
    }

    /// <summary>
    /// Leaves the stream at the start of the chunk it just read, ready for the next step back, and
    /// sets bufferPointer to the chunk's last index. With fewer than 32 bytes before the position,
    /// it reads from offset 0 up to that position and returns true to mark that the start was
    /// reached; for example, position 20 reads 20 bytes with bufferPointer 19.
    /// </summary>
    private static bool SeekBackwardsAndRead(Stream stream, byte[] buffer, out int bufferPointer)
    {
        if( stream.Position >= buffer.Length )
        {
            stream.Seek(-buffer.Length, SeekOrigin.Current);
            ReadBytes(stream, buffer, buffer.Length);
            stream.Seek(-buffer.Length, SeekOrigin.Current);

            bufferPointer = buffer.Length - 1;
            return false;
        }

        var bytesRead = (int)stream.Position;
        stream.Seek(0, SeekOrigin.Begin);
        ReadBytes(stream, buffer, bytesRead);
        stream.Seek(0, SeekOrigin.Begin);

        bufferPointer = bytesRead - 1;
        return true;
    }

    /// <summary>
    /// Stream.Read may return fewer bytes than asked, so this loops until the count is filled. It
    /// throws IOException if the stream ends first.
    /// </summary>
    private static void ReadBytes(Stream stream, byte[] buffer, int bytesToRead)
    {
        int bytesLeftToRead = bytesToRead;
        var bufferOffset = 0;

        while( bytesLeftToRead > 0 )
        {
            var bytesRead = stream.Read(buffer, bufferOffset, bytesLeftToRead);
            if( bytesRead == 0 )
                throw new IOException("UnexpectedEndOfStream");

            bufferOffset += bytesRead;
            bytesLeftToRead -= bytesRead;
        }
    }
    #endregion
}
