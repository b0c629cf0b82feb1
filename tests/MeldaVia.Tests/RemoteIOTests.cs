using System;
using System.IO;
using Xunit;

namespace MeldaVia.Tests
{
    public class RemoteIOTests
    {
        [Fact]
        public void PathsAreCheckedAndMappedToTheAdminShare()
        {
            Assert.False(RemoteIO.ValidPhysPath(""));
            // A bare drive with no path part is not a valid physical path.
            Assert.False(RemoteIO.ValidPhysPath("C:"));
            Assert.False(RemoteIO.ValidPhysPath(@"\\srv\share"));
            // A drive path maps to the server's admin share: D:\web becomes \\srv\D$\web.
            Assert.Equal(@"\\srv\D$\web", RemoteIO.ReplaceWindowsDisk(@"D:\web", "srv"));
            // A UNC path cannot be mapped and gives an empty string.
            Assert.Equal("", RemoteIO.ReplaceWindowsDisk(@"\\srv\share", "srv"));
        }

        [Fact]
        public void FolderIsCreatedAndFoundThroughTheAdminShare()
        {
            // Mono maps \\tmp\D$\name to the local folder /tmp/D$/name.
            string name = "meldavia-" + Guid.NewGuid().ToString("N");
            ConnectToUserInfo server = new ConnectToUserInfo { Srv = "tmp" };
            try
            {
                Assert.False(RemoteIO.DirExists(@"D:\" + name + @"\web", server));
                Assert.True(RemoteIO.DirCreate(@"D:\" + name + @"\web", server));
                Assert.True(RemoteIO.DirExists(@"D:\" + name + @"\web", server));
                Assert.True(Directory.Exists("/tmp/D$/" + name + "/web"));
            }
            finally
            {
                // Removes the whole unique top folder, not just web, even when an assertion
                // failed.
                if (Directory.Exists("/tmp/D$/" + name)) Directory.Delete("/tmp/D$/" + name, true);
            }
        }
    }
}
