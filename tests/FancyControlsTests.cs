/*
 * Exercises the FancyControls controls and MiscLib's path naming: colour shifting, the button's
 * rounded region and its hover and pressed colours, the progress bar's text modes, time estimate
 * and history, and the grid's scrolling and row storage. Controls are built and checked inside
 * Ui.Run callbacks. Protected or private members such as OnPaint, TextToShow or the grid's fields
 * are reached by name, through Paint here or through Ui.Call and Ui.Field.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FancyControls;
using MiscLib;
using Xunit;

namespace Tests
{
    public class FancyControlsTests
    {
        /// <summary>Paints the control into a bitmap through its own OnPaint.</summary>
        static Bitmap Paint(Control c)
        {
            // The bitmap takes the control's own size, so a control of zero width or height makes
            // the Bitmap constructor throw. Callers dispose the returned bitmap.
            Bitmap bmp = new Bitmap(c.Width, c.Height);
            using (Graphics g = Graphics.FromImage(bmp))
                typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(c, new object[] { new PaintEventArgs(g, new Rectangle(0, 0, c.Width, c.Height)) });
            return bmp;
        }

        [Fact]
        public void ColorShiftClampsEachChannel()
        {
            // CornflowerBlue is 100,149,237, and adding 30 gives 130,179,267 with blue clamped to
            // 255. The second case lowers 5,20,60 by 50 to -45,-30,10, so red and green clamp to
            // 0. The expected alpha is 255 although the input alpha is 0.
            Assert.Equal(Color.FromArgb(255, 130, 179, 255), FancyUtils.ColorShift(Color.CornflowerBlue, 30));
            Assert.Equal(Color.FromArgb(255, 0, 0, 10), FancyUtils.ColorShift(Color.FromArgb(0, 5, 20, 60), -50));
        }

        [Fact]
        public void FancyButtonPaintsRoundedWithHoverAndPressedColours()
        {
            Form form = null;
            FancyButton button = Ui.Run(() =>
            {
                form = new Form();
                FancyButton b = new FancyButton();
                b.BtnText = "Load";
                form.Controls.Add(b);
                form.Show();
                return b;
            });
            // The region is read only once it is non-null, which the test treats as the sign that
            // the button has been painted.
            Ui.WaitFor(() => button.Region != null, "painted");
            Ui.Run(() =>
            {
                using (Bitmap bmp = new Bitmap(1, 1))
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    // Half-pixel points probe the corners: the top-left corner pixel lies outside
                    // the rounded region while its right neighbour lies inside. A point just past
                    // the right edge at mid-height is inside, and one just past the bottom-right
                    // corner is outside.
                    Assert.True(button.Region.IsVisible(new PointF(50, 10), g));
                    Assert.False(button.Region.IsVisible(new PointF(0.5f, 0.5f), g));
                    Assert.True(button.Region.IsVisible(new PointF(1.5f, 0.5f), g));
                    Assert.True(button.Region.IsVisible(new PointF(button.Width + 0.5f, 10), g));
                    Assert.False(button.Region.IsVisible(new PointF(button.Width + 0.5f, button.Height + 0.5f), g));
                }
                // Entering gives the same +30 shift as the first ColorShift case. Pressing gives
                // 70,119,207, which is CornflowerBlue shifted by -30. Leaving restores the plain
                // colour.
                Assert.Equal(Color.CornflowerBlue, button.BackColor);
                Ui.Call(button, "OnMouseEnter", EventArgs.Empty);
                Assert.Equal(Color.FromArgb(255, 130, 179, 255), button.BackColor);
                Ui.Call(button, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Assert.Equal(Color.FromArgb(255, 70, 119, 207), button.BackColor);
                Ui.Call(button, "OnMouseLeave", EventArgs.Empty);
                Assert.Equal(Color.CornflowerBlue, button.BackColor);
                form.Dispose();
            });
        }

        [Fact]
        public void SmartPathNameUsesTheShellsFolderNames()
        {
            // The personal folder is expected to read as Documents and the desktop as Desktop,
            // with the rest of the path kept. A path under neither comes back unchanged, and
            // GetDisplayName has no name for the System folder.
            string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Assert.Equal("Documents" + Path.DirectorySeparatorChar + "up" + Path.DirectorySeparatorChar + "a.bin",
                Path.Combine(home, "up", "a.bin").SmartPathName());
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            Assert.Equal("Desktop" + Path.DirectorySeparatorChar + "a.bin", Path.Combine(desktop, "a.bin").SmartPathName());
            Assert.Equal("/opt/x/a.bin", "/opt/x/a.bin".SmartPathName());
            Assert.Null(MiscForm.GetDisplayName(Environment.SpecialFolder.System));
        }

        [Fact]
        public void ProgressBarShowsPercentThenTimeLeft()
        {
            Ui.Run(() =>
            {
                // In Percent mode 0.25 reads as 25%. In None mode the control's Text is shown
                // instead.
                FancyProgressBar bar = new FancyProgressBar();
                bar.TextMode = FancyProgressBar.ProgressBarTextMode.Percent;
                bar.Value = 0.25f;
                Assert.Equal("25%", Ui.Call(bar, "TextToShow"));
                bar.TextMode = FancyProgressBar.ProgressBarTextMode.None;
                bar.Text = "idle";
                Assert.Equal("idle", Ui.Call(bar, "TextToShow"));
                Paint(bar).Dispose();
            });
            FancyProgressBar timed = Ui.Run(() =>
            {
                FancyProgressBar bar = new FancyProgressBar();
                bar.TextMode = FancyProgressBar.ProgressBarTextMode.Timeleft;
                bar.Start();
                bar.Value = 0.2f;
                return bar;
            });
            // Right after Start, Timeleft mode is expected to show the percentage, 20% for 0.2.
            Assert.Equal("20%", Ui.Run(() => Ui.Call(timed, "TextToShow")));
            Thread.Sleep(2100);
            // 0.1 more in 2.1 s leaves 0.7, about 15 s.
            string left = (string)Ui.Run(() => { timed.Value = 0.3f; return Ui.Call(timed, "TextToShow"); });
            // The pattern accepts 14 or 15 seconds to allow for timing slack around the sleep.
            Assert.Matches("^00:00:1[45]$", left);
        }

        [Fact]
        public void ProgressBarRecordsHistoryBetweenStartAndStop()
        {
            Ui.Run(() =>
            {
                // Only values set between Start and Stop are recorded. 0.1 before Start and 0.9
                // after Stop are left out, so two points remain with 0.4 at index 1. A new Start
                // resets the index to 0.
                FancyProgressBar bar = new FancyProgressBar();
                bar.Value = 0.1f;
                bar.Start();
                bar.Value = 0.2f;
                bar.Value = 0.4f;
                bar.Stop();
                bar.Value = 0.9f;
                Assert.Equal(2, bar.progressPointsIndex);
                Assert.Equal(0.4f, bar.ProgressPoints[1].Fraction);
                bar.ViewMode = FancyProgressBar.ProgressBarViewMode.History;
                Paint(bar).Dispose();
                bar.Start();
                Assert.Equal(0, bar.progressPointsIndex);
            });
        }

        [Fact]
        public void FastGridPaintsRowsAndRowCountDiscardsThem()
        {
            Ui.Run(() =>
            {
                FastGrid grid = new FastGrid();
                grid.Size = new Size(300, 200);
                // The grid gets five columns and 30 rows, and TopRow 25 scrolls to the last five
                // rows before painting.
                grid.ColumnCount = 5;
                grid.RowCount = 30;
                for (int i = 0; i < 30; i++)
                    grid.SetRow(new[] { "row" + i, "x", "c2", "c3", "c4" }, i);
                grid.TopRow = 25;
                Paint(grid).Dispose();
                // Two whole columns fit in 300 pixels, so the bar's last position shows columns 3 and 4.
                HScrollBar bar = (HScrollBar)Ui.Field(grid, "hScrollBar1");
                // Maximum - LargeChange + 1 is the highest value a user can scroll a scroll bar
                // to. The grid's leftColumn is expected to follow it to 3.
                bar.Value = bar.Maximum - bar.LargeChange + 1;
                Assert.Equal(3, (int)Ui.Field(grid, "leftColumn"));
                string[][] data = (string[][])Ui.Field(grid, "data");
                Assert.Equal("row29", data[29][0]);
                // Shrinking RowCount to 5 is expected to replace the data with five empty rows
                // rather than keep the first five.
                grid.RowCount = 5;
                data = (string[][])Ui.Field(grid, "data");
                Assert.Equal(5, data.Length);
                Assert.All(data, Assert.Null);
            });
        }
    }
}
