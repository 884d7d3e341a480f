/*
 * Builds and runs a single frameless window that scans a fixed list of cleanup categories and
 * deletes the files in the ones the user selects. The constructor loads the catalog from
 * CleanCatalog and creates one CleanerCard per category, keeping each card and its category at the
 * same index. A scan starts once the window is shown and again on request. Scans and cleans run on
 * a background thread that reaches the controls only through Post, which queues work onto the UI
 * thread. A shared _busy flag locks the links, cards and buttons while a job runs, and the summary
 * is rebuilt from category totals when the job ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Welraro.JunkCleaner
{
    /// <summary>
    /// Form with no system frame. Everything outside the two card panels and the chrome buttons is
    /// painted in OnPaintBackground and OnPaint.
    /// </summary>
    internal sealed class MainForm : Form
    {
        /// <summary>
        /// Client size at 96 DPI. Every hard-coded coordinate in this form assumes this size, and
        /// AutoScaleMode.Dpi scales the child controls from it.
        /// </summary>
        private const int DesignWidth = 900;
        private const int DesignHeight = 580;
        /// <summary>
        /// Height of the painted header band in unscaled pixels. It sets both the header gradient
        /// and the area where a left press drags the window.
        /// </summary>
        private const int HeaderHeight = 100;
        /// <summary>
        /// Window message and hit-test code sent from OnMouseDown, so that Windows treats a press
        /// in the header like a press on a title bar.
        /// </summary>
        private const int WmNclButtonDown = 0xA1;
        private const int HtCaption = 0x2;

        /// <summary>
        /// Filled once in the constructor. Its order is the order of _cards, and every loop pairs
        /// _categories[i] with _cards[i].
        /// </summary>
        private readonly List<CleanCategory> _categories = new List<CleanCategory>();
        private CleanerCard[] _cards;
        private Image _logo;
        private Icon _appIcon;
        private ToolTip _toolTip;
        private CardPanel _listCard;
        private CardPanel _summaryCard;
        private StatusBadge _badge;
        private TextLink _selectAllLink;
        private TextLink _clearAllLink;
        private Label _sizeNumberLabel;
        private Label _sizeUnitLabel;
        private Label _selectionLabel;
        private Label _progressLabel;
        private Label _scanInfoLabel;
        private Label _diskLabel;
        private Label _noteLabel;
        private StepBar _stepBar;
        private RoundButton _cleanButton;
        private RoundButton _rescanButton;
        private ChromeButton _minimizeButton;
        private ChromeButton _closeButton;

        private Font _titleFont;
        private Font _subtitleFont;
        private Font _adminFont;
        private Font _cardTitleFont;
        private Font _cardSubFont;
        private Font _summaryTitleFont;
        private Font _sizeNumberFont;
        private Font _sizeUnitFont;
        private Font _selectionFont;
        private Font _progressFont;
        private Font _noteTitleFont;
        private Font _noteFont;
        private Font _diskFont;
        private Font _footerFont;
        private Font _footerBoldFont;

        /// <summary>
        /// True while a scan or clean is running. StartScan and StartClean set it before their
        /// worker starts, and FinishScan and FinishClean clear it. Every user action that would
        /// start another job or change the selection checks it first.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// These two flags tell the two kinds of busy apart. _scanning gates UpdateScanProgress,
        /// and _cleaning picks the text of the close confirmation.
        /// </summary>
        private bool _scanning;
        private bool _cleaning;
        /// <summary>
        /// Gate for cleaning. It is false from the start of a scan until FinishScan, so StartClean
        /// and UpdateSelectionSummary never act on half-filled category totals.
        /// </summary>
        private bool _hasScanned;
        /// <summary>
        /// Set once closing goes ahead. From then on, Post discards every callback that arrives
        /// from a worker thread.
        /// </summary>
        private bool _closing;
        private bool _isAdmin;
        /// <summary>
        /// Time of the last finished scan or clean, shown as HH:mm:ss in the scan-info label.
        /// </summary>
        private DateTime _scanTime;
        private string _currentCleanTitle = "";

        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        /// <summary>
        /// Adds a class style when the window class is created, which gives the borderless window a
        /// system drop shadow.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                createParams.ClassStyle |= 0x20000; // CS_DROPSHADOW
                return createParams;
            }
        }

        /// <summary>
        /// Order matters here. The catalog must be loaded before BuildInterface, which sizes _cards
        /// from _categories.Count. CreateFonts must run before it too, because the labels take
        /// those fonts.
        /// </summary>
        public MainForm()
        {
            // Resolved once. The result changes only the text of the header chip and the footer.
            _isAdmin = CheckAdministrator();
            _logo = LoadLogo();
            _appIcon = LoadAppIcon();

            Text = "垃圾清理程序";
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(DesignWidth, DesignHeight);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = true;
            ShowIcon = true;
            Icon = _appIcon;
            BackColor = Theme.BackgroundBottom;
            DoubleBuffered = true;
            KeyPreview = true;
            Font = Theme.Font(9F);
            // User painting with double buffering is used because OnPaintBackground fills the
            // whole client area with gradients and shapes on every repaint.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            _categories.AddRange(CleanCatalog.Create());
            CreateFonts();
            BuildInterface();
            // Before any scan, this shows a dash and keeps the clean button disabled.
            // UpdateDiskLabel fills in the free-space line straight away.
            UpdateSelectionSummary();
            UpdateDiskLabel();
        }

        /// <summary>
        /// Reports whether the current Windows identity is in the Administrators role. Any failure
        /// to read the identity counts as not elevated.
        /// </summary>
        private static bool CheckAdministrator()
        {
            try
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    WindowsPrincipal principal = new WindowsPrincipal(identity);
                    return principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Reads the logo from an embedded resource. It returns null when the resource is absent or
        /// unreadable, and DrawHeaderContent then draws a text placeholder instead.
        /// </summary>
        private static Image LoadLogo()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                using (Stream stream = assembly.GetManifestResourceStream("Welraro.JunkCleaner.logo.png"))
                {
                    if (stream == null) return null;
                    // The image is copied into a new Bitmap because an image from Image.FromStream
                    // needs its stream to stay open, and this stream closes when the using block
                    // ends.
                    using (Image image = Image.FromStream(stream))
                        return new Bitmap(image);
                }
            }
            catch { return null; }
        }

        /// <summary>
        /// Loads the window icon from an embedded resource. It returns null if the resource is
        /// missing or fails to load, so construction never fails on the icon.
        /// </summary>
        private static Icon LoadAppIcon()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                using (Stream stream = assembly.GetManifestResourceStream("Welraro.JunkCleaner.app.ico"))
                {
                    if (stream == null) return null;
                    return new Icon(stream);
                }
            }
            catch { return null; }
        }

        /// <summary>
        /// Fonts used by the labels and by the painted header and footer. The form owns these
        /// fifteen fonts and releases them in Dispose.
        /// </summary>
        private void CreateFonts()
        {
            _titleFont = Theme.Font(19.2F, FontStyle.Bold);
            _subtitleFont = Theme.Font(8.8F);
            _adminFont = Theme.Font(7.7F, FontStyle.Bold);
            _cardTitleFont = Theme.Font(11.0F, FontStyle.Bold);
            _cardSubFont = Theme.Font(8.1F);
            _summaryTitleFont = Theme.Font(11.0F, FontStyle.Bold);
            _sizeNumberFont = Theme.Font(27F, FontStyle.Bold);
            _sizeUnitFont = Theme.Font(10F, FontStyle.Bold);
            _selectionFont = Theme.Font(8.3F);
            _progressFont = Theme.Font(7.7F);
            _noteTitleFont = Theme.Font(8.5F, FontStyle.Bold);
            _noteFont = Theme.Font(7.7F);
            _diskFont = Theme.Font(7.4F);
            _footerFont = Theme.Font(8.1F);
            _footerBoldFont = Theme.Font(8.5F, FontStyle.Bold);
        }

        /// <summary>
        /// SuspendLayout stops layout passes while the children are added. The tooltip must exist
        /// before BuildListCard, which attaches one tooltip to each card.
        /// </summary>
        private void BuildInterface()
        {
            SuspendLayout();
            _toolTip = new ToolTip();
            // Tooltips stay up for 12 seconds so that the longer path lists can be read.
            _toolTip.AutoPopDelay = 12000;
            _toolTip.InitialDelay = 450;
            _toolTip.ReshowDelay = 100;
            _toolTip.ShowAlways = true;

            BuildListCard();
            BuildSummaryCard();
            BuildWindowButtons();
            ResumeLayout(false);
        }

        /// <summary>
        /// Lays out the left card: the heading, the select-all and clear-all links, a divider and a
        /// two-column grid of category cards.
        /// </summary>
        private void BuildListCard()
        {
            _listCard = new CardPanel();
            _listCard.Location = new Point(22, 112);
            _listCard.Size = new Size(596, 392);
            Controls.Add(_listCard);

            Label title = MakeLabel("清理项目", _cardTitleFont, Theme.Ink, Theme.White, ContentAlignment.MiddleLeft);
            title.SetBounds(18, 10, 220, 24);
            _listCard.Controls.Add(title);

            Label subtitle = MakeLabel("只清理临时与缓存文件，不删除个人文档", _cardSubFont, Theme.Muted, Theme.White, ContentAlignment.MiddleLeft);
            subtitle.SetBounds(18, 33, 420, 18);
            _listCard.Controls.Add(subtitle);

            _selectAllLink = new TextLink();
            _selectAllLink.Text = "全选";
            _selectAllLink.Font = Theme.Font(8.5F);
            _selectAllLink.LinkColor = Theme.Teal;
            _selectAllLink.HoverColor = Theme.TealDark;
            _selectAllLink.BackColor = Theme.White;
            _selectAllLink.SetBounds(466, 13, 42, 22);
            _selectAllLink.Click += SelectAllLink_Click;
            _listCard.Controls.Add(_selectAllLink);

            _clearAllLink = new TextLink();
            _clearAllLink.Text = "取消全选";
            _clearAllLink.Font = Theme.Font(8.5F);
            _clearAllLink.LinkColor = Theme.Muted;
            _clearAllLink.HoverColor = Theme.TealDark;
            _clearAllLink.BackColor = Theme.White;
            _clearAllLink.SetBounds(512, 13, 66, 22);
            _clearAllLink.Click += ClearAllLink_Click;
            _listCard.Controls.Add(_clearAllLink);

            Panel divider = new Panel();
            divider.BackColor = Theme.Border;
            divider.SetBounds(18, 53, 560, 1);
            _listCard.Controls.Add(divider);

            _cards = new CleanerCard[_categories.Count];
            const int itemWidth = 274;
            const int itemHeight = 58;
            const int gapX = 12;
            const int gapY = 7;
            const int firstX = 18;
            const int firstY = 61;
            for (int i = 0; i < _categories.Count; i++)
            {
                CleanCategory category = _categories[i];
                CleanerCard card = new CleanerCard();
                card.Category = category;
                // The initial check state comes from the catalog. Scanning never changes it; only
                // the user and the links do.
                card.Checked = category.DefaultChecked;
                card.AccessibleName = category.Title;
                card.Size = new Size(itemWidth, itemHeight);
                // Cards fill row by row in two columns, with i % 2 picking the column and i / 2
                // the row. For i = 3 that gives x = 18 + 1 * 286 = 304 and y = 61 + 1 * 65 = 126.
                card.Location = new Point(firstX + (i % 2) * (itemWidth + gapX), firstY + (i / 2) * (itemHeight + gapY));
                // Each toggle refreshes the summary unless a job is running.
                card.CheckedChanged += CleanerCard_CheckedChanged;
                _listCard.Controls.Add(card);
                _cards[i] = card;

                _toolTip.SetToolTip(card, BuildTooltip(category));
            }
        }

        /// <summary>
        /// Lays out the right card: the size readout, status badge, progress line, both action
        /// buttons, the notes, the disk line and the scan-info line.
        /// </summary>
        private void BuildSummaryCard()
        {
            _summaryCard = new CardPanel();
            _summaryCard.Location = new Point(630, 112);
            _summaryCard.Size = new Size(248, 392);
            Controls.Add(_summaryCard);

            Label title = MakeLabel("清理概览", _summaryTitleFont, Theme.Ink, Theme.White, ContentAlignment.MiddleLeft);
            title.SetBounds(16, 10, 130, 24);
            _summaryCard.Controls.Add(title);

            _badge = new StatusBadge();
            _badge.Font = Theme.Font(8F, FontStyle.Bold);
            _badge.Size = new Size(84, 24);
            _badge.Location = new Point(148, 9);
            _summaryCard.Controls.Add(_badge);

            // Number and unit are separate labels. PositionSizeUnit moves the unit to sit just
            // after the number's rendered width, so the fixed location given below is only a
            // starting point.
            _sizeNumberLabel = MakeLabel("—", _sizeNumberFont, Theme.TealDark, Theme.White, ContentAlignment.MiddleLeft);
            _sizeNumberLabel.SetBounds(15, 38, 200, 52);
            _summaryCard.Controls.Add(_sizeNumberLabel);

            _sizeUnitLabel = MakeLabel("", _sizeUnitFont, Theme.Muted, Theme.White, ContentAlignment.BottomLeft);
            _sizeUnitLabel.AutoSize = true;
            _sizeUnitLabel.Location = new Point(45, 62);
            _summaryCard.Controls.Add(_sizeUnitLabel);
            // Brought to the front because it overlaps the 200-pixel-wide number label.
            _sizeUnitLabel.BringToFront();

            Label amountCaption = MakeLabel("预计释放空间", _selectionFont, Theme.Muted, Theme.White, ContentAlignment.MiddleLeft);
            amountCaption.SetBounds(16, 92, 180, 16);
            _summaryCard.Controls.Add(amountCaption);

            _selectionLabel = MakeLabel("正在统计可清理文件…", _selectionFont, Theme.Teal, Theme.White, ContentAlignment.MiddleLeft);
            _selectionLabel.SetBounds(16, 110, 216, 16);
            _selectionLabel.AutoEllipsis = true;
            _summaryCard.Controls.Add(_selectionLabel);

            _stepBar = new StepBar();
            _stepBar.SetBounds(16, 131, 216, 5);
            _summaryCard.Controls.Add(_stepBar);

            _progressLabel = MakeLabel("尚未扫描", _progressFont, Theme.Faint, Theme.White, ContentAlignment.MiddleLeft);
            _progressLabel.SetBounds(16, 140, 216, 16);
            _progressLabel.AutoEllipsis = true;
            _summaryCard.Controls.Add(_progressLabel);

            _cleanButton = new RoundButton();
            _cleanButton.Text = "一键清理";
            _cleanButton.Font = Theme.Font(10.8F, FontStyle.Bold);
            _cleanButton.NormalFill = Theme.Teal;
            _cleanButton.HoverFill = Color.FromArgb(13, 110, 108);
            _cleanButton.PressedFill = Theme.TealDark;
            _cleanButton.DisabledFill = Color.FromArgb(172, 198, 194);
            _cleanButton.TextColor = Color.White;
            _cleanButton.DisabledTextColor = Color.FromArgb(244, 249, 248);
            _cleanButton.BorderColor = Color.Transparent;
            _cleanButton.ShowChevron = true;
            _cleanButton.SetBounds(16, 166, 216, 44);
            _cleanButton.TabIndex = 0;
            // Starts disabled. Only UpdateSelectionSummary enables it, once a finished scan has
            // left something selectable.
            _cleanButton.Enabled = false;
            _cleanButton.Click += CleanButton_Click;
            _summaryCard.Controls.Add(_cleanButton);

            _rescanButton = new RoundButton();
            _rescanButton.Text = "重新扫描";
            _rescanButton.Font = Theme.Font(9.2F, FontStyle.Bold);
            _rescanButton.NormalFill = Color.FromArgb(248, 252, 251);
            _rescanButton.HoverFill = Color.FromArgb(236, 247, 245);
            _rescanButton.PressedFill = Color.FromArgb(223, 240, 237);
            _rescanButton.DisabledFill = Color.FromArgb(246, 249, 248);
            _rescanButton.BorderColor = Color.FromArgb(205, 224, 221);
            _rescanButton.TextColor = Theme.Teal;
            _rescanButton.DisabledTextColor = Color.FromArgb(166, 183, 180);
            _rescanButton.FocusRingColor = Color.FromArgb(95, Theme.Teal);
            _rescanButton.SetBounds(16, 218, 216, 34);
            _rescanButton.TabIndex = 1;
            _rescanButton.Click += RescanButton_Click;
            _summaryCard.Controls.Add(_rescanButton);

            Panel divider = new Panel();
            divider.BackColor = Theme.Border;
            divider.SetBounds(16, 264, 216, 1);
            _summaryCard.Controls.Add(divider);

            Label noteTitle = MakeLabel("安全说明", _noteTitleFont, Theme.Ink, Theme.White, ContentAlignment.MiddleLeft);
            noteTitle.SetBounds(16, 271, 120, 16);
            _summaryCard.Controls.Add(noteTitle);

            _noteLabel = MakeLabel(
                "• 仅清理临时与缓存文件\r\n" +
                "• 自动跳过正在使用的文件\r\n" +
                "• 不删除文档、照片和聊天记录",
                _noteFont, Theme.Muted, Theme.White, ContentAlignment.TopLeft);
            _noteLabel.SetBounds(16, 290, 216, 48);
            _summaryCard.Controls.Add(_noteLabel);

            _diskLabel = MakeLabel("系统盘剩余 —", _diskFont, Theme.Faint, Theme.White, ContentAlignment.MiddleLeft);
            _diskLabel.SetBounds(16, 345, 216, 15);
            _diskLabel.AutoEllipsis = true;
            _summaryCard.Controls.Add(_diskLabel);

            _scanInfoLabel = MakeLabel("尚未扫描", _diskFont, Theme.Faint, Theme.White, ContentAlignment.MiddleLeft);
            _scanInfoLabel.SetBounds(16, 362, 216, 15);
            _scanInfoLabel.AutoEllipsis = true;
            _summaryCard.Controls.Add(_scanInfoLabel);
        }

        /// <summary>
        /// Close and minimize sit 38 pixels apart at the top-right corner and are anchored to the
        /// right edge. They are brought to the front so no other child overlaps them.
        /// </summary>
        private void BuildWindowButtons()
        {
            _closeButton = new ChromeButton();
            _closeButton.Glyph = ChromeGlyph.Close;
            _closeButton.AccessibleName = "关闭";
            _closeButton.Location = new Point(DesignWidth - 38, 0);
            _closeButton.Size = new Size(38, 30);
            _closeButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // Closing goes through OnFormClosing, which asks for confirmation while a job is
            // running.
            _closeButton.Click += delegate { Close(); };
            Controls.Add(_closeButton);

            _minimizeButton = new ChromeButton();
            _minimizeButton.Glyph = ChromeGlyph.Minimize;
            _minimizeButton.AccessibleName = "最小化";
            _minimizeButton.Location = new Point(DesignWidth - 38 - 38, 0);
            _minimizeButton.Size = new Size(38, 30);
            _minimizeButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _minimizeButton.Click += delegate { WindowState = FormWindowState.Minimized; };
            Controls.Add(_minimizeButton);

            _closeButton.BringToFront();
            _minimizeButton.BringToFront();
        }

        /// <summary>
        /// Shared label factory. The label has a fixed size and no mnemonic processing, so an
        /// ampersand in its text shows literally. It draws with GDI text rendering instead of GDI+
        /// compatible rendering.
        /// </summary>
        private Label MakeLabel(string text, Font font, Color foreColor, Color backColor, ContentAlignment alignment)
        {
            return new Label
            {
                Text = text,
                Font = font,
                ForeColor = foreColor,
                BackColor = backColor,
                TextAlign = alignment,
                AutoSize = false,
                UseMnemonic = false,
                UseCompatibleTextRendering = false
            };
        }

        /// <summary>
        /// Builds the hover text for a category card. The recycle bin gets a fixed warning. Other
        /// categories list up to four source paths, add a count line when there are more, and add a
        /// note for caution-level categories. With six paths, four are listed, followed by a line
        /// giving the total of 6.
        /// </summary>
        private static string BuildTooltip(CleanCategory category)
        {
            if (category.IsRecycleBin)
            {
                return "清空所有磁盘的回收站。" + Environment.NewLine + "回收站内的文件将被永久删除，无法恢复。";
            }

            StringBuilder tooltip = new StringBuilder();
            tooltip.AppendLine("扫描位置：");
            int shown = Math.Min(4, category.SourcePaths.Count);
            for (int i = 0; i < shown; i++)
            {
                tooltip.AppendLine(ShortenPath(category.SourcePaths[i], 64));
            }
            if (category.SourcePaths.Count > shown)
            {
                tooltip.AppendLine("…等 " + category.SourcePaths.Count + " 个位置");
            }
            if (category.Risk == CleanRisk.Caution)
            {
                tooltip.AppendLine();
                tooltip.AppendLine("谨慎项：仅在确认不需要时清理。");
            }
            // TrimEnd removes the line break left by the final AppendLine.
            return tooltip.ToString().TrimEnd();
        }

        /// <summary>
        /// Keeps the tail of an over-long path and prefixes an ellipsis, so the result is exactly
        /// maxLength characters. A 100-character path with maxLength 64 keeps Substring(37), which
        /// is the last 63 characters, plus the ellipsis. Null, empty and short paths come back
        /// unchanged.
        /// </summary>
        private static string ShortenPath(string path, int maxLength)
        {
            if (string.IsNullOrEmpty(path) || path.Length <= maxLength) return path;
            return "…" + path.Substring(path.Length - maxLength + 1);
        }

        /// <summary>
        /// Uses SetCheckedSilently on every card and then refreshes the summary once itself. It is
        /// ignored while a job is running.
        /// </summary>
        private void SelectAllLink_Click(object sender, EventArgs e)
        {
            if (_busy) return;
            for (int i = 0; i < _cards.Length; i++) _cards[i].SetCheckedSilently(true);
            UpdateSelectionSummary();
        }

        private void ClearAllLink_Click(object sender, EventArgs e)
        {
            if (_busy) return;
            for (int i = 0; i < _cards.Length; i++) _cards[i].SetCheckedSilently(false);
            UpdateSelectionSummary();
        }

        /// <summary>
        /// While busy, the summary is left alone. SetBusy(false) at the end of the job recomputes
        /// it.
        /// </summary>
        private void CleanerCard_CheckedChanged(object sender, EventArgs e)
        {
            if (!_busy) UpdateSelectionSummary();
        }

        /// <summary>
        /// The button handlers only delegate. StartScan and StartClean make their own busy and
        /// scanned checks.
        /// </summary>
        private void RescanButton_Click(object sender, EventArgs e)
        {
            StartScan();
        }

        private void CleanButton_Click(object sender, EventArgs e)
        {
            StartClean();
        }

        /// <summary>
        /// Starts a scan. It resets every category on the UI thread, switches the summary to its
        /// in-progress look, then scans the categories one after another on a background thread.
        /// Only the UI thread touches controls; the worker reaches them through Post.
        /// </summary>
        private void StartScan()
        {
            // A second request while busy is ignored, so scans and cleans never overlap.
            if (_busy) return;
            _busy = true;
            _scanning = true;
            _cleaning = false;
            // Cleared so that StartClean refuses to run and the summary shows no totals until
            // FinishScan.
            _hasScanned = false;
            _currentCleanTitle = "";
            SetBusy(true);

            for (int i = 0; i < _categories.Count; i++)
            {
                CleanCategory category = _categories[i];
                // Reset before the worker starts, so the cards repaint as pending and the file
                // lists from the previous scan are not counted again.
                category.HasScanned = false;
                category.IsScanning = true;
                category.SizeBytes = 0;
                category.ItemCount = 0;
                category.DeniedCount = 0;
                category.LastError = null;
                category.Files.Clear();
                _cards[i].Invalidate();
            }

            _badge.SetState(BadgeTone.Working, "扫描中");
            _sizeNumberLabel.Text = "—";
            _sizeUnitLabel.Text = "";
            _sizeUnitLabel.Visible = false;
            _selectionLabel.Text = "正在统计可清理文件…";
            _progressLabel.Text = "正在扫描 0 / " + _categories.Count + " 项…";
            _scanInfoLabel.Text = "正在扫描，请稍候…";
            _currentCleanTitle = "";
            // There is no per-category percentage for scanning, so the bar stays indeterminate
            // until FinishScan sets it to 100.
            _stepBar.SetIndeterminate();
            _cleanButton.Text = "一键清理";
            UpdateDiskLabel();

            Thread worker = new Thread(delegate()
            {
                Exception error = null;
                try
                {
                    for (int i = 0; i < _categories.Count; i++)
                    {
                        CleanCategory category = _categories[i];
                        // CleanCategory.Scan runs on the worker thread. The card for that category
                        // is repainted only afterwards, through Post.
                        category.Scan();
                        // Copies of the loop counter. The anonymous method would otherwise capture
                        // the single shared i, which has already moved on when the posted delegate
                        // runs.
                        int index = i;
                        int done = i + 1;
                        Post(delegate()
                        {
                            _cards[index].Invalidate();
                            UpdateScanProgress(done);
                        });
                    }
                }
                catch (Exception exception)
                {
                    error = exception;
                    Log.Write("Scan error: " + exception);
                }
                Post(delegate { FinishScan(error); });
            });
            // A background thread does not keep the process alive after the window closes.
            worker.IsBackground = true;
            // STA is requested for the worker. If the call throws, the thread simply starts with
            // its default apartment.
            try { worker.SetApartmentState(ApartmentState.STA); } catch { }
            worker.Start();
        }

        /// <summary>
        /// Acts only while a scan is in progress. For example, done = 3 with 8 categories reads "3
        /// / 8" in both labels.
        /// </summary>
        private void UpdateScanProgress(int done)
        {
            if (!_scanning) return;
            _progressLabel.Text = "正在扫描 " + done + " / " + _categories.Count + " 项…";
            _selectionLabel.Text = "已完成 " + done + " / " + _categories.Count + " 项";
        }

        /// <summary>
        /// Runs on the UI thread after the worker ends, with error set to null on success. The
        /// flags are set before SetBusy(false), so the UpdateSelectionSummary call inside it
        /// already sees _hasScanned and shows totals.
        /// </summary>
        private void FinishScan(Exception error)
        {
            _busy = false;
            _scanning = false;
            _hasScanned = true;
            _scanTime = DateTime.Now;
            SetBusy(false);
            _stepBar.SetValue(100);

            // Sums every category whether or not it is checked. The progress line reports this
            // overall find, while the summary number counts only checked cards.
            long total = 0;
            for (int i = 0; i < _categories.Count; i++)
            {
                // A scan that failed midway never reached the later categories, so they leave the
                // scanning state here and their cards show them as not scanned.
                _categories[i].IsScanning = false;
                total += _categories[i].SizeBytes;
                _cards[i].Invalidate();
            }

            if (error != null)
            {
                _badge.SetState(BadgeTone.Error, "扫描失败");
                _progressLabel.Text = "扫描未完成，请重新扫描";
                _scanInfoLabel.Text = "扫描失败 " + _scanTime.ToString("HH:mm:ss");
            }
            else
            {
                _badge.SetState(BadgeTone.Neutral, "就绪");
                if (total <= 0)
                    _progressLabel.Text = "扫描完成 · 未发现可清理文件";
                else
                    _progressLabel.Text = "扫描完成 · 共发现 " + Theme.FormatSize(total);
                _scanInfoLabel.Text = "上次扫描 " + _scanTime.ToString("HH:mm:ss");
            }

            UpdateSelectionSummary();
            UpdateDiskLabel();

            // Counted only for the log line.
            int selected = 0;
            for (int i = 0; i < _cards.Length; i++) if (_cards[i].Checked) selected++;
            Log.Write("Scan finished. total=" + Theme.FormatSize(total) + ", selected=" + selected + ", error=" + (error == null ? "none" : error.Message));
        }

        /// <summary>
        /// Cleans the checked categories after a confirmation dialog. Checked categories with no
        /// bytes and no items are dropped, so the dialog and the worker see only work that exists.
        /// It returns at once when busy or before a scan has finished.
        /// </summary>
        private void StartClean()
        {
            if (_busy || !_hasScanned) return;

            List<CleanCategory> selected = new List<CleanCategory>();
            long totalBytes = 0;
            int totalItems = 0;
            bool hasRecycle = false;
            int recycleItems = 0;
            for (int i = 0; i < _cards.Length; i++)
            {
                if (!_cards[i].Checked) continue;
                CleanCategory category = _categories[i];
                if (category.SizeBytes <= 0 && category.ItemCount <= 0) continue;
                selected.Add(category);
                totalBytes += category.SizeBytes;
                totalItems += category.ItemCount;
                if (category.IsRecycleBin)
                {
                    hasRecycle = true;
                    recycleItems += category.ItemCount;
                }
            }

            // Reached when no checked category has content. The user is told to rescan, and no
            // state changes.
            if (selected.Count == 0)
            {
                MessageBox.Show(this, "没有可清理的文件。" + Environment.NewLine + Environment.NewLine +
                    "请点击「重新扫描」后再试。",
                    "垃圾清理程序", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            StringBuilder prompt = new StringBuilder();
            prompt.AppendLine("即将清理以下项目：");
            prompt.AppendLine();
            for (int i = 0; i < selected.Count; i++)
            {
                prompt.AppendLine("• " + selected[i].Title + "  " + Theme.FormatSize(selected[i].SizeBytes));
            }
            prompt.AppendLine();
            prompt.AppendLine("预计释放：" + Theme.FormatSize(totalBytes));
            prompt.AppendLine("被占用的文件会自动跳过。");
            if (hasRecycle)
            {
                prompt.AppendLine();
                prompt.AppendLine("注意：回收站内的 " + recycleItems.ToString("N0") + " 个项目将被永久删除，无法恢复。");
            }

            // When the recycle bin is included, the second button (No) is the default, so pressing
            // Enter does not confirm a permanent deletion.
            MessageBoxDefaultButton defaultButton = hasRecycle ? MessageBoxDefaultButton.Button2 : MessageBoxDefaultButton.Button1;
            DialogResult result = MessageBox.Show(this, prompt.ToString(), "确认清理 - 垃圾清理程序",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning, defaultButton);
            // Any answer other than Yes leaves everything untouched.
            if (result != DialogResult.Yes) return;

            _busy = true;
            _cleaning = true;
            _scanning = false;
            _currentCleanTitle = "";
            SetBusy(true);
            _badge.SetState(BadgeTone.Working, "清理中");
            _cleanButton.Text = "正在清理";
            _selectionLabel.Text = "正在清理，请勿关闭程序";
            _progressLabel.Text = "正在清理 1 / " + selected.Count + " 项…";
            _stepBar.SetValue(0);
            _scanInfoLabel.Text = "正在清理…";

            // Free space on the system drive is sampled before and after the clean. The difference
            // goes only into the log.
            long freeBefore = GetSystemDriveFree();

            Thread worker = new Thread(delegate()
            {
                long freed = 0;
                int deleted = 0;
                int skipped = 0;
                int errors = 0;
                Exception error = null;
                int done = 0;
                // selected is a local list built above, so the worker iterates a list that later
                // checkbox changes cannot alter.
                int totalCategories = selected.Count;
                try
                {
                    for (int i = 0; i < selected.Count; i++)
                    {
                        CleanCategory category = selected[i];
                        // Position of the category among the cards, used to repaint the right card
                        // later. The bounds check further down tolerates -1.
                        int cardIndex = _categories.IndexOf(category);
                        // Number of categories finished before this one. It drives both the
                        // counter text and the overall percentage.
                        int baseIndex = done;

                        string title = category.Title;
                        Post(delegate
                        {
                            _currentCleanTitle = title;
                            _progressLabel.Text = "正在清理 " + (baseIndex + 1) + " / " + totalCategories + " · " + title;
                        });

                        // The callback receives a per-category percent on the worker thread and
                        // turns it into an overall bar value. With baseIndex 1, percent 50 and 4
                        // categories, (1 + 0.5) / 4 * 100 = 37.5, which is truncated to 37 and
                        // then clamped to 0..100.
                        CleanResult cleanResult = category.Clean(delegate(int percent)
                        {
                            Post(delegate
                            {
                                int overall = (int)(((baseIndex + percent / 100.0) / totalCategories) * 100.0);
                                _stepBar.SetValue(Math.Max(0, Math.Min(100, overall)));
                            });
                        });

                        // Totals across all categories, used for the final status and the log.
                        freed += cleanResult.FreedBytes;
                        deleted += cleanResult.Deleted;
                        skipped += cleanResult.Skipped;
                        errors += cleanResult.Errors;
                        // Rescans the category after cleaning, so its size and item count describe
                        // what is left. The card and the summary show those figures afterwards.
                        category.Scan();

                        done = baseIndex + 1;
                        int finished = done;
                        Post(delegate
                        {
                            if (cardIndex >= 0 && cardIndex < _cards.Length) _cards[cardIndex].Invalidate();
                            _progressLabel.Text = "已清理 " + finished + " / " + totalCategories + " 项…";
                        });
                    }
                }
                catch (Exception exception)
                {
                    error = exception;
                    Log.Write("Clean error: " + exception);
                }

                // Read on the worker thread after the last category, before FinishClean is posted.
                long freeAfter = GetSystemDriveFree();
                Post(delegate { FinishClean(error, freed, deleted, skipped, errors, freeBefore, freeAfter); });
            });
            worker.IsBackground = true;
            try { worker.SetApartmentState(ApartmentState.STA); } catch { }
            worker.Start();
        }

        /// <summary>
        /// Shows the result of a clean on the UI thread. The status is chosen in this order: an
        /// exception; freed bytes, with or without skipped files or errors; errors only; skips
        /// only; otherwise nothing to clean. For example, freed &gt; 0 with skipped = 3 and errors
        /// = 0 shows the warning badge and a suffix naming 3 skipped files.
        /// </summary>
        private void FinishClean(Exception error, long freed, int deleted, int skipped, int errors, long freeBefore, long freeAfter)
        {
            _busy = false;
            _cleaning = false;
            // Left true because every cleaned category was rescanned, so the totals are current
            // and another clean can follow without a new scan.
            _hasScanned = true;
            _scanTime = DateTime.Now;
            SetBusy(false);
            _cleanButton.Text = "一键清理";
            _stepBar.SetValue(100);

            // Repaints every card so each one shows its rescanned totals.
            for (int i = 0; i < _cards.Length; i++) _cards[i].Invalidate();

            if (error != null)
            {
                _badge.SetState(BadgeTone.Error, "清理未完成");
                _progressLabel.Text = "清理中断 · 已释放 " + Theme.FormatSize(freed);
                _scanInfoLabel.Text = "清理中断 " + _scanTime.ToString("HH:mm:ss");
            }
            else if (freed > 0)
            {
                if (skipped > 0 || errors > 0)
                {
                    _badge.SetState(BadgeTone.Warning, "已清理");
                    string suffix = "";
                    if (skipped > 0) suffix += " · 跳过 " + skipped + " 个占用文件";
                    if (errors > 0) suffix += " · " + errors + " 项失败";
                    _progressLabel.Text = "释放 " + Theme.FormatSize(freed) + suffix;
                }
                else
                {
                    _badge.SetState(BadgeTone.Success, "清理完成");
                    _progressLabel.Text = "释放 " + Theme.FormatSize(freed) + " · 文件已清理";
                }
                _scanInfoLabel.Text = "上次清理 " + _scanTime.ToString("HH:mm:ss");
            }
            else if (errors > 0)
            {
                _badge.SetState(BadgeTone.Error, "清理失败");
                _progressLabel.Text = "未能清理回收站，请检查权限后重试";
                _scanInfoLabel.Text = "上次清理 " + _scanTime.ToString("HH:mm:ss");
            }
            else if (skipped > 0)
            {
                _badge.SetState(BadgeTone.Warning, "部分跳过");
                _progressLabel.Text = "未释放空间 · 跳过 " + skipped + " 个占用文件";
                _scanInfoLabel.Text = "上次清理 " + _scanTime.ToString("HH:mm:ss");
            }
            else
            {
                _badge.SetState(BadgeTone.Neutral, "已是最佳");
                _progressLabel.Text = "没有可清理的文件";
                _scanInfoLabel.Text = "上次清理 " + _scanTime.ToString("HH:mm:ss");
            }

            UpdateSelectionSummary();
            UpdateDiskLabel();

            Log.Write("Clean finished. freed=" + Theme.FormatSize(freed) + ", deleted=" + deleted + ", skipped=" + skipped + ", errors=" + errors + ", diskDelta=" + (freeAfter - freeBefore) + ", error=" + (error == null ? "none" : error.Message));
        }

        /// <summary>
        /// Single switch for the busy look. While busy, it disables the selection links, the rescan
        /// button and every card. The clean button is disabled directly when busy; when idle,
        /// UpdateSelectionSummary recomputes its state. The null checks let the method run before
        /// the controls exist.
        /// </summary>
        private void SetBusy(bool busy)
        {
            _busy = busy;
            if (_selectAllLink != null) { _selectAllLink.Enabled = !busy; _clearAllLink.Enabled = !busy; }
            if (_rescanButton != null) _rescanButton.Enabled = !busy;
            if (_cards != null)
            {
                for (int i = 0; i < _cards.Length; i++) _cards[i].SetBusy(busy);
            }
            if (busy) _cleanButton.Enabled = false;
            else UpdateSelectionSummary();
        }

        /// <summary>
        /// Recomputes the size readout, the selection line and the clean button from the checked
        /// cards. It returns at once if the summary card has not been built yet.
        /// </summary>
        private void UpdateSelectionSummary()
        {
            if (_sizeNumberLabel == null) return;

            // Before a finished scan the totals mean nothing, so a dash is shown and cleaning
            // stays disabled.
            if (!_hasScanned)
            {
                _sizeNumberLabel.Text = "—";
                _sizeUnitLabel.Text = "";
                _sizeUnitLabel.Visible = false;
                _selectionLabel.Text = _busy ? "正在统计可清理文件…" : "尚未扫描";
                _cleanButton.Enabled = false;
                return;
            }

            long total = 0;
            int selectedCount = 0;
            int selectedItems = 0;
            // Sums only the checked cards. For example, two checked categories of 120 MB and 30 MB
            // give 150 MB, which Theme splits into a number text and a unit text.
            for (int i = 0; i < _cards.Length; i++)
            {
                if (!_cards[i].Checked) continue;
                selectedCount++;
                total += _categories[i].SizeBytes;
                selectedItems += _categories[i].ItemCount;
            }

            _sizeNumberLabel.Text = Theme.FormatSizeNumber(total);
            _sizeUnitLabel.Text = Theme.SizeUnit(total);
            _sizeUnitLabel.Visible = true;
            PositionSizeUnit();

            if (selectedCount == 0)
                _selectionLabel.Text = "未选择清理项目";
            else
                _selectionLabel.Text = "已选 " + selectedCount + " 项 / 共 " + _categories.Count + " 项";

            // Cleaning is allowed when no job runs and the checked cards hold bytes, or hold items
            // even though their byte total is zero.
            _cleanButton.Enabled = !_busy && (total > 0 || (selectedCount > 0 && selectedItems > 0));
        }

        /// <summary>
        /// Places the unit label right after the drawn number. At scale 1 with a number 60 pixels
        /// wide, x = 15 + 60 + 3 = 78 and y = 60. At scale 1.5 the offsets grow to 22.5 and 4.5,
        /// and y becomes 90.
        /// </summary>
        private void PositionSizeUnit()
        {
            // Skipped while the unit is hidden, which OnResize can hit before any scan.
            if (_sizeUnitLabel == null || !_sizeUnitLabel.Visible) return;
            float scale = Theme.Scale(this);
            // Place the unit just after the number text inside the summary card.
            int numberWidth = (int)(15f * scale + Theme.MeasureText(_sizeNumberLabel.Text, _sizeNumberLabel.Font).Width + 3f * scale);
            int y = (int)(60f * scale);
            _sizeUnitLabel.Location = new Point(numberWidth, y);
        }

        /// <summary>
        /// Shows the free and total space of the drive that holds the system directory. Below 5 GiB
        /// free (5 × 1024³ = 5,368,709,120 bytes), the text switches to the warning colour. Any
        /// failure reading the drive falls back to a dash.
        /// </summary>
        private void UpdateDiskLabel()
        {
            if (_diskLabel == null) return;
            try
            {
                string root = Path.GetPathRoot(Environment.SystemDirectory);
                DriveInfo drive = new DriveInfo(root);
                long free = drive.AvailableFreeSpace;
                long total = drive.TotalSize;
                _diskLabel.Text = "系统盘剩余 " + Theme.FormatSize(free) + " / 共 " + Theme.FormatSize(total);
                _diskLabel.ForeColor = free < 5L * 1024 * 1024 * 1024 ? Theme.Warning : Theme.Faint;
            }
            catch
            {
                _diskLabel.Text = "系统盘剩余 —";
                _diskLabel.ForeColor = Theme.Faint;
            }
        }

        /// <summary>
        /// Free bytes on the system drive, or 0 if the drive cannot be read. It touches no
        /// controls, so the clean worker calls it directly.
        /// </summary>
        private static long GetSystemDriveFree()
        {
            try
            {
                string root = Path.GetPathRoot(Environment.SystemDirectory);
                DriveInfo drive = new DriveInfo(root);
                return drive.AvailableFreeSpace;
            }
            catch { return 0; }
        }

        /// <summary>
        /// The only route from worker threads to the UI. BeginInvoke queues the delegate on the UI
        /// thread without waiting for it. Posts are dropped once closing has begun, or when the
        /// form is disposed or has no handle. The two exceptions BeginInvoke throws if the handle
        /// goes away during the call are swallowed.
        /// </summary>
        private void Post(MethodInvoker action)
        {
            if (_closing || IsDisposed || Disposing || !IsHandleCreated) return;
            try { BeginInvoke(action); }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        /// <summary>
        /// The first scan is queued with BeginInvoke, so it starts after OnShown returns, once the
        /// window is on screen.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            EnsureOnScreen();
            BeginInvoke(new MethodInvoker(delegate { StartScan(); }));
        }

        /// <summary>
        /// Moves the window back inside the working area of its screen. The right and bottom edges
        /// are clamped first and the left and top afterwards, so a window larger than the working
        /// area ends up aligned to its top-left corner.
        /// </summary>
        private void EnsureOnScreen()
        {
            try
            {
                Rectangle bounds = Screen.FromControl(this).WorkingArea;
                int x = Left;
                int y = Top;
                if (Right > bounds.Right) x = bounds.Right - Width;
                if (Bottom > bounds.Bottom) y = bounds.Bottom - Height;
                if (x < bounds.Left) x = bounds.Left;
                if (y < bounds.Top) y = bounds.Top;
                Location = new Point(x, y);
            }
            catch { }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            // The DWM call is made only when the build number is 22000 or higher, and any failure
            // is ignored. The region set below is applied on every system.
            base.OnHandleCreated(e);
            // Windows 11 also rounds the frameless window natively.
            try
            {
                if (Environment.OSVersion.Version.Major >= 10 &&
                    Environment.OSVersion.Version.Build >= 22000)
                {
                    int round = 2; // DWMWCP_ROUND
                    DwmSetWindowAttribute(Handle, 33, ref round, 4);
                }
            }
            catch { }
            UpdateWindowRegion();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateWindowRegion();
            PositionSizeUnit();
        }

        /// <summary>
        /// Clips the window to a rounded rectangle whose 12-pixel radius is scaled for DPI, for
        /// example 18 pixels at scale 1.5. The previous region is disposed only after the new one
        /// is assigned.
        /// </summary>
        private void UpdateWindowRegion()
        {
            if (!IsHandleCreated || Width <= 0 || Height <= 0) return;
            float scale = Theme.Scale(this);
            using (GraphicsPath path = Theme.RoundedRect(new RectangleF(0, 0, Width, Height), 12f * scale))
            {
                Region old = Region;
                Region = new Region(path);
                if (old != null) old.Dispose();
            }
        }

        /// <summary>
        /// A left press within the header band (100 pixels scaled, 150 at scale 1.5) releases mouse
        /// capture and sends the caption hit message, so Windows runs its own window move. Presses
        /// on child controls go to those controls and do not reach this method.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            float scale = Theme.Scale(this);
            if (e.Button == MouseButtons.Left && e.Y <= HeaderHeight * scale)
            {
                ReleaseCapture();
                SendMessage(Handle, WmNclButtonDown, HtCaption, 0);
            }
        }

        /// <summary>
        /// KeyPreview lets these keys work whichever control has focus. F5 rescans and Escape
        /// closes, both only when no job is running.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.F5 && !_busy)
            {
                e.Handled = true;
                StartScan();
                return;
            }
            if (e.KeyCode == Keys.Escape && !_busy)
            {
                e.Handled = true;
                Close();
            }
        }

        /// <summary>
        /// Asks for confirmation only when a job is running and the user started the close, with No
        /// as the default answer. Once closing proceeds, _closing makes Post discard the worker's
        /// later callbacks, so they never reach the closing form.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (_busy && e.CloseReason == CloseReason.UserClosing)
            {
                string message = _cleaning
                    ? "正在清理文件，确定要退出吗？" + Environment.NewLine + Environment.NewLine + "退出后本次清理将停止，已删除的文件无法恢复。"
                    : "正在扫描文件，确定要退出吗？";
                DialogResult result = MessageBox.Show(this, message, "垃圾清理程序",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                if (result != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }
            _closing = true;
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Fills the whole client area with the body gradient, then paints the header gradient over
        /// the top band. It then adds faint circles, a one-pixel line at the bottom of the header
        /// and the card shadows. Math.Max(1, …) keeps each gradient rectangle non-empty, which the
        /// brush requires, for example when the height is smaller than the header.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            float scale = Theme.Scale(this);
            Theme.Prepare(graphics);
            Rectangle bounds = ClientRectangle;
            int headerHeight = (int)Math.Round(HeaderHeight * scale);

            // Body vertical gradient beneath the header.
            using (LinearGradientBrush background = new LinearGradientBrush(
                new Rectangle(0, headerHeight, Math.Max(1, bounds.Width), Math.Max(1, bounds.Height - headerHeight)),
                Theme.BackgroundTop, Theme.BackgroundBottom, LinearGradientMode.Vertical))
            {
                graphics.FillRectangle(background, bounds);
            }

            // Gradient header — continuous left-to-right tone change.
            using (LinearGradientBrush header = new LinearGradientBrush(
                new Rectangle(0, 0, Math.Max(1, bounds.Width), Math.Max(1, headerHeight)),
                Color.FromArgb(4, 61, 60), Color.FromArgb(12, 99, 96), LinearGradientMode.Horizontal))
            {
                graphics.FillRectangle(header, 0, 0, bounds.Width, headerHeight);
            }

            // The very low alpha keeps the circles faint. The first circle starts above the client
            // area and is partly clipped.
            using (Pen arc = new Pen(Color.FromArgb(14, 255, 255, 255), 1.1f * scale))
            {
                graphics.DrawEllipse(arc, 690 * scale, -105 * scale, 285 * scale, 285 * scale);
                graphics.DrawEllipse(arc, 780 * scale, 42 * scale, 116 * scale, 116 * scale);
                graphics.DrawEllipse(arc, 625 * scale, 78 * scale, 44 * scale, 44 * scale);
            }
            using (Pen arc = new Pen(Color.FromArgb(17, Theme.Teal), 1f * scale))
            {
                graphics.DrawEllipse(arc, 22 * scale, 485 * scale, 220 * scale, 220 * scale);
                graphics.DrawEllipse(arc, 118 * scale, 548 * scale, 112 * scale, 112 * scale);
                graphics.DrawEllipse(arc, 760 * scale, 455 * scale, 170 * scale, 170 * scale);
            }
            using (SolidBrush bottomAccent = new SolidBrush(Color.FromArgb(33, 117, 112)))
            {
                graphics.FillRectangle(bottomAccent, 0, headerHeight - 1, bounds.Width, 1);
            }

            // The card panels are child controls, so their shadows are drawn on the form behind
            // them.
            DrawCardShadow(graphics, _listCard, scale);
            DrawCardShadow(graphics, _summaryCard, scale);
        }

        /// <summary>
        /// Draws three stacked rounded rectangles, offset right by 2, 3 and 4 scaled pixels and
        /// down by 4, 5 and 6, with alpha 7, 5 and 3, so the outer layers are the lightest. Nothing
        /// is drawn if the card has not been created.
        /// </summary>
        private void DrawCardShadow(Graphics graphics, Control card, float scale)
        {
            if (card == null) return;
            const float radius = 14f;
            for (int layer = 0; layer < 3; layer++)
            {
                float offset = (2 + layer) * scale;
                RectangleF shadow = new RectangleF(card.Left + offset, card.Top + (4 + layer) * scale, card.Width, card.Height);
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(7 - layer * 2, 12, 48, 45)))
                using (GraphicsPath path = Theme.RoundedRect(shadow, radius * scale))
                {
                    graphics.FillPath(brush, path);
                }
            }
        }

        /// <summary>
        /// Draws the header logo and text and the footer on top of the background. The card panels
        /// and buttons paint themselves.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics graphics = e.Graphics;
            float scale = Theme.Scale(this);
            Theme.Prepare(graphics);
            DrawHeaderContent(graphics, scale);
            DrawFooter(graphics, scale);
        }

        /// <summary>
        /// Draws the logo tile with an offset shadow, the title and subtitle, and the privilege
        /// chip anchored to the right edge. Every position is a design pixel multiplied by scale.
        /// </summary>
        private void DrawHeaderContent(Graphics graphics, float scale)
        {
            // Header logo block, with a text fallback when the resource is missing.
            RectangleF logoPanel = new RectangleF(22 * scale, 23 * scale, 54 * scale, 54 * scale);
            RectangleF logoShadow = new RectangleF(logoPanel.X + 2 * scale, logoPanel.Y + 3 * scale, logoPanel.Width, logoPanel.Height);
            Theme.FillRounded(graphics, logoShadow, 11f * scale, Color.FromArgb(36, 0, 0, 0));
            Theme.FillRounded(graphics, logoPanel, 11f * scale, Color.White);
            Theme.DrawRounded(graphics, logoPanel, 11f * scale, Color.FromArgb(55, 255, 255, 255), Math.Max(1f, scale));

            if (_logo != null)
            {
                // The logo is inset 6 scaled pixels on each side of the 54-pixel tile.
                graphics.DrawImage(_logo, new RectangleF(logoPanel.X + 6 * scale, logoPanel.Y + 6 * scale, logoPanel.Width - 12 * scale, logoPanel.Height - 12 * scale));
            }
            else
            {
                Theme.DrawText(graphics, "示例", _cardTitleFont, Theme.Teal, logoPanel, StringAlignment.Center, StringAlignment.Center);
            }

            float textX = 90 * scale;
            Theme.DrawText(graphics, "垃圾清理程序", _titleFont, Color.White,
                new RectangleF(textX, 20 * scale, 320 * scale, 34 * scale), StringAlignment.Near, StringAlignment.Center);
            Theme.DrawText(graphics, "安全清理系统垃圾 · 释放磁盘空间 · 支持 Windows 7 / 10 / 11", _subtitleFont,
                Color.FromArgb(230, 247, 243),
                new RectangleF(91 * scale, 55 * scale, 560 * scale, 18 * scale), StringAlignment.Near, StringAlignment.Center);

            // Admin chip at the right, with a fixed width.
            float chipWidth = 134 * scale;
            float chipHeight = 24 * scale;
            // The chip's x comes from the current width, so it stays 22 scaled pixels from the
            // right edge. At width 900 and scale 1 it starts at 900 − 22 − 134 = 744.
            RectangleF chip = new RectangleF(Width - 22 * scale - chipWidth, 61 * scale, chipWidth, chipHeight);
            Theme.FillRounded(graphics, chip, 12f * scale, Color.FromArgb(28, 255, 255, 255));
            Theme.DrawRounded(graphics, chip, 12f * scale, Color.FromArgb(46, 255, 255, 255), Math.Max(1f, scale));

            Glyphs.DrawShield(graphics, new RectangleF(chip.X + 9 * scale, chip.Y + 5 * scale, 14 * scale, 14 * scale), Color.FromArgb(236, 250, 247), 1.6f);
            Theme.DrawText(graphics, _isAdmin ? "管理员模式" : "普通权限", _adminFont, Color.FromArgb(239, 252, 249),
                new RectangleF(chip.X + 28 * scale, chip.Y, chip.Width - 32 * scale, chip.Height),
                StringAlignment.Near, StringAlignment.Center);
        }

        /// <summary>
        /// Draws the separator line at 514 scaled pixels and two rows of text. Each row has a left
        /// part starting 22 pixels from the left and a right part ending 22 pixels from the right
        /// edge. The privilege text comes from _isAdmin and the count from _categories.Count.
        /// </summary>
        private void DrawFooter(Graphics graphics, float scale)
        {
            float footerTop = 514 * scale;
            using (Pen footerLine = new Pen(Color.FromArgb(216, 231, 228), Math.Max(1f, scale)))
            {
                graphics.DrawLine(footerLine, 22 * scale, footerTop, Width - 22 * scale, footerTop);
            }
            Theme.DrawText(graphics, "版权：示例科技有限公司", _footerBoldFont, Theme.Ink,
                new RectangleF(22 * scale, 519 * scale, 360 * scale, 18 * scale), StringAlignment.Near, StringAlignment.Center);
            Theme.DrawText(graphics, "垃圾清理程序", _footerBoldFont, Theme.TealDark,
                new RectangleF(Width - 382 * scale, 519 * scale, 360 * scale, 18 * scale), StringAlignment.Far, StringAlignment.Center);
            Theme.DrawText(graphics, Theme.WindowsName() + "  ·  " + (_isAdmin ? "管理员模式" : "普通权限") + "  ·  本地运行  ·  不联网", _footerFont, Theme.Muted,
                new RectangleF(22 * scale, 539 * scale, 540 * scale, 17 * scale), StringAlignment.Near, StringAlignment.Center);
            Theme.DrawText(graphics, "扫描 " + _categories.Count + " 项  ·  自动跳过占用文件", _footerFont, Theme.Muted,
                new RectangleF(Width - 402 * scale, 539 * scale, 380 * scale, 17 * scale), StringAlignment.Far, StringAlignment.Center);
        }

        /// <summary>
        /// Releases the resources the form created itself. The icon is detached from the form
        /// before it is disposed, and the fifteen fonts from CreateFonts are disposed here,
        /// skipping null entries.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_toolTip != null) _toolTip.Dispose();
                if (_logo != null) _logo.Dispose();
                if (_appIcon != null)
                {
                    if (ReferenceEquals(Icon, _appIcon)) Icon = null;
                    _appIcon.Dispose();
                }
                Font[] fonts = { _titleFont, _subtitleFont, _adminFont, _cardTitleFont, _cardSubFont,
                    _summaryTitleFont, _sizeNumberFont, _sizeUnitFont, _selectionFont, _progressFont,
                    _noteTitleFont, _noteFont, _diskFont, _footerFont, _footerBoldFont };
                for (int i = 0; i < fonts.Length; i++)
                {
                    if (fonts[i] != null) fonts[i].Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
