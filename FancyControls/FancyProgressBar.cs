/*
 * A progress bar that shows a green-and-grey metallic fill, or a scatter plot of its recorded
 * progress history. Between Start and Stop, each Value assignment calls ProgressSoFar to update a
 * time-left estimate and appends a timestamped sample to ProgressPoints. progressPointsIndex
 * counts the valid samples. Start resets it, and that reset makes the next ProgressSoFar re-anchor
 * its timing. The Paint handler picks the drawing style from ViewMode and the caption from
 * TextMode through TextToShow.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FancyControls
{
    public partial class FancyProgressBar : UserControl
    {
        /// <summary>
        /// Timing anchors for the time-left estimate: a progress peg that rates are measured from,
        /// and a floating peg that later replaces it.
        /// </summary>
        public struct Progress
        {
            public DateTime ProgressPegTime;
            public float ProgressPegPercent;
            public DateTime FloatingPegTime;
            public float FloatingPegPercent;
            public DateTime StartTime;
            public DateTime LastPercentUpdate;
            public DateTime LastProgressUpdate;
            public int lastsecs;
            public bool enabled;
        }

        public FancyProgressBar()
        {
            InitializeComponent();

            ProgressPoints = new ProgressPoint[0];
            viewMode = ProgressBarViewMode.Normal;
        }

        public enum ProgressBarTextMode
        {
            Percent, // "25%", ...
            Timeleft,
            None
        }
        public enum ProgressBarViewMode
        {
            Normal,
            History
        }
        /// <summary>
        /// One recorded sample: the fraction done and when it was set.
        /// </summary>
        public struct ProgressPoint
        {
            public float Fraction;
            public DateTime TimeStamp;
        }

        string textProgressTimeLeft = "";
        string text = "Text";
        ProgressBarViewMode viewMode;
        ProgressBarTextMode textMode;
        /// <summary>
        /// Grown in blocks of 128; only the first progressPointsIndex entries hold samples.
        /// </summary>
        public ProgressPoint[] ProgressPoints;
        float percentProgress = 0.25f;
        bool inhibitInvalidateOnValueChange = false;
        Progress progress;
        bool running = false;

        public ProgressBarViewMode ViewMode
        {
            get
            {
                return viewMode;
            }
            set
            {
                viewMode = value;
                Invalidate();
            }
        }
        public ProgressBarTextMode TextMode
        {
            get
            {
                return textMode;
            }
            set
            {
                textMode = value;
                Invalidate();
            }
        }
        public override string Text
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
        [System.ComponentModel.Description("Range 0.0 to 1.0")]
        public float Value
        {
            get
            {
                return percentProgress;
            }
            // The value is stored even when stopped, but only while running does it feed the
            // estimate and get recorded.
            set
            {
                percentProgress = value;
                if (running)
                {
                    ProgressSoFar(value);
                    // When the array is full, e.g. length 0 with index 0 or length 128 with index
                    // 128, it grows by 128 slots.
                    if (ProgressPoints.Length < progressPointsIndex + 1)
                    {
                        Array.Resize(ref ProgressPoints, ProgressPoints.Length + 128);
                    }
                    ProgressPoints[progressPointsIndex].Fraction = value;
                    ProgressPoints[progressPointsIndex].TimeStamp = DateTime.Now;
                    progressPointsIndex++;
                }
                if (!inhibitInvalidateOnValueChange) Invalidate();
            }
        }
        string TextToShow()
        {
            //decide what kind of text to give back based off mode
            switch (textMode)
            {
                case ProgressBarTextMode.None:
                    return Text;
                case ProgressBarTextMode.Percent:
                    // "f0" rounds to a whole percent, e.g. 0.256 shows as "26%".
                    return string.Format("{0:f0}%", Value * 100);
                case ProgressBarTextMode.Timeleft:
                    // Until an estimate exists, the time-left mode falls back to the percentage.
                    if (textProgressTimeLeft == "") return string.Format("{0:f0}%", Value * 100);
                    return textProgressTimeLeft;
            }
            return "";
        }
        /// <summary>
        /// Estimates time left from the rate since the progress peg. Every 4 seconds or so the peg
        /// moves forward to a floating peg set about 2 seconds earlier, so the rate follows recent
        /// speed rather than the whole run.
        /// </summary>
        public void ProgressSoFar(float PercentComplete)
        {
            if (!running) return;
            
            DateTime now = DateTime.Now;
            percentProgress = PercentComplete;

            // Before the first recorded sample after Start, every anchor is set to now and the old
            // estimate is cleared.
            if (progressPointsIndex == 0)
            {
                textProgressTimeLeft = "";
                progress.ProgressPegTime = now;
                progress.ProgressPegPercent = PercentComplete;
                progress.FloatingPegTime = now;
                progress.FloatingPegPercent = PercentComplete;
                progress.StartTime = now;
                progress.LastProgressUpdate = now;
            }

            TimeSpan span = now - progress.ProgressPegTime;

            // A floating peg equal to StartTime means it is unset; once the progress peg is over 2
            // s old, it is placed at now.
            if (progress.FloatingPegTime == progress.StartTime && span > new TimeSpan(0, 0, 2))
            {
                progress.FloatingPegTime = now;
                progress.FloatingPegPercent = PercentComplete;
            }
            // After more than 4 s, if the floating peg is itself over 2 s old, the progress peg
            // moves up to it. The floating peg is marked unset again and the span is measured from
            // the new peg.
            if (span > new TimeSpan(0, 0, 4))
            {
                if (now - progress.FloatingPegTime > new TimeSpan(0, 0, 2))
                {
                    progress.ProgressPegTime = progress.FloatingPegTime;
                    progress.ProgressPegPercent = progress.FloatingPegPercent;
                    progress.FloatingPegTime = progress.StartTime;

                    span = now - progress.ProgressPegTime;
                }
            }

            // Under 2 s of history gives too noisy a rate, so the previous text is kept.
            if (span < new TimeSpan(0, 0, 2)) return;

            float df = PercentComplete - progress.ProgressPegPercent;
            if (df > 0.0f)
            {
                // Seconds per unit progress times the fraction left, rounded. For example, a 4 s
                // span with df 0.1 at 0.5 done gives 4/0.1*0.5 = 20 s, shown as 00:00:20.
                int secondsRemaining = (int)(0.5 + (span.TotalSeconds / df) * (1.0f - PercentComplete));
                TimeSpan remaining = new TimeSpan(0, 0, secondsRemaining);

                // The text changes only when the wall-clock second differs from the last update,
                // so it refreshes about once per second.
                if (progress.LastProgressUpdate.Second != now.Second)
                {
                    textProgressTimeLeft = remaining.ToString();
                    progress.lastsecs = secondsRemaining;
                    progress.LastProgressUpdate = now;
                }
            }
        }
        private void FancyProgressBar_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            int x = 0;
            int y = 0;
            int width = Width;
            int height = Height;
            
            Pen p = Pens.Black;
            switch (viewMode)
            {
                case ProgressBarViewMode.Normal:
                    int w = (int)MeasureStringWidthWithoutBias(g, TextToShow(), Font);
                    // Line height is the two-line height minus the one-line height, which leaves
                    // out the padding MeasureString adds.
                    int h = (int)(g.MeasureString("A\r\nA", Font).Height - g.MeasureString("A", Font).Height);
                    float clipPercentProgress = Math.Min(percentProgress, 1.0f);

                    if (width > 2)
                    {
                        // The interior is the width minus the 1-pixel border on each side. At
                        // width 343 and value 0.25 it is 341*0.25 = 85 green pixels, with 256
                        // grey.
                        int GreenSide = (int)((width - 2) * clipPercentProgress);
                        int GraySide = width - 2 - GreenSide;
                        g.DrawRectangle(p, x, y, width - 1, height - 1);
                        int maxHeight = height - 2;
                        if (GreenSide > 0) DrawFilledRectangleMetalGradient(g, x + 1, y + 1, GreenSide, maxHeight, Color.Lime, Color.Green, 0.54F);
                        if (GraySide > 0) DrawFilledRectangleMetalGradient(g, x + 1 + GreenSide, y + 1, GraySide, maxHeight, Color.Gray, Color.Black, 0.54F);
                        // The caption is drawn only when it fits within the bar's width.
                        if (w < width) g.DrawString(TextToShow(), Font, Brushes.White, new Point(x + (width - w) / 2, (int)(y + (height - h - 0.9F) / 2)));
                    }
                    break;
                case ProgressBarViewMode.History:
                    g.FillRectangle(Brushes.DeepPink, x, y, width, height);
                    g.DrawRectangle(p, x, y, width - 1, height - 1);
                    g.DrawString(TextToShow(), Font, Brushes.White, new Point(0, 0));
                    // Each sample becomes a one-pixel dot. x is its fraction relative to the
                    // latest fraction, and y rises from the bottom at the first sample to the top
                    // at the latest. With 10 s elapsed and height 32, a sample at 5 s lands at y =
                    // 31 - 15.5, i.e. 15.
                    if (progressPointsIndex > 0)
                    {
                        double elapsedTime = (ProgressPoints[progressPointsIndex - 1].TimeStamp - ProgressPoints[0].TimeStamp).TotalSeconds;
                        double completed = ProgressPoints[progressPointsIndex - 1].Fraction;
                        if (elapsedTime > 0 && completed > 0)
                        {
                            for (int i = 0; i < progressPointsIndex; i++)
                            {
                                double secondsAgo = (ProgressPoints[i].TimeStamp - ProgressPoints[0].TimeStamp).TotalSeconds;
                                double soFarDone = ProgressPoints[i].Fraction;
                                g.FillRectangle(Brushes.Black, (int)(width * (soFarDone / completed)), (int)(height - 1 - (height - 1) * secondsAgo / elapsedTime), 1, 1);
                            }
                        }
                    }
                    break;
            }
        }
        private void DrawFilledRectangleGradient(Graphics g, int x, int y, int w, int h, Color color1, Color color2)
        {
            // The brush rectangle starts one pixel above the filled area, so the top filled row is
            // already slightly past color1.
            Rectangle r = new Rectangle(x, y - 1, w, h + 1);
            LinearGradientBrush b = new LinearGradientBrush(r, color1, color2, LinearGradientMode.Vertical);
            g.FillRectangle(b, x, y, w, h);
            b.Dispose();
        }
        /// <summary>
        /// The top half fades from color1 to a blend near it, and the bottom half from a blend near
        /// color2 to color2. This gives a bright band meeting a darker band at the middle.
        /// </summary>
        private void DrawFilledRectangleMetalGradient(Graphics g, int x, int y, int w, int h, Color color1, Color color2, float f)
        {
            int t = h / 2;

            Color c3 = ColorMix(color1, color2, f);
            Color c4 = ColorMix(color2, color1, f);

            DrawFilledRectangleGradient(g, x, y, w, t, color1, c3);
            DrawFilledRectangleGradient(g, x, y + t, w, h - t, c4, color2);
        }
        /// <summary>
        /// f1 weights color1, with rounding. For Lime and Green green channels (255 and 128) at
        /// 0.54, it gives 0.54*255 + 0.46*128 + 0.5 = 197.
        /// </summary>
        private Color ColorMix(Color color1, Color color2, float f1)
        {
            float f2 = 1.0f - f1;

            return Color.FromArgb(
                (int)(f1 * color1.A + f2 * color2.A + 0.5f),
                (int)(f1 * color1.R + f2 * color2.R + 0.5f),
                (int)(f1 * color1.G + f2 * color2.G + 0.5f),
                (int)(f1 * color1.B + f2 * color2.B + 0.5f));
        }
        float MeasureStringWidthWithoutBias(Graphics g, string text, Font font)
        {
            return g.MeasureString(text + ".", font).Width - g.MeasureString(".", font).Width;
        }
        /// <summary>
        /// Resetting the count makes the next Value assignment re-anchor ProgressSoFar and
        /// overwrite the old history.
        /// </summary>
        public void Start()
        {
            running = true;
            progressPointsIndex = 0;
        }
        /// <summary>
        /// Recording and estimating stop, but the samples stay drawable in history mode.
        /// </summary>
        public void Stop()
        {
            running = false;
        }
    }
}
