/*
 * User control that only runs its designer-generated initialization.
 */
using System.Windows.Forms;

namespace FancyControls
{
    public partial class FancyListBox : UserControl
    {
        public FancyListBox()
        {
            InitializeComponent();
        }
    }
}
