using System;

namespace MeldaVia
{
    public static class Other
    {
        /// <summary>
        /// Copies the raw UTF-16 code units, two bytes per char, with no BOM. Example: "AB" becomes
        /// 4 bytes.
        /// </summary>
        public static byte[] GetBytesFromStr(string str)
        {
            byte[] Result = new byte[str.Length * sizeof(char)];
            Buffer.BlockCopy(str.ToCharArray(), 0, Result, 0, Result.Length);
            return Result;
        }

        public static String GetStringFromBytes(byte[] bytes)
        {
            // An odd trailing byte cannot form a char and is dropped: only the bytes that the
            // char buffer holds are copied.
            char[] Results = new char[bytes.Length / sizeof(char)];
            Buffer.BlockCopy(bytes, 0, Results, 0, Results.Length * sizeof(char));
            return new string(Results);
        }
    }
}
