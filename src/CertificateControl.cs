/*
 * Defines shared result codes and SSL certificate types. StateResultConst gives numbered outcomes
 * for operations, SslStoreItem pairs a certificate store with a file-name prefix, and SslConst
 * holds the .pfx password.
 */
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using Microsoft.Web.Administration;

namespace MeldaVia {
    #region STATE RESULT CONSTANTS

    /// <summary>
    /// Codes run from 0 to 12 with no gaps, so casting to int is stable; a default, unset value is
    /// OK, which is 0.
    /// </summary>
    public enum StateResultConst {
        OK = 0,
        Error = 1,
        Denied = 2,
        Exists = 3,
        NotFound = 4,
        Found = 5,
        Undefined = 6,
        NotCreated = 7,
        Created = 8,
        FolderNotFound = 9,
        NotChanged = 10,
        NotExists = 11,
        NotOK = 12
    };

    #endregion

    #region CERTIFICATE SERVICE

    #region STRUCTURE STORE ITEM

    public struct SslStoreItem {
        public StoreName storeName;
        public string filePrefix;
    }

    public static class SslConst {
        /// <summary>
        /// Password for .pfx certificate files.
        /// </summary>
        public const string PFX_PASSWORD = "PFX_PASSWORD_PLACEHOLDER";
    }
    #endregion
    #endregion
}
