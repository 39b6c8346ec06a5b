/*
 * Puts one of each FancyControls control on a 640 by 420 form, with sample rows in the grid and
 * table. While the button is held, a 50 ms timer raises the bar by 0.01 per tick. A bar going from
 * 0 to 1 therefore takes about 100 ticks, five seconds. Releasing the button stops both the timer
 * and the bar and switches the bar to its history view, so the same bar serves both views.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FancyControls;

/// <summary>
/// Every FancyControls control in one window. Holding the button moves the bar; releasing it
/// stops the bar and shows its history.
/// </summary>
static class Program
{
    [STAThread]
    static void Main()
    {
        Form form = new Form { Text = "FancyControls example", ClientSize = new Size(640, 420) };

        FancyButton button = new FancyButton { BtnText = "Hold me", Location = new Point(10, 10) };
        FancyProgressBar bar = new FancyProgressBar { Location = new Point(120, 4), Width = 300, Value = 0 };
        bar.TextMode = FancyProgressBar.ProgressBarTextMode.Percent;
        Timer timer = new Timer { Interval = 50 };
        // Math.Min keeps the value at 1 when the button is held past a full bar.
        timer.Tick += delegate { bar.Value = Math.Min(1f, bar.Value + 0.01f); };
        button.MouseDown += delegate
        {
            // Normal view is restored before the restart, because the previous release left the
            // bar in History view.
            bar.ViewMode = FancyProgressBar.ProgressBarViewMode.Normal;
            bar.Value = 0;
            bar.Start();
            timer.Start();
        };
        button.MouseUp += delegate
        {
            timer.Stop();
            bar.Stop();
            bar.ViewMode = FancyProgressBar.ProgressBarViewMode.History;
        };

        // Each row holds a label, the square of its index and one of COM1 to COM4 in turn. For
        // example, row 6 gives 36 and COM3.
        FastGrid grid = new FastGrid { Location = new Point(10, 50), Size = new Size(300, 200), ColumnCount = 3, RowCount = 100 };
        for (int i = 0; i < 100; i++)
            grid.SetRow(new[] { "Row " + i, (i * i).ToString(), "COM" + (i % 4 + 1) }, i);

        DoubleBufferedPanel panel = new DoubleBufferedPanel { Location = new Point(320, 50), Size = new Size(300, 200), BackColor = Color.LightSteelBlue };
        panel.Controls.Add(new Label { Text = "DoubleBufferedPanel", AutoSize = true });

        DoubleBufferedDataGridView table = new DoubleBufferedDataGridView { Location = new Point(10, 260), Size = new Size(300, 150), ColumnCount = 2 };
        table.Rows.Add("COM1", "9600");
        table.Rows.Add("COM2", "115200");

        FancyListBox listBox = new FancyListBox { Location = new Point(320, 260), Size = new Size(300, 150), BackColor = Color.White };
        listBox.Controls.Add(new Label { Text = "FancyListBox", AutoSize = true });

        form.Controls.AddRange(new Control[] { button, bar, grid, panel, table, listBox });
        Application.Run(form);
    }
}
