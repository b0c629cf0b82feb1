/*
 * Numeric WMI flags for access control: an inherited-entry flag and file-right bits, joined with
 * bitwise OR, e.g. READ|WRITE = 3.
 */
using System.Management;

namespace MeldaVia {
    #region WMI CONSTANTS

    public static class WMI_ACL {
        public const int INHERITED = 16;
    }
    /// <summary>
    /// The bits do not overlap, so DELETE|TRAVERSE = 0x10020 keeps both rights.
    /// </summary>
    public static class WMI_FILE_RIGHTS {
        public const int READ = 0x0001;
        public const int WRITE = 0x0002;
        public const int APPEND = 0x0004;
        public const int DELETE = 0x10000;
        public const int TRAVERSE = 0x0020;
    }
    #endregion
}
