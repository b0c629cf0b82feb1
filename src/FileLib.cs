using System;
using System.IO;
using System.Text;
using MeldaVia.Properties;
using System.Xml.XPath;
using System.Security.Principal;
using System.Diagnostics;

namespace MeldaVia
{
    public static class FileLib
    {
        public static string GetTempDir()
        {
            // The machine TEMP is tried first, then TMP, and if neither names an existing
            // directory the fixed Windows temp folder is used.
            string temp = "";
            try
            {
                temp = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine);
                if (String.IsNullOrEmpty(temp))
                {
                    temp = Environment.GetEnvironmentVariable("TMP", EnvironmentVariableTarget.Machine);
                }
                // Directory.Exists returns false for a null path, so a missing TMP also falls
                // through to the fixed folder.
                if (Directory.Exists(temp) == false)
                {
                    temp = "c:\\windows\\temp\\";
                }
            }
            catch
            {
                temp = "c:\\windows\\temp\\";
            }

            return temp;
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file. State stays Error unless the write
        /// completes; a null data array throws again while the catch builds its message.
        /// </summary>
        public static StateResultObject SaveBin( string file_name, byte[] data)
        {
            StateResultObject SRO = new StateResultObject( StateResultConst.Undefined, "", null, "");
            SRO.State = StateResultConst.Error;
            SRO.ItemDescription = SysAppInfo.GetMethodName();

            try
            {
                using (FileStream fs = new FileStream(file_name, FileMode.Create))
                {
                    fs.Write(data, 0, data.Length);
                    fs.Close();
                }
                SRO.State = StateResultConst.OK;
                SRO.Message = "Saved binary (length " + data.Length + ") : " + file_name;
            }
            catch (Exception e)
            {
                SRO.Message = "Data not saved to binary (length " + data.Length + ") : " + file_name;
                SRO.Result = e;
                SRO.TypeResult = e.GetType();
            }

            return SRO;
        }

        /// <summary>
        /// On NotFound or Error, data is left null. The reported length is taken from FileInfo
        /// before the read, so on failure it still shows the size on disk.
        /// </summary>
        public static StateResultObject LoadBin( string file_name, out byte[] data)
        {
            StateResultObject SRO = new StateResultObject(StateResultConst.Undefined, "", null, "");
            SRO.State = StateResultConst.Error;
            SRO.ItemDescription = SysAppInfo.GetMethodName();

            long length = 0;
            data = null;

            if (File.Exists(file_name))
            {
                FileInfo fInfo = new FileInfo(file_name);
                length = fInfo.Length;

                try
                {
                    data = File.ReadAllBytes(file_name);
                    SRO.State = StateResultConst.OK;
                    SRO.Message = "Loaded binary (length " + length + ") : " + file_name;
                }
                catch (Exception e)
                {
                    SRO.Message = "Data not loaded from binary (length " + length + ") : " + file_name;
                    SRO.Result = e;
                    SRO.TypeResult = e.GetType();
                }
            }
            else
            {
                SRO.State = StateResultConst.NotFound;
                SRO.Message = "File not found : " + file_name;
            }
            return SRO;
        }

        public static StateResultObject LoadCompressFile(string file_name, string path_to_extract, string password)
        {
            StateResultObject SRO = new StateResultObject(StateResultConst.Undefined, "", null, "");
            SRO.State = StateResultConst.Error;
            SRO.ItemDescription = SysAppInfo.GetMethodName();

            try
            {
                // An existing target directory is wiped and recreated so the archive lands in an
                // empty folder. A missing one is left for the archiver to create.
                if (Directory.Exists(path_to_extract))
                {
                    Directory.Delete(path_to_extract, true);
                    Directory.CreateDirectory(path_to_extract);
                }

                // The archiver exe and its dll are written next to the application from embedded
                // resources, so that folder must be writable.
                string TMP_EXEinstall = AppDomain.CurrentDomain.BaseDirectory + @"\" + @"7z.exe";
                string TMP_DLLinstall = AppDomain.CurrentDomain.BaseDirectory + @"\" + @"7z.dll";

                SaveBin( TMP_EXEinstall, Resources.archEXE);
                SaveBin( TMP_DLLinstall, Resources.archDLL);

                ProcessStartInfo proc_info = new ProcessStartInfo();
                proc_info.FileName = TMP_EXEinstall;
                // "e" extracts every file into one folder without its stored paths, so two entries
                // with the same name overwrite each other because -y answers yes to every prompt.
                proc_info.Arguments = " e -y ";

                if (String.IsNullOrEmpty(password) == false)
                    proc_info.Arguments += " " + QuoteArgument("-p" + password) + " ";

                proc_info.Arguments += " \"" + file_name + "\"";
                proc_info.Arguments += " -o\"" + path_to_extract + "\"";
                proc_info.WindowStyle = ProcessWindowStyle.Hidden;

                int exit_code = 0;
                using (Process proc = Process.Start(proc_info))
                {
                    // The call waits with no timeout. An archiver that hangs, for example while
                    // waiting for a password, blocks the caller.
                    proc.WaitForExit();
                    exit_code = proc.ExitCode;
                }

                // The temporary archiver files are removed only on this path. An exception thrown
                // earlier leaves them in place.
                if (File.Exists(TMP_DLLinstall))
                {
                    File.Delete(TMP_DLLinstall);
                }
                if (File.Exists(TMP_EXEinstall))
                {
                    File.Delete(TMP_EXEinstall);
                }

                // Exit code 1 is a warning from the archiver and still counts as success here.
                // Exit code 2 or higher is reported as failure.
                if (exit_code >= 2)
                {
                    SRO.Message = "File not loaded: " + file_name + ". Info code: " + exit_code.ToString();
                    return SRO;
                }

                SRO.State = StateResultConst.OK;
                SRO.Message = "File loaded: " + file_name;
            }
            catch (Exception e)
            {
                SRO.Message = "File not loaded: " + file_name + ". Info: " + e.ToString();
                SRO.Result = e;
                SRO.TypeResult = e.GetType();
            }

            return SRO;
        }

        /// <summary>
        /// The source_as_dir argument is not read by this method. A directory source is handled
        /// because -r recurses into it.
        /// </summary>
        public static StateResultObject SaveCompressFile(string file_name, string source_file_path, string password, bool source_as_dir = false)
        {
            StateResultObject SRO = new StateResultObject(StateResultConst.Undefined, "", null, "");
            SRO.State = StateResultConst.Error;
            SRO.ItemDescription = SysAppInfo.GetMethodName();
            long file_size = 0;

            try
            {
                string TMP_EXEinstall = AppDomain.CurrentDomain.BaseDirectory + @"\" + @"7z.exe";
                string TMP_DLLinstall = AppDomain.CurrentDomain.BaseDirectory + @"\" + @"7z.dll";

                SaveBin( TMP_EXEinstall, Resources.archEXE);
                SaveBin(TMP_DLLinstall, Resources.archDLL);

                // Any old archive is deleted first; otherwise "a" would add files into it rather
                // than create a fresh one.
                if (File.Exists(file_name))
                    File.Delete(file_name);

                ProcessStartInfo proc_info = new ProcessStartInfo();
                proc_info.FileName = TMP_EXEinstall;
                proc_info.Arguments = " a -mx9 -r -y ";

                if (String.IsNullOrEmpty(password) == false)
                    proc_info.Arguments += " " + QuoteArgument("-p" + password) + " ";

                proc_info.Arguments += "\"" + file_name + "\"";
                proc_info.Arguments += " \"" + source_file_path + "\"";
                proc_info.WindowStyle = ProcessWindowStyle.Hidden;

                int exit_code = 0;
                using (Process proc = Process.Start(proc_info))
                {
                    proc.WaitForExit();
                    exit_code = proc.ExitCode;
                }

                if (File.Exists(TMP_DLLinstall))
                    File.Delete(TMP_DLLinstall);
                if (File.Exists(TMP_EXEinstall))
                    File.Delete(TMP_EXEinstall);

                if (exit_code >= 2)
                {
                    SRO.Message = "File not saved: " + file_name + ". Info code: " + exit_code.ToString();
                    return SRO;
                }

                // If the archiver reports success but no file exists, the size is reported as 0.
                if (File.Exists(file_name))
                {
                    FileInfo f_zip = new FileInfo(file_name);
                    file_size = f_zip.Length;
                }

                SRO.State = StateResultConst.OK;
                SRO.Message = "File saved: " + file_name + ". Size (bytes): " + file_size.ToString();
            }
            catch (Exception e)
            {
                SRO.Message = "File not saved: " + file_name + ". Info: " + e.ToString();
                SRO.Result = e;
                SRO.TypeResult = e.GetType();
            }

            return SRO;
        }

        /// <summary>
        /// The search covers all subdirectories and the first match wins, and enumeration order is
        /// not specified. An empty string means the directory is missing or no file matched.
        /// </summary>
        public static string FindFileExact(string path_search, string name_search)
        {
            string res = "";

            if (Directory.Exists(path_search))
            {
                string[] files = Directory.GetFiles(path_search, name_search, SearchOption.AllDirectories);
                if (files.Length >= 1)
                {
                    res = files[0];
                }
            }

            return res;
        }

        /// <summary>
        /// Wraps the value in quotes using the Windows command-line parsing rules. A run of
        /// backslashes is doubled when a quote follows it. Example: a\"b becomes "a\\\"b".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (ch == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                    sb.Append('"');
                }
                else
                {
                    sb.Append('\\', backslashes);
                    sb.Append(ch);
                }
                backslashes = 0;
            }
            // Trailing backslashes are doubled so the closing quote is not escaped. Example: c:\
            // becomes "c:\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }
}
