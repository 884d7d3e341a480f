/*
 * Reaches into MainForm's private fields and protected handlers by reflection to check the summary
 * labels, selection links, rescans and a confirmed clean against files written into a JunkTree.
 * Each test creates the form inside RunOnUiThread and shows it. It then waits through WaitForIdle
 * until _hasScanned is set and _busy is clear before asserting. Field and method names are passed
 * as strings, so renaming a private member of MainForm or its controls breaks these tests at run
 * time, not at compile time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Welraro.JunkCleaner.Tests
{
    /// <summary>
    /// Drives the window as Program creates it: shown, scanning on its own, with the message
    /// loop pumped on a UI thread of its own.
    /// </summary>
    public sealed class MainFormTests
    {
        /// <summary>
        /// Non-public instance members, the binding every field and handler below is looked up
        /// with.
        /// </summary>
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        private static void RunOnUiThread(ThreadStart body)
        {
            Exception failure = null;
            // The exception is caught on the worker and rethrown on the test thread after Join,
            // because an exception escaping a plain thread would end the process instead of
            // failing the test.
            Thread thread = new Thread(delegate()
            {
                try { body(); }
                catch (Exception exception) { failure = exception; }
            });
            // WinForms controls and modal message boxes need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null) throw new Exception("UI thread failed", failure);
        }

        private static T Get<T>(object owner, string field)
        {
            // A misspelled or renamed field makes GetField return null, and this line then throws
            // NullReferenceException.
            return (T)owner.GetType().GetField(field, Hidden).GetValue(owner);
        }

        private static void Call(object target, Type declaring, string method, object argument)
        {
            // The declaring type is given explicitly, so OnClick is looked up on Control, where it
            // is declared.
            declaring.GetMethod(method, Hidden).Invoke(target, new object[] { argument });
        }

        private static void WaitUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // DoEvents keeps the form's message queue moving while polling every 10 ms; after 30
            // seconds a TimeoutException ends the test instead of hanging it.
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(30)) throw new TimeoutException();
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private static void WaitForIdle(MainForm form)
        {
            // Idle means the form has finished at least one scan and is not busy now.
            WaitUntil(delegate { return Get<bool>(form, "_hasScanned") && !Get<bool>(form, "_busy"); });
        }

        private static CleanerCard Card(MainForm form, string title)
        {
            CleanerCard[] cards = Get<CleanerCard[]>(form, "_cards");
            for (int i = 0; i < cards.Length; i++) if (cards[i].Category.Title == title) return cards[i];
            throw new InvalidOperationException(title);
        }

        private static string Summary(MainForm form)
        {
            // Joins number, unit and selection text into the "number unit | selection" shape the
            // assertions compare.
            return Get<Label>(form, "_sizeNumberLabel").Text + " " + Get<Label>(form, "_sizeUnitLabel").Text + " | " + Get<Label>(form, "_selectionLabel").Text;
        }

        [Fact]
        public void ScansOnOpenAndSummaryFollowsTheSelection()
        {
            using (JunkTree tree = new JunkTree())
            {
                // Checked by default are this 300000-byte old temp file and the 7000-byte log:
                // 307000 / 1024 ≈ 299.8 KB, shown as 300 KB.
                tree.File(300000, 48, "temp", "old.tmp");
                tree.File(7000, 0, "windows", "Logs", "a.log");
                tree.File(10000, 0, "windows", "Prefetch", "APP.pf");
                RunOnUiThread(delegate
                {
                    using (MainForm form = new MainForm())
                    {
                        form.Show();
                        WaitForIdle(form);
                        Assert.Equal(CleanCatalog.Create().Count, Get<CleanerCard[]>(form, "_cards").Length);
                        Assert.Equal("就绪", Get<StatusBadge>(form, "_badge").Text);
                        RoundButton clean = Get<RoundButton>(form, "_cleanButton");
                        // The temporary files and logs are checked by default; prefetch is not.
                        Assert.Equal("300 KB | 已选 7 项 / 共 10 项", Summary(form));
                        Assert.True(clean.Enabled);
                        ToolTip tips = Get<ToolTip>(form, "_toolTip");
                        // The prefetch card's tooltip must contain its source pattern, built with
                        // the platform's path separator.
                        Assert.Contains(Path.Combine("windows", "Prefetch", "*.pf"), tips.GetToolTip(Card(form, "预读取文件")));

                        Card(form, "预读取文件").Toggle();
                        // Adding the 10000-byte prefetch file gives 317000 / 1024 ≈ 309.6 KB,
                        // shown as 310 KB.
                        Assert.Equal("310 KB | 已选 8 项 / 共 10 项", Summary(form));

                        // Invoking the protected OnClick raises Click as a mouse click would,
                        // without the link having to be on screen.
                        Call(Get<TextLink>(form, "_clearAllLink"), typeof(Control), "OnClick", EventArgs.Empty);
                        Assert.Equal("0 B | 未选择清理项目", Summary(form));
                        Assert.False(clean.Enabled);

                        Call(Get<TextLink>(form, "_selectAllLink"), typeof(Control), "OnClick", EventArgs.Empty);
                        // Selecting all ten adds only empty categories, so the size stays at 310
                        // KB.
                        Assert.Equal("310 KB | 已选 10 项 / 共 10 项", Summary(form));
                        Assert.True(clean.Enabled);
                    }
                });
            }
        }

        [Fact]
        public void F5AndTheRescanButtonScanAgain()
        {
            using (JunkTree tree = new JunkTree())
            {
                RunOnUiThread(delegate
                {
                    using (MainForm form = new MainForm())
                    {
                        form.Show();
                        WaitForIdle(form);
                        // With an empty tree every checked category measures 0 B, but the default
                        // seven stay selected.
                        Assert.Equal("0 B | 已选 7 项 / 共 10 项", Summary(form));

                        tree.File(2048, 0, "windows", "Logs", "new.log");
                        // F5 must mark the form busy before returning, since _busy is read before
                        // any further messages are pumped.
                        Call(form, typeof(MainForm), "OnKeyDown", new KeyEventArgs(Keys.F5));
                        Assert.True(Get<bool>(form, "_busy"));
                        WaitForIdle(form);
                        // The new 2048-byte log shows as 2.00 KB.
                        Assert.Equal("2.00 KB | 已选 7 项 / 共 10 项", Summary(form));

                        tree.File(1024, 0, "windows", "Logs", "more.log");
                        Call(Get<RoundButton>(form, "_rescanButton"), typeof(Control), "OnClick", EventArgs.Empty);
                        WaitForIdle(form);
                        // Both logs are counted, 2048 + 1024 = 3072 bytes, shown as 3.00 KB.
                        Assert.Equal(2, Card(form, "系统日志").Category.ItemCount);
                        Assert.Equal("3.00 KB | 已选 7 项 / 共 10 项", Summary(form));
                    }
                });
            }
        }

        [Fact]
        public void ConfirmedCleanRemovesSelectedFilesAndEmptiesTheRecycleBin()
        {
            using (JunkTree tree = new JunkTree())
            {
                string old = tree.File(4096, 48, "temp", "old.tmp");
                string young = tree.File(4096, 1, "temp", "young.tmp");
                string prefetch = tree.File(2048, 0, "windows", "Prefetch", "APP.pf");
                string trashed = tree.File(8192, 0, "xdg", "Trash", "files", "gone.bin");
                RunOnUiThread(delegate
                {
                    using (MainForm form = new MainForm())
                    {
                        form.Show();
                        WaitForIdle(form);
                        // The recycle bin is a Caution category and starts unchecked, so it is
                        // toggled on before cleaning.
                        Card(form, "回收站").Toggle();

                        // The confirmation is a modal message box; a timer on this thread answers
                        // it with Yes, as a user would.
                        string prompt = null;
                        System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer();
                        answer.Interval = 100;
                        answer.Tick += delegate
                        {
                            foreach (Form open in Application.OpenForms)
                            {
                                if (open == form) continue;
                                prompt = open.Text;
                                Button yes = FindYes(open);
                                if (yes == null) continue;
                                answer.Stop();
                                yes.PerformClick();
                                return;
                            }
                        };
                        answer.Start();
                        // OnClick does not return until the confirmation closes; the timer's ticks
                        // run inside that modal loop on this same thread.
                        Call(Get<RoundButton>(form, "_cleanButton"), typeof(Control), "OnClick", EventArgs.Empty);
                        answer.Dispose();
                        WaitForIdle(form);

                        // prompt holds the title of the last form other than the main window that
                        // the timer saw.
                        Assert.Equal("确认清理 - 垃圾清理程序", prompt);
                        // Freed space is the 4096-byte old temp file plus the 8192-byte trash
                        // file, 12288 bytes or 12.0 KB; the 1-hour temp file is too young, and
                        // prefetch was never checked.
                        Assert.False(File.Exists(old));
                        Assert.False(File.Exists(trashed));
                        Assert.True(File.Exists(young));
                        Assert.True(File.Exists(prefetch));
                        Assert.Equal("清理完成", Get<StatusBadge>(form, "_badge").Text);
                        Assert.Equal("释放 12.0 KB · 文件已清理", Get<Label>(form, "_progressLabel").Text);
                        Assert.Equal(0, Card(form, "回收站").Category.ItemCount);
                    }
                });
            }
        }

        /// <summary>
        /// Mono's message box is a form whose buttons carry their captions, not a DialogResult.
        /// </summary>
        private static Button FindYes(Control control)
        {
            // Depth-first over child controls; the first button captioned exactly "Yes" wins, and
            // null while none exists lets the timer try again on its next tick.
            foreach (Control child in control.Controls)
            {
                Button button = child as Button;
                if (button != null && button.Text == "Yes") return button;
                Button inner = FindYes(child);
                if (inner != null) return inner;
            }
            return null;
        }

        [Fact]
        public void HeaderPressAndCloseButtonWork()
        {
            using (JunkTree tree = new JunkTree())
            {
                RunOnUiThread(delegate
                {
                    using (MainForm form = new MainForm())
                    {
                        form.Show();
                        WaitForIdle(form);
                        // A press on the header hands the drag to the system through user32.
                        Call(form, typeof(MainForm), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 200, 40, 0));

                        Call(Get<ChromeButton>(form, "_closeButton"), typeof(Control), "OnClick", EventArgs.Empty);
                        // Closing may hide or dispose the form, and either counts; WaitUntil pumps
                        // messages until one happens.
                        WaitUntil(delegate { return !form.Visible || form.IsDisposed; });
                    }
                });
            }
        }
    }
}
