/*
 * Code-behind for an XAML-defined view, which only loads its markup.
 */
using System.Windows.Controls;

namespace IQToolControl.Controls
{
    /// <summary>
    /// Interaction logic for IOLinkIndicationControl.xaml
    /// </summary>
    public partial class IOLinkIndicationControl : UserControl
    {
        public IOLinkIndicationControl()
        {
            InitializeComponent();
        }
    }
}
