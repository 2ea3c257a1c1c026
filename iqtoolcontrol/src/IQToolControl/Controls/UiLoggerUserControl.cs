/*
 * Shows the entries of an IQ2UILogger in an items control and offers buttons to clear them or copy
 * them as text. A logger is created with the control and writes one startup entry, and assigning
 * another logger rebinds the list and raises PropertyChanged.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using com.galnoria.jaltelix.Init.Logger;
using static com.galnoria.jaltelix.Init.Logger.ModuleName;

namespace IQToolControl.Controls
{
    public partial class UiLoggerUserControl : UserControl, INotifyPropertyChanged
    {
        private IQ2UILogger _uiLogger = new IQ2UILogger();
        public IQ2UILogger UiLogger
        {
            get => _uiLogger;
            set
            {
                _uiLogger = value;
                // The list is rebound to the new logger's LogItems, because the constructor bound
                // it to the first logger's list.
                LogItemControl.ItemsSource = _uiLogger.LogItems;
                OnPropertyChanged("UiLogger");
            }
        }

        public UiLoggerUserControl()
        {
            InitializeComponent();
            // Bound to the LogItems of the logger present at construction; the setter rebinds.
            LogItemControl.ItemsSource = UiLogger.LogItems;
            UiLogger.Info(UI_System, "UI Logger Initialized");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Clearing acts on the logger that is currently assigned.
        /// </summary>
        private void ClearLogButton_Click(object sender, RoutedEventArgs e)
        {
            _uiLogger.Clear();
        }

        private void CopyToClipboardButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The clipboard is emptied and then receives the logger's ToString text.
            Clipboard.Clear();
            Clipboard.SetText(_uiLogger.ToString());
        }
    }
}
