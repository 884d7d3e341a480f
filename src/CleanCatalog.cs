using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Welraro.JunkCleaner
{
    /// <summary>
    /// The categories the window offers, in card order: two columns of five.
    /// </summary>
    internal static class CleanCatalog
    {
        /// <summary>
        /// Builds a fresh list on each call and reads the environment variables again, so a
        /// location whose base variable is unset is missing from this list only. The order of the
        /// Add calls is the card order.
        /// </summary>
        public static List<CleanCategory> Create()
        {
            List<CleanCategory> categories = new List<CleanCategory>();

            CleanCategory temp = new CleanCategory("系统临时文件", "程序运行留下的临时文件", GlyphKind.Folder, Color.FromArgb(10, 128, 122), CleanRisk.Normal);
            // Temporary files younger than a day may still belong to a running program.
            AddFolder(temp, "TEMP", "*", true, 24);
            // The Windows temp folder gets the same one-day limit as the user temp folder. Every
            // other location has no age limit.
            AddFolder(temp, "SystemRoot", "*", true, 24, "Temp");
            categories.Add(temp);

            CleanCategory browser = new CleanCategory("浏览器缓存", "Chrome 与 Edge 的网页缓存", GlyphKind.Globe, Color.FromArgb(37, 117, 204), CleanRisk.Normal);
            AddFolder(browser, "LOCALAPPDATA", "*", true, 0, "Google", "Chrome", "User Data", "Default", "Cache");
            AddFolder(browser, "LOCALAPPDATA", "*", true, 0, "Google", "Chrome", "User Data", "Default", "Code Cache");
            AddFolder(browser, "LOCALAPPDATA", "*", true, 0, "Microsoft", "Edge", "User Data", "Default", "Cache");
            AddFolder(browser, "LOCALAPPDATA", "*", true, 0, "Microsoft", "Edge", "User Data", "Default", "Code Cache");
            categories.Add(browser);

            CleanCategory update = new CleanCategory("系统更新缓存", "已下载的 Windows 更新包", GlyphKind.Update, Color.FromArgb(46, 139, 87), CleanRisk.Normal);
            AddFolder(update, "SystemRoot", "*", true, 0, "SoftwareDistribution", "Download");
            categories.Add(update);

            CleanCategory reports = new CleanCategory("错误报告", "程序崩溃后的错误报告", GlyphKind.WarningDoc, Color.FromArgb(214, 120, 32), CleanRisk.Normal);
            AddFolder(reports, "ProgramData", "*", true, 0, "Microsoft", "Windows", "WER", "ReportArchive");
            AddFolder(reports, "ProgramData", "*", true, 0, "Microsoft", "Windows", "WER", "ReportQueue");
            // This takes the whole user WER folder with all its subfolders, not only an archive
            // and a queue as for the machine-wide reports.
            AddFolder(reports, "LOCALAPPDATA", "*", true, 0, "Microsoft", "Windows", "WER");
            categories.Add(reports);

            CleanCategory thumbnails = new CleanCategory("缩略图缓存", "资源管理器的图片预览缓存", GlyphKind.Photo, Color.FromArgb(142, 84, 196), CleanRisk.Normal);
            // Non-recursive, so only thumbcache files lying directly in the Explorer folder are
            // counted.
            AddFolder(thumbnails, "LOCALAPPDATA", "thumbcache_*.db", false, 0, "Microsoft", "Windows", "Explorer");
            categories.Add(thumbnails);

            CleanCategory logs = new CleanCategory("系统日志", "系统组件写下的日志文件", GlyphKind.Document, Color.FromArgb(84, 110, 122), CleanRisk.Normal);
            AddFolder(logs, "SystemRoot", "*.log", true, 0, "Logs");
            categories.Add(logs);

            CleanCategory dumps = new CleanCategory("内存转储文件", "蓝屏与崩溃时的内存转储", GlyphKind.Chip, Color.FromArgb(200, 64, 82), CleanRisk.Caution);
            // The exact-file form ignores pattern and recursion, and the file is listed only if it
            // exists at scan time.
            AddExactFile(dumps, "SystemRoot", "MEMORY.DMP");
            AddFolder(dumps, "SystemRoot", "*.dmp", false, 0, "Minidump");
            AddFolder(dumps, "LOCALAPPDATA", "*.dmp", false, 0, "CrashDumps");
            categories.Add(dumps);

            CleanCategory delivery = new CleanCategory("传递优化缓存", "更新分发时缓存的数据", GlyphKind.Box, Color.FromArgb(0, 137, 167), CleanRisk.Normal);
            AddFolder(delivery, "SystemRoot", "*", true, 0, "ServiceProfiles", "NetworkService", "AppData", "Local", "Microsoft", "Windows", "DeliveryOptimization", "Cache");
            categories.Add(delivery);

            CleanCategory prefetch = new CleanCategory("预读取文件", "加速程序启动的预读数据", GlyphKind.Bolt, Color.FromArgb(202, 146, 20), CleanRisk.Caution);
            AddFolder(prefetch, "SystemRoot", "*.pf", false, 0, "Prefetch");
            categories.Add(prefetch);

            CleanCategory recycle = new CleanCategory("回收站", "永久删除回收站中的文件", GlyphKind.Trash, Color.FromArgb(96, 108, 118), CleanRisk.Caution);
            // This category gets no targets. Scan and Clean use the shell's recycle bin calls
            // instead.
            recycle.IsRecycleBin = true;
            categories.Add(recycle);

            return categories;
        }

        /// <summary>
        /// Adds a folder below the base that an environment variable names. Windows always sets
        /// these variables; a base that is unset leaves the location out. The path is joined from
        /// segments because Mono's directory walks take no backslashes.
        /// </summary>
        private static void AddFolder(CleanCategory category, string baseVariable, string pattern, bool recursive, int minimumAgeHours, params string[] segments)
        {
            string path = BasePath(baseVariable, segments);
            if (path != null) category.Add(new CleanTarget(path, pattern, recursive, false, minimumAgeHours));
        }

        /// <summary>
        /// Adds a single file by its full path rather than a folder walk.
        /// </summary>
        private static void AddExactFile(CleanCategory category, string baseVariable, params string[] segments)
        {
            string path = BasePath(baseVariable, segments);
            if (path != null) category.Add(new CleanTarget(path, "*", false, true, 0));
        }

        private static string BasePath(string baseVariable, string[] segments)
        {
            string basePath = Environment.GetEnvironmentVariable(baseVariable);
            if (string.IsNullOrEmpty(basePath)) return null;
            string[] parts = new string[segments.Length + 1];
            parts[0] = basePath;
            Array.Copy(segments, 0, parts, 1, segments.Length);
            // With SystemRoot set to C:\Windows and the single segment "Minidump", this gives
            // C:\Windows\Minidump.
            return Path.Combine(parts);
        }
    }
}
