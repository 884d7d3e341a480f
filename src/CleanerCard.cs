/*
 * Provides a clickable card control that shows one cleanup category, plus small data holders for
 * files, results and targets, a painter for line icons drawn on a 24×24 grid, and a log writer
 * with a size limit. The card paints with Theme helpers and uses Glyphs.Draw for the category
 * icon. Clicks and Space or Return keys go through Toggle, which flips the state and raises
 * CheckedChanged. The Checked setter and SetCheckedSilently change the state without raising that
 * event. Log runs every write under one lock and renames the log file once it grows past 512 KiB.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Welraro.JunkCleaner
{
    /// <summary>
    /// Focusable, self-painted check button. Content appears only after Category is assigned, and
    /// the caller owns that object.
    /// </summary>
    internal sealed class CleanerCard : Control
    {
        private bool _checked;
        private bool _hover;
        /// <summary>
        /// True only while a left press that began on this card is held. Leaving the card or
        /// releasing the button clears it.
        /// </summary>
        private bool _pressed;
        /// <summary>
        /// While true, the card ignores mouse and keyboard toggling, leaves the tab order and skips
        /// hover and focus styling. The checked state stays as it is.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// The card creates these fonts in its constructor and disposes them in Dispose.
        /// </summary>
        private readonly Font _titleFont;
        private readonly Font _descFont;
        private readonly Font _sizeFont;
        private readonly Font _countFont;
        private readonly Font _tagFont;
        /// <summary>
        /// Paint reads Title, Description, Risk, Tint, Glyph, IsScanning, HasScanned, SizeBytes and
        /// ItemCount from it. Assigning the field or changing those values does not repaint the
        /// card; the caller must call Invalidate.
        /// </summary>
        public CleanCategory Category;

        /// <summary>
        /// The setter returns early on an unchanged value to avoid a redundant repaint. It never
        /// raises CheckedChanged.
        /// </summary>
        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked == value) return;
                _checked = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Raised only by Toggle, so it reports user-driven changes and not programmatic ones.
        /// </summary>
        public event EventHandler CheckedChanged;

        public CleanerCard()
        {
            _titleFont = Theme.Font(9.6f, FontStyle.Bold);
            _descFont = Theme.Font(7.9f);
            _sizeFont = Theme.Font(9.2f, FontStyle.Bold);
            _countFont = Theme.Font(7.8f);
            _tagFont = Theme.Font(6.8f, FontStyle.Bold);
            // UserPaint, AllPaintingInWmPaint and OptimizedDoubleBuffer make painting
            // flicker-free. SupportsTransparentBackColor must be set before the transparent
            // BackColor below, because WinForms rejects a transparent BackColor otherwise.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            Cursor = Cursors.Hand;
            TabStop = true;
            AccessibleRole = AccessibleRole.CheckButton;
            // Default size in pixels. Paint multiplies every inner offset by Theme.Scale, so these
            // offsets match the 270×58 layout at scale 1.
            Size = new Size(270, 58);
        }

        public void SetBusy(bool busy)
        {
            _busy = busy;
            Cursor = busy ? Cursors.Default : Cursors.Hand;
            TabStop = !busy;
            Invalidate();
        }

        /// <summary>
        /// Writes the field directly instead of using the Checked setter, so the repaint and the
        /// event always happen together. Does nothing while busy.
        /// </summary>
        public void Toggle()
        {
            if (_busy) return;
            _checked = !_checked;
            Invalidate();
            if (CheckedChanged != null) CheckedChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the state with no busy check and no event, for updates that must not reach
        /// CheckedChanged handlers. Repaints even when the value is unchanged.
        /// </summary>
        public void SetCheckedSilently(bool value)
        {
            _checked = value;
            Invalidate();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            _hover = true;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _hover = false;
            _pressed = false;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left && !_busy)
            {
                _pressed = true;
                // Takes focus on press so the focus ring and later key presses belong to the card
                // that was clicked.
                Focus();
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Left && !_busy)
            {
                // A click counts only if the press started on this card and the pointer is
                // released inside its bounds. Dragging out and releasing cancels the click.
                // Leaving and coming back also cancels it, because OnMouseLeave clears _pressed.
                bool wasPressed = _pressed && ClientRectangle.Contains(e.Location);
                _pressed = false;
                Invalidate();
                if (wasPressed) Toggle();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (_busy) return;
            if (e.KeyCode == Keys.Space || e.KeyCode == Keys.Return)
            {
                // Marks the key handled so it is not processed further as an ordinary key press.
                e.Handled = true;
                Toggle();
            }
        }

        /// <summary>
        /// Focus changes repaint the card so the focus ring is drawn or removed.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // All geometry below is multiplied by this factor. For example, at 1.5 the corner
            // radius becomes 15 and the check box 27.
            float scale = Theme.Scale(this);
            Theme.Prepare(e.Graphics);
            // The half-unit inset and the width reduced by one scale unit keep the stroked border
            // fully inside the client area rather than clipping half of it.
            RectangleF frame = new RectangleF(0.5f * scale, 0.5f * scale, Width - scale, Height - scale);
            Color fill = _checked ? Color.FromArgb(247, 252, 251) : Theme.White;
            // Four fill shades come from checked × hover. Hover is ignored while busy, so a busy
            // card keeps its resting colours.
            if (_hover && !_busy) fill = _checked ? Color.FromArgb(240, 249, 247) : Color.FromArgb(250, 253, 252);
            Theme.FillRounded(e.Graphics, frame, 10f * scale, fill);
            Color border = _checked ? Theme.Alpha(Theme.Teal, 122) : Theme.Border;
            if (_hover && !_busy) border = _checked ? Theme.Alpha(Theme.Teal, 170) : Theme.BorderStrong;
            Theme.DrawRounded(e.Graphics, frame, 10f * scale, border, Math.Max(1f, scale));
            // The focus ring is an inner rounded outline 2.5 units inside the border, with a
            // slightly smaller radius so it follows the outer corner.
            if (Focused && !_busy)
            {
                RectangleF focus = new RectangleF(2.5f * scale, 2.5f * scale, Width - 5f * scale, Height - 5f * scale);
                Theme.DrawRounded(e.Graphics, focus, 8f * scale, Theme.Alpha(Theme.Teal, 80), Math.Max(1f, scale));
            }
            // Without a category only the frame, border and focus ring are drawn.
            if (Category == null) return;

            float checkSize = 18f * scale;
            // The check box is vertically centred. At scale 1 and height 58: y = (58 − 18) / 2 =
            // 20.
            RectangleF checkRect = new RectangleF(11f * scale, (Height - checkSize) / 2f, checkSize, checkSize);
            if (_checked)
            {
                Theme.FillRounded(e.Graphics, checkRect, 5f * scale, Theme.Teal);
                using (Pen tick = new Pen(Theme.White, 1.7f * scale))
                {
                    tick.StartCap = LineCap.Round;
                    tick.EndCap = LineCap.Round;
                    tick.LineJoin = LineJoin.Round;
                    // The tick is two strokes meeting at a lower point. At scale 1 with the box at
                    // (11,20,18,18) it runs (15,29) → (18.5,33.5) → (25,24.5).
                    e.Graphics.DrawLine(tick, checkRect.X + 4f * scale, checkRect.Y + checkRect.Height / 2f, checkRect.X + 7.5f * scale, checkRect.Bottom - 4.5f * scale);
                    e.Graphics.DrawLine(tick, checkRect.X + 7.5f * scale, checkRect.Bottom - 4.5f * scale, checkRect.Right - 4f * scale, checkRect.Y + 4.5f * scale);
                }
            }
            else
            {
                Theme.FillRounded(e.Graphics, checkRect, 5f * scale, Theme.White);
                Theme.DrawRounded(e.Graphics, checkRect, 5f * scale, _hover && !_busy ? Theme.Accent : Theme.BorderStrong, Math.Max(1f, scale));
            }

            float iconBox = 30f * scale;
            // A 30-unit tinted tile at x = 38, centred like the check box. The 16-unit glyph sits
            // inside it with a (30 − 16) / 2 = 7 unit margin on each side.
            RectangleF iconBack = new RectangleF(38f * scale, (Height - iconBox) / 2f, iconBox, iconBox);
            Theme.FillRounded(e.Graphics, iconBack, 9f * scale, Theme.Alpha(Category.Tint, 20));
            float glyph = 16f * scale;
            RectangleF iconRect = new RectangleF(iconBack.X + (iconBox - glyph) / 2f, iconBack.Y + (iconBox - glyph) / 2f, glyph, glyph);
            Glyphs.Draw(e.Graphics, Category.Glyph, iconRect, Category.Tint);

            // The text column starts at 76 units, and the rightmost 78 units are kept for the size
            // and count. At width 270 and scale 1 the title gets 270 − 76 − 78 = 116 px.
            float left = 76f * scale;
            float sizeWidth = 78f * scale;
            RectangleF titleRect = new RectangleF(left, 7f * scale, Width - left - sizeWidth, 18f * scale);
            Theme.DrawText(e.Graphics, Category.Title, _titleFont, Theme.Ink, titleRect, StringAlignment.Near, StringAlignment.Center);
            if (Category.Risk == CleanRisk.Caution)
            {
                // The caution tag goes 5 units after the measured title and is drawn only if it
                // ends before the size column. For example, a 60 px title gives tagX = 141 and an
                // end of 169, which is under 192, so the tag is drawn.
                int titleWidth = Theme.MeasureText(Category.Title, _titleFont).Width;
                float tagX = left + titleWidth + 5f * scale;
                float tagWidth = 28f * scale;
                if (tagX + tagWidth < Width - sizeWidth)
                {
                    RectangleF tag = new RectangleF(tagX, 11f * scale, tagWidth, 14f * scale);
                    Theme.FillRounded(e.Graphics, tag, 4f * scale, Theme.WarningSoft);
                    Theme.DrawText(e.Graphics, "谨慎", _tagFont, Theme.Warning, tag, StringAlignment.Center, StringAlignment.Center);
                }
            }
            RectangleF descRect = new RectangleF(left, 29f * scale, Width - left - sizeWidth, 17f * scale);
            Theme.DrawText(e.Graphics, Category.Description, _descFont, Theme.Faint, descRect, StringAlignment.Near, StringAlignment.Center);

            string sizeText;
            Color sizeColor = Theme.Teal;
            // Three states: scanning with no earlier result shows a waiting label in faint ink;
            // never scanned shows a dash; scanned shows the formatted size, faint when zero or
            // less. A rescan after a completed scan keeps showing the earlier numbers.
            if (Category.IsScanning && !Category.HasScanned) { sizeText = "扫描中"; sizeColor = Theme.Faint; }
            else if (!Category.HasScanned) { sizeText = "—"; sizeColor = Theme.Faint; }
            else
            {
                sizeText = Theme.FormatSize(Category.SizeBytes);
                if (Category.SizeBytes <= 0) sizeColor = Theme.Faint;
            }
            RectangleF sizeRect = new RectangleF(Width - sizeWidth - 6f * scale, 6f * scale, sizeWidth, 18f * scale);
            Theme.DrawText(e.Graphics, sizeText, _sizeFont, sizeColor, sizeRect, StringAlignment.Far, StringAlignment.Center);

            // Follows the same three states as the size text. "N0" adds group separators using the
            // current culture, so in en-US 12345 becomes "12,345". A count of zero gets its own
            // label.
            string countText = Category.IsScanning && !Category.HasScanned ? "请稍候" : (!Category.HasScanned ? "未扫描" : (Category.ItemCount > 0 ? Category.ItemCount.ToString("N0") + " 个" : "无文件"));
            RectangleF countRect = new RectangleF(Width - sizeWidth - 6f * scale, 28f * scale, sizeWidth, 16f * scale);
            Theme.DrawText(e.Graphics, countText, _countFont, Theme.Faint, countRect, StringAlignment.Far, StringAlignment.Center);
        }

        /// <summary>
        /// The fonts are released only on explicit disposal. The finalizer path passes false and
        /// leaves them alone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _titleFont.Dispose();
                _descFont.Dispose();
                _sizeFont.Dispose();
                _countFont.Dispose();
                _tagFont.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Pairs one path with a byte size.
    /// </summary>
    internal sealed class CleanFile
    {
        public string Path;
        public long Size;
        public CleanFile(string path, long size) { Path = path; Size = size; }
    }

    /// <summary>
    /// Totals for one cleaning run. Nothing in this file fills them in.
    /// </summary>
    internal sealed class CleanResult
    {
        public long FreedBytes;
        public int Deleted;
        public int Skipped;
        public int Errors;
        public bool RecycleBin;
    }

    /// <summary>
    /// Describes one location with a search pattern, a recursion flag, an exact-file flag and a
    /// minimum age in hours. The constructor assigns all five fields, so the initial values on
    /// Pattern and Recursive are replaced.
    /// </summary>
    internal sealed class CleanTarget
    {
        public string Path;
        public string Pattern = "*";
        public bool Recursive = true;
        public bool ExactFile;
        public int MinimumAgeHours;

        public CleanTarget(string path, string pattern, bool recursive, bool exactFile, int minimumAgeHours)
        {
            Path = path;
            Pattern = pattern;
            Recursive = recursive;
            ExactFile = exactFile;
            MinimumAgeHours = minimumAgeHours;
        }
    }

    /// <summary>
    /// Each icon is described in a 24×24 unit grid, and the caller's bounds set the real size.
    /// </summary>
    internal static class Glyphs
    {
        /// <summary>
        /// Moves the origin to the bounds and scales 24 units to fit them. The 1.7-unit pen
        /// therefore scales too: a 16 px box gives a factor of about 0.667, so the stroke is about
        /// 1.13 px. A kind with no case draws nothing. Restoring in finally keeps the transform and
        /// smoothing settings from leaking to the caller, even on an exception.
        /// </summary>
        public static void Draw(Graphics graphics, GlyphKind kind, RectangleF bounds, Color color)
        {
            GraphicsState old = graphics.Save();
            try
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.TranslateTransform(bounds.X, bounds.Y);
                graphics.ScaleTransform(bounds.Width / 24f, bounds.Height / 24f);
                using (Pen pen = new Pen(color, 1.7f))
                {
                    pen.StartCap = LineCap.Round;
                    pen.EndCap = LineCap.Round;
                    pen.LineJoin = LineJoin.Round;
                    switch (kind)
                    {
                        case GlyphKind.Folder: DrawFolder(graphics, pen, color); break;
                        case GlyphKind.Globe: DrawGlobe(graphics, pen); break;
                        case GlyphKind.Update: DrawUpdate(graphics, pen, color); break;
                        case GlyphKind.WarningDoc: DrawWarningDoc(graphics, pen, color); break;
                        case GlyphKind.Photo: DrawPhoto(graphics, pen, color); break;
                        case GlyphKind.Document: DrawDocument(graphics, pen); break;
                        case GlyphKind.Chip: DrawChip(graphics, pen); break;
                        case GlyphKind.Box: DrawBox(graphics, pen); break;
                        case GlyphKind.Bolt: DrawBolt(graphics, pen, color); break;
                        case GlyphKind.Trash: DrawTrash(graphics, pen); break;
                        case GlyphKind.Shield: DrawShieldNormalized(graphics, pen); break;
                    }
                }
            }
            finally
            {
                graphics.Restore(old);
            }
        }

        /// <summary>
        /// Unlike Draw, width is given in device pixels and divided by the smaller axis scale so
        /// the stroke keeps that thickness. For 48 px bounds the scale is 2, so width 3 becomes 1.5
        /// units and draws 3 px. The 0.25 floor on the divisor limits stroke growth in tiny bounds,
        /// and the 1.2 floor keeps it from vanishing.
        /// </summary>
        public static void DrawShield(Graphics graphics, RectangleF bounds, Color color, float width)
        {
            GraphicsState old = graphics.Save();
            try
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                float sx = bounds.Width / 24f;
                float sy = bounds.Height / 24f;
                graphics.TranslateTransform(bounds.X, bounds.Y);
                graphics.ScaleTransform(sx, sy);
                float scaledWidth = Math.Max(1.2f, width / Math.Max(0.250f, Math.Min(sx, sy)));
                using (Pen pen = new Pen(color, scaledWidth))
                {
                    pen.StartCap = LineCap.Round;
                    pen.EndCap = LineCap.Round;
                    pen.LineJoin = LineJoin.Round;
                    DrawShieldCore(graphics, pen);
                }
            }
            finally
            {
                graphics.Restore(old);
            }
        }

        /// <summary>
        /// Used by Draw, where the pen and transform are already set in grid units.
        /// </summary>
        private static void DrawShieldNormalized(Graphics graphics, Pen pen)
        {
            DrawShieldCore(graphics, pen);
        }

        /// <summary>
        /// A closed outline that is pointed at the top (12,2.5), has straight upper sides, and has
        /// two Bezier curves meeting at the bottom (12,22). A two-stroke check mark is drawn inside
        /// after the path is disposed.
        /// </summary>
        private static void DrawShieldCore(Graphics graphics, Pen pen)
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddLine(12f, 2.5f, 20f, 5.5f);
                path.AddLine(20f, 5.5f, 19.2f, 14f);
                path.AddBezier(19.2f, 14f, 18.5f, 18.5f, 15f, 21f, 12f, 22f);
                path.AddBezier(12f, 22f, 9f, 21f, 5.5f, 18.5f, 4.8f, 14f);
                path.AddLine(4.8f, 14f, 4f, 5.5f);
                path.CloseFigure();
                graphics.DrawPath(pen, path);
            }
            graphics.DrawLine(pen, 8.3f, 12f, 11f, 14.7f);
            graphics.DrawLine(pen, 11f, 14.7f, 16.1f, 9.2f);
        }

        /// <summary>
        /// The outline has a raised tab on the upper left. Two translucent bars at alpha 55 stand
        /// for contents and are filled after the outline.
        /// </summary>
        private static void DrawFolder(Graphics graphics, Pen pen, Color color)
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddLine(3f, 8f, 3f, 18.5f);
                path.AddLine(3f, 18.5f, 21f, 18.5f);
                path.AddLine(21f, 18.5f, 21f, 8.5f);
                path.AddLine(21f, 8.5f, 11.5f, 8.5f);
                path.AddLine(11.5f, 8.5f, 9.5f, 6.5f);
                path.AddLine(9.5f, 6.5f, 4.5f, 6.5f);
                path.AddLine(4.5f, 6.5f, 3f, 8f);
                path.CloseFigure();
                graphics.DrawPath(pen, path);
            }
            using (SolidBrush fill = new SolidBrush(Theme.Alpha(color, 55)))
            {
                graphics.FillRectangle(fill, 6f, 12f, 5f, 2f);
                graphics.FillRectangle(fill, 6f, 15f, 8f, 2f);
            }
        }

        private static void DrawGlobe(Graphics graphics, Pen pen)
        {
            // The outer circle, a narrow ellipse as a meridian, and the equator. The last arc
            // spans 200°–340°, measured clockwise from the x axis as GDI+ does, and forms a curve
            // above the equator.
            graphics.DrawEllipse(pen, 3.5f, 3.5f, 17f, 17f);
            graphics.DrawEllipse(pen, 8.5f, 3.5f, 7f, 17f);
            graphics.DrawLine(pen, 4f, 12f, 20f, 12f);
            graphics.DrawArc(pen, 4.2f, 5.4f, 15.6f, 10f, 200f, 140f);
        }

        private static void DrawUpdate(Graphics graphics, Pen pen, Color color)
        {
            // A 285° arc starting at −35° leaves a gap at the upper right, where the filled
            // triangle acts as the arrowhead. The small inner arc adds depth.
            graphics.DrawArc(pen, 4f, 4f, 16f, 16f, -35f, 285f);
            using (SolidBrush brush = new SolidBrush(color))
            {
                PointF[] arrow = new PointF[] { new PointF(18.7f, 3.6f), new PointF(20.5f, 9.8f), new PointF(14.5f, 8.1f) };
                graphics.FillPolygon(brush, arrow);
            }
            graphics.DrawArc(pen, 7.5f, 7.5f, 9f, 9f, 120f, 120f);
        }

        private static void DrawWarningDoc(Graphics graphics, Pen pen, Color color)
        {
            // A page with a folded upper-right corner. The fold lines are drawn separately because
            // the closed path cuts the corner diagonally.
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddLine(5f, 3f, 14.8f, 3f);
                path.AddLine(14.8f, 3f, 19f, 7.2f);
                path.AddLine(19f, 7.2f, 19f, 21f);
                path.AddLine(19f, 21f, 5f, 21f);
                path.CloseFigure();
                graphics.DrawPath(pen, path);
                graphics.DrawLine(pen, 14.8f, 3f, 14.8f, 7.2f);
                graphics.DrawLine(pen, 14.8f, 7.2f, 19f, 7.2f);
            }
            using (SolidBrush brush = new SolidBrush(color))
            {
                // An exclamation mark made of a filled bar and a dot in the solid colour.
                graphics.FillRectangle(brush, 11.2f, 10f, 1.8f, 5.2f);
                graphics.FillEllipse(brush, 11.2f, 17f, 1.8f, 1.8f);
            }
        }

        private static void DrawPhoto(Graphics graphics, Pen pen, Color color)
        {
            // A rounded frame, a sun dot and an open zigzag ridge line. The ridge path is never
            // closed, so no baseline is drawn.
            using (GraphicsPath outer = Theme.RoundedRect(new RectangleF(3f, 4.5f, 18f, 15f), 2.2f)) graphics.DrawPath(pen, outer);
            using (SolidBrush dot = new SolidBrush(color)) graphics.FillEllipse(dot, 7f, 8f, 2.4f, 2.4f);
            using (GraphicsPath mountain = new GraphicsPath())
            {
                mountain.AddLine(5.4f, 17f, 10.3f, 11.8f);
                mountain.AddLine(10.3f, 11.8f, 13.3f, 15f);
                mountain.AddLine(13.3f, 15f, 16f, 12f);
                mountain.AddLine(16f, 12f, 19.2f, 16.2f);
                graphics.DrawPath(pen, mountain);
            }
        }

        private static void DrawDocument(Graphics graphics, Pen pen)
        {
            // A page with a cut corner and three text lines, the last one shorter.
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddLine(5.5f, 3f, 14.8f, 3f);
                path.AddLine(14.8f, 3f, 18.5f, 6.7f);
                path.AddLine(18.5f, 6.7f, 18.5f, 21f);
                path.AddLine(18.5f, 21f, 5.5f, 21f);
                path.CloseFigure();
                graphics.DrawPath(pen, path);
            }
            graphics.DrawLine(pen, 14.8f, 3f, 14.8f, 6.7f);
            graphics.DrawLine(pen, 8.8f, 10.2f, 15.2f, 10.2f);
            graphics.DrawLine(pen, 8.8f, 13.7f, 15.2f, 13.7f);
            graphics.DrawLine(pen, 8.8f, 17.2f, 12.8f, 17.2f);
        }

        private static void DrawChip(Graphics graphics, Pen pen)
        {
            // A rounded body with an inner square die. The loop adds three pins per side at 9, 12
            // and 15, which is 12 lines in total.
            using (GraphicsPath body = Theme.RoundedRect(new RectangleF(6.8f, 6.8f, 10.4f, 10.4f), 1.8f)) graphics.DrawPath(pen, body);
            graphics.DrawRectangle(pen, 9.8f, 9.8f, 4.4f, 4.4f);
            float[] positions = new float[] { 9f, 12f, 15f };
            for (int i = 0; i < positions.Length; i++)
            {
                graphics.DrawLine(pen, positions[i], 3f, positions[i], 6.8f);
                graphics.DrawLine(pen, positions[i], 17.2f, positions[i], 21f);
                graphics.DrawLine(pen, 3f, positions[i], 6.8f, positions[i]);
                graphics.DrawLine(pen, 17.2f, positions[i], 21f, positions[i]);
            }
        }

        private static void DrawBox(Graphics graphics, Pen pen)
        {
            // A hexagon outline plus three edges meeting at (12,12.4), which reads as a cube.
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddLine(12f, 2.8f, 20.5f, 7.6f);
                path.AddLine(20.5f, 7.6f, 20.5f, 16.4f);
                path.AddLine(20.5f, 16.4f, 12f, 21.2f);
                path.AddLine(12f, 21.2f, 3.5f, 16.4f);
                path.AddLine(3.5f, 16.4f, 3.5f, 7.6f);
                path.CloseFigure();
                graphics.DrawPath(pen, path);
            }
            graphics.DrawLine(pen, 3.5f, 7.6f, 12f, 12.4f);
            graphics.DrawLine(pen, 12f, 12.4f, 20.5f, 7.6f);
            graphics.DrawLine(pen, 12f, 12.4f, 12f, 21.2f);
        }

        private static void DrawBolt(Graphics graphics, Pen pen, Color color)
        {
            PointF[] points = new PointF[] { new PointF(13.4f, 2.2f), new PointF(5.1f, 13.4f), new PointF(10.7f, 13.4f), new PointF(9.2f, 21.8f), new PointF(18.9f, 9.4f), new PointF(13.1f, 9.4f) };
            // The translucent fill goes first so the outline drawn afterwards stays on top of it.
            using (SolidBrush fill = new SolidBrush(Theme.Alpha(color, 45))) graphics.FillPolygon(fill, points);
            graphics.DrawPolygon(pen, points);
        }

        private static void DrawTrash(Graphics graphics, Pen pen)
        {
            // The lid bar and handle are separate lines. The can path stays open at the top, where
            // the lid covers it.
            graphics.DrawLine(pen, 4f, 7f, 20f, 7f);
            graphics.DrawLine(pen, 9f, 7f, 9.4f, 3.8f);
            graphics.DrawLine(pen, 9.4f, 3.8f, 14.6f, 3.8f);
            graphics.DrawLine(pen, 14.6f, 3.8f, 15f, 7f);
            using (GraphicsPath can = new GraphicsPath())
            {
                can.AddLine(6.2f, 7f, 7.2f, 21f);
                can.AddLine(7.2f, 21f, 16.8f, 21f);
                can.AddLine(16.8f, 21f, 17.8f, 7f);
                graphics.DrawPath(pen, can);
            }
            graphics.DrawLine(pen, 10f, 10.5f, 10f, 17.8f);
            graphics.DrawLine(pen, 14f, 10.5f, 14f, 17.8f);
        }
    }

    /// <summary>
    /// Every write takes the same lock, so concurrent callers in this process append whole lines in
    /// turn. The directory and path are fixed once when the class is first used.
    /// </summary>
    internal static class Log
    {
        private static readonly object Sync = new object();
        private static readonly string DirectoryPath = ResolveDirectory();
        private static readonly string PathValue = System.IO.Path.Combine(DirectoryPath, "app.log");

        public static string FilePath { get { return PathValue; } }

        /// <summary>
        /// Uses the local application data folder, or the temp folder when that is empty. If
        /// resolving throws, it returns the temp folder itself, without the subfolders.
        /// </summary>
        private static string ResolveDirectory()
        {
            try
            {
                string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (string.IsNullOrEmpty(baseDir)) baseDir = System.IO.Path.GetTempPath();
                return System.IO.Path.Combine(baseDir, "Welraro", "JunkCleaner");
            }
            catch { return System.IO.Path.GetTempPath(); }
        }

        /// <summary>
        /// Creates the directory on every call, so a deleted folder is recreated. Once the log
        /// passes 524,288 bytes it replaces any earlier ".old" copy and renames the current file.
        /// If that rotation fails, the line is still appended to the current file. Every exception
        /// is swallowed, so logging never fails the caller.
        /// </summary>
        public static void Write(string message)
        {
            try
            {
                lock (Sync)
                {
                    Directory.CreateDirectory(DirectoryPath);
                    FileInfo info = new FileInfo(PathValue);
                    if (info.Exists && info.Length > 512 * 1024)
                    {
                        string old = PathValue + ".old";
                        try
                        {
                            if (File.Exists(old)) File.Delete(old);
                            File.Move(PathValue, old);
                        }
                        catch { }
                    }
                    // Local time with seconds, two spaces, the message and a CRLF line ending.
                    string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + message + "\r\n";
                    File.AppendAllText(PathValue, line, Encoding.UTF8);
                }
            }
            catch { }
        }
    }
}
