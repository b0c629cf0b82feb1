/*
 * Holds fixed names and markers for reading and writing IIS configuration. The names cover the IIS
 * config files, the schema files and the site/application path. Small integer codes tell config
 * kinds and site item kinds apart. Two sets of delimiter strings mark sections in a saved text
 * file, and a not-found name and id stand in for missing site data. No member holds state; every
 * value is a compile-time constant.
 */
namespace MeldaVia {
    #region IIS FILES FOR CONFIGURATION AND LOGS

    /// <summary>
    /// These are the three files kept in the IIS server configuration folder; the names are matched
    /// as plain strings, so any path must be joined on separately.
    /// </summary>
    public static class IisConfigNames {
        public const string ADMINISTRATION = "administration.config";
        public const string APPLICATION = "applicationHost.config";
        public const string REDIRECTION = "redirection.config";
    }

    /// <summary>
    /// Values start at 1, so an unset int field (0) matches neither kind and can be told apart from
    /// a real choice.
    /// </summary>
    public static class IisConfigTypes {
        public const int HostConfig = 1;
        public const int WebConfig = 2;
    }

    /// <summary>
    /// IIS default data setting.
    /// </summary>
    public static class IisDefaultData {
        /// <summary>
        /// constant, returned when a name of IIS site is not found or is empty
        /// </summary>
        public const string SITE_NAME_NOT_FOUND = "sitename_not_found";
        /// <summary>
        /// This is a string, not a number, so it must be compared as text; a numeric id of 0
        /// formatted with ToString gives "0", which does not equal it.
        /// </summary>
        public const string SITE_ID_NOT_FOUND = "000";
    }
    /// <summary>
    /// Every delimiter wraps a different inner tag in the same "&lt;#!--- z" and "z -- !#&gt;"
    /// frame, and "&lt;#" appears only at the start. So no delimiter occurs inside another. For
    /// example, splitting on DELIMITER_APPLICATIONS ("zAPPz") never cuts
    /// DELIMITER_APPLICATIONS_FIRST ("zAPPFIRSTz").
    /// </summary>
    public static class IisGaSavedFile {
        public const string DELIMITER_SITES = "<#!--- zSITEz -- !#>";
        public const string DELIMITER_APPLICATIONS = "<#!--- zAPPz -- !#>";
        public const string DELIMITER_APPLICATIONS_FIRST = "<#!--- zAPPFIRSTz -- !#>";
        public const string DELIMITER_VIRTUAL_DIRS = "<#!--- zVDIRz -- !#>";
        public const string DELIMITER_VIRTUAL_DIRS_FIRST = "<#!--- zVDIRFIRSTz -- !#>";
        public const string DELIMITER_VIRTUAL_DIRS_END = "<#!--- zVDIRENDz -- !#>";
        public const string DELIMITER_VIRTUAL_DIRS_FILE = "<#!--- zVDIRFILEENDz -- !#>";
        public const string DELIMITER_SITE_LOCATIONS_VDIR_FIRST = "<#!--- zVDIRFIRSTLOCATIONSz -- !#>";
        public const string DELIMITER_SITE_LOCATIONS_VDIR = "<#!--- zVDIRLOCDATz -- !#>";
        public const string DELIMITER_CONFIG_DATA = "<#!--- zCFGDATAz -- !#>";
        public const string DELIMITER_SITE_LOCATIONS = "<#!--- zSITELOCz -- !#>";
        public const string DELIMITER_SITE_LOCATIONS_DATA = "<#!--- zSITELOCDATAz -- !#>";
        public const string DELIMITER_SITE_LOC_KEY = "<#!--- zSITELOCKEYz -- !#>";
        public const string DELIMITER_SITE_LOC_INNER = "<#!--- zSITELOCINNERz -- !#>";
        public const string DELIMITER_POOLS = "<#!--- zPOOLSz -- !#>";
        public const string DELIMITER_POOLS_DEFAULT_TEXT = "<#!--- zPOOLSDEFAULTTEXTz -- !#>";
        public const string DELIMITER_APPS_DEFAULT_TEXT = "<#!--- zAPPSDEFAULTTEXTz -- !#>";
        public const string DELIMITER_SITES_DEFAULT_TEXT = "<#!--- zSITESDEFAULTTEXTz -- !#>";
        public const string DELIMITER_VDIRS_DEFAULT_TEXT = "<#!--- zVDIRSDEFAULTTEXTz -- !#>";
        public const string DELIMITER_WEB_IIS_HOST_TEXT = "<#!--- zWEBIISHOSTTEXTz -- !#>";
        public const string DELIMITER_SITE_LOCATIONS_APP = "<#!--- zAPPSITELOCz -- !#>";
        public const string DELIMITER_SITE_LOCATIONS_APP_KEY = "<#!--- zAPPSITELOCKEYz -- !#>";
        public const string DELIMITER_SITE_LOCATIONS_APP_END = "<#!--- zAPPSITELOCKEYENDz -- !#>";

        #region for file format in version < 7.1.1.xxx
        /// <summary>
        /// These short tags mark the sections of each site and pool line that SaveToFile writes.
        /// </summary>
        public const string ST001 = "<st001>";
        /// <summary>
        /// Each tag opens with "&lt;" and closes with "&gt;" and has no other angle brackets, so no
        /// tag can appear inside another. For example, "&lt;stend&gt;" is not found within
        /// "&lt;stappend&gt;". Most tags come in numbered pairs, such as ST001 and ST002.
        /// </summary>
        public const string ST002 = "<st002>";
        public const string SCF001 = "<scf001>";
        public const string SCF002 = "<scf002>";
        public const string STEND = "<stend>";
        public const string SA000 = "<sa000>";
        public const string STLOC001 = "<stloc001>";
        public const string STLOC002 = "<stloc002>";
        public const string LOCCFG001 = "<loccfg001>";
        public const string LOCCFG002 = "<loccfg002>";
        public const string LOCCFGATT000 = "<loccfgatt000>";
        public const string STLOCEND = "<stlocend>";
        public const string STAPPSEND001 = "<stappsend001>";
        public const string STAPP001 = "<stapp001>";
        public const string STAPP002 = "<stapp002>";
        public const string STAPPEND = "<stappend>";
        public const string STAPPLOCST001 = "<stapplocst001>";
        public const string STAPPLOCST002 = "<stapplocst002>";
        public const string STAPPVD001 = "<stappvd001>";
        public const string STAPPVD002 = "<stappvd002>";
        public const string STAPPVDEND001 = "<stappvdend001>";
        public const string STAPPVDEND002 = "<stappvdend002>";
        public const string STLOCAPVD001 = "<stlocapvd001>";
        public const string STLOCAPVD002 = "<stlocapvd002>";
        public const string APPLOCST001 = "<applocst001>";
        public const string APPLOCST002 = "<applocst002>";
        public const string CFGPOOL001 = "<cfgpool001>";
        public const string CFGPOOL002 = "<cfgpool002>";
        #endregion
    }
    /// <summary>
    /// Codes 1 to 4 tell what a path inside a site points to; 0 is not assigned, so it matches no
    /// kind of item.
    /// </summary>
    public static class IisItemInSite {
        public const int Application = 1;
        public const int VirtualDirectory = 2;
        public const int Directory = 3;
        public const int File = 4;
    }
    /// <summary>
    /// All members except the last are schema file names of the kind kept in the IIS schema folder.
    /// </summary>
    public static class IisShemaNames {
        public const string ASPNET = "ASPNET_schema.xml";
        public const string FTP = "Ftp_schema.xml";
        public const string FX = "FX_schema.xml";
        public const string IIS = "IIS_schema.xml";
        public const string NETFX40 = "NetFx40_IIS_schema_update.xml";
        public const string NETFX45 = "NetFx45_IIS_schema_update.xml";
        public const string REWRITE = "rewrite_schema.xml";
        public const string RSCAEXT = "rscaext.xml";
        public const string WEBDAV = "WebDAV_schema.xml";
        /// <summary>
        /// Unlike the file names above, this is an element path: the application element nested in
        /// a site element in applicationHost.config.
        /// </summary>
        public const string XML_SITE_APP = "site/application";
    }
    #endregion
}
