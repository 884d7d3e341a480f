using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Welraro.JunkCleaner
{
    /// <summary>
    /// Colours, fonts and drawing helpers shared by the window and its painted controls.
    /// </summary>
    internal static class Theme
    {
        private const string FontFamilyName = "Microsoft YaHei UI";
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };
        private static float _scale;

        // The palette sits with the header's teal gradient, which runs from (4, 61, 60) to
        // (12, 99, 96).
        public static readonly Color Teal = Color.FromArgb(10, 128, 122);
        public static readonly Color TealDark = Color.FromArgb(6, 88, 85);
        public static readonly Color Accent = Color.FromArgb(24, 166, 150);
        public static readonly Color Ink = Color.FromArgb(28, 42, 41);
        public static readonly Color Muted = Color.FromArgb(92, 110, 108);
        public static readonly Color Faint = Color.FromArgb(140, 155, 153);
        public static readonly Color White = Color.FromArgb(255, 255, 255);
        public static readonly Color Border = Color.FromArgb(226, 235, 233);
        public static readonly Color BorderStrong = Color.FromArgb(196, 212, 209);
        public static readonly Color Warning = Color.FromArgb(196, 110, 18);
        public static readonly Color WarningSoft = Color.FromArgb(253, 240, 222);
        public static readonly Color BackgroundTop = Color.FromArgb(238, 246, 244);
        public static readonly Color BackgroundBottom = Color.FromArgb(246, 250, 249);

        public static Font Font(float size)
        {
            return Font(size, FontStyle.Regular);
        }

        public static Font Font(float size, FontStyle style)
        {
            return new Font(FontFamilyName, size, style, GraphicsUnit.Point);
        }

        /// <summary>
        /// Pixels per 96-DPI design unit. The process is system DPI-aware (app.manifest), so
        /// every window shares the screen's DPI: it is read once, from the screen, since the
        /// painting code asks on every paint and a control may not have its handle yet.
        /// </summary>
        public static float Scale(Control control)
        {
            if (_scale == 0f)
            {
                try
                {
                    using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero)) _scale = graphics.DpiX / 96f;
                }
                catch { _scale = 1f; }
            }
            return _scale;
        }

        public static void Prepare(Graphics graphics)
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
        }

        public static GraphicsPath RoundedRect(RectangleF bounds, float radius)
        {
            GraphicsPath path = new GraphicsPath();
            // A radius larger than half the shorter side would make the arcs overlap.
            float diameter = Math.Min(radius * 2f, Math.Min(bounds.Width, bounds.Height));
            if (diameter <= 0f)
            {
                path.AddRectangle(bounds);
                return path;
            }
            path.AddArc(bounds.X, bounds.Y, diameter, diameter, 180f, 90f);
            path.AddArc(bounds.Right - diameter, bounds.Y, diameter, diameter, 270f, 90f);
            path.AddArc(bounds.Right - diameter, bounds.Bottom - diameter, diameter, diameter, 0f, 90f);
            path.AddArc(bounds.X, bounds.Bottom - diameter, diameter, diameter, 90f, 90f);
            path.CloseFigure();
            return path;
        }

        public static void FillRounded(Graphics graphics, RectangleF bounds, float radius, Color color)
        {
            using (GraphicsPath path = RoundedRect(bounds, radius))
            using (SolidBrush brush = new SolidBrush(color))
            {
                graphics.FillPath(brush, path);
            }
        }

        public static void DrawRounded(Graphics graphics, RectangleF bounds, float radius, Color color, float width)
        {
            using (GraphicsPath path = RoundedRect(bounds, radius))
            using (Pen pen = new Pen(color, width))
            {
                graphics.DrawPath(pen, path);
            }
        }

        /// <summary>
        /// Draws one line of text, cut with an ellipsis when it does not fit. TextRenderer is used
        /// here and in MeasureText, as by the labels, so drawn and measured widths agree.
        /// </summary>
        public static void DrawText(Graphics graphics, string text, Font font, Color color, RectangleF bounds, StringAlignment horizontal, StringAlignment vertical)
        {
            TextFormatFlags flags = TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding;
            if (horizontal == StringAlignment.Center) flags |= TextFormatFlags.HorizontalCenter;
            else if (horizontal == StringAlignment.Far) flags |= TextFormatFlags.Right;
            if (vertical == StringAlignment.Center) flags |= TextFormatFlags.VerticalCenter;
            else if (vertical == StringAlignment.Far) flags |= TextFormatFlags.Bottom;
            Rectangle rect = Rectangle.Round(bounds);
            TextRenderer.DrawText(graphics, text, font, rect, color, flags);
        }

        public static Size MeasureText(string text, Font font)
        {
            return TextRenderer.MeasureText(text, font, Size.Empty, TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
        }

        public static string FormatSize(long bytes)
        {
            return FormatSizeNumber(bytes) + " " + SizeUnit(bytes);
        }

        /// <summary>
        /// The number part of FormatSize: whole bytes below 1 KB, otherwise three significant
        /// digits in the unit that SizeUnit names.
        /// </summary>
        public static string FormatSizeNumber(long bytes)
        {
            int unit = UnitIndex(bytes);
            if (unit == 0) return bytes.ToString("0");
            double value = bytes / Math.Pow(1024, unit);
            if (value >= 100) return value.ToString("0");
            if (value >= 10) return value.ToString("0.0");
            return value.ToString("0.00");
        }

        public static string SizeUnit(long bytes)
        {
            return Units[UnitIndex(bytes)];
        }

        /// <summary>
        /// The largest unit in which the value is at least 1. A value that would round up to 1024
        /// in its unit, such as 1,048,575 bytes, moves to the next unit so that the number and
        /// unit labels never show "1024 KB".
        /// </summary>
        private static int UnitIndex(long bytes)
        {
            int unit = 0;
            double value = bytes;
            while (unit < Units.Length - 1 && Math.Round(value) >= 1024)
            {
                value /= 1024;
                unit++;
            }
            return unit;
        }

        public static Color Alpha(Color color, int alpha)
        {
            return Color.FromArgb(alpha, color);
        }

        /// <summary>
        /// Names the running Windows from its version number: 6.1 is 7, 6.2 is 8, 6.3 is 8.1, and
        /// 10.0 is 10, or 11 from build 22000. Any other system is named by its own version text.
        /// </summary>
        public static string WindowsName()
        {
            OperatingSystem os = Environment.OSVersion;
            Version version = os.Version;
            if (os.Platform == PlatformID.Win32NT)
            {
                if (version.Major == 6 && version.Minor == 1) return "Windows 7";
                if (version.Major == 6 && version.Minor == 2) return "Windows 8";
                if (version.Major == 6 && version.Minor == 3) return "Windows 8.1";
                if (version.Major == 10) return version.Build >= 22000 ? "Windows 11" : "Windows 10";
            }
            return os.VersionString;
        }
    }
}
