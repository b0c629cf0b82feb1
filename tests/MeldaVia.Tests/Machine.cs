using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace MeldaVia.Tests
{
    /// <summary>
    /// Tests that change Mono's registry or the process environment run one at a time in this collection.
    /// </summary>
    [CollectionDefinition("Machine", DisableParallelization = true)]
    public class MachineCollection { }

    /// <summary>
    /// Sets registry values and environment variables for one test and puts the old ones back on Dispose.
    /// </summary>
    public sealed class MachineState : IDisposable
    {
        /// <summary>
        /// Undo actions, run newest first on Dispose.
        /// </summary>
        private readonly List<Action> undo = new List<Action>();

        public MachineState Reg(string key, string name, object value)
        {
            // Find the first key on the path that does not exist. Deleting only that key's tree on
            // undo removes everything CreateSubKey adds below it and nothing that existed before.
            string[] parts = key.Split('\\');
            for (int i = 1; i <= parts.Length; i++)
            {
                string created = string.Join("\\", parts, 0, i);
                if (Registry.LocalMachine.OpenSubKey(created) == null)
                {
                    undo.Add(() => Registry.LocalMachine.DeleteSubKeyTree(created, false));
                    break;
                }
            }
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            {
                // Captured before the write. Null means the value did not exist, so undo deletes
                // it instead of restoring it.
                object old = k.GetValue(name);
                undo.Add(() =>
                {
                    using (RegistryKey u = Registry.LocalMachine.OpenSubKey(key, true))
                    {
                        // The key may already be gone when this runs, so there is nothing to
                        // restore.
                        if (u == null) return;
                        if (old == null) u.DeleteValue(name, false); else u.SetValue(name, old);
                    }
                });
                k.SetValue(name, value);
            }
            return this;
        }

        public MachineState Env(string name, string value)
        {
            // Null means unset. Restoring null removes the variable again.
            string old = Environment.GetEnvironmentVariable(name);
            undo.Add(() => Environment.SetEnvironmentVariable(name, old));
            Environment.SetEnvironmentVariable(name, value);
            return this;
        }

        public void Dispose()
        {
            // Reverse order means the same name changed twice ends with its first old value.
            undo.Reverse();
            undo.ForEach(a => a());
        }
    }

    /// <summary>
    /// A fresh folder under the temp path, removed on Dispose.
    /// </summary>
    public sealed class TempDir : IDisposable
    {
        /// <summary>
        /// A GUID per instance, so tests never share a folder.
        /// </summary>
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "meldavia-" + Guid.NewGuid().ToString("N"));

        public TempDir() { Directory.CreateDirectory(Path); }

        public string Write(string relative, string text)
        {
            string full = System.IO.Path.Combine(Path, relative);
            // The relative path may hold subfolders, so they are created before the file is
            // written.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
            File.WriteAllText(full, text);
            return full;
        }

        public void Dispose()
        {
            // Recursive delete. A folder already removed is tolerated.
            if (Directory.Exists(Path)) Directory.Delete(Path, true);
        }
    }
}
