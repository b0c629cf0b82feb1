using System.IO;
using System.Threading;
using Xunit;

namespace MeldaVia.Tests
{
    public class NtfsTests
    {
        /// <summary>
        /// Three files of 3, 5 and 7 bytes (15 in all) and two subfolders, sub and sub/deeper. The
        /// root itself is not counted.
        /// </summary>
        private static string MakeTree(TempDir dir)
        {
            dir.Write("tree/a.txt", "abc");
            dir.Write("tree/b.log", "abcde");
            dir.Write("tree/sub/c.txt", "abcdefg");
            Directory.CreateDirectory(Path.Combine(dir.Path, "tree/sub/deeper"));
            return Path.Combine(dir.Path, "tree");
        }

        [Fact]
        public void WalkCountsItemsAndWritesOneBufferLineEach()
        {
            using (TempDir dir = new TempDir())
            {
                string buffer = Path.Combine(dir.Path, "walk.buf");
                Ntfs ntfs = new Ntfs(MakeTree(dir), "*.*", "*.*", buffer, 2);
                // Before Run, Stop and Status both report Undefined.
                Assert.Equal(StateResultConst.Undefined, ntfs.Stop().State);
                Assert.Equal(StateResultConst.Undefined, ntfs.Status().State);

                // Run returns OK at once while the walk continues in the background, so poll
                // IsRunning.
                Assert.Equal(StateResultConst.OK, ntfs.Run().State);
                Assert.Equal(StateResultConst.OK, ntfs.Status().State);
                while (ntfs.IsRunning()) Thread.Sleep(10);

                Assert.Equal(3, ntfs.CountFiles);
                Assert.Equal(2, ntfs.CountDirs);
                Assert.Equal(15, ntfs.CountBytes);
                string[] lines = File.ReadAllLines(buffer);
                // One line per item: 3 files + 2 folders = 5. Each line holds path, type and size,
                // then more tab fields. A folder's size is 0.
                Assert.Equal(5, lines.Length);
                Assert.Contains(Path.Combine(dir.Path, "tree", "sub", "c.txt") + "\t" + NtfsItemType.File + "\t7\t", string.Join("\n", lines));
                Assert.Contains(Path.Combine(dir.Path, "tree", "sub", "deeper") + "\t" + NtfsItemType.Dir + "\t0\t", string.Join("\n", lines));
                // Stop after the walk has ended still returns OK.
                Assert.Equal(StateResultConst.OK, ntfs.Stop().State);
            }
        }

        [Fact]
        public void FileMaskLimitsTheFilesWalked()
        {
            using (TempDir dir = new TempDir())
            {
                string buffer = Path.Combine(dir.Path, "walk.buf");
                Ntfs ntfs = new Ntfs(MakeTree(dir), "*.*", "*.txt", buffer);
                ntfs.Run();
                while (ntfs.IsRunning()) Thread.Sleep(10);

                // "*.txt" keeps a.txt and c.txt: 2 files, 3 + 7 = 10 bytes. Both folders are still
                // walked, giving 2 + 2 = 4 lines.
                Assert.Equal(2, ntfs.CountFiles);
                Assert.Equal(10, ntfs.CountBytes);
                Assert.Equal(4, File.ReadAllLines(buffer).Length);
                Assert.DoesNotContain(File.ReadAllLines(buffer), l => l.Contains("b.log"));
            }
        }

        [Fact]
        public void MissingFolderGivesNotExistsAndRemovesTheBuffer()
        {
            using (TempDir dir = new TempDir())
            {
                string buffer = Path.Combine(dir.Path, "walk.buf");
                Ntfs ntfs = new Ntfs(Path.Combine(dir.Path, "missing"), "*.*", "*.*", buffer);
                // A missing root fails in Run itself with NotExists. Nothing starts, and the
                // buffer file is removed.
                Assert.Equal(StateResultConst.NotExists, ntfs.Run().State);
                Assert.False(ntfs.IsRunning());
                Assert.False(File.Exists(buffer));
            }
        }
    }
}
