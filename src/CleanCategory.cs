using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;

namespace Welraro.JunkCleaner
{
    internal enum CleanRisk { Normal, Caution }

    /// <summary>
    /// One kind of junk: the locations it covers, and what the last scan found there. The scan
    /// and clean run on MainForm's worker threads while the UI thread only reads the totals.
    /// </summary>
    internal sealed class CleanCategory
    {
        private const uint EmptyFlags = 0x1 | 0x2 | 0x4; // SHERB_NOCONFIRMATION | SHERB_NOPROGRESSUI | SHERB_NOSOUND

        public string Title;
        public string Description;
        public GlyphKind Glyph;
        public Color Tint;
        public CleanRisk Risk;
        public bool DefaultChecked;
        public bool IsRecycleBin;
        private readonly List<CleanTarget> _targets = new List<CleanTarget>();
        public readonly List<string> SourcePaths = new List<string>();
        public readonly List<CleanFile> Files = new List<CleanFile>();
        public long SizeBytes;
        public int ItemCount;
        public int DeniedCount;
        public string LastError;
        public bool HasScanned;
        public bool IsScanning;

        [StructLayout(LayoutKind.Sequential)]
        private struct RecycleBinInfo
        {
            public int Size;
            public long Bytes;
            public long Items;
        }

        [DllImport("shell32.dll", EntryPoint = "SHQueryRecycleBinW", CharSet = CharSet.Unicode)]
        private static extern int SHQueryRecycleBin(string rootPath, ref RecycleBinInfo info);

        [DllImport("shell32.dll", EntryPoint = "SHEmptyRecycleBinW", CharSet = CharSet.Unicode)]
        private static extern int SHEmptyRecycleBin(IntPtr owner, string rootPath, uint flags);

        public CleanCategory(string title, string description, GlyphKind glyph, Color tint, CleanRisk risk)
        {
            Title = title;
            Description = description;
            Glyph = glyph;
            Tint = tint;
            Risk = risk;
            // Caution categories must be chosen by the user.
            DefaultChecked = risk == CleanRisk.Normal;
        }

        /// <summary>
        /// Adds a location and the text that the card's tooltip shows for it.
        /// </summary>
        public void Add(CleanTarget target)
        {
            _targets.Add(target);
            SourcePaths.Add(target.ExactFile || target.Pattern == "*" ? target.Path : System.IO.Path.Combine(target.Path, target.Pattern));
        }

        public void Scan()
        {
            // A scan right after a clean comes without MainForm's reset, so it starts from zero.
            Files.Clear();
            SizeBytes = 0;
            ItemCount = 0;
            DeniedCount = 0;
            LastError = null;
            try
            {
                if (IsRecycleBin)
                {
                    RecycleBinInfo info = new RecycleBinInfo();
                    info.Size = Marshal.SizeOf(typeof(RecycleBinInfo));
                    int hr = SHQueryRecycleBin(null, ref info);
                    if (hr < 0) throw new COMException("SHQueryRecycleBin failed", hr);
                    SizeBytes = info.Bytes;
                    ItemCount = (int)info.Items;
                    return;
                }
                for (int i = 0; i < _targets.Count; i++)
                {
                    CleanTarget target = _targets[i];
                    DateTime cutoff = DateTime.UtcNow.AddHours(-target.MinimumAgeHours);
                    if (target.ExactFile)
                    {
                        if (File.Exists(target.Path)) AddFile(new FileInfo(target.Path), cutoff);
                    }
                    else if (Directory.Exists(target.Path))
                    {
                        ScanFolder(target.Path, target, cutoff);
                    }
                }
            }
            catch (Exception exception)
            {
                LastError = exception.Message;
                Log.Write("Scan of " + Title + " failed: " + exception);
            }
            finally
            {
                HasScanned = true;
                IsScanning = false;
            }
        }

        /// <summary>
        /// Walks one folder at a time, so a folder that can't be read is counted and skipped
        /// instead of ending the whole walk.
        /// </summary>
        private void ScanFolder(string folder, CleanTarget target, DateTime cutoff)
        {
            string[] files;
            string[] folders;
            try
            {
                // Junctions and links below the location are not followed: they can loop, or lead
                // out of the junk folder.
                if (folder != target.Path && (File.GetAttributes(folder) & FileAttributes.ReparsePoint) != 0) return;
                files = Directory.GetFiles(folder, target.Pattern);
                folders = target.Recursive ? Directory.GetDirectories(folder) : new string[0];
            }
            catch (DirectoryNotFoundException) { return; }
            catch (FileNotFoundException) { return; }
            catch (UnauthorizedAccessException) { DeniedCount++; return; }
            catch (SecurityException) { DeniedCount++; return; }

            for (int i = 0; i < files.Length; i++)
            {
                AddFile(new FileInfo(files[i]), cutoff);
            }
            for (int i = 0; i < folders.Length; i++)
            {
                ScanFolder(folders[i], target, cutoff);
            }
        }

        private void AddFile(FileInfo info, DateTime cutoff)
        {
            try
            {
                // Files written after the cutoff may still be in use by a running program.
                if (info.LastWriteTimeUtc > cutoff) return;
                Files.Add(new CleanFile(info.FullName, info.Length));
                SizeBytes += info.Length;
                ItemCount++;
            }
            catch (FileNotFoundException) { }
        }

        public CleanResult Clean(Action<int> progress)
        {
            CleanResult result = new CleanResult();
            if (IsRecycleBin)
            {
                result.RecycleBin = true;
                int hr;
                try { hr = SHEmptyRecycleBin(IntPtr.Zero, null, EmptyFlags); }
                catch (Exception exception)
                {
                    Log.Write("Emptying the recycle bin failed: " + exception);
                    hr = -1;
                }
                if (hr >= 0)
                {
                    result.FreedBytes = SizeBytes;
                    result.Deleted = ItemCount;
                }
                else
                {
                    result.Errors++;
                }
                progress(100);
                return result;
            }

            int lastPercent = -1;
            for (int i = 0; i < Files.Count; i++)
            {
                CleanFile file = Files[i];
                try
                {
                    File.Delete(file.Path);
                    result.FreedBytes += file.Size;
                    result.Deleted++;
                }
                catch (IOException) { result.Skipped++; }
                catch (UnauthorizedAccessException) { result.Skipped++; }
                // Only whole percent steps are reported, so a folder of many small files does not
                // flood the UI thread with updates.
                int percent = (i + 1) * 100 / Files.Count;
                if (percent != lastPercent)
                {
                    lastPercent = percent;
                    progress(percent);
                }
            }
            if (lastPercent != 100) progress(100);
            return result;
        }
    }
}
