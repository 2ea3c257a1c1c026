using System.Windows;
using com.galnoria.jaltelix.IoLinkMasters.Gadget.ConnectionConfiguration;

namespace IQToolControl.Windows
{
    /// <summary>
    /// Dialog to choose the link to the gadget: serial port with its name, or Ethernet with IP address and TCP port.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Gets the edited configuration, a copy of the one given to the constructor; it holds the
        /// entered values once the dialog has closed with OK.
        /// </summary>
        public GadgetConnectionConfiguration GadgetConnectionConfiguration { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gadgetConnectionConfiguration">Configuration shown for editing; it is not changed.</param>
        public SettingsWindow(GadgetConnectionConfiguration gadgetConnectionConfiguration)
        {
            InitializeComponent();
            GadgetConnectionConfiguration = (GadgetConnectionConfiguration)gadgetConnectionConfiguration.Clone();

            SerialPortRadioButton.IsChecked = GadgetConnectionConfiguration.LastCommunication == CommunicationTypes.SerialPort;
            EthernetRadioButton.IsChecked = GadgetConnectionConfiguration.LastCommunication == CommunicationTypes.EthernetPort;
            SerialPortNameTextBox.Text = GadgetConnectionConfiguration.SerialPortName;
            IPAddressTextBox.Text = GadgetConnectionConfiguration.IPAddress;
            TcpPortTextBox.Text = GadgetConnectionConfiguration.TcpPort.ToString();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog stays open until the TCP port is a number from 1 to 65535.
            if (!int.TryParse(TcpPortTextBox.Text, out int tcpPort) || tcpPort < 1 || tcpPort > 65535)
            {
                MessageBox.Show(this, "The TCP port must be a number from 1 to 65535.", Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            GadgetConnectionConfiguration.LastCommunication = EthernetRadioButton.IsChecked == true ? CommunicationTypes.EthernetPort : CommunicationTypes.SerialPort;
            GadgetConnectionConfiguration.SerialPortName = SerialPortNameTextBox.Text.Trim();
            GadgetConnectionConfiguration.IPAddress = IPAddressTextBox.Text.Trim();
            GadgetConnectionConfiguration.TcpPort = tcpPort;
            DialogResult = true;
        }
    }
}
