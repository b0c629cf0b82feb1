using System;
using System.Linq;
using System.Threading;
using MeldaVia;

namespace MeldaVia.Example
{
    /// <summary>
    /// The library's example: Example.exe CONFIG SNAPSHOT [--online] parses an applicationHost.config, prints the
    /// sites, pools, folders and errors it found, then saves the snapshot.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Usage errors exit with 2, kept apart from 1 (snapshot not saved) and 0 (saved).
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example.exe CONFIG SNAPSHOT [--online]");
                return 2;
            }

            // Parsing is offline unless "--online" appears among the arguments, in any position,
            // even where CONFIG or SNAPSHOT is expected.
            IisConfigParse parse = new IisConfigParse(args[0], !args.Contains("--online"));
            parse.Run();
            // Run returns before parsing ends, so poll IsRunning every 50 ms. The lists below are
            // complete only once it reports false.
            while (parse.IsRunning())
            {
                Thread.Sleep(50);
            }

            foreach (IIsConfigSite site in parse.Sites)
            {
                Console.WriteLine("site " + site.ID + " " + site.SiteName);
                foreach (IIsSiteApplication app in site.Applications)
                {
                    Console.WriteLine("  application " + app.Path + " -> " + app.PhysicalPath + " (pool " + app.Pool + ")");
                    foreach (IIsSiteVirtualDirectory vdir in app.VirtualDir)
                    {
                        Console.WriteLine("    virtual directory " + vdir.Path + " -> " + vdir.PhysicalPath);
                    }
                }
            }
            foreach (IIsConfigPool pool in parse.Pools)
            {
                Console.WriteLine("pool " + pool.PoolName + ": identity " + pool.Identity + ", status " + PoolLib.ConvertStatus(pool.Status));
            }
            foreach (string folder in parse.Folders)
            {
                Console.WriteLine("folder " + folder);
            }
            // Only entries in the Error state are printed. Other states recorded in SRO are
            // skipped.
            foreach (StateResultObject sro in parse.SRO.Where(s => s.State == StateResultConst.Error))
            {
                Console.WriteLine("error in " + sro.ItemDescription + ": " + sro.Message);
            }

            bool saved = parse.SaveToFile(args[1]);
            Console.WriteLine((saved ? "snapshot saved: " : "snapshot not saved: ") + args[1]);
            // Exit code 0 only when the snapshot was written.
            return saved ? 0 : 1;
        }
    }
}
