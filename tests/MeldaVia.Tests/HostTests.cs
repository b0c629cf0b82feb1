using System;
using System.Linq;
using Xunit;

namespace MeldaVia.Tests
{
    public class HostTests
    {
        /// <summary>
        /// Only this nested class writes HKLM values, so only it joins the serial "Machine"
        /// collection.
        /// </summary>
        [Collection("Machine")]
        public class Registry
        {
            [Fact]
            public void IisFactsComeFromTheRegistry()
            {
                using (new MachineState()
                    .Reg(@"SOFTWARE\Microsoft\InetStp", "InstallPath", @"C:\Windows\system32\inetsrv")
                    .Reg(@"SOFTWARE\Microsoft\InetStp", "MajorVersion", 8)
                    .Reg(@"SOFTWARE\Microsoft\InetStp", "MinorVersion", 5)
                    .Reg(@"SOFTWARE\Microsoft\InetStp\Components", "W3SVC", 1)
                    .Reg(@"SOFTWARE\Microsoft\InetStp\Components", "FTPServer", 0)
                    .Reg(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "InstallationType", "Server Core"))
                {
                    Assert.Equal(@"C:\Windows\system32\inetsrv", IisHost.GetConfigPath());
                    Assert.Equal("Server Core", IisHost.GetServerInstallType());
                    // MajorVersion 8 and MinorVersion 5 give 85 as a number and "8.5" as text.
                    Assert.Equal(85, IisHost.GetVersion());
                    Assert.Equal("8.5", IisHost.GetVersionString());
                    // Sorted before comparing, so the order of GetInstalledComponents does not
                    // matter. A component with value 0 is still listed.
                    Assert.Equal(new[] { "FTPServer=0", "W3SVC=1" },
                        IisHost.GetInstalledComponents().Select(c => c.Name + "=" + c.Value).OrderBy(s => s));
                }
            }
        }

        [Fact]
        public void SchemaSectionNamesSkipTheExcludedOnes()
        {
            using (TempDir dir = new TempDir())
            {
                string schema = dir.Write("IIS_schema.xml", "<configSchema>\r\n" +
                    "  <sectionSchema name=\"system.webServer/asp\">\r\n    <attribute name=\"enabled\" />\r\n  </sectionSchema>\r\n" +
                    "  <sectionSchema name=\"system.ftpServer/log\">\r\n  </sectionSchema>\r\n" +
                    "  <sectionSchema name=\"system.webServer/caching\">\r\n  </sectionSchema>\r\n</configSchema>\r\n");
                // The section under system.ftpServer is dropped for the excluded word "ftpServer".
                // The other two come back by name only.
                Assert.Equal(new[] { "system.webServer/asp", "system.webServer/caching" },
                    IisHost.GetXMLPathsFromSchema(schema, new[] { "ftpServer" }));
            }
        }

        [Fact]
        public void OSVersionNamesTheReleaseOfThisMachine()
        {
            Version v = Environment.OSVersion.Version;
            string expected = "";
            if (v.Major <= 5) expected = "2003";
            // Expected mapping: major 6 minor 0–3 gives 2008 to 2012 R2, 10.0 builds 17623–17999
            // give 2019, other 10.0 builds give "2016/Win10". Majors 7–9 expect an empty string.
            if (v.Major == 6) expected = v.Minor <= 3 ? new[] { "2008", "2008 R2", "2012", "2012 R2" }[v.Minor] : "Undefined";
            if (v.Major == 10) expected = v.Minor != 0 ? "Undefined" : (v.Build >= 17623 && v.Build <= 17999) ? "2019" : "2016/Win10";
            Assert.Equal(expected, IisHost.GetOSVersion());
        }
    }
}
