/*
 * Hosts an XAML view whose bindings resolve against the IQProductInfoViewModel that is stored as
 * the DataContext.
 */
using System.Windows.Controls;
using com.galnoria.jaltelix.Utils;

namespace IQToolControl.Controls
{
    /// <summary>
    /// Interaction logic for IQProductInfoControl.xaml
    /// </summary>
    public partial class IQProductInfoControl : UserControl
    {
        public IQProductInfoViewModel IQProductInfo
        {
            get { return (IQProductInfoViewModel)DataContext; }
            set
            {
                // The value is checked with ExceptionalVerify.NullArgument before it becomes the
                // DataContext.
                ExceptionalVerify.NullArgument(value, "IQProductInfoControl: IQProductInfo is null");

                DataContext = value;
            }
        }

        public IQProductInfoControl()
        {
            InitializeComponent();
        }
    }
}
