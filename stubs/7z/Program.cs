// Stand-in for 7-Zip's Windows program 7z.exe, which cannot run here: it hands its arguments unchanged to Debian's
// 7z (package p7zip-full) and returns its exit code.
using System.Diagnostics;
using System.Linq;

namespace SevenZipStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Mono splits the argument line as a shell does, so each argument goes in single quotes.
            string line = string.Join(" ", args.Select(a => "'" + a.Replace("'", "'\\''") + "'"));
            using (Process p = Process.Start(new ProcessStartInfo("7z", line) { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
