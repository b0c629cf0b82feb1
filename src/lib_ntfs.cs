using System;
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

    /// <summary>
    /// One record of a folder walk: the full path, File or Dir, and for a file its size in bytes
    /// and last write time.
    /// </summary>
    public class NtfsItem
    {
        public string FullName = "";
        public int ItemType = NtfsItemType.Unknown;
        public long Size = 0;
        public DateTime LastWrite;

        public NtfsItem(FileSystemInfo fs)
        {
            FullName = fs.FullName;
            LastWrite = fs.LastWriteTime;
            ItemType = NtfsItemType.Dir;
            if (fs is FileInfo file)
            {
                ItemType = NtfsItemType.File;
                Size = file.Length;
            }
        }

        /// <summary>
        /// The record as one tab-separated line: path, type, size, last write time.
        /// </summary>
        public string ValueString()
        {
            return FullName + "\t" + ItemType + "\t" + Size + "\t" + LastWrite.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
