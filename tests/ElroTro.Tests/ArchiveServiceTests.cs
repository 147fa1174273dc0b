/*
 * Tests ArchiveService on zipballs built in memory. GetHierarchy must turn the entries under the
 * single root folder into a nested tree of folders and files, whether or not the zip holds folder
 * entries. GetZipFileComment must read the archive comment, or give null for bytes that are not a
 * zip. CreateZipball writes both shapes of zip from one list of paths and rewinds the stream, so
 * each test reads it from the start.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ElroTro.Services;
using Xunit;

namespace ElroTro.Tests
{
    public class ArchiveServiceTests
    {
        /// <summary>
        /// GitHub writes an entry for every folder; many zip tools write none, and the tree is the same.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void GetHierarchy_DropsTheRootFolderAndNestsFoldersWithOrWithoutFolderEntries(bool withFolderEntries)
        {
            using (var archive = new ZipArchive(CreateZipball(withFolderEntries), ZipArchiveMode.Read))
            {
                // The root node stands for the "owner-name-0123456/" folder, so its Path is empty
                // and its children start one level down.
                var root = ArchiveService.GetHierarchy(archive);

                Assert.Equal("", root.Path);
                Assert.Equal(new[] { "readme.txt" }, root.Files.Select(file => file.Path));
                var mods = Assert.Single(root.Directories);
                Assert.Equal("Mods", mods.Path);
                Assert.Equal(new[] { "Mods/A", "Mods/B" }, mods.Directories.Select(directory => directory.Path));
                Assert.Equal(new[] { "Mods/A/About/About.xml", "Mods/A/About/Preview.png" },
                             mods.Directories[0].Directories.Single().Files.Select(file => file.Path));
                Assert.Equal("About.xml", mods.Directories[0].Directories.Single().Files[0].Name);
                // Four files in all: readme.txt, B.dll and the two under Mods/A/About. Three of
                // them sit under Mods.
                Assert.Equal(4, root.GetFilesCountRecursive());
                Assert.Equal(3, mods.GetFilesCountRecursive());
            }
        }

        [Fact]
        public void GetZipFileComment_ReadsTheCommentOrGivesNullForAFileThatIsNotAZip()
        {
            var zip = CreateZipball().ToArray();
            // ZipArchive wrote no comment, so the two-byte length field at the very end is zero.
            // Setting its low byte alone gives a length of 40.
            var comment = Encoding.UTF8.GetBytes("0123456789abcdef0123456789abcdef01234567");
            // The end of central directory record closes with the comment's length; the comment follows it.
            zip[zip.Length - 2] = (byte)comment.Length;
            var archiveService = new ArchiveService();

            Assert.Equal("0123456789abcdef0123456789abcdef01234567", archiveService.GetZipFileComment(new MemoryStream(zip.Concat(comment).ToArray())));
            // A hundred 'x' bytes hold no end of central directory record, so the service must
            // give null rather than throw.
            Assert.Null(archiveService.GetZipFileComment(new MemoryStream(Encoding.UTF8.GetBytes(new string('x', 100)))));
        }

        /// <summary>
        /// A zipball as GitHub makes it: one root folder, and an entry for every folder unless told not to.
        /// </summary>
        private static MemoryStream CreateZipball(bool withFolderEntries = true)
        {
            var stream = new MemoryStream();
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                // With folder entries off, the filter drops the root "" and every path ending in
                // "/", leaving only the four files. Their folders must then be worked out from the
                // file paths.
                foreach (var path in new[] { "", "Mods/", "Mods/A/", "Mods/A/About/", "Mods/A/About/About.xml", "Mods/A/About/Preview.png",
                                             "Mods/B/", "Mods/B/B.dll", "readme.txt" }.Where(path => withFolderEntries || !path.EndsWith("/") && path != ""))
                {
                    // Each entry's content is its own path. The prefix mimics the single top-level
                    // folder that GitHub puts in a zipball.
                    using (var writer = new StreamWriter(archive.CreateEntry("owner-name-0123456/" + path).Open(), Encoding.UTF8))
                        writer.Write(path);
                }
            }
            // leaveOpen true keeps the stream usable after the archive is disposed, which is when
            // the central directory gets written. Rewinding lets readers start at the beginning.
            stream.Position = 0;
            return stream;
        }
    }
}
