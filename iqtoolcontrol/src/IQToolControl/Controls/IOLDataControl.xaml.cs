/*
 * Edits one IOLData value as text in a type-dependent format, with a type selector and a popup
 * list of suggestions from the value's DataList. Keystrokes and losing focus push the text into
 * the data and recolour the box, while the data's Changed event and type changes redraw the text
 * through UpdateText, which runs later on the dispatcher. The control reacts to Changed only on
 * whatever object is currently assigned to Data. Pressing Return raises DataEntered and closes the
 * popup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using com.galnoria.jaltelix.DataTypes;

namespace IQToolControl.Controls
{
    /// <summary>
    /// Interaction logic for IOLDataControl.xaml
    /// </summary>
    public partial class IOLDataControl : UserControl
    {
        /// <summary>
        /// One delegate instance is kept so that the Data setter can detach exactly the handler it
        /// attached.
        /// </summary>
        private Action DataChangedHandler;
        private Brush DefaultBrush;
        private IOLData iolData = new IOLData();

        public IOLDataControl()
        {
            InitializeComponent();

            // The initial foreground is kept so that CheckAndShowInputError can restore it once an
            // error clears.
            DefaultBrush = this.DataTextBox.Foreground;
            TypeComboBox.ItemsSource = Enum.GetValues(typeof(IOLDataType));
            TypeComboBox.SelectedItem = IOLDataType.hexar;
            DataChangedHandler = () => UpdateText();
            iolData.Changed += DataChangedHandler;

            UpdateText();
        }

        public event Action DataEntered;

        public IOLData Data
        {
            get { return iolData; }
            set
            {
                // The handler is moved from the old object to the new one, so only the assigned
                // object drives this control.
                iolData.Changed -= DataChangedHandler;
                iolData = value;
                iolData.Changed += DataChangedHandler;
                UpdateText();
            }
        }

        public IOLDataType[] Types
        {
            get { return (IOLDataType[]) TypeComboBox.ItemsSource; }
            // With fewer than two types the selector is collapsed, since there is nothing to
            // choose; an empty array leaves the types and the selection as they were.
            set
            {
                if (value.Length < 2)
                {
                    TypeComboBox.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (value.Length != 0)
                {
                    TypeComboBox.SelectedItem = value[0];
                    TypeComboBox.ItemsSource = value;
                }
            }
        }

        private void CheckAndShowInputError(string error)
        {
            // Red marks an error, the stored default marks enabled text, and a fixed grey marks
            // disabled text.
            DataTextBox.Foreground = iolData.IsError ? Brushes.Red : DataTextBox.IsEnabled ? DefaultBrush : (SolidColorBrush)new BrushConverter().ConvertFrom("#FFAAAAAA");
            DataTextBox.ToolTip = iolData.IsError ? error : null;
        }

        private void DataListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The chosen entry's string is copied into the edited data, not the entry itself.
            if (DataListBox.SelectedItem is IOLData itemData)
            {
                iolData.StringData = itemData.StringData;
                iolData.OnChanged();
            }
        }

        private void DataTextBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            DataTextBox.SelectAll();
            UpdateDataList();
        }

        private void DataTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Backspace leaves the data untouched; the edited text is committed on a later key or
            // when focus is lost.
            if (e.Key == System.Windows.Input.Key.Back)
            {
                return;
            }

            // Return does not re-read the text box, so DataEntered sees the data as committed by
            // earlier key-ups.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                var tmpEvent = DataEntered;

                tmpEvent?.Invoke();
                DataListPopup.IsOpen = false;
            }
            else
            {
                UpdateFromDataTextBox();
            }
        }

        private void DataTextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            DataListPopup.IsOpen = false;
            UpdateFromDataTextBox();
        }

        private void TypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) { UpdateText(); }

        private void UpdateDataList()
        {
            // Every suggestion gets the selected type, so the list and the box use the same
            // representation.
            iolData.DataList.Map(data => data.Type = (IOLDataType) this.TypeComboBox.SelectedItem);

            // The filter is a case-sensitive substring match: with entries "0A" and "0B", typing
            // "0" keeps both, while "0A" keeps one and closes the popup.
            List<IOLData> dataList = (DataTextBox.Text == "" ? iolData.DataList : iolData.DataList.FindAll(data => data.StringData.Contains(DataTextBox.Text)));
            // With zero or one match the popup is closed; this method never opens it.
            if (dataList.Count <= 1)
            {
                DataListPopup.IsOpen = false;
            }

            // Clearing first makes the list rebuild even when the same list instance is assigned
            // again, as happens when the text is empty.
            this.DataListBox.ItemsSource = null;
            this.DataListBox.ItemsSource = dataList;
        }
        private void UpdateFromDataTextBox()
        {
            // Type is set before StringData, so the text is taken in the selected format.
            iolData.Type = (IOLDataType) TypeComboBox.SelectedItem;
            iolData.StringData = DataTextBox.Text;
            iolData.OnChanged();

            CheckAndShowInputError("Wrong input value");
            UpdateDataList();
        }
        private void UpdateText()
        {
            // The update is queued at Background priority, so it runs after pending
            // higher-priority UI work and not within this call.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                DataTextBox.IsReadOnly = iolData.IsReadonly;
                DataTextBox.IsEnabled = iolData.IsEnabled;
                TypeComboBox.IsEnabled = iolData.IsEnabled;

                iolData.Type = (IOLDataType) TypeComboBox.SelectedItem;
                string dataText = iolData.StringData;

                // On an error the box keeps the user's text instead of showing the failed value,
                // and it is only recoloured.
                if (!iolData.IsError)
                {
                    DataTextBox.Text = dataText;
                }

                CheckAndShowInputError("can not show as " + ((IOLDataType) TypeComboBox.SelectedItem));        
            }));
        }
    }
}
