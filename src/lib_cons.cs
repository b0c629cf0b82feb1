namespace MeldaVia
{
    public static class GA_SPACE
    {
        public static string LogPrefix = "ga";
        public static string LogPrefixIIS = "ga-iis";
        public static string LogPrefixUSERS = "ga-users";
        public static string LogPrefixNTFS = "ga-ntfs";
        public static string TMP_GA_IIS_FILE = "ga-tmp-iis.dat";
        public static string GA_IIS_FILE = "ga-iis.dat";
        public static string GA_USERS_FILE = "ga-users.dat";
        public static string GA_NTFS_FILE = "ga-ntfs.dat";
        public static string GA_DATA_FILE = "gagent.data";
        public static string GA_DATA_INFO = "ga-info.dat";
        public static string SIG_FTP_LOCATION = "location/system.ftpServer";
        /// <summary>
        /// A marker string written into data files to separate the groups section. Readers must
        /// match it exactly.
        /// </summary>
        public static string SIG_GROUPS_IN_FILE = "[<--- GROUPS --->] 22724";
    }

    public static class IEMT_SPACE
    {
        public static long KB = 1024L;
        /// <summary>
        /// MB equals 1024 * KB and GB equals 1024 * MB.
        /// </summary>
        public static long MB = 1048576L;
        public static long GB = 1073741824L;
        public static string LogPrefix = "iemt";
        public static string LogPrefixSRO = "sro";
        public static string LogPrefixAnalize = "anh";
    }

    public static class PoolStatus
    {
        public static int UNKNOWN = 0;
        public static int STARTED = 1;
        public static int STOPPED = 2;
        public static int PAUSED = 3;
    }

    public static class PoolManaged
    {
        public static string UNKNOWN = "unknown";
        public static string CLASSIC = "Classic";
        public static string INTEGRATED = "Integrated";
        public static string NEW_0 = "new0";
        public static string NEW_1 = "new1";
    }

    public static class POOL_INFO
    {
        public static string DEFAULT_POOL_NAME = "IEMT Default Pool";
        /// <summary>
        /// An empty value means the pool has no managed runtime.
        /// </summary>
        public static string NONE_ASPNET = "";
        public static string DEFAULT_ASPNET = "v2.0";
        public static string POOL_VER_NOT_FOUND = "ver. N/A";
    }

    public static class IIS_STATE
    {
        public static string S_STARTED = "started";
        public static string S_STARTING = "starting";
        /// <summary>
        /// These spellings are compared as string values, so changing them breaks matching against
        /// stored data.
        /// </summary>
        public static string S_STOPED = "stoped";
        public static string S_STOPING = "stoping";
        public static string S_PAUSED = "paused";
        public static string S_UNKNOWN = "unknown";

        /// <summary>
        /// These numbers do not follow the same order as PoolStatus, so never convert one set into
        /// the other by value.
        /// </summary>
        public static int I_STARTING = 0;
        public static int I_STARTED = 1;
        public static int I_STOPING = 2;
        public static int I_STOPED = 3;
        public static int I_UNKNOWN = 4;
        /// <summary>
        /// PAUSED uses 37 rather than continuing the sequence, so treat these values as fixed
        /// codes, not a range.
        /// </summary>
        public static int I_PAUSED = 37;
    }

    public static class IIS_APP_HOST_VALID_CONFIG
    {
        public static string VC_CONFIG = "<configuration>";
        public static string VC_CONFIG_SECTIONS = "<configSections>";
        public static string VC_CONFIG_APPHOST = "system.applicationHost";
    }
}
