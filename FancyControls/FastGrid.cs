/*
 * A lightweight text grid that paints string cells itself in fixed 100-pixel columns and 15-pixel
 * rows. The two scroll bars are docked in the constructor. Their values drive TopRow and
 * leftColumn, and both setters repaint. OnPaint refreshes the scroll bar ranges from the current
 * size and counts, then draws the visible rows. Callers set RowCount, then ColumnCount, then fill
 * rows with SetRow.
 */
using System.Windows.Forms;
using System.Drawing;

namespace FancyControls
{
    public partial class FastGrid : UserControl
    {
        public FastGrid()
        {
            InitializeComponent();
            _font = new Font("Arial", 10);
            rowHeight = 15;
            // Maximum starts at 0 and is recalculated on each paint from the row and column
            // counts.
            vScrollBar1 = new VScrollBar();
            vScrollBar1.Dock = DockStyle.Right;
            Controls.Add(vScrollBar1);
            vScrollBar1.Minimum = 0;
            vScrollBar1.Maximum = 0;
            vScrollBar1.Value = 0;
            vScrollBar1.ValueChanged += vScrollBar1_ValueChanged;
            hScrollBar1 = new HScrollBar();
            hScrollBar1.Dock = DockStyle.Bottom;
            Controls.Add(hScrollBar1);
            hScrollBar1.Minimum = 0;
            hScrollBar1.Maximum = 0;
            hScrollBar1.Value = 0;
            hScrollBar1.ValueChanged += hScrollBar1_ValueChanged;

            data = new string[0][];
        }

        /// <summary>
        /// Routed through TopRow so that an unchanged value causes no repaint.
        /// </summary>
        void vScrollBar1_ValueChanged(object sender, System.EventArgs e)
        {
            TopRow = vScrollBar1.Value;
        }

        void hScrollBar1_ValueChanged(object sender, System.EventArgs e)
        {
            // The scroll position is the first displayed column.
            leftColumn = hScrollBar1.Value;
            Invalidate();
        }

        int _ColumnCount;
        int _RowCount;
        public int ColumnCount
        {
            get
            {
                return _ColumnCount;
            }
            set
            {
                if(_ColumnCount !=value)
                {
                    _ColumnCount = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Changing the count discards all rows, leaving every row empty until SetRow is called
        /// again.
        /// </summary>
        public int RowCount
        {
            get
            {
                return _RowCount;
            }
            set
            {
                if(_RowCount != value)
                {
                    _RowCount = value;
                    data = new string[_RowCount][];
                    Invalidate();
                }
            }
        }
        int rowHeight = 0;
        int topRow = 0;
        public int TopRow
        {
            get
            {
                return topRow;
            }
            set
            {
                if(topRow !=value)
                {
                    topRow = value;
                    Invalidate();
                }
            }
        }
        int leftColumn = 0;
        Font _font;
        string[][] data;
        VScrollBar vScrollBar1;
        HScrollBar hScrollBar1;
        /// <summary>
        /// Copies the elements into a fresh array, so later changes to the caller's array do not
        /// show. Painting reads ColumnCount entries from each visible row, so rows must be at least
        /// that long.
        /// </summary>
        public void SetRow(string[] rowData, int row)
        {
            data[row] = new string[rowData.Length];
            for(int i=0;i<rowData.Length;i++)data[row][i] = rowData[i];
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle r = ClientRectangle;
            // The cell area excludes the scroll bars plus one pixel, so the outline drawn by
            // DrawRectangle stays inside it.
            r.Width -= vScrollBar1.Width+1;
            r.Height -= hScrollBar1.Height+1;
            g.FillRectangle(Brushes.LightSteelBlue, r);
            g.DrawRectangle(Pens.Black, r);
            //compute the display rows that fit
            int displayRows = r.Height / rowHeight;
            int displayRowsNeeded = System.Math.Min(displayRows, _RowCount - topRow);
            // Paging with the scroll bar moves by one screenful of rows, or of whole columns, so
            // the last position shows the last row and the last column.
            vScrollBar1.LargeChange = displayRows;
            vScrollBar1.Maximum = System.Math.Max(0, _RowCount - 1);
            // One column is 100 pixels wide, so a page is the number of whole columns that fit.
            hScrollBar1.LargeChange = r.Width / 100;
            hScrollBar1.Maximum = System.Math.Max(0, _ColumnCount - 1);
            
            //draw text
            Brush textBrush = Brushes.Black;
            for(int displayRowIndex = 0; displayRowIndex < displayRowsNeeded; displayRowIndex++)
            {
                for(int column = 0; column < _ColumnCount; column++)
                {
                    // Columns left of leftColumn get negative x and fall outside the visible area;
                    // every column is still drawn.
                    g.DrawString(data[topRow + displayRowIndex][column], _font, textBrush, (column - leftColumn) * 100, displayRowIndex * rowHeight);
                }
            }
        }

        /// <summary>
        /// OnPaint fills the cell area itself, so skipping the base background erase avoids drawing
        /// it twice.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            //do none of that
        }
    }
}
