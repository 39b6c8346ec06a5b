/*
 * Draws a rounded, glossy, colour-changing button on a plain user control. The constructor derives
 * hover and pressed colours from one base colour through FancyUtils.ColorShift. The mouse
 * overrides switch between three styles by setting BackColor and the shared border pen and then
 * repainting. OnPaint reshapes the control and draws the gloss, border and centred BtnText over
 * that background.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace FancyControls
{
    public partial class FancyButton : UserControl
    {
        Color backgroundNormal;
        Color backgroundHover;
        Color backgroundDown;
        Color borderNormal;
        Color borderHover;

        Pen borderPen;
        [DllImport("Gdi32.dll")]
        private static extern IntPtr CreateRoundRectRgn(int leftRect, int topRect, int rightRect, int bottomRect, int wEllipse, int hEllipse);
        [DllImport("Gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
        string text;
        public FancyButton()
        {
            InitializeComponent();

            // With CornflowerBlue (100,149,237), hover becomes (130,179,255) because blue is
            // clamped, and pressed becomes (70,119,207).
            backgroundNormal = Color.CornflowerBlue;
            backgroundHover = FancyUtils.ColorShift(backgroundNormal, 30);
            backgroundDown = FancyUtils.ColorShift(backgroundNormal, -30);
            // The border colours are the two background colours swapped, so the border contrasts
            // with the fill in both normal and hover states.
            borderNormal = backgroundHover;
            borderHover = backgroundNormal;
            // The single pen is recoloured in place by the style methods rather than replaced, and
            // the designer's Dispose releases it.
            borderPen = new Pen(borderNormal);

            BtnText = "Text";
            NormalStyle();

        }
        /// <summary>
        /// Kept apart from Control.Text; setting it repaints so the new caption shows at once.
        /// </summary>
        [Category("Appearance")]
        [Description("The text associated with the control")]
        public string BtnText
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                Invalidate();
            }
        }
        protected void onMouseEnter()
        {
            //change border color
            borderPen.Color = borderHover;

            BackColor = backgroundHover;
            Invalidate();
        }
        /// <summary>
        /// Only the fill changes on press; the border keeps its hover colour from the preceding
        /// mouse-enter.
        /// </summary>
        protected void onMouseDown()
        {
            BackColor = backgroundDown;
            Invalidate();
        }
        protected void NormalStyle()
        {
            borderPen.Color = borderNormal;
            BackColor = backgroundNormal;
            Invalidate();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            //set up region
            IntPtr hRgn = CreateRoundRectRgn(0, 0, Width + 1, Height + 1, 3, 3);
            Region = Region.FromHrgn(hRgn);
            DeleteObject(hRgn);

            LinearGradientBrush lgb = new LinearGradientBrush(
                    new Rectangle(0, 0, Width, Height),
                    Color.FromArgb(150, Color.White),
                    Color.FromArgb(50, Color.White),
                    LinearGradientMode.Vertical);
            // A fading translucent white fill over roughly the top half gives the gloss.
            g.FillRectangle(lgb, 2, 2, Width - 6, (Height / 2) - 3);
            lgb.Dispose();
            g.DrawRectangle(borderPen, 0, 0, Width - 3, Height - 3);
            int w = (int)MeasureStringWidthWithoutBias(g, BtnText, Font);
            int h = (int)g.MeasureString("A", Font).Height;
            // The caption is centred, nudged 2 pixels left, and drawn grey while disabled.
            g.DrawString(BtnText, Font, Enabled ? Brushes.Black : Brushes.Gray,
                new Point((Width - w)/2 -2, (Height - h) / 2));
        }

        /// <summary>
        /// Measuring text plus "." and subtracting the width of "." cancels MeasureString's fixed
        /// padding and keeps trailing spaces in the width.
        /// </summary>
        float MeasureStringWidthWithoutBias(Graphics g, string text, Font font)
        {
            return g.MeasureString(text + ".", font).Width - g.MeasureString(".", font).Width;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            Invalidate();
        }
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            onMouseEnter();
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            NormalStyle();
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            onMouseDown();
        }
        /// <summary>
        /// Releasing the button returns to the hover style, since the pointer is still over the
        /// control.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            onMouseEnter();
        }
    }
    public class FancyUtils
    {
        /// <summary>
        /// Adds shift to each RGB channel, clamps the result and forces full opacity, e.g.
        /// (250,10,0) shifted by 30 gives (255,40,30).
        /// </summary>
        public static Color ColorShift(Color c, int shift)
        {
	        return Color.FromArgb(255, ByteRange(c.R + shift), ByteRange(c.G + shift), ByteRange(c.B + shift));
        }
        /// <summary>
        /// Clamps to 0–255, e.g. -20 gives 0 and 300 gives 255.
        /// </summary>
        static int ByteRange(int x)
        {
	        return System.Math.Min(255, System.Math.Max(0, x));
        }
    }
}
