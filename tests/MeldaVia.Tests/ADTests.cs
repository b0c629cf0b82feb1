using System;
using Xunit;

namespace MeldaVia.Tests
{
    /// <summary>
    /// Runs in the "Machine" collection because it changes USERDNSDOMAIN for the whole process.
    /// </summary>
    [Collection("Machine")]
    public class ADTests
    {
        [Fact]
        public void OutsideADomainTheServerIsNotInActiveDirectory()
        {
            using (new MachineState().Env("USERDNSDOMAIN", null))
            {
                AD ad = new AD();
                StateResultObject res = ad.ItServerInActiveDirectory();
                Assert.Equal(StateResultConst.NotExists, res.State);
                // The result is also recorded in ad.SRO, exactly once and as the same object.
                Assert.Same(res, Assert.Single(ad.SRO));
            }
        }

        [Fact]
        public void InADomainTheServerIsInActiveDirectoryWithTheCurrentUser()
        {
            using (new MachineState().Env("USERDNSDOMAIN", "CORP.EXAMPLE"))
            {
                StateResultObject res = new AD().ItServerInActiveDirectory();
                Assert.Equal(StateResultConst.Exists, res.State);
                Assert.Contains(Environment.UserName, res.Message);
            }
        }

        [Fact]
        public void ConnectionInfoNamingAnotherDomainIsNotInActiveDirectory()
        {
            using (new MachineState().Env("USERDNSDOMAIN", "CORP.EXAMPLE"))
            {
                // A domain in the connection info that differs from USERDNSDOMAIN gives NotExists,
                // even inside a domain.
                ConnectToUserInfo ctui = new ConnectToUserInfo { AD = true, Dom = "OTHER.EXAMPLE", Srv = "web1" };
                Assert.Equal(StateResultConst.NotExists, new AD().ItServerInActiveDirectory(ctui).State);
            }
        }

        [Fact]
        public void AMachineContextDoesNotPutTheServerInActiveDirectory()
        {
            using (new MachineState().Env("USERDNSDOMAIN", null))
            {
                // AD = false gives NotExists even though a server name is set.
                ConnectToUserInfo ctui = new ConnectToUserInfo { AD = false, Srv = "web1" };
                Assert.Equal(StateResultConst.NotExists, new AD().ItServerInActiveDirectory(ctui).State);
            }
        }
    }
}
