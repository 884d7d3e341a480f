/*
 * Checks that categories from CleanCatalog.Create measure and delete the right files, inside a
 * JunkTree whose environment variables point the catalog's locations into a temporary folder. Each
 * test writes files of known sizes and ages and finds a category by its Title. It then runs Scan,
 * and sometimes Clean, and compares SizeBytes, ItemCount and the CleanResult counters with sums
 * worked out from those files. Tests that need an undeletable file rely on JunkTree.Lock and drop
 * those checks when it fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Welraro.JunkCleaner.Tests
{
    public sealed class CleanCatalogTests
    {
        /// <summary>
        /// Linear search by exact Title; an unknown title throws with that title as its message, so
        /// a renamed category fails the test by name rather than with a null reference.
        /// </summary>
        private static CleanCategory Find(List<CleanCategory> categories, string title)
        {
            for (int i = 0; i < categories.Count; i++) if (categories[i].Title == title) return categories[i];
            throw new InvalidOperationException(title);
        }

        [Fact]
        public void ScanAppliesAgePatternRecursionAndExactFiles()
        {
            using (JunkTree tree = new JunkTree())
            {
                // The 48- and 30-hour-old temp files make up the expected 3000 bytes and 2 items,
                // the nested one included, while the 4000-byte file only 2 hours old stays out.
                tree.File(1000, 48, "temp", "old.tmp");
                tree.File(2000, 30, "temp", "nested", "deeper", "old.tmp");
                tree.File(4000, 2, "temp", "young.tmp");
                // Only thumbcache_32.db (100 bytes) is expected to match: the iconcache file has
                // another name, and the 400-byte thumbcache sits one folder deeper in sub.
                tree.File(100, 0, "local", "Microsoft", "Windows", "Explorer", "thumbcache_32.db");
                tree.File(200, 0, "local", "Microsoft", "Windows", "Explorer", "iconcache_32.db");
                tree.File(400, 0, "local", "Microsoft", "Windows", "Explorer", "sub", "thumbcache_64.db");
                // Expected dumps are MEMORY.DMP plus Minidump's a.dmp, 5000 + 600 = 5600 bytes
                // over 2 items; a.txt is left out.
                tree.File(5000, 0, "windows", "MEMORY.DMP");
                tree.File(600, 0, "windows", "Minidump", "a.dmp");
                tree.File(700, 0, "windows", "Minidump", "a.txt");
                List<CleanCategory> categories = CleanCatalog.Create();

                CleanCategory temp = Find(categories, "系统临时文件");
                temp.Scan();
                Assert.Equal(3000, temp.SizeBytes);
                Assert.Equal(2, temp.ItemCount);
                Assert.True(temp.HasScanned);
                Assert.Null(temp.LastError);

                CleanCategory thumbnails = Find(categories, "缩略图缓存");
                thumbnails.Scan();
                Assert.Equal(100, thumbnails.SizeBytes);
                Assert.Equal(1, thumbnails.ItemCount);

                CleanCategory dumps = Find(categories, "内存转储文件");
                dumps.Scan();
                Assert.Equal(5600, dumps.SizeBytes);
                Assert.Equal(2, dumps.ItemCount);

                // A scan after a clean comes without the window's reset and must not add up.
                dumps.Scan();
                Assert.Equal(5600, dumps.SizeBytes);
                // Files.Count staying at 2 shows each Scan rebuilds its file list rather than
                // appending to it.
                Assert.Equal(2, dumps.Files.Count);
            }
        }

        [Fact]
        public void UnsetBaseLeavesLocationsOutAndCautionStartsUnchecked()
        {
            using (JunkTree tree = new JunkTree())
            {
                // With ProgramData unset, error reports are left with one source path, yet the
                // catalog still yields all 10 categories.
                Environment.SetEnvironmentVariable("ProgramData", null);
                tree.File(300, 0, "local", "Microsoft", "Windows", "WER", "r.wer");
                List<CleanCategory> categories = CleanCatalog.Create();
                Assert.Equal(10, categories.Count);

                CleanCategory reports = Find(categories, "错误报告");
                Assert.Single(reports.SourcePaths);
                reports.Scan();
                Assert.Equal(300, reports.SizeBytes);

                for (int i = 0; i < categories.Count; i++)
                {
                    // Default selection follows risk exactly: Normal categories start checked and
                    // every other risk starts unchecked.
                    Assert.Equal(categories[i].Risk == CleanRisk.Normal, categories[i].DefaultChecked);
                }
                Assert.Equal(CleanRisk.Caution, Find(categories, "回收站").Risk);
                Assert.Equal(CleanRisk.Caution, Find(categories, "预读取文件").Risk);
            }
        }

        [Fact]
        public void CleanDeletesScannedFilesAndSkipsOnesThatCannotBeDeleted()
        {
            using (JunkTree tree = new JunkTree())
            {
                // Expected 4500 = 1000 + 3000 (the CBS subfolder included) + 500 for the .log
                // files; keep.txt's 50 bytes are not counted.
                string first = tree.File(1000, 0, "windows", "Logs", "a.log");
                string second = tree.File(3000, 0, "windows", "Logs", "CBS", "b.log");
                string other = tree.File(50, 0, "windows", "Logs", "keep.txt");
                string stuck = tree.File(500, 0, "windows", "Logs", "stuck.log");
                // Lock fails where chattr is missing or not permitted; its result only decides
                // whether the skip checks below run.
                bool locked = tree.Lock(stuck);
                CleanCategory logs = Find(CleanCatalog.Create(), "系统日志");
                logs.Scan();
                Assert.Equal(4500, logs.SizeBytes);

                List<int> reported = new List<int>();
                CleanResult result = logs.Clean(delegate(int percent) { reported.Add(percent); });

                Assert.False(File.Exists(first));
                Assert.False(File.Exists(second));
                Assert.True(File.Exists(other));
                // Progress must end at 100 whether or not a file was skipped.
                Assert.Equal(100, reported[reported.Count - 1]);
                if (locked)
                {
                    // The locked file is skipped without failing the clean, and a fresh scan finds
                    // only it: 500 bytes, one item.
                    Assert.Equal(4000, result.FreedBytes);
                    Assert.Equal(2, result.Deleted);
                    Assert.Equal(1, result.Skipped);
                    Assert.True(File.Exists(stuck));
                    logs.Scan();
                    Assert.Equal(500, logs.SizeBytes);
                    Assert.Equal(1, logs.ItemCount);
                }
            }
        }

        [Fact]
        public void RecycleBinIsMeasuredAndEmptiedThroughTheShell()
        {
            using (JunkTree tree = new JunkTree())
            {
                // Trash under XDG_DATA_HOME: the two payload files give 2000 bytes and 2 items,
                // while the 60-byte .trashinfo under info is not counted but must still be gone
                // after Clean.
                tree.File(1200, 0, "xdg", "Trash", "files", "a.bin");
                tree.File(800, 0, "xdg", "Trash", "files", "folder", "b.bin");
                string info = tree.File(60, 0, "xdg", "Trash", "info", "a.bin.trashinfo");
                CleanCategory recycle = Find(CleanCatalog.Create(), "回收站");
                Assert.True(recycle.IsRecycleBin);

                recycle.Scan();
                Assert.Null(recycle.LastError);
                Assert.Equal(2000, recycle.SizeBytes);
                Assert.Equal(2, recycle.ItemCount);

                int last = -1;
                CleanResult result = recycle.Clean(delegate(int percent) { last = percent; });
                Assert.True(result.RecycleBin);
                Assert.Equal(0, result.Errors);
                Assert.Equal(2000, result.FreedBytes);
                Assert.Equal(2, result.Deleted);
                Assert.Equal(100, last);
                Assert.False(File.Exists(info));
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(tree.Root, "xdg", "Trash", "files")));
            }
        }

        [Fact]
        public void RecycleBinThatCannotBeEmptiedCountsAsAnError()
        {
            using (JunkTree tree = new JunkTree())
            {
                string stuck = tree.File(100, 0, "xdg", "Trash", "files", "stuck.bin");
                // Without a lockable file the test returns here and passes with nothing checked.
                if (!tree.Lock(stuck)) return;
                CleanCategory recycle = Find(CleanCatalog.Create(), "回收站");
                recycle.Scan();
                CleanResult result = recycle.Clean(delegate(int percent) { });
                // A bin that cannot be emptied reports one error and credits no bytes or
                // deletions, even though Scan had measured the file.
                Assert.Equal(1, result.Errors);
                Assert.Equal(0, result.FreedBytes);
                Assert.Equal(0, result.Deleted);
            }
        }
    }
}
