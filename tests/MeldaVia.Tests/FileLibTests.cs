using System.IO;
using Xunit;

namespace MeldaVia.Tests
{
    public class FileLibTests
    {
        [Fact]
        public void SaveBinThenLoadBinGivesTheSameBytesAndAMissingFileNotFound()
        {
            using (TempDir dir = new TempDir())
            {
                string file = Path.Combine(dir.Path, "data.bin");
                Assert.Equal(StateResultConst.OK, FileLib.SaveBin(file, new byte[] { 1, 2, 3 }).State);
                Assert.Equal(StateResultConst.OK, FileLib.LoadBin(file, out byte[] data).State);
                Assert.Equal(new byte[] { 1, 2, 3 }, data);

                // A missing file gives NotFound rather than Error, and leaves the out array null.
                Assert.Equal(StateResultConst.NotFound, FileLib.LoadBin(file + ".missing", out byte[] none).State);
                Assert.Null(none);
            }
        }

        [Fact]
        public void FindFileExactSearchesTheTreeAndTempDirIsNamed()
        {
            using (TempDir dir = new TempDir())
            {
                string file = dir.Write("a/b/target.txt", "x");
                Assert.Equal(file, FileLib.FindFileExact(dir.Path, "target.txt"));
                // No match gives an empty string, as does a missing start folder.
                Assert.Equal("", FileLib.FindFileExact(dir.Path, "other.txt"));
                Assert.Equal("", FileLib.FindFileExact(Path.Combine(dir.Path, "missing"), "target.txt"));
            }
            string temp = FileLib.GetTempDir();
            // GetTempDir may return a fixed Windows path that need not exist on the test machine,
            // so either outcome is accepted.
            Assert.True(Directory.Exists(temp) || temp == @"c:\windows\temp\");
        }
    }
}
