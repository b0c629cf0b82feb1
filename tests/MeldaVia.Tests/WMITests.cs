using System.IO;
using System.Linq;
using System.Management;
using Xunit;

namespace MeldaVia.Tests
{
    /// <summary>
    /// Sets WMI_REPOSITORY for the process, so these tests run serially.
    /// </summary>
    [Collection("Machine")]
    public class WMITests
    {
        /// <summary>
        /// Read through WMI_REPOSITORY: root\cimv2 only, with two Win32_Service objects and one
        /// Win32_OperatingSystem.
        /// </summary>
        private const string Repository = @"<repository>
  <namespace name=""root\cimv2"">
    <object path=""Win32_Service.Name='W3SVC'""><property name=""State"" value=""Running"" /><property name=""StartMode"" value=""Auto"" /></object>
    <object path=""Win32_Service.Name='WAS'""><property name=""State"" value=""Running"" /><property name=""StartMode"" value=""Auto"" /></object>
    <object path=""Win32_OperatingSystem=@""><property name=""Caption"" value=""Server"" /></object>
  </namespace>
</repository>";

        /// <summary>
        /// Arguments alternate name and value, so an odd count runs past the end.
        /// </summary>
        private static IIsConfigNodeData Node(params string[] pairs)
        {
            IIsConfigNodeData node = new IIsConfigNodeData();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                node.Attributes.Add(new IIsConfigAttribute { Name = pairs[i], Value = pairs[i + 1] });
            }
            return node;
        }

        [Fact]
        public void ConnectQueryAndSetAttributesThroughTheRepository()
        {
            using (TempDir dir = new TempDir())
            using (new MachineState().Env("WMI_REPOSITORY", dir.Write("repository.xml", Repository)))
            {
                WMI local = new WMI();
                Assert.Equal(StateResultConst.OK, local.Connect().State);
                StateResultObject services = local.GetCollection("SELECT * FROM Win32_Service");
                Assert.Equal(StateResultConst.OK, services.State);
                // The query returns only the two Win32_Service objects, not the operating system
                // entry.
                Assert.Equal(2, ((ManagementObjectCollection)services.Result).Count);

                // Changes are written to the repository file, so the second connection below sees
                // them.
                Assert.Equal(StateResultConst.OK, local.SetAttrByLocation("Win32_Service.Name='W3SVC'", Node("State", "Stopped", "StartMode", "Manual")).State);

                WMI remote = new WMI("localhost", "admin", "pwd");
                // A host with credentials is not treated as local, even when named "localhost".
                Assert.False(remote.UseLocalhost);
                // The namespace is passed with a leading backslash.
                Assert.Equal(StateResultConst.OK, remote.Connect(@"\root\cimv2").State);
                ManagementObject w3svc = ((ManagementObjectCollection)remote.GetCollection("SELECT * FROM Win32_Service").Result).First();
                Assert.Equal("Stopped", w3svc.Properties["State"].Value);
                Assert.Equal("Manual", w3svc.Properties["StartMode"].Value);
            }
        }

        [Fact]
        public void UnknownAttributeOrNamespaceGivesError()
        {
            using (TempDir dir = new TempDir())
            using (new MachineState().Env("WMI_REPOSITORY", dir.Write("repository.xml", Repository)))
            {
                WMI wmi = new WMI();
                // A namespace absent from the repository fails to connect. The same instance can
                // then connect to the default.
                Assert.Equal(StateResultConst.Error, wmi.Connect(@"\root\WebAdministration").State);
                Assert.Equal(StateResultConst.OK, wmi.Connect().State);
                StateResultObject res = wmi.SetAttrByLocation("Win32_Service.Name='W3SVC'", Node("State", "Stopped", "NoSuch", "1"));
                Assert.Equal(StateResultConst.Error, res.State);
                // One unknown attribute fails the whole set: the file is unchanged, including the
                // valid State.
                Assert.Equal(Repository, File.ReadAllText(Path.Combine(dir.Path, "repository.xml")));
            }
        }
    }
}
