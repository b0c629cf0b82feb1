using System.Security.Principal;
using System.IO;
using System.Security.AccessControl;

namespace MeldaVia
{
    public class NtfsOverIIs
    {
        public string PhysicalPath = "";
        public bool IIsIsUser = false;
        public string IIsActor = "";
        public int IIsPremissions = -1;

        public bool WindowsWrite = false;
        public bool WindowsRead = false;
        public string WindowsActor = "";

        public string IIsSite = "";
        public string IIsApp = "";
        public string IIsVdir = "";
        public int IIsAccess = -1;
        public string Pool = "";
        public int TypePath = NtfsItemType.Unknown;

        public NtfsOverIIs() { }
    }

    public class NtfsItemType
    {
        public const int Unknown = -1;
        public const int File = 0;
        public const int Dir = 1;
    }
}
