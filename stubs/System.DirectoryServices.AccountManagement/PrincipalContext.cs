// Stand-in for System.DirectoryServices.AccountManagement, the Active Directory client, which Mono lacks and which
// works on Windows only. A machine context always opens; a domain context opens only where this machine is in a
// domain, which it reads from USERDNSDOMAIN (set by Windows for a domain logon), and a name given must be that domain.
// It holds only the members that MeldaVia calls.
using System;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine = 0,
        Domain = 1
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType) : this(contextType, null) { }

        /// <summary>
        /// Throws for a domain context where no domain answers: this machine is in none, or in another than name.
        /// </summary>
        public PrincipalContext(ContextType contextType, string name)
        {
            ContextType = contextType;
            if (contextType == ContextType.Domain)
            {
                string domain = Environment.GetEnvironmentVariable("USERDNSDOMAIN");
                if (String.IsNullOrEmpty(domain))
                {
                    throw new InvalidOperationException("The server could not be contacted: this machine is in no domain.");
                }
                if (name != null && !name.Equals(domain, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("The server could not be contacted: no domain " + name + ".");
                }
            }
        }

        public ContextType ContextType { get; private set; }

        public void Dispose() { }
    }

    public class UserPrincipal
    {
        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public Guid? Guid { get; private set; }

        /// <summary>
        /// The user this process runs as.
        /// </summary>
        public static UserPrincipal Current
        {
            get { return new UserPrincipal { Name = Environment.UserName, DisplayName = Environment.UserName }; }
        }
    }
}
