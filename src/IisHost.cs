/*
 * Reads facts about the IIS host, either on this machine or, when remote is true, on the machine
 * named by conn.Srv through the remote registry. Each registry reader opens HKLM, then a read-only
 * subkey, reads values and disposes both keys in nested using blocks, returning a default when a
 * key or value is missing. The two version readers fall back to the Wow6432Node copy of InetStp
 * when the normal key is absent. GetXMLPathsFromSchema scans a schema file as text to list section
 * names, and GetOSVersion turns this process's OS version numbers into a label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Web.Administration;
using System.DirectoryServices.AccountManagement;
using System.Management;

namespace MeldaVia
{
    public static class IisHost
    {
        /// <summary>
        /// Returns the InstallPath value under InetStp, or an empty string when the key or value is
        /// missing. When remote is true, conn must be non-null because conn.Srv is read directly.
        /// </summary>
        public static string GetConfigPath(bool remote = false, ConnectToUserInfo conn = null)
        {
            string path = "";
            Microsoft.Win32.RegistryKey MyReg = null;
            Microsoft.Win32.RegistryKey MyRemoteReg = null;

            if (remote == true)
            {
                MyRemoteReg = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, conn.Srv);
                MyReg = MyRemoteReg.OpenSubKey("Software\\Microsoft\\InetStp", false);
            }
            else
            { 
                MyReg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\InetStp", false);
            }

            // A using statement accepts a null resource, so in the local case, where MyRemoteReg
            // stays null, only MyReg is disposed.
            using (MyRemoteReg)
            using (MyReg)
            {
                if (MyReg != null)
                {
                    object obj = MyReg.GetValue("InstallPath");
                    if (obj != null) path = (string)obj;
                }
            }
            return path;
        }

        /// <summary>
        /// Reads InstallationType from the Windows NT CurrentVersion key, returning an empty string
        /// when it is missing.
        /// </summary>
        public static string GetServerInstallType(bool remote = false, ConnectToUserInfo conn = null)
        {
            string install_type = "";
            Microsoft.Win32.RegistryKey MyReg = null;
            Microsoft.Win32.RegistryKey MyRemoteReg = null;

            if (remote == true)
            {
                // Remote mode needs conn to be set, and conn.Srv names the machine whose HKLM is
                // opened.
                MyRemoteReg = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, conn.Srv);
                MyReg = MyRemoteReg.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion", false);
            }
            else
            {
                MyReg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion", false);
            }

            using (MyRemoteReg)
            using (MyReg)
            {
                if (MyReg != null)
                {
                    object obj = MyReg.GetValue("InstallationType");
                    if (obj != null) install_type = (string)obj;
                }
            }
            return install_type;
        }

        /// <summary>
        /// Packs the IIS version into one integer as major * 10 + minor. MajorVersion 8 and
        /// MinorVersion 5 give 85, and 10 and 0 give 100. Missing values read as 0, so when no key
        /// is found at all the result is 0.
        /// </summary>
        public static int GetVersion(bool remote = false, ConnectToUserInfo conn = null)
        {
            int res = 0;
            string major = "0";
            string minor = "0";
            Microsoft.Win32.RegistryKey MyReg = null;
            Microsoft.Win32.RegistryKey MyRemoteReg = null;

            if (remote == true)
            {
                MyRemoteReg = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, conn.Srv);
                MyReg = MyRemoteReg.OpenSubKey("Software\\Microsoft\\InetStp", false);
            }
            else
            {
                MyReg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\InetStp", false);
            }

            using (MyRemoteReg)
            using (MyReg)
            {
                if (MyReg != null)
                {
                    // GetValue with a default of 0 returns 0 for a missing value, and
                    // Convert.ToString turns either result into text, which is parsed back to an
                    // int at the end.
                    major = Convert.ToString(MyReg.GetValue("MajorVersion", 0));
                    minor = Convert.ToString(MyReg.GetValue("MinorVersion", 0));
                }
                else
                {
                    // The Wow6432Node copy is tried only when the InetStp key is absent. In remote
                    // mode it is opened from the same remote base key, which is still open inside
                    // this using block.
                    Microsoft.Win32.RegistryKey MyReg64 = (remote == true)
                        ? MyRemoteReg.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\InetStp", false)
                        : Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\InetStp", false);
                    using (MyReg64)
                    {
                        if (MyReg64 != null)
                        {
                            major = Convert.ToString(MyReg64.GetValue("MajorVersion", 0));
                            minor = Convert.ToString(MyReg64.GetValue("MinorVersion", 0));
                        }
                    }
                }
            }

            res = Convert.ToInt32(major) * 10 + Convert.ToInt32(minor);
            return res;
        }

        /// <summary>
        /// Uses the same lookup and Wow6432Node fallback as GetVersion but joins the raw values as
        /// text. Values 10 and 0 give "10.0", and when no key is found the result is "0.0".
        /// </summary>
        public static string GetVersionString(bool remote = false, ConnectToUserInfo conn = null)
        {
            string res = "0.0";
            string major = "0";
            string minor = "0";
            Microsoft.Win32.RegistryKey MyReg = null;
            Microsoft.Win32.RegistryKey MyRemoteReg = null;

            if (remote == true)
            {
                MyRemoteReg = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, conn.Srv);
                MyReg = MyRemoteReg.OpenSubKey("Software\\Microsoft\\InetStp", false);
            }
            else
            {
                MyReg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\InetStp", false);
            }

            using (MyRemoteReg)
            using (MyReg)
            {
                if (MyReg != null)
                {
                    major = Convert.ToString(MyReg.GetValue("MajorVersion", 0));
                    minor = Convert.ToString(MyReg.GetValue("MinorVersion", 0));
                }
                else
                {
                    Microsoft.Win32.RegistryKey MyReg64;
                    if (remote == true)
                    {
                        MyReg64 = MyRemoteReg.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\InetStp", false);
                    }
                    else
                    {
                        MyReg64 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\InetStp", false);
                    }
                    using (MyReg64)
                    {
                        if (MyReg64 != null)
                        {
                            major = Convert.ToString(MyReg64.GetValue("MajorVersion", 0));
                            minor = Convert.ToString(MyReg64.GetValue("MinorVersion", 0));
                        }
                    }
                }
            }

            res = major + '.' + minor;
            return res;
        }

        /// <summary>
        /// Lists section names from a schema XML file by plain text scanning rather than XML
        /// parsing. A file that cannot be read is ignored, which leaves the text empty and so
        /// returns an empty list.
        /// </summary>
        public static List<string> GetXMLPathsFromSchema(string path, string[] exclude = null)
        {
            List<string> paths = new List<string>();
            string sSchema = "";
            try
            {
                using (StreamReader sr = new StreamReader(path))
                {
                    sSchema = sr.ReadToEnd();
                    sr.Close();
                };
            }
            catch { }

            // Each piece after the split starts with the attributes of one sectionSchema element.
            // The text before the first marker is also a piece, but it is dropped below unless it
            // starts with "name".
            string[] SchemaSections = sSchema.Split(new string[] { "<sectionSchema" }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string sect_schema in SchemaSections)
            {
                string s = sect_schema.Trim();
                // Only the part before the first carriage return is kept, so the name must sit on
                // the element's first line and the file must use CR line endings. A piece with no
                // CR, or with a CR at index 0 or 1, is skipped.
                int pos = s.IndexOf("\r", 0);
                if (pos > 1)
                {
                    s = s.Substring(0, pos).Trim();
                    if (s.Substring(0, 4).Equals("name", System.StringComparison.OrdinalIgnoreCase))
                    {
                        // Skips "name" plus one more character, then strips '=', '>' and quotes,
                        // so name="a/b"> becomes a/b.
                        string sName = s.Substring(5).Replace("=", "").Replace(">", "").Replace("\"", "").Trim();
                        // A name that still holds a space or tab, as happens when more attributes
                        // follow on the same line, is dropped.
                        if (sName.IndexOfAny(new char[] { ' ', '\t' }) < 0)
                        {
                            if (exclude != null)
                            {
                                // Exclusion is a case-sensitive substring test. The first match
                                // blanks the name so it is not added. Duplicate names are kept.
                                foreach (string substr in exclude)
                                {
                                    if (sName.Contains(substr))
                                    {
                                        sName = "";
                                        break;
                                    }
                                }
                            }
                            if (sName != "") paths.Add(sName);
                        }
                    }                
                }
            }
            return paths;
        }

        /// <summary>
        /// Returns every value under InetStp\Components as a name/number pair, or an empty list
        /// when the key is absent. No Wow6432Node fallback is tried here.
        /// </summary>
        public static List<IIsIstalledComponents> GetInstalledComponents(bool remote = false, ConnectToUserInfo conn = null)
        {
            List<IIsIstalledComponents> res = new List<IIsIstalledComponents>();
            Microsoft.Win32.RegistryKey MyReg = null;
            Microsoft.Win32.RegistryKey MyRemoteReg = null;

            if (remote == true)
            {
                MyRemoteReg = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, conn.Srv);
                MyReg = MyRemoteReg.OpenSubKey("SOFTWARE\\Microsoft\\InetStp\\Components", false);
            }
            else
            {
                MyReg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\InetStp\\Components");
            }

            using (MyRemoteReg)
            using (MyReg)
            {
                if (MyReg != null)
                {
                    object val;
                    foreach (string keyname in MyReg.GetValueNames())
                    {
                        val = MyReg.GetValue(keyname);
                        // Each non-null value is unboxed directly to int, which fits DWORD
                        // registry data.
                        if (val != null) res.Add(new IIsIstalledComponents(keyname, (int)val));
                    }
                }
            }
            return res;

        }

        /// <summary>
        /// Labels the OS from the running process's Environment.OSVersion only; this method has no
        /// remote mode. Major versions 7 to 9 and those above 10 match no branch and return an
        /// empty string.
        /// </summary>
        public static string GetOSVersion()
        {
            string res = "";
            var v = Environment.OSVersion.Version;
            int _major = v.Major;
            int _minor = v.Minor;
            int _build = v.Build;

            // Windows Server 2003 / XP 64 bit Edition
            if (_major <= 5)
                res = "2003";

            // Windows Server 2008 - 2012 R2
            if (_major == 6)
                switch (_minor)
                {
                    case 0:
                        res = "2008";
                        break;
                    case 1:
                        res = "2008 R2";
                        break;
                    case 2:
                        res = "2012";
                        break;
                    case 3:
                        res = "2012 R2";
                        break;
                    default:
                        res = "Undefined";
                        break;
                }

            // Windows Server 2016/2019	Windows 10
            if (_major == 10)
                switch (_minor)
                {
                    case 0:
                        res = "2016/Win10";
                        // Build 17700 falls inside the range and gives "2019", while build 14000
                        // or 18000 keeps "2016/Win10".
                        if (_build >= 17623 && _build <= 17999 )
                            res = "2019";
                        break;
                    default:
                        res = "Undefined";
                        break;
                }
            return res;
        }
    }
}
