/*
 * Turns a pool status code into a display word by comparing it with the PoolStatus constants. A
 * code that matches none of them gives "Unknown".
 */
using System.Security.Principal;
using System.Management;


namespace MeldaVia
{
    public static class PoolLib
    {
        public static string ConvertStatus(int ps)
        {
            string res = "Unknown";
            if (PoolStatus.PAUSED == ps)  res = "Paused";
            if (PoolStatus.STARTED == ps) res = "Started";
            if (PoolStatus.STOPPED == ps) res = "Stopped";
            return res;
        }


    }
}
