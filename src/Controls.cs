using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Welraro.JunkCleaner
{
    internal enum GlyphKind { Folder, Globe, Update, WarningDoc, Photo, Document, Chip, Box, Bolt, Trash, Shield }

    internal enum BadgeTone { Neutral, Working, Success, Warning, Error }

    internal enum ChromeGlyph { Minimize, Close }

    /// <summary>
    /// White rounded card that holds child controls. Its corners show the form's background,
    /// where MainForm has already drawn the card's shadow with the same 14-unit radius.
    /// </summary>
    internal sealed class CardPanel : Panel
    {
        private const float Radius = 14f;

        public CardPanel()
        {
            // SupportsTransparentBackColor has to be set before BackColor becomes Transparent;
            // setting Transparent without it throws.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            float scale = Theme.Scale(this);
            Theme.Prepare(e.Graphics);
            // The half-unit inset and the one-unit shrink keep the border, which is stroked on the
            // edge, inside the client area. At scale 1.5 the frame starts at 0.75 and is Width -
            // 1.5 wide, so a 1.5 pen reaches exactly 0 and Width.
            RectangleF frame = new RectangleF(0.5f * scale, 0.5f * scale, Width - scale, Height - scale);
            Theme.FillRounded(e.Graphics, frame, Radius * scale, Theme.White);
            Theme.DrawRounded(e.Graphics, frame, Radius * scale, Theme.Border, Math.Max(1f, scale));
        }
    }

    /// <summary>
    /// Base of the small painted controls: double-buffered painting over the parent's
    /// background, the pointer's hover tracked, and a repaint on every change of state.
    /// </summary>
    internal abstract class PaintedControl : Control
    {
        private bool _hover;

        protected PaintedControl()
        {
            // Transparent below needs SupportsTransparentBackColor, which is set in the same call.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
        }

        protected bool IsHovered
        {
            get { return _hover; }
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
            Invalidate();
        }

        /// <summary>
        /// Derived painters read Enabled, Text and Focused, so each change of these repaints.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Invalidate();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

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
    }

    /// <summary>
    /// A pill with the current state's text, coloured by its tone.
    /// </summary>
    internal sealed class StatusBadge : PaintedControl
    {
        private BadgeTone _tone = BadgeTone.Neutral;

        /// <summary>
        /// The explicit Invalidate covers a tone change when the text stays the same, since an
        /// unchanged Text raises no TextChanged.
        /// </summary>
        public void SetState(BadgeTone tone, string text)
        {
            _tone = tone;
            Text = text;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            float scale = Theme.Scale(this);
            Theme.Prepare(e.Graphics);
            Color fill;
            Color ink;
            switch (_tone)
            {
                case BadgeTone.Working: fill = Color.FromArgb(228, 240, 252); ink = Color.FromArgb(34, 102, 178); break;
                case BadgeTone.Success: fill = Color.FromArgb(222, 245, 231); ink = Color.FromArgb(22, 128, 68); break;
                case BadgeTone.Warning: fill = Theme.WarningSoft; ink = Theme.Warning; break;
                case BadgeTone.Error: fill = Color.FromArgb(253, 228, 228); ink = Color.FromArgb(192, 44, 44); break;
                // Neutral, and any tone without its own case, takes this teal look.
                default: fill = Color.FromArgb(228, 243, 240); ink = Theme.Teal; break;
            }
            RectangleF pill = new RectangleF(0.5f * scale, 0.5f * scale, Width - scale, Height - scale);
            // A radius of half the height gives semicircular ends; RoundedRect caps it if the pill
            // is wider than tall.
            Theme.FillRounded(e.Graphics, pill, pill.Height / 2f, fill);
            float dot = 6f * scale;
            Theme.FillRounded(e.Graphics, new RectangleF(10f * scale, (Height - dot) / 2f, dot, dot), dot / 2f, ink);
            // The text starts 20 units in, clear of the 6-unit dot at 10, and ends 6 units short
            // of the right edge.
            RectangleF textRect = new RectangleF(20f * scale, 0f, Width - 26f * scale, Height);
            Theme.DrawText(e.Graphics, Text, Font, ink, textRect, StringAlignment.Center, StringAlignment.Center);
        }
    }

    /// <summary>
    /// Painted link text: LinkColor at rest, HoverColor under the pointer, dimmed when disabled.
    /// Clicking raises the control's Click.
    /// </summary>
    internal sealed class TextLink : PaintedControl
    {
        public Color LinkColor = Theme.Teal;
        public Color HoverColor = Theme.TealDark;

        public TextLink()
        {
            Cursor = Cursors.Hand;
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Cursor = Enabled ? Cursors.Hand : Cursors.Default;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Disabled wins over hover. Alpha 90 of 255 leaves the colour about 35 % opaque.
            Color color = !Enabled ? Theme.Alpha(LinkColor, 90) : (IsHovered ? HoverColor : LinkColor);
            Theme.DrawText(e.Graphics, Text, Font, color, ClientRectangle, StringAlignment.Center, StringAlignment.Center);
        }
    }

    /// <summary>
    /// Thin progress bar. SetIndeterminate runs a moving segment until the next SetValue.
    /// </summary>
    internal sealed class StepBar : PaintedControl
    {
        private int _value;
        private bool _indeterminate;
        private float _offset;
        private readonly Timer _timer;

        public StepBar()
        {
            _timer = new Timer();
            // A pass from -0.34 to past 1 takes 67 ticks of 30 ms, about 2 seconds.
            _timer.Interval = 30;
            _timer.Tick += delegate
            {
                // The segment, a third of the width, moves 2 % of the width a tick and wraps
                // once it has left the bar.
                _offset += 0.02f;
                // Restarting at -0.34 puts the whole segment left of the bar, so it slides in from
                // the edge.
                if (_offset > 1f) _offset = -0.34f;
                Invalidate();
            };
        }

        public void SetValue(int value)
        {
            // Values outside 0..100 are clamped, so 150 fills the bar and -5 leaves it empty.
            _value = Math.Max(0, Math.Min(100, value));
            _indeterminate = false;
            // Stopping the timer ends the animation; otherwise ticks would keep repainting a
            // determinate bar.
            _timer.Stop();
            Invalidate();
        }

        public void SetIndeterminate()
        {
            _indeterminate = true;
            // Every call restarts the segment from the left edge.
            _offset = -0.34f;
            _timer.Start();
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Theme.Prepare(e.Graphics);
            RectangleF track = new RectangleF(0f, 0f, Width, Height);
            float radius = Height / 2f;
            Theme.FillRounded(e.Graphics, track, radius, Color.FromArgb(228, 238, 236));
            RectangleF bar;
            if (_indeterminate)
            {
                // The parts of the segment outside the bar are cut off; while it is wholly
                // outside, only the track is drawn.
                float left = Math.Max(0f, _offset * Width);
                float right = Math.Min(Width, (_offset + 0.34f) * Width);
                if (right <= left) return;
                bar = new RectangleF(left, 0f, right - left, Height);
            }
            else
            {
                if (_value <= 0) return;
                // Example: 40 on a 250-pixel bar fills 100 pixels.
                bar = new RectangleF(0f, 0f, Width * _value / 100f, Height);
            }
            // Clipping to the track keeps a short bar inside the rounded ends.
            using (GraphicsPath clip = Theme.RoundedRect(track, radius))
            {
                e.Graphics.SetClip(clip);
                Theme.FillRounded(e.Graphics, bar, radius, Theme.Accent);
                e.Graphics.ResetClip();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is owned here and disposed with the control, so no tick reaches a disposed
            // control.
            if (disposing) _timer.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Rounded painted button. It clicks by mouse, and by Space or Enter while focused.
    /// </summary>
    internal sealed class RoundButton : PaintedControl
    {
        private bool _pressed;
        public Color NormalFill = Theme.Teal;
        public Color HoverFill = Theme.TealDark;
        public Color PressedFill = Theme.TealDark;
        public Color DisabledFill = Theme.Border;
        public Color TextColor = Color.White;
        public Color DisabledTextColor = Theme.Faint;
        public Color BorderColor = Color.Transparent;
        public Color FocusRingColor = Color.FromArgb(150, 255, 255, 255);
        public bool ShowChevron;

        public RoundButton()
        {
            // Selectable lets the button take focus, which it needs to receive key presses.
            SetStyle(ControlStyles.Selectable, true);
            Cursor = Cursors.Hand;
            TabStop = true;
            AccessibleRole = AccessibleRole.PushButton;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Leaving with the button held drops the pressed look.
            _pressed = false;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            _pressed = true;
            // Taking focus on press moves keyboard input here and shows the focus ring.
            Focus();
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _pressed = false;
            Invalidate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (Enabled && (e.KeyCode == Keys.Space || e.KeyCode == Keys.Return))
            {
                // Handled stops further processing of the key, so the press clicks only once.
                e.Handled = true;
                OnClick(EventArgs.Empty);
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Enter would otherwise go to the form and never reach OnKeyDown.
            return keyData == Keys.Return || base.IsInputKey(keyData);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            // A press cut short by disabling must not come back as a pressed look on re-enabling.
            _pressed = false;
            Cursor = Enabled ? Cursors.Hand : Cursors.Default;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            float scale = Theme.Scale(this);
            Theme.Prepare(e.Graphics);
            RectangleF frame = new RectangleF(0.5f * scale, 0.5f * scale, Width - scale, Height - scale);
            float radius = 10f * scale;
            // Precedence is disabled, then pressed, then hover, then normal.
            Color fill = !Enabled ? DisabledFill : (_pressed ? PressedFill : (IsHovered ? HoverFill : NormalFill));
            Theme.FillRounded(e.Graphics, frame, radius, fill);
            if (BorderColor.A > 0) Theme.DrawRounded(e.Graphics, frame, radius, BorderColor, Math.Max(1f, scale));
            if (Focused && Enabled)
            {
                // The ring sits 3 units inside the edge; its radius is 2 units smaller so it
                // follows the outer curve.
                RectangleF ring = new RectangleF(3f * scale, 3f * scale, Width - 6f * scale, Height - 6f * scale);
                Theme.DrawRounded(e.Graphics, ring, radius - 2f * scale, FocusRingColor, Math.Max(1f, scale));
            }

            Color ink = Enabled ? TextColor : DisabledTextColor;
            Theme.DrawText(e.Graphics, Text, Font, ink, ClientRectangle, StringAlignment.Center, StringAlignment.Center);
            if (ShowChevron)
            {
                // The text is centred on the whole width, so the chevron sits in the right
                // padding, 24 units from the edge.
                float x = Width - 24f * scale;
                float y = Height / 2f;
                using (Pen pen = new Pen(ink, 1.8f * scale))
                {
                    pen.StartCap = LineCap.Round;
                    pen.EndCap = LineCap.Round;
                    pen.LineJoin = LineJoin.Round;
                    e.Graphics.DrawLines(pen, new PointF[] { new PointF(x, y - 4.5f * scale), new PointF(x + 4.5f * scale, y), new PointF(x, y + 4.5f * scale) });
                }
            }
        }
    }

    /// <summary>
    /// Caption button of the frameless window: a white glyph on the dark header, with a hover
    /// fill that turns red for Close.
    /// </summary>
    internal sealed class ChromeButton : PaintedControl
    {
        public ChromeGlyph Glyph;

        public ChromeButton()
        {
            AccessibleRole = AccessibleRole.PushButton;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            float scale = Theme.Scale(this);
            Theme.Prepare(e.Graphics);
            if (IsHovered)
            {
                // Close hovers in opaque red; Minimize gets a faint white wash over the header.
                Color hoverFill = Glyph == ChromeGlyph.Close ? Color.FromArgb(224, 52, 52) : Color.FromArgb(40, 255, 255, 255);
                using (SolidBrush brush = new SolidBrush(hoverFill)) e.Graphics.FillRectangle(brush, ClientRectangle);
            }
            float cx = Width / 2f;
            float cy = Height / 2f;
            float half = 5f * scale;
            // The glyph stroke never drops below one pixel.
            using (Pen pen = new Pen(Color.White, Math.Max(1f, 1.2f * scale)))
            {
                if (Glyph == ChromeGlyph.Close)
                {
                    e.Graphics.DrawLine(pen, cx - half, cy - half, cx + half, cy + half);
                    e.Graphics.DrawLine(pen, cx - half, cy + half, cx + half, cy - half);
                }
                else
                {
                    e.Graphics.DrawLine(pen, cx - half, cy, cx + half, cy);
                }
            }
        }
    }
}
