/*
 * Panel that turns on double buffering after designer setup, so painting is composed off-screen
 * before it appears.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace FancyControls
{
    public partial class DoubleBufferedPanel : Panel
    {
        public DoubleBufferedPanel()
        {
            InitializeComponent();

            //hopefully this will eliminate nasty flickering
            DoubleBuffered = true;
        }
    }
}
