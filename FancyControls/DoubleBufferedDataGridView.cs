using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace FancyControls
{
    public partial class DoubleBufferedDataGridView : DataGridView
    {
        public DoubleBufferedDataGridView()
        {
            InitializeComponent();
            
            //hopefully this will eliminate nasty flickering
            DoubleBuffered = true;
        }
        /// <summary>
        /// The grid is added to the container, so it is disposed along with the container.
        /// </summary>
        public DoubleBufferedDataGridView(IContainer container)
        {
            container.Add(this);
            InitializeComponent();
            //hopefully this will eliminate nasty flickering
            DoubleBuffered = true;
        }
    }
}
