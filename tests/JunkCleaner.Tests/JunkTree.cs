using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

// The tests point process-wide environment variables at their own trees, so they run one at a
// time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welraro.JunkCleaner.Tests
{
    /// <summary>
    /// A made folder tree with TEMP, SystemRoot, LOCALAPPDATA, ProgramData and XDG_DATA_HOME
    /// pointed into it, restored and removed on Dispose.
    /// </summary>
    internal sealed class JunkTree : IDisposable
    {
        private static readonly string[] Variables = { "TEMP", "SystemRoot", "LOCALAPPDATA", "ProgramData", "XDG_DATA_HOME" };
        private static readonly string[] Folders = { "temp", "windows", "local", "programdata", "xdg" };
        private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();
        private readonly List<string> _locked = new List<string>();
        public readonly string Root;

        public JunkTree()
        {
            Root = Path.Combine(Path.GetTempPath(), "junktree-" + Guid.NewGuid().ToString("N"));
            for (int i = 0; i < Variables.Length; i++)
            {
                _saved[Variables[i]] = Environment.GetEnvironmentVariable(Variables[i]);
                string folder = Path.Combine(Root, Folders[i]);
                Directory.CreateDirectory(folder);
                Environment.SetEnvironmentVariable(Variables[i], folder);
            }
        }

        /// <summary>
        /// Writes a file of the given size below the tree, last written ageHours ago.
        /// </summary>
        public string File(long size, int ageHours, params string[] segments)
        {
            string path = Path.Combine(Root, Path.Combine(segments));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = new FileStream(path, FileMode.Create)) stream.SetLength(size);
            System.IO.File.SetLastWriteTime(path, DateTime.Now.AddHours(-ageHours));
            return path;
        }

        /// <summary>
        /// Makes a file that even root can't delete, where the file system allows it.
        /// </summary>
        public bool Lock(string path)
        {
            if (!RunChattr("+i", path)) return false;
            _locked.Add(path);
            return true;
        }

        private static bool RunChattr(string flag, string path)
        {
            try
            {
                using (Process process = Process.Start(new ProcessStartInfo("chattr", flag + " \"" + path + "\"") { UseShellExecute = false }))
                {
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch { return false; }
        }

        public void Dispose()
        {
            foreach (KeyValuePair<string, string> pair in _saved) Environment.SetEnvironmentVariable(pair.Key, pair.Value);
            for (int i = 0; i < _locked.Count; i++) RunChattr("-i", _locked[i]);
            try { Directory.Delete(Root, true); } catch { }
        }
    }
}
