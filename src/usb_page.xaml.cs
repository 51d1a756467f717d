/*
 * Lists USB printers found in the registry, keeps that list current as devices come and go, and
 * records a device path for the selected one. Construction reads the OS version as "major.minor"
 * and runs getUSBInfoandUpdateView. That call has getUSBSNandDescription fill usbList from
 * device-interface registry keys and, on versions other than 5.1, getUSBConnectStatus mark linked
 * entries; each linked entry is then added to the view model and selected. Once the page has
 * loaded, a hook on the main window rebuilds the list on each device arrival or removal. A
 * selection change builds a \\?\ path, kept in USBPATH on 5.1 and in the main window's
 * USBpathWIN10 otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Management;
using System.IO;
using System;
using System.Diagnostics;
using System.Windows.Interop;
using System.Threading;
using FWTool.Tool;

namespace FWTool
{
    /// <summary>
    /// usb_page.xaml 的互動邏輯
    /// </summary>
    public partial class usb_page : Page
    {
        /// <summary>
        /// All registry lookups start under HKEY_LOCAL_MACHINE.
        /// </summary>
        private RegistryKey rkLocalMachine = Registry.LocalMachine;
        /// <summary>
        /// Rebuilt from scratch on each scan. It is cleared only after removePort has been given
        /// the previous entries.
        /// </summary>
        List<FWTool.Models.USB> usbList = new List<FWTool.Models.USB>();       
        private FWTool.ViewModels.USBViewModel viewmodel = new ViewModels.USBViewModel();
        /// <summary>
        /// Taken from the current directory when the type is first used, so a later change of
        /// directory does not move the log.
        /// </summary>
        private static string logPath = Environment.CurrentDirectory + "/log";
        private string OSVersion;
        private MainWindow parentWindow = Application.Current.MainWindow as MainWindow;
        public MainWindow ParentWindow
        {
            get { return parentWindow; }
            set { parentWindow = value; }
        }
        
        public usb_page()
        {
            // DataContext is set before InitializeComponent, so the combo's ItemsSource binding
            // holds the list at once and the selections made below stay.
            viewmodel = new FWTool.ViewModels.USBViewModel();
            this.DataContext = viewmodel;
            InitializeComponent();
            OperatingSystem os = Environment.OSVersion;
            // Version 6.1.7601, for example, gives "6.1". The branches below compare this string
            // with "5.1" and "6.1".
            OSVersion = os.Version.Major.ToString() + "." + os.Version.Minor.ToString();
            try
            {
                // A failing first scan is written to the daily error log rather than stopping the
                // page from being built.
                getUSBInfoandUpdateView();
            }
            catch(Exception ex)
            {
                WriteErrorLog(ex.ToString());
            }
            // The message hook needs a window handle, so registration waits for Loaded.
            this.Loaded += Page_Loaded;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            registerUSBdetect();
        }

        private void registerUSBdetect()
        {
            // The hook goes on the process's main window rather than one of its own. When no
            // HwndSource exists for that handle, nothing is registered.
            HwndSource source = HwndSource.FromHwnd(Process.GetCurrentProcess().MainWindowHandle);
            if (source != null)
            {
                IntPtr windowHandle = source.Handle;
                // Loaded runs on every return to the page, so the hook added earlier is removed first.
                source.RemoveHook(UsbNotificationHandler);
                source.AddHook(UsbNotificationHandler);
                USBDetector.RegisterUsbDeviceNotification(windowHandle);
            }
        }

        private IntPtr UsbNotificationHandler(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            // These are the Win32 WM_DEVICECHANGE message and the DBT_DEVICEARRIVAL and
            // DBT_DEVICEREMOVECOMPLETE values carried in wParam. Other device events are ignored.
            const int WmDevicechange = 0x0219;
            const int DbtDeviceremovecomplete = 0x8004;
            const int DbtDevicearrival = 0x8000;
            if (msg == WmDevicechange)
            {
                int deviceEvent = (int)wparam;
                switch (deviceEvent)
                {
                    case DbtDevicearrival:
                        // removePort is given the old entries before the list is cleared, and a
                        // fresh scan then adds what is present now.
                        viewmodel.removePort(usbList);
                        usbList.Clear();
                        getUSBInfoandUpdateView();
                        break;

                    case DbtDeviceremovecomplete:
                        viewmodel.removePort(usbList);
                        usbList.Clear();
                        getUSBInfoandUpdateView();                        
                        // Removal also clears the stored paths, but only when the rescan left
                        // nothing selected.
                        cleanUSBPath();
                        break;
                }
            }
            // Leaving handled false lets WPF and other hooks still process the message.
            handled = false;
            return IntPtr.Zero;
        }       

        /// <summary>
        /// For each subkey under USBPRINT, named sn, every usbList entry whose description contains
        /// sn, with spaces read as underscores, gets the PortName value from each port's Device
        /// Parameters key.
        /// </summary>
        public void getUSBPortName()
        {
            RegistryKey rkPortName = rkLocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\USBPRINT");
            foreach (String sn in rkPortName.GetSubKeyNames())
            {
                RegistryKey theRegistry = rkPortName.OpenSubKey(sn);
                foreach (String port in theRegistry.GetSubKeyNames())
                {
                    RegistryKey regPort = theRegistry.OpenSubKey(port + "\\Device Parameters");
                    foreach (FWTool.Models.USB x in usbList)
                    {
                        if (x.PortDescritption.Replace(" ", "_").Contains(sn))
                        {
                            x.PortName = (String)regPort.GetValue("PortName");
                        }
                    }
                };
            };
        }

        public void getUSBConnectStatus()
        {
            RegistryKey rkconnectStatus = rkLocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\usbprint\\Enum");                       
            // Count holds how many numbered values follow ("0", "1" and so on), each a device
            // instance string. An entry whose DeviceInstance equals one of them is marked linked;
            // entries are only ever set to true here.
            if (rkconnectStatus !=null &&  (int)rkconnectStatus.GetValue("Count") != 0)
            {
                for (int i = 0; i < (int)rkconnectStatus.GetValue("Count"); i++)
                {
                    foreach (FWTool.Models.USB x in usbList)
                    {
                        if (x.DeviceInstance == (string)rkconnectStatus.GetValue(i.ToString()))
                        {
                            x.isLinked = true;
                        }
                    }
                }
            }
        }

        public void getUSBSNandDescription()
        {
            // Each subkey is one device interface, and only names containing "##?#USB#VID" are
            // used.
            RegistryKey rkCollectSNandDescription = rkLocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\DeviceClasses\\{28d78fad-5a12-11d1-ae5b-0000f803a8c2}");
            if (rkCollectSNandDescription != null)
            {
                string deviceInstance; string VIDPID;string PortDescription;string SN;Boolean bLinked = false;
                foreach (String s in rkCollectSNandDescription.GetSubKeyNames())
                {
                    /// 只將USB資料獲取存入，其他如HID等丟棄
                    if (s.Contains("##?#USB#VID"))
                    {
                        deviceInstance = (String)rkCollectSNandDescription.OpenSubKey(s).GetValue("DeviceInstance");/// USB\\VID_0483&PID_5743\\007502879633
                        deviceInstance = deviceInstance.Trim();
                        SN = null;
                        VIDPID = null;
                        // Splitting on backslashes, the instance in the comment above gives VIDPID
                        // "VID_0483&PID_5743" and SN "007502879633". An instance with fewer than
                        // three parts throws here.
                        VIDPID = deviceInstance.Split('\\')[1];
                        SN = deviceInstance.Split('\\')[2];
                        RegistryKey KeyUsbprintPort = rkCollectSNandDescription.OpenSubKey(s + "\\#\\Device Parameters");
                        PortDescription = null;
                        int PortNumber = 0;
                        // Without a Port Number value the number stays 0, giving PortName
                        // "USB000". A value of 1 gives "USB001" through the D3 format.
                        if (KeyUsbprintPort.GetValue("Port Number") != null)
                        {
                            PortNumber = (int)KeyUsbprintPort.GetValue("Port Number");
                        }

                        // On 5.1 only interfaces with a Control subkey are added, marked linked
                        // when its Linked value is "1". Elsewhere, a missing or empty description,
                        // or version 6.1, adds the entry without a description; otherwise the
                        // description is kept. Outside 5.1, isLinked is left for
                        // getUSBConnectStatus.
                        if (OSVersion=="5.1")
                        {
                            RegistryKey KeyUsbprintLinkedStatus = rkCollectSNandDescription.OpenSubKey(s + "\\#\\Control");        
                            if (KeyUsbprintLinkedStatus !=null)
                            {
                                /// 探詢印表機是否已連線 
                                if (KeyUsbprintLinkedStatus.GetValue("Linked").ToString() == "1")
                                {
                                    bLinked = true;
                                }
                                else
                                {
                                    bLinked = false;
                                }
                                PortDescription = (String)KeyUsbprintPort.GetValue("Port Description");                                
                                FWTool.Models.USB usbData = new FWTool.Models.USB
                                {
                                    SN = SN,
                                    PortDescritption = PortDescription,
                                    DeviceInstance = deviceInstance,
                                    VIDPID = VIDPID,
                                    isLinked = bLinked,
                                    PortName = "USB" + PortNumber.ToString("D3")
                                };
                                // Each added device pauses the calling thread 50 ms, so four
                                // devices add at least 200 ms to a scan.
                                Thread.Sleep(50);
                                usbList.Add(usbData);
                            }
                        }
                        else if ((KeyUsbprintPort.GetValue("Port Description") ?? "").ToString()==""||OSVersion=="6.1")
                        {
                            FWTool.Models.USB usbData = new FWTool.Models.USB
                            {
                                SN = SN,
                                DeviceInstance = deviceInstance,
                                VIDPID = VIDPID,
                                PortName = "USB" + PortNumber.ToString("D3")
                            };
                            usbList.Add(usbData);
                            Thread.Sleep(50);
                        }
                        else
                        {
                            PortDescription = (String)KeyUsbprintPort.GetValue("Port Description");                            
                            FWTool.Models.USB usbData = new FWTool.Models.USB
                            {
                                SN = SN,
                                PortDescritption = PortDescription,
                                DeviceInstance = deviceInstance,
                                VIDPID = VIDPID,
                                PortName = "USB" + PortNumber.ToString("D3")
                            };
                            usbList.Add(usbData);
                            Thread.Sleep(50);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On 5.1 the linked state comes from the scan itself; elsewhere getUSBConnectStatus
        /// supplies it. SelectedItem is set for each linked entry in turn, so with several the last
        /// one added ends up selected.
        /// </summary>
        public void getUSBInfoandUpdateView()
        {
            getUSBSNandDescription();
            if (OSVersion != "5.1")
            {
                getUSBConnectStatus();
            }          
            foreach (FWTool.Models.USB x in usbList)
            {                              
                if (x.isLinked == true)
                {
                    try {
                        if (usbConnection.SelectedIndex == -1 && OSVersion == "5.1")
                        {
                            // The wait message appears only on 5.1 and only while nothing is
                            // selected yet, which means for the first linked device.
                            MessageBox.Show("USB裝置搜尋中請稍後");
                        }
                        usbConnection.SelectedItem = viewmodel.addPort(x);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
        }

        private string USBPATH;
        private void USB_SelectedChnaged(object sender, SelectionChangedEventArgs e)
        {            
            FWTool.Models.USB x = usbConnection.SelectedItem as FWTool.Models.USB;
            string matchedPath = null;
            RegistryKey rkCollectUSBpath = rkLocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\DeviceClasses\\{28d78fad-5a12-11d1-ae5b-0000f803a8c2}");
            if (rkCollectUSBpath != null)
            {
                foreach (String s in rkCollectUSBpath.GetSubKeyNames())
                {
                    if (s.Contains("##?#USB#VID") && x != null && s.Contains(x.VIDPID) && s.Contains(x.SN))
                    {
                        matchedPath = @"\\?\" + s.ToLowerInvariant().Substring(4);
                        break;
                    }
                }
                if (matchedPath!=null){ 
                    if (OSVersion == "5.1")
                    {
                        // The path was lower-cased as a whole, so the serial is put back in its
                        // original case. On 5.1 the path is kept here for getUSBPAHT; on other
                        // versions it goes to the parent window, the main window from the page's
                        // construction on.
                        USBPATH = matchedPath.Replace(x.SN.ToLowerInvariant(), x.SN);
                    }
                    else
                    {
                        parentWindow.USBpathWIN10 = matchedPath.Replace(x.SN.ToLowerInvariant(), x.SN);
                    }
                }
            }
        }
        /// <summary>
        /// 當使用者拔除USB時 清空路徑
        /// </summary>
        private void cleanUSBPath()
        {
            // After a removal the rescan may select another linked device. Both paths are cleared
            // only when nothing remains selected.
            if (usbConnection.SelectedIndex == -1)
            {
                USBPATH = null;
                parentWindow.USBpathWIN10 = null;
            }
        }

        /// <summary>
        /// USBPATH is set only on 5.1, so on other versions this returns null.
        /// </summary>
        public string getUSBPAHT()
        {
            return USBPATH;
        }

        /// <summary>
        /// Each call writes a new file named by the time to the millisecond, as
        /// yyyyMMddHHmmss_fff.txt. It holds four time-stamped lines separated by blank lines.
        /// </summary>
        private static void WriteLog(string osversion ,string vidpid, string portnumber, string discription)
        {
            string datetime = DateTime.Now.ToString("yyyyMMddHHmmss_fff");
            string Filename = datetime + ".txt";
            string time = DateTime.Now.Hour.ToString("00") + ":" +
                         DateTime.Now.Minute.ToString("00") + ":" +
                         DateTime.Now.Second.ToString("00");
            // The log folder is created on first use.
            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }
            if (!File.Exists(logPath + "\\" + Filename))
            {
                File.Create(logPath + "\\" + Filename).Close();
            }
            using (StreamWriter w = File.AppendText(logPath + "\\" + Filename))
            {
                w.WriteLine(time + "  OS Version:" + osversion);
                w.WriteLine();
                w.WriteLine(time + "  VID/PID:" + vidpid);
                w.WriteLine();
                w.WriteLine(time + "  PortName:" + portnumber);
                w.WriteLine();
                w.WriteLine(time + "  Discription:" + discription);
            }
        }

       private static void WriteErrorLog( string exception)
        {
            string time = DateTime.Now.Hour.ToString("00") + ":" +
                          DateTime.Now.Minute.ToString("00") + ":" +
                          DateTime.Now.Second.ToString("00");
            // One file per day, error_yyyyMMdd.txt, appended to by every error logged that day.
            string Filename = "error_" + DateTime.Now.Year.ToString()+ DateTime.Now.Month.ToString("00")+DateTime.Now.Day.ToString("00")+ ".txt";

            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }
            if (!File.Exists(logPath + "\\" + Filename))
            {
                File.Create(logPath + "\\" + Filename).Close();
            }
            using (StreamWriter w = File.AppendText(logPath + "\\" + Filename))
            {
                w.WriteLine(time + "  Exception" + exception);
                w.WriteLine();
            }
        }
    }
}
