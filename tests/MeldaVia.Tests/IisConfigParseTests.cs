using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace MeldaVia.Tests
{
    public class IisConfigParseTests
    {
        /// <summary>
        /// Two sites: Site1 with a root application holding a root and a second virtual directory, an https binding and
        /// a location; ftp with a location for an FTP user path. PoolA sets its own runtime, pipeline and identity;
        /// PoolB takes the applicationPoolDefaults.
        /// </summary>
        public static string HostConfig(string root)
        {
            // Physical paths are built from root, so folders lie inside the test's temp directory.
            // certificateHash is compared verbatim in the online test.
            return $@"<?xml version=""1.0"" encoding=""UTF-8""?>
<configuration>
  <system.applicationHost>
    <applicationPools>
      <add name=""PoolA"" managedRuntimeVersion=""v2.0"" managedPipelineMode=""Classic"" autoStart=""false"">
        <processModel identityType=""NetworkService"" />
      </add>
      <add name=""PoolB"" />
      <applicationPoolDefaults managedRuntimeVersion=""v4.0"">
        <processModel identityType=""ApplicationPoolIdentity"" />
      </applicationPoolDefaults>
    </applicationPools>
    <sites>
      <site name=""Site1"" id=""1"" serverAutoStart=""false"">
        <application path=""/"" applicationPool=""PoolA"">
          <virtualDirectory path=""/"" physicalPath=""{root}/site1"" />
          <virtualDirectory path=""/img"" physicalPath=""{root}/img"" />
        </application>
        <bindings>
          <binding protocol=""https"" bindingInformation=""*:443:"" certificateHash=""414243"" certificateStoreName=""My"" />
        </bindings>
      </site>
      <site name=""ftp"" id=""2"">
        <application path=""/"" applicationPool=""PoolB"">
          <virtualDirectory path=""/"" physicalPath=""{root}/ftp"" />
        </application>
      </site>
      <siteDefaults><logFile directory=""logs"" /></siteDefaults>
    </sites>
  </system.applicationHost>
  <location path=""Site1""><system.webServer><directoryBrowse enabled=""true"" /></system.webServer></location>
  <location path=""ftp/user1""><system.ftpServer><security><authorization enabled=""true"" /></security></system.ftpServer></location>
</configuration>";
        }

        /// <summary>
        /// One top-level compilation node plus the location "admin". The online test places it
        /// under site1, making it the root application's web.config.
        /// </summary>
        public const string WebConfig = @"<configuration>
  <system.web><compilation debug=""true"" /></system.web>
  <location path=""admin""><system.web><authorization><deny users=""?"" /></authorization></system.web></location>
</configuration>";

        public static IisConfigParse Parse(string path, bool offline)
        {
            // Run is asynchronous. Polling until IsRunning is false makes every list complete
            // before the tests read it.
            IisConfigParse parse = new IisConfigParse(path, offline);
            parse.Run();
            while (parse.IsRunning()) Thread.Sleep(10);
            return parse;
        }

        [Fact]
        public void OfflineParseFillsSitesPoolsFoldersAndDefaultsAndCleanEmptiesThem()
        {
            using (TempDir dir = new TempDir())
            {
                IisConfigParse parse = Parse(dir.Write("applicationHost.config", HostConfig(dir.Path)), true);

                Assert.Equal(new[] { "Site1", "ftp" }, parse.Sites.Select(s => s.SiteName));
                // The root virtual directory "/" becomes the application's PhysicalPath. Only
                // "/img" appears in VirtualDir, named without its slash.
                IIsSiteApplication app = Assert.Single(parse.Sites[0].Applications);
                Assert.Equal(dir.Path + "/site1", app.PhysicalPath);
                Assert.Equal("PoolA", app.Pool);
                IIsSiteVirtualDirectory vdir = Assert.Single(app.VirtualDir);
                Assert.Equal("img", vdir.Name);
                // Each location is attached to the site its path names: "Site1" to Site1,
                // "ftp/user1" to ftp.
                Assert.Equal(new[] { "Site1" }, parse.Sites[0].Locations.Keys);
                Assert.Equal(new[] { "ftp/user1" }, parse.Sites[1].Locations.Keys);
                // The ftp/user1 location counts as one processed FTP account.
                Assert.Equal(1, parse.CountProcessedFTPAccounts);
                // Offline, no SSLCertHash node is made for the https binding. The online test
                // shows it appears there.
                Assert.DoesNotContain(parse.Sites[0].ConfigData, n => n.IisSchemaPath.Contains("SSLCertHash"));

                IIsConfigPool a = parse.Pools[0], b = parse.Pools[1];
                Assert.Equal(new[] { "PoolA", "v2.0", "Classic", "NetworkService" }, new[] { a.PoolName, a.VerAspNet, a.ManagedPipeline, a.Identity });
                // PoolB sets nothing: runtime and identity come from applicationPoolDefaults, and
                // the pipeline falls back to Integrated, which the config never names.
                Assert.Equal(new[] { "PoolB", "v4.0", "Integrated", "ApplicationPoolIdentity" }, new[] { b.PoolName, b.VerAspNet, b.ManagedPipeline, b.Identity });
                // Offline, pool status stays UNKNOWN.
                Assert.Equal(PoolStatus.UNKNOWN, a.Status);

                // Folders come back sorted (ftp, img, site1), not in file order (site1, img, ftp).
                Assert.Equal(new[] { dir.Path + "/ftp", dir.Path + "/img", dir.Path + "/site1" }, parse.Folders);
                // DefaultSitesText keeps the siteDefaults element as raw XML, outer tags included.
                Assert.Equal(@"<siteDefaults><logFile directory=""logs"" /></siteDefaults>", parse.DefaultSitesText);
                Assert.DoesNotContain(parse.SRO, s => s.State == StateResultConst.Error);

                // Clean empties Sites and SRO. A later Run gives 2 pools and 3 folders again, with
                // nothing duplicated from the first run.
                parse.Clean();
                Assert.Empty(parse.Sites);
                Assert.Empty(parse.SRO);

                parse.Run();
                while (parse.IsRunning()) Thread.Sleep(10);
                Assert.Equal(2, parse.Pools.Count);
                Assert.Equal(3, parse.Folders.Count);
            }
        }

        [Fact]
        public void MissingHostConfigIsRecordedAsError()
        {
            // A missing host file does not throw. It records an Error tagged "parse_config_host"
            // and leaves Sites empty.
            IisConfigParse parse = Parse("/nonexistent/applicationHost.config", true);
            Assert.Contains(parse.SRO, s => s.State == StateResultConst.Error && s.ItemDescription == "parse_config_host");
            Assert.Empty(parse.Sites);
        }

        [Fact]
        public void SecondLocationWithTheSamePathKeepsItsOtherAttributesInItsKey()
        {
            using (TempDir dir = new TempDir())
            {
                string config = HostConfig(dir.Path).Replace("<location path=\"ftp/user1\">",
                    "<location path=\"Site1\" overrideMode=\"Deny\"><system.webServer /></location><location path=\"ftp/user1\">");
                IisConfigParse parse = Parse(dir.Write("applicationHost.config", config), true);
                // A second location with an already used path is keyed path + "/t/t" + its other
                // attributes as name=value. Here that gives "Site1/t/toverrideMode=Deny", so both
                // are kept.
                Assert.Equal(new[] { "Site1", "Site1/t/toverrideMode=Deny" }, parse.Sites[0].Locations.Keys);
            }
        }

        /// <summary>
        /// Writes HKLM through MachineState, so it must run serially with the other machine tests.
        /// </summary>
        [Collection("Machine")]
        public class Online
        {
            [Fact]
            public void OnlineParseFindsHostFileThroughRegistryAndReadsWebConfigAndLiveState()
            {
                using (TempDir dir = new TempDir())
                using (new MachineState().Reg(@"SOFTWARE\Microsoft\InetStp", "InstallPath", dir.Path))
                {
                    // The host file sits under InstallPath\config. Parse gets an empty path and
                    // finds it online through the registry.
                    dir.Write("config/applicationHost.config", HostConfig(dir.Path));
                    dir.Write("site1/web.config", WebConfig);

                    IisConfigParse parse = Parse("", false);

                    Assert.Equal(2, parse.CountProcessedSites);
                    IIsSiteApplication app = parse.Sites[0].Applications[0];
                    // Online, the root application's web.config is parsed into ConfigData as
                    // ConfigType 2. Its location "admin" goes to app.Locations, not ConfigData.
                    IIsConfigNodeData compilation = Assert.Single(app.ConfigData);
                    Assert.Equal(2, compilation.ConfigType);
                    Assert.Equal("debug=true", compilation.DebugAttributesToString());
                    Assert.Equal(new[] { "admin" }, app.Locations.Keys);

                    string State(IIsConfigSite s) => s.ConfigData.Single(n => n.IisSchemaPath == @"\site\state\").Attributes[0].Value;
                    // Live site state is read online: "3" for Site1, whose serverAutoStart is
                    // false, and "1" for ftp.
                    Assert.Equal("3", State(parse.Sites[0]));
                    Assert.Equal("1", State(parse.Sites[1]));
                    // The SSL node is keyed binding\SSLCertHash\ plus the bindingInformation, with
                    // attributes CertHash and StoreName.
                    IIsConfigNodeData ssl = parse.Sites[0].ConfigData.Single(n => n.IisSchemaPath == @"binding\SSLCertHash\*:443:");
                    Assert.Equal("CertHash=414243,StoreName=My", ssl.DebugAttributesToString());

                    // Online, pool status reflects live state: PoolA, with autoStart false, is
                    // STOPPED and PoolB STARTED.
                    Assert.Equal(new[] { PoolStatus.STOPPED, PoolStatus.STARTED }, parse.Pools.Select(p => p.Status));
                }
            }
        }

        [Fact]
        public void SaveToFileWritesSitesPoolsAndDefaultTexts()
        {
            using (TempDir dir = new TempDir())
            {
                IisConfigParse parse = Parse(dir.Write("applicationHost.config", HostConfig(dir.Path)), true);
                string snapshot = Path.Combine(dir.Path, "snapshot.txt");

                Assert.True(parse.SaveToFile(snapshot));

                string[] lines = File.ReadAllLines(snapshot);
                // Each site is one line of tagged fields. It starts with <st001>id\tname and ends
                // with <stappsend001>, and a marker line follows it.
                Assert.StartsWith("<st001>1\tSite1<st002><scf001>1\troot<scf002>name\tSite1<sa000>", lines[0]);
                Assert.Contains("<stend><stloc001>Site1<stloc002>", lines[0]);
                Assert.EndsWith("<stappsend001>", lines[0]);
                Assert.Equal("<#!--- zSITEz -- !#>", lines[1]);
                // Pool lines are tab separated: name, a numeric field, runtime, pipeline,
                // identity.
                Assert.StartsWith("<cfgpool001>PoolA\t0\tv2.0\tClassic\tNetworkService<cfgpool002>", lines[5]);
                // Each default text is found by its marker line and stored on the line right after
                // it.
                int defaults = Array.IndexOf(lines, "<#!--- zSITESDEFAULTTEXTz -- !#>");
                Assert.Equal(parse.DefaultSitesText, lines[defaults + 1]);
                Assert.Equal(parse.DefaultAppPoolsText, lines[Array.IndexOf(lines, "<#!--- zPOOLSDEFAULTTEXTz -- !#>") + 1]);
            }
        }

        [Fact]
        public void DebugParseListsEachLocationWithItsNodes()
        {
            using (TempDir dir = new TempDir())
            {
                // The constructor path is not read by debug_parse_web_config_by_file. Output lists
                // each location key with its node count, then each node as path = attributes. The
                // top level has the empty key.
                string text = new IisConfigParse("unused", true).debug_parse_web_config_by_file(dir.Write("web.config", WebConfig));
                Assert.Equal(" = 1\r\nconfiguration/system.web/compilation = debug=true\r\n" +
                             "admin = 1\r\nconfiguration/location/system.web/authorization/deny = users=?\r\n", text);
            }
        }

        [Fact]
        public void DebugParseKeysEachLocationByItsPathAttribute()
        {
            using (TempDir dir = new TempDir())
            {
                string text = new IisConfigParse("unused", true).debug_parse_web_config_by_file(dir.Write("web.config", @"<configuration>
  <location inheritInChildApplications=""false"" path=""a""><system.webServer><defaultDocument><files><clear /></files></defaultDocument></system.webServer></location>
  <location path=""b""><system.web><httpHandlers><add path=""*.axd"" verb=""*"" /></httpHandlers></system.web></location>
  <location path=""a""><system.web><compilation debug=""true"" /></system.web></location>
</configuration>"));
                // Locations sharing a path are merged under one key in first-seen order. The key
                // is the path attribute even when another attribute comes first, and a node
                // without attributes prints nothing after " = ".
                Assert.Equal("a = 2\r\nconfiguration/location/system.webServer/defaultDocument/files/clear = \r\n" +
                             "configuration/location/system.web/compilation = debug=true\r\n" +
                             "b = 1\r\nconfiguration/location/system.web/httpHandlers/add = path=*.axd,verb=*\r\n", text);
            }
        }
    }
}
