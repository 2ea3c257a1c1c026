/*
 * Code-behind for an XAML-defined view, which only loads its markup.
 */
using System.Windows.Controls;

namespace IQToolControl.Controls
{
    /// <summary>
    /// Interaction logic for IqInterfaceFeaturesStack.xaml
    /// </summary>
    public partial class IqInterfaceFeaturesStack : UserControl
    {
        public IqInterfaceFeaturesStack()
        {
            InitializeComponent();
        }
    }
}
