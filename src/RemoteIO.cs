using System;
using System.IO;

namespace MeldaVia
{
    public static class RemoteIO
    {
        public static bool ValidPhysPath(string path)
        {
            bool res = false;

            // A local path needs at least three characters, such as C:\, and a UNC path starting
            // with \\ is rejected.
            if (String.IsNullOrEmpty(path) == false && path.Length >= 3 && path.Substring(0, 2).Equals(@"\\") == false)
            {
                res = true;
            }

            return res;
        }

        public static string ReplaceWindowsDisk(string path, string shared_path)
        {
            string res = "";

            if (ValidPhysPath(path))
            {
                // Only the single letter before the first colon is used. Example: D:\web with
                // server srv gives \\srv\D$\web.
                int pos = path.IndexOf(":");
                if (pos > 0)
                {
                    string tail = path.Substring(pos + 1);
                    string disk = path.Substring(pos - 1, 1);
                    res = @"\\" + shared_path + @"\" + disk + "$" + tail;
                }
            }

            return res;
        }

        public static bool DirExists(string path, ConnectToUserInfo ctui)
        {
            bool res = false;

            if (ValidPhysPath(path))
            {
                // ctui must not be null here. The check goes through the administrative disk
                // share, so the caller needs admin rights on the target.
                string remote_path = ReplaceWindowsDisk(path, ctui.Srv);
                try
                {
                    res = Directory.Exists(remote_path);
                }
                catch
                {
                    res = false;
                }
            }

            return res;
        }

        public static bool DirCreate(string path, ConnectToUserInfo ctui)
        {
            bool res = false;

            if (ValidPhysPath(path))
            {
                string remote_path = ReplaceWindowsDisk(path, ctui.Srv);
                try
                {
                    Directory.CreateDirectory(remote_path);
                    res = true;
                }
                catch
                {
                    res = false;
                }
            }

            return res;
        }
    }
}
