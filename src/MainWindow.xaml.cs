/*
 * Runs the main window, which talks over a serial port to a CAN adapter serving two buses, SWCAN
 * and LSCAN. The constructor fixes the serial settings and binds each bus's grid to its own list.
 * Connect opens the chosen port, after which the checkboxes and speed boxes send one-byte
 * enable/disable commands and five-byte speed commands. Incoming bytes gather in ComReceived under
 * a lock, are cut into frames by ReceiveCANData and handed to the UI thread to be added to the
 * right list. The Transmit page parses its fields with SendCANData and writes the built frame,
 * while the menu buttons only switch which of three page grids is visible.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO.Ports;
using System.Globalization;
using System.Windows.Markup;

namespace CAN_diagnostic
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static, so one port is shared by every MainWindow instance; each constructor sets its
        /// settings and adds its own handler.
        /// </summary>
        private static readonly SerialPort _serialPort = new SerialPort();
        /// <summary>
        /// Rows for each bus's grid, changed only on the UI thread.
        /// </summary>
        private readonly List<ReceiveCANData> SWCANReceiveData;
        private readonly List<ReceiveCANData> LSCANReceiveData;
        /// <summary>
        /// Bytes read from the port that don't yet make a whole frame.
        /// </summary>
        private readonly List<byte> ComReceived = new List<byte>();

        public MainWindow()
        {
            InitializeComponent();

            SWCANReceiveData = new List<ReceiveCANData>();
            LSCANReceiveData = new List<ReceiveCANData>();

            // The link to the adapter runs at a fixed 230400 baud, 8N1, no handshake; the CAN bus
            // speeds are separate values sent to the adapter as commands.
            _serialPort.BaudRate = 230400;
            _serialPort.Parity = Parity.None;
            _serialPort.StopBits = StopBits.One;
            _serialPort.DataBits = 8;
            _serialPort.Handshake = Handshake.None;
            _serialPort.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);

            // Port names are read once here; RefreshPorts_Click rereads them on demand.
            string[] ports = SerialPort.GetPortNames();

            ComBoxPortNames.Items.Clear();

            for (int i = 0; i < ports.Length; i++)
                ComBoxPortNames.Items.Add(ports[i]);

            // Plain lists raise no change events, so the grids pick up new rows only through the
            // Items.Refresh calls the receive handler queues.
            SWCANReceiveDataOutput.ItemsSource = SWCANReceiveData;
            LSCANReceiveDataOutput.ItemsSource = LSCANReceiveData;

        }
        /// <summary>
        /// událost, která se stane když se prijmou data z UARTu
        /// </summary>
        private void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort serialPort = (SerialPort)sender;
            byte[] ComInputData = new byte[64];

            // The handler may run on several pool threads at once; the lock keeps the reads in order.
            lock (ComReceived)
            {
                // One Read returns whatever is buffered, up to 64 bytes. A frame can be split
                // across reads or share one with the next, so its bytes wait until it is whole.
                int Lenght = serialPort.Read(ComInputData,0,64);
                ComReceived.AddRange(new ArraySegment<byte>(ComInputData, 0, Lenght));

                byte[] Frame;
                while ((Frame = ReceiveCANData.TakeFrame(ComReceived)) != null)
                {
                    // TakeFrame returns either one whole frame or, when the first byte has bit 6
                    // set, everything buffered; this check rejects that chunk and any header with
                    // a DLC above 8, so they are discarded rather than shown.
                    if (ReceiveCANData.IsReceiveData(Frame, Frame.Length))
                    {
                        // Data is declared inside the loop body, so each queued lambda below
                        // captures its own frame.
                        ReceiveCANData Data = new ReceiveCANData(Frame, Frame.Length);
                        // The grids read the lists on the UI thread, so they change there too.
                        if(Data.GetCan() == CANData.CANType.SWCAN)
                        {
                            this.Dispatcher.BeginInvoke(() => SWCANReceiveData.Add(Data));
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke(() => LSCANReceiveData.Add(Data));
                        }
                    }
                }
            }
            // BeginInvoke doesn't wait for the UI thread, which may itself be waiting in Close.
            this.Dispatcher.BeginInvoke(() => LSCANReceiveDataOutput.Items.Refresh());
            this.Dispatcher.BeginInvoke(() => SWCANReceiveDataOutput.Items.Refresh());
        }

        //Zde končí události

        static int ParseFromBaudRateComBox(ComboBox comboBox)
        {
            // A ComboBoxItem stringifies with its type name as a prefix. The suffix is removed
            // first and then the prefix, so "System.Windows.Controls.ComboBoxItem: 125 Kbit/s"
            // becomes "125", which times 1000 gives 125000 bit/s.
            string stringSpeedCom = comboBox.SelectedValue.ToString();
            stringSpeedCom = stringSpeedCom.Replace(" Kbit/s", "");
            stringSpeedCom = stringSpeedCom.Replace("System.Windows.Controls.ComboBoxItem: ", ""); //Jiná verze c# by to někde mohla dělat jinak

            // InvariantCulture makes a dot the decimal separator whatever the system locale; the
            // product is truncated to int.
            double speedCom = double.Parse(stringSpeedCom, CultureInfo.InvariantCulture);
            speedCom *= 1000;
            return (int)speedCom;
        }

        /// <summary>
        /// Highlights the Settings menu button and shows only its page; the two handlers below do
        /// the same for Receive and Transmit.
        /// </summary>
        private void ClickButtMenuSettings(object sender, RoutedEventArgs e)
        {
            ButtMenuSettings.Background = SystemColors.GradientActiveCaptionBrush;
            ButtMenuReceive.Background = SystemColors.ControlBrush;
            ButtMenuTransmit.Background = SystemColors.ControlBrush;

            GridSettings.Visibility = Visibility.Visible;
            GridReceive.Visibility = Visibility.Hidden;
            GridTransmit.Visibility = Visibility.Hidden;

        }
        private void ClickButtMenuReceive(object sender, RoutedEventArgs e)
        {
            ButtMenuSettings.Background = SystemColors.ControlBrush;
            ButtMenuReceive.Background = SystemColors.GradientActiveCaptionBrush;
            ButtMenuTransmit.Background = SystemColors.ControlBrush;

            GridSettings.Visibility = Visibility.Hidden;
            GridReceive.Visibility = Visibility.Visible;
            GridTransmit.Visibility = Visibility.Hidden;
        }
        private void ClickButtMenuTransmit(object sender, RoutedEventArgs e)
        {
            ButtMenuSettings.Background = SystemColors.ControlBrush;
            ButtMenuReceive.Background = SystemColors.ControlBrush;
            ButtMenuTransmit.Background = SystemColors.GradientActiveCaptionBrush;

            GridSettings.Visibility = Visibility.Hidden;
            GridReceive.Visibility = Visibility.Hidden;
            GridTransmit.Visibility = Visibility.Visible;
        }

        private void RefreshPorts_Click(object sender, RoutedEventArgs e)
        {
            string[] ports = SerialPort.GetPortNames();

            // Clearing before refilling drops ports that have vanished; any previous selection is
            // lost with it.
            ComBoxPortNames.Items.Clear();

            for (int i = 0; i < ports.Length; i++)
                ComBoxPortNames.Items.Add(ports[i]);
        }

        private void DisconnectButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // If Close throws, the buttons stay as they were and the exception message is
                // shown instead.
                _serialPort.Close();

                // The window returns to the disconnected state, with Connect enabled and the bus
                // controls greyed out.
                ConnectButton.IsEnabled = true;

                DisconnectButton.IsEnabled = false;
                DisconnectButton.IsEnabled = false;
                ComBoxSpeedSW.IsEnabled = false;
                SWCANEnableCheckBox.IsEnabled = false;
                ComBoxSpeedLS.IsEnabled = false;
                LSCANEnableCheckBox.IsEnabled = false;

                SerialErrorLabel.Content = "";
            }
            catch (Exception ex)
            {
                SerialErrorLabel.Content = ex.Message;
            }
        }

        private void ConnectButtonClick(object sender, RoutedEventArgs e)
        {
            if (ComBoxPortNames.SelectedItem != null)
            {
                _serialPort.PortName = ComBoxPortNames.SelectedItem.ToString();

                try
                {
                    // Bytes left from the previous session are cleared under the same lock the
                    // receive handler uses, so a half frame can't prefix the new stream.
                    lock (ComReceived) ComReceived.Clear();
                    // Open throws if the port is missing or in use; the catch shows the message
                    // and leaves the controls disabled.
                    _serialPort.Open();

                    ConnectButton.IsEnabled = false;

                    DisconnectButton.IsEnabled = true;
                    ComBoxSpeedSW.IsEnabled = true;
                    SWCANEnableCheckBox.IsEnabled = true;
                    ComBoxSpeedLS.IsEnabled = true;
                    LSCANEnableCheckBox.IsEnabled = true;

                    SerialErrorLabel.Content = "";
                }
                catch (Exception ex)
                {
                    SerialErrorLabel.Content = ex.Message;
                }
            }
            else
            {
                // Without a selected port nothing is opened; only the label reports it.
                SerialErrorLabel.Content = "Nebyl vybraný COM port";
            }
        }
        private void SWCANEnableCheckBoxClick(object sender, RoutedEventArgs e)
        {
            if (_serialPort.IsOpen)
            {
                // SWCAN command byte: bit 7 clear selects the bus as in frame headers, bit 6 set
                // marks a command, and the low bits give the action, 0 to disable and 1 to enable.
                byte[] SendArray = new byte[1] { 0b1000000 };

                if ((bool)SWCANEnableCheckBox.IsChecked)
                {
                    // The speed box is locked while the bus is enabled, so the user can change the
                    // speed only while that bus is off.
                    ComBoxSpeedSW.IsEnabled = false;
                    SendArray[0] = 0b01000001;
                }
                else
                {
                    ComBoxSpeedSW.IsEnabled = true;
                }

                try
                {
                    _serialPort.Write(SendArray, 0, 1);

                }
                catch (Exception ex)
                {
                    SerialErrorLabel.Content = ex.Message;
                }
            }
        }
        private void LSCANEnableCheckBoxClick(object sender, RoutedEventArgs e)
        {
            if (_serialPort.IsOpen)
            {
                // Same commands as for SWCAN, with bit 7 set to select LSCAN.
                byte[] SendArray = new byte[1] { 0b11000000 };

                if ((bool)LSCANEnableCheckBox.IsChecked)
                {
                    ComBoxSpeedLS.IsEnabled = false;
                    SendArray[0] = 0b11000001;
                }
                else
                {
                    ComBoxSpeedLS.IsEnabled = true;
                }

                try
                {
                    _serialPort.Write(SendArray, 0, 1);

                }
                catch (Exception ex)
                {
                    SerialErrorLabel.Content = ex.Message;
                }
            }
        }
        private void ComBoxSpeedSWChange(object sender, SelectionChangedEventArgs e)
        {
            if (_serialPort.IsOpen)
            {
                // Speed command: command 2 on SWCAN, then the int as BitConverter lays it out, low
                // byte first on little-endian machines; 125000 is 0x0001E848 and goes as 48 E8 01
                // 00.
                int speedCom = ParseFromBaudRateComBox(ComBoxSpeedSW);
                byte[] ConvertedSpeed = BitConverter.GetBytes(speedCom);

                byte[] SendArray = new byte[5] { 0b01000010, ConvertedSpeed[0], ConvertedSpeed[1], ConvertedSpeed[2], ConvertedSpeed[3]};

                try
                {
                    _serialPort.Write(SendArray, 0, 5);

                }
                catch (Exception ex)
                {
                    SerialErrorLabel.Content = ex.Message;
                }
            }
        }
        private void ComBoxSpeedLSChange(object sender, SelectionChangedEventArgs e)
        {
            if (_serialPort.IsOpen)
            {
                int speedCom = ParseFromBaudRateComBox(ComBoxSpeedLS);
                byte[] ConvertedSpeed = BitConverter.GetBytes(speedCom);

                // Same five-byte layout, with bit 7 set for LSCAN.
                byte[] SendArray = new byte[5] { 0b11000010, ConvertedSpeed[0], ConvertedSpeed[1], ConvertedSpeed[2], ConvertedSpeed[3] };

                try
                {
                    _serialPort.Write(SendArray, 0, 5);

                }
                catch (Exception ex)
                {
                    SerialErrorLabel.Content = ex.Message;
                }
            }
        }

        private void SendMessageButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                //Parsování 
                int DLC = SendCANData.ParseDLC(LenghtMessageTextBox.Text);

                // Null from an indeterminate checkbox counts as unchecked.
                bool Adress29Bit = TransmitIs29BitCheckBox.IsChecked == true;
                bool RemoteFrame = RemoteFrameCheckBox.IsChecked == true;
                // Address width is read first because ParseAdress checks the value against 11 or
                // 29 bits.
                int Adress = SendCANData.ParseAdress(TransmitAdressTextBox.Text, Adress29Bit);

                CANData.CANType CAN;
                CAN = SWCANRadioButton.IsChecked == true ? CANData.CANType.SWCAN : CANData.CANType.LSCAN;

                // The label is cleared only once length and address have parsed; an earlier
                // failure jumps to a catch that overwrites it.
                TransmitErrorLabel.Content = "";
                // Every box is parsed even past DLC, so text in an unused box still has to be
                // valid hex.
                byte[] Data = new byte[8] {
                    SendCANData.ParseDataTextBox(D0TextBox),
                    SendCANData.ParseDataTextBox(D1TextBox),
                    SendCANData.ParseDataTextBox(D2TextBox),
                    SendCANData.ParseDataTextBox(D3TextBox),
                    SendCANData.ParseDataTextBox(D4TextBox),
                    SendCANData.ParseDataTextBox(D5TextBox),
                    SendCANData.ParseDataTextBox(D6TextBox),
                    SendCANData.ParseDataTextBox(D7TextBox),
                };


                SendCANData SendData = new SendCANData(Adress, DLC, CAN, Adress29Bit, RemoteFrame, Data);

                byte[] SendBytes = SendData.GetBufferToSend();

                // Write throws InvalidOperationException when the port is closed, which the
                // general catch shows.
                _serialPort.Write(SendBytes, 0, SendBytes.Length);
            } 
            catch(ArgumentException Error)
            {
                // Parse failures are told apart by ParamName; an ArgumentException with any other
                // name leaves the label as it was.
                if (Error.ParamName == "DLC")
                    TransmitErrorLabel.Content = "Nesprávná délka zprávy.";
                else if (Error.ParamName == "SAdress")
                    TransmitErrorLabel.Content = "Nesprávná adresa.";
                else if (Error.ParamName == "Data")
                    TransmitErrorLabel.Content = "Nesprávně zadané data pro odeslání.";
            }
            catch (Exception ex)
            {
                TransmitErrorLabel.Content = ex.Message;
            }
        }
    }
}
