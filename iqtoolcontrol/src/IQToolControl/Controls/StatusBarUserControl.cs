/*
 * Status bar whose bindings resolve against a fresh ViewModelBase created for each instance.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using com.galnoria.jaltelix.Core.ViewModel;

namespace IQToolControl.Controls
{
    public partial class StatusBarUserControl : StatusBar
    {
        public StatusBarUserControl()
        {
            InitializeComponent();
            DataContext = new ViewModelBase();
        }
    }
}
