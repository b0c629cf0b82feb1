using System;
using System.IO;
using Xunit;

namespace MeldaVia.Tests
{
    public class ArchiveTests
    {
        /// <summary>
        /// 7z.exe and 7z.dll must not remain in the base directory after packing or unpacking.
        /// </summary>
        private static void AssertNoArchiverLeft()
        {
            Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "7z.exe")));
            Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "7z.dll")));
        }

        private static string Pack(TempDir dir)
        {
            dir.Write("source/a.txt", "first file");
            // Bytes 0 and 255 check that binary content survives the round trip unchanged.
            File.WriteAllBytes(Path.Combine(dir.Path, "source", "b.bin"), new byte[] { 0, 1, 2, 255 });
            string archive = Path.Combine(dir.Path, "pack.7z");
            Assert.Equal(StateResultConst.OK, FileLib.SaveCompressFile(archive, Path.Combine(dir.Path, "source"), "s3cret pass").State);
            AssertNoArchiverLeft();
            return archive;
        }

        [Fact]
        public void PackWithPasswordThenUnpackGivesTheSameFiles()
        {
            using (TempDir dir = new TempDir())
            {
                string target = Path.Combine(dir.Path, "target");
                Assert.Equal(StateResultConst.OK, FileLib.LoadCompressFile(Pack(dir), target, "s3cret pass").State);
                Assert.Equal("first file", File.ReadAllText(Path.Combine(target, "a.txt")));
                Assert.Equal(new byte[] { 0, 1, 2, 255 }, File.ReadAllBytes(Path.Combine(target, "b.bin")));
                // Exactly two files, found directly in target rather than under source, so the
                // folder's contents are unpacked flat.
                Assert.Equal(2, Directory.GetFiles(target).Length);
                AssertNoArchiverLeft();
            }
        }

        [Fact]
        public void UnpackWithWrongPasswordGivesErrorWithInfoCode()
        {
            using (TempDir dir = new TempDir())
            {
                StateResultObject wrong = FileLib.LoadCompressFile(Pack(dir), Path.Combine(dir.Path, "target"), "other");
                Assert.Equal(StateResultConst.Error, wrong.State);
                // A wrong password is reported as Error, with a message containing "Info code".
                Assert.Contains("Info code", wrong.Message);
            }
        }
    }
}
