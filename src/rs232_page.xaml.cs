/*
 * A serial-port settings page. It fills the line-setting combo boxes with defaults, lists the
 * machine's COM ports through the view model, and passes the chosen port name to the main window's
 * comPort. Once loaded, it hooks the main window's message loop and registers for USB device
 * notifications. On each matching message it removes the listed ports and enumerates them again,
 * so plugging or unplugging an adapter refreshes the list. parentWindow starts as the
 * application's main window and can be replaced through ParentWindow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using FWTool.Models;
using FWTool.ViewModels;
using FWTool.Tool;
using System.Windows.Interop;
using System.Diagnostics;
using System.IO.Ports;

namespace FWTool
{
    /// <summary>
    /// rs232_page.xaml 的互動邏輯
    /// </summary>
    public partial class rs232_page : Page
    {
        private MainWindow parentWindow = Application.Current.MainWindow as MainWindow;
        /// <summary>
        /// Holds one plain RS232 per listed port, so the same set can be passed to
        /// viewmodel.removePort on refresh.
        /// </summary>
        List<RS232> rs232List = new List<RS232>();
        private RS232ViewModel viewmodel { get; set; }
        public rs232_page()
        {
            // DataContext is set before InitializeComponent, so the combo's ItemsSource binding
            // holds the list at once and the selections made below stay.
            viewmodel = new RS232ViewModel();
            this.DataContext = viewmodel;
            InitializeComponent();
            setCombobox();
            getSerialPort();
            this.Loaded += Page_Loaded;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            registerRS232detect();
        }

        private void setCombobox()
        {
            List<int> baudlist = new List<int>();
            baudlist.Add(1200);
            baudlist.Add(2400);
            baudlist.Add(4800);
            baudlist.Add(9600);
            baudlist.Add(19200);
            baudlist.Add(38400);
            baudlist.Add(115200);
            brate.ItemsSource = baudlist;
            // Index 6 selects 115200. Below, data bits index 1 selects 8 and stop bits index 0
            // selects 1.
            brate.SelectedIndex = 6;
            List<int> dataBitlist = new List<int>();
            dataBitlist.Add(7);
            dataBitlist.Add(8);
            dataBit.ItemsSource = dataBitlist;
            dataBit.SelectedIndex = 1;
            checkBit.SelectedIndex = 1;
            List<int> stopBitlist = new List<int>();
            stopBitlist.Add(1);
            stopBitlist.Add(2);
            stopBit.ItemsSource = stopBitlist;
            stopBit.SelectedIndex = 0;
            flowControl.SelectedIndex = 0;
        }

        private void getSerialPort()
        {
            List<string> cPort = SerialPort.GetPortNames().ToList<string>();
            for (int i = 0; i < cPort.Count; i++)
            {
                // When a later entry equals cPort[i], List.Remove drops the first occurrence,
                // which is cPort[i] itself, and the later copy shifts into position i. For
                // example, COM1, COM1 becomes a single COM1 that is added once.
                for (int j = i + 1; j < cPort.Count; j++)
                {
                    if (cPort[i] == cPort[j])
                    {
                        cPort.Remove(cPort[i]);
                    }
                }
                var portItem = new RS232 { connectPort = cPort[i] };
                rs232List.Add(portItem);
                // The combo selects whatever addPort returns, so after the loop the last listed
                // port is selected.
                connection.SelectedItem = viewmodel.addPort(cPort[i]);
            }
        }

        private void Com_SelectedChnaged(object sender, SelectionChangedEventArgs e)
        {
            var selectPort = connection.SelectedItem as RS232;
            // Null when nothing is selected, for example while ports are being refreshed; comPort
            // then keeps its previous value.
            if (selectPort != null)
            {
                var item = selectPort.connectPort;
                if (item != null)
                {
                    parentWindow.comPort = item;
                }
            }

        }

        public MainWindow ParentWindow
        {
            get { return parentWindow; }
            set { parentWindow = value; }
        }

        private void registerRS232detect()
        {
            // The hook is attached to the process's main window handle, not a window of this page.
            // If no source is found, no hook or notification is set up.
            var source = HwndSource.FromHwnd(Process.GetCurrentProcess().MainWindowHandle);
            if (source != null)
            {
                IntPtr windowHandle = source.Handle;
                // Loaded runs on every return to the page, so the hook added earlier is removed first.
                source.RemoveHook(UsbNotificationHandler);
                source.AddHook(UsbNotificationHandler);
                // USB設備RegisterDeviceNotification
                USBDetector.RegisterUsbDeviceNotification(windowHandle);
            }
        }

        private IntPtr UsbNotificationHandler(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            //WinProc主函数 
            if (msg == 0x219)
            {
                viewmodel.removePort(rs232List);
                rs232List.Clear();
                getSerialPort();
            }

            // handled stays false, so the message still reaches other hooks and the default window
            // procedure.
            handled = false;
            return IntPtr.Zero;
        }

    }
}
