/*
 * Loads a printer firmware file, checks it, and sends it to the printer over USB, RS232 or
 * Ethernet from a WPF window, showing progress as replies arrive. Files whose first four bytes
 * read GDAC or GDAW carry a 64-byte header followed by a zlib payload; any other file is handled
 * as raw data. Opening a file runs checkOpenFile, which fills the file fields and chooses boot or
 * upgrade mode. Pressing Update runs openUpgradeFile, which reads the file again, decompresses it,
 * checks keyword, checksum and size, queries the printer model and sets isUpdate before a
 * transport branch sends binData. State passes between these steps through fields such as binData,
 * keywordStartPosition, isLDFL and ModelNameP. The window also registers file-type associations
 * and keeps the chosen UI language in the registry.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;
using zlib;
using System.IO;
using System.Text;

using System.Globalization;

using Microsoft.Win32;
using System.Collections.Generic;
using FWTool.Tool;

namespace FWTool
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Shell notification call, used after the file associations are rewritten so the shell
        /// reloads them.
        /// </summary>
        [DllImport("Shell32.dll")]
        private static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

        /// <summary>
        /// Name of the COM port used for RS232; a null value means no port has been chosen, which
        /// UpdateButton_Click and SerialPortConnect check for.
        /// </summary>
        public string comPort { get; set; }
        /// <summary>
        /// USB device path used on any OS version other than 5.1; each USB operation copies it into
        /// USBpath first.
        /// </summary>
        public string USBpathWIN10 { get; set; }
        /// <summary>
        /// Culture name of the current language, copied from Resourecs whenever the language
        /// selection changes.
        /// </summary>
        public string LanResourecs { get; set; }

        /// <summary>
        /// Ethernet target address; a null value counts as not set.
        /// </summary>
        public string EthIP { get; set; }
        /// <summary>
        /// Ethernet target port; 0 counts as not set.
        /// </summary>
        public int EthPort { get; set; }
        /// <summary>
        /// Set by openUpgradeFile. It becomes true only when a printer model is known and it
        /// matches the file, or no check is needed. UpdateButton_Click sends nothing while it is
        /// false.
        /// </summary>
        public static bool isUpdate { get; set; }

        private string KENL { get; set; }
        private string UBOT { get; set; }
        private string BOTS { get; set; }
        private string FONT { get; set; }
        private string TTF { get; set; }

        private string TWRes = "zh-TW";
        private string CNRes = "zh-CN";
        private string USRes = "en-US";

        /// <summary>
        /// Mirrors the BootMode check box; bootModeChange and the check box handlers keep the two
        /// in step.
        /// </summary>
        private bool isBootMode;
        /// <summary>
        /// Offset just after the 'd' marker in raw upgrade data. checkVersion writes it and
        /// fileCheck reads it, so the two must work on the same data. It is reset to 0 each time a
        /// file is opened.
        /// </summary>
        private int keywordStartPosition = 0;
        /// <summary>
        /// Culture name of the language dictionary in use, such as en-US; it forms the
        /// Language\&lt;name&gt;.xaml URIs for the window, pages and dialogs.
        /// </summary>
        private string Resourecs;
        /// <summary>
        /// Delegates for Dispatcher.Invoke, so worker threads can change controls on the UI thread.
        /// </summary>
        private delegate void ReceiveTextBoxUIUpdateDelegate(TextBox txtName, string msg);
        private delegate void MessageBoxUIUpdateDelegate(string msg);
        private delegate void ReceiveMessageUIUpdateDelegate(string msg);
        private delegate void SerialErrorUIUpdate(bool isTrue);
        private delegate void UpdateProgressBarDelegate(int progerss);

        rs232_page rs232Page;
        usb_page usbPage;
        ethernet_page ethPage;

        /// <summary>
        /// The same SerialPort instance held by RS232Connect, so the window and that class open,
        /// close and read one shared port.
        /// </summary>
        System.IO.Ports.SerialPort serial = RS232Connect.mSerialPort;
        /// <summary>
        /// Full path of the selected firmware file; null until a file is chosen, and
        /// UpdateButton_Click does nothing while it is null.
        /// </summary>
        string filepath;

        RegistryKey rkLocalMachine = Registry.LocalMachine;


        /// <summary>
        /// Device path handed to the USB connect calls; it is refreshed from USBpathWIN10 or the
        /// USB page before each USB operation.
        /// </summary>
        public static string USBpath;
        string recieved_data;

        /// <summary>
        /// Four-character keyword of the loaded data; checkVersion overwrites it, and
        /// openUpgradeFile compares it with KENL.
        /// </summary>
        string keyword;
        /// <summary>
        /// Signatures at the start of a file that mark the header-plus-compressed format.
        /// </summary>
        private string SignedName_GDAC = "GDAC";
        private string SignedName_GDAW = "GDAW";

        /// <summary>
        /// Both flags must be true before any transport sends binData.
        /// </summary>
        bool isVerosionCheck;
        bool isFileCheck;
        /// <summary>
        /// Whole file contents after checkOpenFile; after openUpgradeFile it holds the decompressed
        /// payload, and for raw upgrade files byte 10 has been overwritten.
        /// </summary>
        byte[] binData;

        /// <summary>
        /// Total byte count for the send progress bar; beginUpdate re-enables the Update button
        /// when the bar reaches it.
        /// </summary>
        int progressMax = 0;

        /// <summary>
        /// Major.minor OS version string, such as 6.1; the value 5.1 switches USB path lookup to
        /// the USB page.
        /// </summary>
        string OSVersion;

        Thread ThreadUSB;
        /// <summary>
        /// True while the background USB send thread runs. It allows Escape to abort that thread
        /// and keeps the USBreceive loop running.
        /// </summary>
        bool isAbortThreadUSB = false;

        /// <summary>
        /// Transport selected by the radio buttons: USB, RS232 or Ethernet. The switch statements
        /// in this class branch on these exact strings.
        /// </summary>
        string DeviceType;
        bool isUSBFinishReceiveData = false;

        /// <summary>
        /// Model name reported by the printer (ModelNameP) and model name found in the file
        /// (ModuleNameF); openUpgradeFile compares them.
        /// </summary>
        string ModelNameP;
        string ModuleNameF;
        /// <summary>
        /// isCompress marks a GDAC/GDAW file, isGPLFile selects upgrade handling rather than boot
        /// handling, and isLDFL marks data whose keyword is LDFL.
        /// </summary>
        bool isCompress;
        bool isGPLFile;
        bool isLDFL;

        /// <summary>
        /// Parsed 64-byte header of a GDAC/GDAW file.
        /// </summary>
        Header.HEADER_INFO HIData;

        public static byte[] MacArray;

        List<string> filePathList = new List<string>();

        public MainWindow()
        {
            // The .NET 4 check runs before InitializeComponent, so the window can close before any
            // UI is built.
            DetectFrawework();
            frmMain = new Frame();
            InitializeComponent();

            OperatingSystem os = Environment.OSVersion;
            // Only major and minor are kept, so comparing against 5.1 ignores build numbers.
            OSVersion = os.Version.Major.ToString() + "." + os.Version.Minor.ToString();

            rs232Page = new rs232_page();
            rs232Page.ParentWindow = this;
            ethPage = new ethernet_page();
            ethPage.ParentWindow = this;
            usbPage = new usb_page();
            // On version 5.1 the USB path is read from the page at once. On any other version the
            // page only gets a reference to this window, and USBpath comes from USBpathWIN10
            // later.
            if (OSVersion == "5.1")
            {
                USBpath = usbPage.getUSBPAHT();
            }
            else
            {
                usbPage.ParentWindow = this;
            }
            // The USB page is shown first and the USB radio is checked, matching the USB default
            // of DeviceType.
            frmMain.Content = usbPage;
            usb.IsChecked = true;

            setDefaultLanguage();
            // Work that needs the rendered window, such as hotkeys, the USB path and picking up a
            // .gdac file, is deferred to ContentRendered.
            this.ContentRendered += WindowThd_ContentRendered;

            // getFilePath also opens any firmware file passed on the command line, so its checks
            // run now, after the controls exist.
            filePathList = getFilePath();
            // Element 0 is the program path, taken from the argument ending in "exe".
            registExtenstion(filePathList[0]);
        }

        #region keyPress
        /// <summary>
        /// F9 opens the SetMac dialog as a modal child window. Escape stops a running USB send and
        /// resets the progress UI.
        /// </summary>
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.ToString().Equals("F9"))
            {
                SetMac about = new SetMac();
                widowInitial(about);
            }

            if (e.Key.ToString().Equals("Escape"))
            {
                // The abort is only tried while the background send thread is marked as running;
                // any exception it throws is ignored.
                if (isAbortThreadUSB)
                {
                    try
                    {
                        ThreadUSB.Abort();
                        isAbortThreadUSB = false;
                        UpdateFile_btn.IsEnabled = true;
                        UploadProgress.Value = 0;
                        UploadProgress.Visibility = System.Windows.Visibility.Hidden;
                        ProgressText.Visibility = System.Windows.Visibility.Hidden;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

        }
        #endregion
        /// <summary>
        /// Runs once the window has rendered. It starts handling keys, settles USBpath and, for
        /// USB, asks USBConnect for extra data.
        /// </summary>
        private void WindowThd_ContentRendered(object sender, EventArgs e)
        {
            this.KeyDown += MainWindow_KeyDown;

            if (OSVersion != "5.1")
            {
                USBpath = USBpathWIN10;
            }
            else
            {
                USBpath = usbPage.getUSBPAHT();
            }

            if (DeviceType == "USB")
            {
                FWTool.Tool.USBConnect.USBreceiveExtraData();
            }

            // Auto-loads a firmware file from the working directory. When several .gdac files are
            // present, the first entry GetFiles returns is used; with none, nothing changes.
            DirectoryInfo d = new DirectoryInfo(System.Environment.CurrentDirectory);
            FileInfo[] foundFiles = d.GetFiles("*.gdac");
            if (foundFiles.Length != 0)
            {
                filepath = foundFiles[0].FullName;
                FilePath.Text = filepath;

                keywordStartPosition = 0;
                FilePathToolTip.Text = filepath;
                checkOpenFile();
            }

        }

        /// <summary>
        /// 檢查電腦是否有安裝Framework 4.0
        /// </summary>
        public void DetectFrawework()
        {
            // Looks for a subkey named exactly v4 under the NDP key; other names, including later
            // versions, do not count.
            RegistryKey folderKey = rkLocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP");
            bool hasFramework = false;
            foreach (string targetFrameworkVersion in folderKey.GetSubKeyNames())
            {
                if (targetFrameworkVersion == "v4")
                {
                    hasFramework = true;
                    break;
                }
            }
            // With no v4 key the user sees a message and the window closes, which happens while
            // the constructor is still running.
            if (!hasFramework)
            {
                MessageBox.Show(FindResource("NOFramework4.0") as string);
                this.Close();
            }
        }

        /// <summary>
        /// 檢查當下系統是否有註冊，未註冊則註冊軟體，若註冊過則重新覆蓋註冊表，
        /// 檢查註冊檔案為gpl,dfw,gdac,gdaw四種副檔名。
        /// </summary>
        /// <param name="path">本程式路徑</param>
        public void registExtenstion(string path)
        {

            // Extension keys are created only when missing, so an existing mapping of an extension
            // to another program type is left alone.
            RegistryKey appKey = Registry.ClassesRoot.OpenSubKey(".gpl");
            RegistryKey appKey1 = Registry.ClassesRoot.OpenSubKey(".dfw");
            RegistryKey appKey2 = Registry.ClassesRoot.OpenSubKey(".gdac");
            RegistryKey appKey3 = Registry.ClassesRoot.OpenSubKey(".gdaw");

            if (appKey == null)
            {
                Registry.ClassesRoot.CreateSubKey(".gpl")
                .SetValue("", "fwtool_gpl", RegistryValueKind.String);
            }

            if (appKey1 == null)
            {
                Registry.ClassesRoot.CreateSubKey(".dfw")
                .SetValue("", "fwtool_dfw", RegistryValueKind.String);
            }

            if (appKey2 == null)
            {
                Registry.ClassesRoot.CreateSubKey(".gdac")
                .SetValue("", "fwtool_gdac", RegistryValueKind.String);
            }

            if (appKey3 == null)
            {
                Registry.ClassesRoot.CreateSubKey(".gdaw")
                .SetValue("", "fwtool_gdaw", RegistryValueKind.String);
            }

            // The open commands are rewritten on every start. Each runs this program with the path
            // in quotes and the opened file as a quoted %1 argument, so paths with spaces are
            // passed as one argument.
            Registry.ClassesRoot.CreateSubKey(@"fwtool_gpl\shell\open\command")
              .SetValue("", "\"" + path + "\"" + " \"%1\"", RegistryValueKind.String);

            Registry.ClassesRoot.CreateSubKey(@"fwtool_dfw\shell\open\command")
             .SetValue("", "\"" + path + "\"" + " \"%1\"", RegistryValueKind.String);

            Registry.ClassesRoot.CreateSubKey(@"fwtool_gdac\shell\open\command")
              .SetValue("", "\"" + path + "\"" + " \"%1\"", RegistryValueKind.String);

            Registry.ClassesRoot.CreateSubKey(@"fwtool_gdaw\shell\open\command")
             .SetValue("", "\"" + path + "\"" + " \"%1\"", RegistryValueKind.String);

            // Tells the shell that file associations changed, so the new open commands take effect
            // without a restart.
            SHChangeNotify(0x08000000, 0x1000, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// 取得註冊檔案檔名，並加入file清單
        /// </summary>
        /// <returns></returns>
        public List<string> getFilePath()
        {
            // Scans the command line. Firmware arguments are matched by the extension appearing
            // anywhere in the argument, not only at its end.
            string[] args = Environment.GetCommandLineArgs();
            List<string> filePath = new List<string>();

            foreach (string arg in args)
            {
                // Every argument ending in "exe" is kept as the program path. Firmware arguments
                // are opened in order, and the last one stays selected.
                if (arg.EndsWith("exe"))
                {
                    filePath.Add(arg);
                }
                else if (arg.Contains(".gpl") || arg.Contains(".dfw") || arg.Contains(".gdac") || arg.Contains(".gdaw"))
                {
                    filePath.Add(arg);

                    // Each firmware argument becomes the selected file and is checked at once,
                    // just as OpenFileButton_Click does.
                    FilePath.Text = arg;
                    filepath = arg;
                    keywordStartPosition = 0;
                    FilePathToolTip.Text = filepath;
                    checkOpenFile();
                }
            }
            return filePath;
        }
        

        /// <summary>
        /// 選擇連線方式usb,rs232,ethernet
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButon_Selected(object sender, RoutedEventArgs e)
        {
            // Sets DeviceType to match the checked radio button and shows that transport's
            // settings page in the frame.
            if (usb.IsChecked == true)
            {
                DeviceType = "USB";
                frmMain.Content = usbPage;
            }
            else if (rs232.IsChecked == true)
            {
                DeviceType = "RS232";
                frmMain.Content = rs232Page;
            }
            else if (ethernet.IsChecked == true)
            {
                DeviceType = "Ethernet";
                frmMain.Content = ethPage;
            }
        }

        /// <summary>
        /// 清除file detail資訊
        /// </summary>
        private void clearFileProperty()
        {
            // Clears the path and the version text boxes.
            FilePath.Text = "";
            Version.Text = "";
            VersionCode.Text = "";
        }


        /// <summary>
        /// Boot mode forces the RS232 radio. Leaving boot mode re-checks the radio for the current
        /// DeviceType; RS232 and any unknown value leave the radios as they are.
        /// </summary>
        private void bootModeChange(bool isBootModeOrNot)
        {
            this.BootMode.IsChecked = isBootModeOrNot;
            isBootMode = isBootModeOrNot;
            if (isBootModeOrNot)
            {
                this.rs232.IsChecked = isBootModeOrNot;
            }
            else
            {
                switch (DeviceType)
                {
                    case "USB":
                        this.usb.IsChecked = true;
                        break;
                    case "Ethernet":
                        this.ethernet.IsChecked = true;
                        break;
                    case "RS232":
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 顯示AboutWindow
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            // Shows the About window as a modal child with the current language resources.
            about_widow about = new about_widow();

            widowInitial(about);
        }
        /// <summary>
        /// 關閉程式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the main window.
            Close();
        }
        /// <summary>
        /// 設定為BootMode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Keeps isBootMode in step with the check box when the user checks it.
            if ((bool)BootMode.IsChecked)
            {
                isBootMode = true;
            }
        }
        /// <summary>
        /// 設定為Upgrademode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileCheckBox_UnChecked(object sender, RoutedEventArgs e)
        {
            // Clears isBootMode when the check box is unchecked.
            if ((bool)!BootMode.IsChecked)
            {
                isBootMode = false;
            }
        }

        /// <summary>
        /// 開啟欲更新檔案，並且檢查檔案資訊及檔案大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenFileButton_Click(object sender, RoutedEventArgs e)
        {
            // Lets the user pick a file with one of the four firmware extensions; cancelling keeps
            // the previous file and its fields.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "binary files(*.gdac)|*.gdac|binary files(*.gdaw)|*.gdaw|binary files(*.gpl)|*.gpl|binary files(*.dfw)|*.dfw";
            if ((bool)dlg.ShowDialog())
            {
                filepath = dlg.FileName;
            }
            else
            {
                return;
            }

            // Shows the path, resets the keyword offset and runs the same checks as a command-line
            // file.
            FilePath.Text = filepath;
            keywordStartPosition = 0;
            FilePathToolTip.Text = filepath;
            checkOpenFile();
        }

      
        /// <summary>
        /// 進行更新動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // Sends the selected file over the checked transport. openUpgradeFile must run first,
            // because it prepares binData, the check flags and isUpdate.
            if (filepath == null)
            {
                return;
            }
            openUpgradeFile();
            if (isUpdate)
            {
                // The shared serial port is closed before any transport is used, so a port left
                // open by an earlier info query or send is released.
                if (serial.IsOpen)
                {
                    serial.Close();
                }
                if (OSVersion != "5.1")
                {
                    USBpath = USBpathWIN10;
                }
                else
                {
                    USBpath = usbPage.getUSBPAHT();
                }

                // The USB branch needs a device path and the USB radio; the other branches are
                // tried only when this one does not apply.
                if (USBpath != null && (bool)usb.IsChecked)
                {
                    if (filepath != null)
                    {
                        if (isVerosionCheck && isFileCheck)
                        {
                            UpdateFile_btn.IsEnabled = false;

                            // USBSendCmdClass carries the connect result and the data to the send
                            // thread.
                            FWTool.Tool.USBConnect.USBSendCmdClass sc = new FWTool.Tool.USBConnect.USBSendCmdClass();
                            sc.result = FWTool.Tool.USBConnect.ConnectUSBDevice(USBpath);
                            sc.data = binData;
                            UploadProgress.Maximum = binData.Length;
                            UploadProgress.Minimum = 0;
                            progressMax = binData.Length;
                            UploadProgress.Value = 0;


                            // LDFL data and anything over 4194304 bytes (4 MiB) are sent by
                            // USBSendCmdLCD on this thread; smaller data goes to a background
                            // thread so Escape can abort it.
                            if (isLDFL || binData.Length > 4194304)
                            {
                                FWTool.Tool.USBConnect.USBSendCmdLCD(binData);
                            }
                            else
                            {
                                ThreadUSB = new Thread(sc.USBSendCmd);
                                ThreadUSB.IsBackground = true;
                                ThreadUSB.Start();
                                // isAbortThreadUSB is set before the receive task starts because
                                // the USBreceive loop runs only while it, isLDFL or the size test
                                // is true.
                                Thread.Sleep(100);
                                isAbortThreadUSB = true;

                            }
                            // Replies are read on a separate task, so the UI thread stays free for
                            // the progress updates it dispatches.
                            Task.Factory.StartNew(() =>
                            {
                                USBreceive();
                            });
                        }
                        else
                        {
                            MessageBox.Show(FindResource("FileFormatErrorMsg") as string);
                        }
                    }
                    else
                    {
                        MessageBox.Show(FindResource("UnselectFileMsg") as string);
                    }
                }
                else if (comPort != null && !(bool)usb.IsChecked && (bool)rs232.IsChecked)
                {
                    // Opens the shared port at 115200 baud, 8 data bits, no parity, one stop bit,
                    // with 200 ms read and 100 ms write timeouts.
                    serial.PortName = comPort;
                    serial.BaudRate = 115200;
                    serial.Parity = System.IO.Ports.Parity.None;
                    serial.DataBits = 8;
                    serial.StopBits = System.IO.Ports.StopBits.One;
                    serial.ReadTimeout = 200;
                    serial.WriteTimeout = 100;
                    serial.DtrEnable = true;//必須啟動端口通訊時脈Port Communications Clock
                    serial.RtsEnable = true;//必須設定傳送或接收資料前，先將要求傳送RTS(Request to Send)訊號載入序列
                    try
                    {
                        serial.Open();
                        if (filepath != null)
                        {
                            if (isVerosionCheck && isFileCheck)
                            {
                                UpdateFile_btn.IsEnabled = false;
                                // RS232SendFile returns once its background write task has
                                // started, so the reply handler and timeout timer are set up while
                                // data is still going out.
                                RS232SendFile(binData);

                                // The handler is removed before it is added, so repeated updates
                                // never attach Recieve twice.
                                serial.DataReceived -= Recieve;
                                serial.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(Recieve); //串口接收數據 
                                startTimer();
                            }
                            else
                            {
                                MessageBox.Show(FindResource("FileFormatErrorMsg") as string);
                            }

                        }
                        else
                        {
                            MessageBox.Show(FindResource("UnselectFileMsg") as string);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An UnauthorizedAccessException (usually a port held by another program)
                        // gets its own message; any other error shows its full text.
                        if (ex.ToString().Contains("UnauthorizedAccessException"))
                        {
                            MessageBox.Show(FindResource("CannotOpenComport") as string);
                        }
                        else
                        {
                            MessageBox.Show("" + ex.ToString() + "");
                        }
                    }
                }
                else if (EthIP != null && EthPort != 0 && (bool)ethernet.IsChecked)
                {
                    if (isVerosionCheck && isFileCheck)
                    {
                        UpdateFile_btn.IsEnabled = false;
                        // Ethernet sends the whole binData through SocketConnectAndSendCmd; the
                        // two command arguments are not needed for a file send.
                        SocketConnectAndSendCmd("File", null, null);
                    }
                    else
                    {
                        MessageBox.Show(FindResource("FileFormatErrorMsg") as string);
                    }
                }
                else if (comPort == null)
                {
                    // Reached only when no transport branch applied. The missing settings are
                    // tested in this order, and only the first one found is reported.
                    MessageBox.Show(FindResource("NotSettingComport") as string);
                    try
                    {
                        serial.Close();
                    }
                    catch
                    {

                    }
                }
                else if (USBpath == null)
                {
                    MessageBox.Show(FindResource("NotSettingUSBport") as string);
                }
                else if (EthIP == null || EthPort == 0)
                {
                    MessageBox.Show(FindResource("NotSettingEthport") as string);
                }
            }
        }

        /// <summary>
        /// GetPrinterInfo
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetPrinterInfoBtn_Click(object sender, RoutedEventArgs e)
        {

            // Queries firmware versions and model name over the current transport; RS232 uses its
            // own command path in SerialPortConnect.
            switch (DeviceType)
            {
                case "USB":
                    USBConnectAndSendCmd("PI", "&GET,PI,U,s\r\n", "&GET,PI,U,d\r\n");
                    break;
                case "RS232":
                    SerialPortConnect();
                    break;
                case "Ethernet":
                    SocketConnectAndSendCmd("PI", "&GET,PI,E,s\r\n", "&GET,PI,E,d\r\n");
                    break;
                default:
                    break;
            }
        }



        /// <summary>
        /// 開啟檔案，檢查檔名及資料內容，決定目前要進行Bootmode或UpgradeMode
        /// </summary>
        private void checkOpenFile()
        {
            // Reads the whole file into binData. The first four bytes, decoded with the default
            // encoding, choose between the header format and raw data.
            keywordStartPosition = 0;
            FileStream stream = new FileStream(filepath, FileMode.Open, FileAccess.Read);

            BinaryReader reader = new BinaryReader(stream);
            int fileLength = Convert.ToInt32(stream.Length);
            binData = reader.ReadBytes(fileLength);
            stream.Close();
            reader.Close();
            string signedName = Encoding.Default.GetString(binData).Substring(0, 4);
            if (signedName.Equals(SignedName_GDAC) || signedName.Equals(SignedName_GDAW))
            {
                isCompress = true;
                // The first 64 bytes are copied out and mapped onto HEADER_INFO; the compressed
                // payload after them is not touched here.
                byte[] data = new byte[64];
                for (int index = 0; index < data.Length; index++)
                {
                    data[index] = binData[index];
                }

                HIData = (Header.HEADER_INFO)(Header.BytesToStruct(data, typeof(Header.HEADER_INFO)));

                Version.Text = HIData.module_name;
                VersionCode.Text = HIData.version_code;
                keyword = HIData.keyword;
                ModuleNameF = HIData.module_name;
                // A header whose file_ext is gpl means upgrade mode; any other value switches to
                // boot mode and RS232.
                if (HIData.file_ext.Equals("gpl"))
                {
                    isGPLFile = true;
                    bootModeChange(false);
                }
                else
                {
                    isGPLFile = false;
                    bootModeChange(true);
                }
            }
            else
            {
                isCompress = false;
                // For raw data, the BootMode check box decides the mode. In upgrade mode byte 10
                // is set to the transport letter and the keyword is found after the first 'd'; in
                // boot mode the keyword is the first four bytes.
                if (BootMode.IsChecked == false)
                {
                    checkUpgradeTunnel(binData);
                    isVerosionCheck = checkVersion(binData, true);
                    bootModeChange(false);
                    isGPLFile = true;
                }
                else
                {
                    isVerosionCheck = checkVersion(binData, false);
                    bootModeChange(true);
                    isGPLFile = false;
                }

                // The version code and model name are read from text inside raw data only; for
                // header files they come from HEADER_INFO.
                versionCodeCheck(binData);
                ModuleNameF = getModleNameinFile(binData);


            }
        }

        /// <summary>
        /// 檢查開啟檔案，檢查檔名及資料內容，決定目前要進行Bootmode或UpgradeMode,並檢查方案跟印表機機型不符
        /// </summary>
        private void openUpgradeFile()
        {
            // Resets isUpdate, then reads the file again so binData starts from the bytes on disk
            // rather than from an earlier edited or decompressed copy.
            isUpdate = false;
            checkOpenFile();
            if (isCompress)
            {
                // Drops the 64-byte header and inflates the rest. For example, a 1064-byte GDAC
                // file passes 1000 compressed bytes to DecompressData, and binData becomes the
                // inflated result.
                List<byte> dataRemain = new List<byte>(binData);
                for (int index = 0; index < 64; index++)
                {
                    dataRemain.RemoveAt(0);
                }
                binData = dataRemain.ToArray();
                byte[] originalData;

                DecompressData(binData, out originalData);
                binData = originalData;
            }
            // The tunnel byte and the keyword are set on the decompressed data, so for header
            // files these checks run only here.
            if (isGPLFile)
            {
                checkUpgradeTunnel(binData);
                isVerosionCheck = checkVersion(binData, true);

            }
            else
            {
                isVerosionCheck = checkVersion(binData, false);
            }

            // Checksum and size are checked on the final payload; the keyword offset found by
            // checkVersion just above must still hold.
            isFileCheck = fileCheck(binData);
            Console.WriteLine("isfilechekc:" + isFileCheck);
            Console.WriteLine("size:" + binData.Length);
            // The printer model is queried until it is known. After that, later updates reuse
            // ModelNameP; the empty name that boot mode sets is not kept.
            if (string.IsNullOrEmpty(ModelNameP))
            {

                switch (DeviceType)
                {
                    case "USB":
                        USBConnectAndSendCmd("PI", "&GET,PI,U,s\r\n", "&GET,PI,U,d\r\n");
                        break;
                    case "RS232":
                        if (!(bool)BootMode.IsChecked)
                        {
                            SerialPortConnect();

                        }
                        else
                        {
                            ModelNameP = "";
                        }
                        break;
                    case "Ethernet":
                        SocketConnectAndSendCmd("PI", "&GET,PI,E,s\r\n", "&GET,PI,E,d\r\n");
                        break;
                    default:
                        break;
                }
            }

            // With no model name known, isUpdate stays false and nothing is sent. A KENL file
            // whose model name is not part of the printer's name opens the mismatch dialog instead
            // of allowing the update.
            if (ModelNameP != null)
            {
                if (ModuleNameF != null && !ModelNameP.Contains(ModuleNameF) && keyword.Equals("KENL"))
                {
                    Dialog Dialog = new Dialog();

                    Dialog.ModelNamePLabel.Content = (FindResource("PrinterModelName") as string) + ModelNameP;
                    if (ModuleNameF == null || ModuleNameF.Equals(""))
                    {
                        Dialog.ModelNameFLabel.Content = (FindResource("FileModelName") as string) + FindResource("NoneSupportModleName");
                    }
                    else
                    {
                        Dialog.ModelNameFLabel.Content = (FindResource("FileModelName") as string) + ModuleNameF;
                    }
                    widowInitial(Dialog);

                }
                else
                {
                    // Any other case, including non-KENL keywords and files with no model name,
                    // allows the update.
                    isUpdate = true;
                }


            }


        }
        /// <summary>
        /// 解壓縮整個檔案
        /// </summary>
        /// <param name="inData"></param>
        /// <param name="outData"></param>
        public static void DecompressData(byte[] inData, out byte[] outData)
        {
            // Writing compressed bytes through a ZOutputStream built without a compression level
            // inflates them into outMemoryStream. finish must run before ToArray so the last
            // inflated bytes are written out.
            using (MemoryStream outMemoryStream = new MemoryStream())
            using (ZOutputStream outZStream = new ZOutputStream(outMemoryStream))
            using (Stream inMemoryStream = new MemoryStream(inData))
            {
                CopyStream(inMemoryStream, outZStream);
                outZStream.finish();
                outData = outMemoryStream.ToArray();
            }
        }
        /// <summary>
        /// 移動流
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        public static void CopyStream(System.IO.Stream input, System.IO.Stream output)
        {
            // Copies in blocks of up to 512000 bytes until Read returns 0, then flushes output.
            byte[] buffer = new byte[512000];
            int len;
            while ((len = input.Read(buffer, 0, 512000)) > 0)
            {
                output.Write(buffer, 0, len);
            }
            output.Flush();
        }

        /// <summary>
        /// 修改檔案上傳通道代碼
        /// </summary>
        /// <param name="data">檔案資料</param>
        /// <returns></returns>
        public byte[] checkUpgradeTunnel(byte[] data)
        {
            // Writes the letter for the checked transport (R, U or E) into byte 10. The caller's
            // array is changed in place and the same reference is returned; with no radio checked,
            // the data is unchanged.
            if ((bool)rs232.IsChecked)
            {
                data[10] = Encoding.ASCII.GetBytes("R")[0];
            }
            else if ((bool)usb.IsChecked)
            {
                data[10] = Encoding.ASCII.GetBytes("U")[0];
            }
            else if ((bool)ethernet.IsChecked)
            {
                data[10] = Encoding.ASCII.GetBytes("E")[0];
            }
            return data;
        }

        /// <summary>
        /// 檢查檔案headerKeyword
        /// </summary>
        /// <param name="data">檔案資料</param>
        /// <returns></returns>
        public bool checkVersion(byte[] data, bool isGPL)
        {
            // Reads the four-byte keyword and sets isLDFL from it; every non-empty input returns
            // true.
            byte[] keywordData = new byte[4];

            if (data.Length == 0)
            {
                return false;
            }

            if (!isGPL)
            {
                for (int index = 0; index < 4; index++)
                {
                    keywordData[index] = data[index];
                }
            }
            else
            {
                // Upgrade data: the keyword starts right after the first byte equal to lowercase
                // 'd'. For example, with 'd' at index 5, keywordStartPosition becomes 6 and bytes
                // 6 to 9 form the keyword. With no 'd', the earlier offset is kept.
                for (int index = 0; index < data.Length; index++)
                {
                    if (String.Compare(Convert.ToChar(data[index]).ToString(), "d", false) == 0)
                    {
                        keywordStartPosition = index + 1;
                        break;
                    }
                }

                for (int index = keywordStartPosition; index < 4 + keywordStartPosition; index++)
                {
                    keywordData[index - keywordStartPosition] = data[index];
                }
            }
            Console.WriteLine("keywordStartPosition:" + keywordStartPosition);

            keyword = Encoding.ASCII.GetString(keywordData);
            Console.WriteLine(keyword);
            // isLDFL changes how fileCheck skips bytes and counts size, and it selects the USB
            // send path.
            if (keyword.Equals("LDFL"))
            {
                isLDFL = true;
            }
            else
            {
                isLDFL = false;
            }
            return true;
        }

        /// <summary>
        /// 取得檔案VersionCode
        /// </summary>
        /// <param name="data">檔案資料</param>
        public void versionCodeCheck(byte[] data)
        {
            // Finds the first "ER=" and takes the text up to the next comma. For example, in
            // "VER=1.02," the version shown is 1.02. A match with no comma after it is skipped and
            // the search goes on.
            int startPosition = 0;
            int endPosition = 0;
            for (int index = 0; index < data.Length - 2; index++)
            {
                if (Convert.ToChar(data[index]).ToString() == "E")
                {
                    if (Convert.ToChar(data[index + 1]).ToString() == "R")
                    {
                        if (Convert.ToChar(data[index + 2]).ToString() == "=")
                        {
                            startPosition = index + 3;
                            for (int indexRecord = index + 3; indexRecord < data.Length; indexRecord++)
                            {
                                if (Convert.ToChar(data[indexRecord]).ToString() == ",")
                                {
                                    endPosition = indexRecord - 1;
                                    break;
                                }
                            }
                            if (startPosition != 0 && endPosition != 0)
                            {
                                string version = null;
                                for (int indexSet = startPosition; indexSet <= endPosition; indexSet++)
                                {
                                    version += Convert.ToChar(data[indexSet]).ToString();
                                }
                                VersionCode.Text = version;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 檢查檔案checkcount是否合法
        /// </summary>
        /// <param name="data">檔案資料</param>
        /// <returns></returns>
        public bool fileCheck(byte[] data)
        {

            // Layout after the keyword offset k: bytes k+4 to k+7 hold a keyword, k+8 to k+11 the
            // expected checksum, and k+12 to k+15 the expected size. The checksum is the plain sum
            // of the data bytes that follow. Bytes before k+4 are never read.
            Console.WriteLine("keywordStartPosition:" + keywordStartPosition);
            byte[] keyword = new byte[4];
            byte[] checkSumNumBytes = new byte[4];
            byte[] fileSizeBuffer = new byte[4];

            UInt32 checkSumNumOrigin = 0;
            UInt32 fileSizeOrigin = 0;
            int countSum = 0;
            int countFileSize = 0;

            for (int index = (keywordStartPosition + 4); index < data.Length; index++)
            {
                if ((index >= keywordStartPosition + 4) && (index < keywordStartPosition + 8))
                {
                    keyword[index - (keywordStartPosition + 4)] = data[index];
                }
                else if ((index >= keywordStartPosition + 8) && (index < keywordStartPosition + 12))
                {
                    checkSumNumBytes[index - (keywordStartPosition + 8)] = data[index];
                    if (index == (keywordStartPosition + 11))
                    {
                        // The four checksum bytes are converted with BitConverter, so they are
                        // read in the machine's byte order.
                        checkSumNumOrigin = BitConverter.ToUInt32(checkSumNumBytes, 0);
                    }

                }
                else if ((index >= keywordStartPosition + 12) && (index < keywordStartPosition + 16))
                {
                    fileSizeBuffer[index - (keywordStartPosition + 12)] = data[index];
                    if (index == (keywordStartPosition + 15))
                    {
                        fileSizeOrigin = BitConverter.ToUInt32(fileSizeBuffer, 0);
                    }
                }
                else
                    if ((index >= keywordStartPosition + 16) && (index < keywordStartPosition + 256) && isLDFL)
                    {

                    }
                    else
                    {
                        int checkString = data[index];
                        // When the data ends in CR LF, those two bytes add 0 to the sum and are
                        // not counted in the size. For example, with k=0 and 22 bytes ending in CR
                        // LF, the size is 21-17 = 4, covering bytes 16 to 19.
                        if (data[data.Length - 2] == 0x0D && data[data.Length - 1] == 0x0A)
                        {
                            if ((index == data.Length - 2) || (index == data.Length - 1))
                            {
                                checkString = 0;
                                if (isLDFL)
                                {
                                    countFileSize = index - (keywordStartPosition + 273);
                                }
                                else
                                {
                                    countFileSize = index - (keywordStartPosition + 17);
                                }

                            }
                        }
                        else
                        {
                            // Without a trailing CR LF, the size comes from the last index. For
                            // example, with k=0 and 20 bytes, the size is 19-15 = 4. For LDFL data
                            // with k=0 and 300 bytes, it is 299-271 = 28.
                            if (isLDFL)
                            {
                                countFileSize = index - (keywordStartPosition + 271);
                            }
                            else
                            {
                                countFileSize = index - (keywordStartPosition + 15);
                            }
                        }
                        countSum += checkString;
                    }
            }

            Console.WriteLine("sumConunt:" + countSum + " sumOrigin:" + checkSumNumOrigin + " fileSizeCount:" + countFileSize + " fileSizeOrigin:" + fileSizeOrigin);
            // Both the sum and the counted size must equal the stored values; data shorter than
            // the header leaves both counts at 0.
            if (countSum != checkSumNumOrigin || countFileSize != fileSizeOrigin)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the value after "MODELNAME=" up to the next comma and shows it in Version.
        /// Returns null when the marker or the comma is missing.
        /// </summary>
        private string getModleNameinFile(byte[] data)
        {
            int startPosition = 0;
            int endPosition = 0;
            string modelname = null;
            if (Encoding.Default.GetString(data).Contains("MODELNAME"))
            {
                for (int index = 0; index < data.Length - 9; index++)
                {
                    // Only the M, the E at +8 and the '=' at +9 are tested. The whole-buffer
                    // Contains check above is what ensures MODELNAME appears somewhere. For
                    // example, "MODELNAME=AB," gives AB.
                    if (Convert.ToChar(data[index]).ToString() == "M")
                    {
                        if (Convert.ToChar(data[index + 8]).ToString() == "E")
                        {
                            if (Convert.ToChar(data[index + 9]).ToString() == "=")
                            {
                                startPosition = index + 10;
                                for (int indexRecord = index + 10; indexRecord < data.Length; indexRecord++)
                                {
                                    if (Convert.ToChar(data[indexRecord]).ToString() == ",")
                                    {
                                        endPosition = indexRecord - 1;
                                        break;
                                    }
                                }
                                if (startPosition != 0 && endPosition != 0)
                                {
                                    for (int indexSet = startPosition; indexSet <= endPosition; indexSet++)
                                    {
                                        modelname += Convert.ToChar(data[indexSet]).ToString();
                                    }
                                    Version.Text = modelname;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return modelname;
        }



        #region SerialPortRS232

        /// <summary>
        /// RS232連線
        /// </summary>
        private void SerialPortConnect()
        {
            // An update's Recieve handler would read the info reply on the shared port.
            serial.DataReceived -= Recieve;
            // The port is closed before it is reopened for the info query, so the query starts
            // from a closed port.
            RS232Connect.CloseSerialPort();
            if (comPort != null && !(bool)usb.IsChecked)
            {
                // The query goes ahead only when OpenSerialPort returns false. The loop then waits
                // on this thread until RS232Connect stores a reply, which is parsed with a
                // three-byte offset.
                if (!RS232Connect.OpenSerialPort(comPort, FindResource("CannotOpenComport") as string))
                {
                    byte[] command = Encoding.Default.GetBytes("&GET,PI,R,s\r\n");
                    bool isSuccess = RS232Connect.SerialPortSendCMD("Size", command);
                    while (isSuccess == false)
                    {
                        if (RS232Connect.mRecevieData != null)
                        {
                            Console.WriteLine("result:" + Encoding.Default.GetString(RS232Connect.mRecevieData));
                            SetPrinterInfo(RS232Connect.mRecevieData, 3);
                            break;
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show(FindResource("NotSettingComport") as string);
                try
                {
                    RS232Connect.CloseSerialPort();
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// RS232傳送檔案
        /// </summary>
        /// <param name="data">檔案資料</param>
        public void RS232SendFile(byte[] data)
        {
            // Sends only if the shared port is already open. The data is copied into a new array,
            // and chunks are written from that copy.
            if (serial.IsOpen)
            {
                byte[] dataSend;//分割后的数组
                List<byte> dataList = new List<byte>();
                foreach (byte byteDataItem in data)
                {
                    dataList.Add(byteDataItem);
                }
                dataSend = dataList.ToArray();

                // Sends in 1024-byte chunks plus a remainder. For example, 2500 bytes become two
                // full writes and one of 452 bytes.
                int sendTimes = dataSend.Length / 1024;//计算分批次发送的次数
                int leftDataSize = dataSend.Length % 1024;//取余

                UploadProgress.Visibility = System.Windows.Visibility.Visible;
                ProgressText.Visibility = System.Windows.Visibility.Visible;
                UploadProgress.Maximum = dataSend.Length;
                UploadProgress.Minimum = 0;
                progressMax = dataSend.Length;
                UploadProgress.Value = 0;
                Task.Factory.StartNew(() =>
                {

                    try
                    {
                        for (int i = 1; i <= sendTimes; i++)
                        {
                            serial.Write(dataSend, 1024 * (i - 1), 1024);
                            // Each chunk's size is passed to beginUpdate on the UI thread, so the
                            // bar grows to progressMax.
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new UpdateProgressBarDelegate(beginUpdate), 1024);

                        }
                        if (leftDataSize != 0)
                        {
                            serial.Write(dataSend, 1024 * sendTimes, leftDataSize);
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new UpdateProgressBarDelegate(beginUpdate), leftDataSize);
                        }

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                        // Exception texts containing TimeOut or IO get a short port-settings
                        // message. The port is then closed and the Update button re-enabled.
                        if (ex.ToString().Contains("TimeOut") || ex.ToString().Contains("IO"))
                        {
                            MessageBox.Show("Failed to SEND:\nComport setting error!");
                        }
                        else
                        {
                            MessageBox.Show("Failed to SEND:\n" + ex + "\n");
                        }
                        serial.Close();
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new SerialErrorUIUpdate(UIUPdate), true);
                    }

                });
            }
        }

        /// <summary>
        /// SerialPort事件，回傳更新結果
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Recieve(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            // Runs on the serial port's event thread. A line containing OK stops the timeout and
            // reports completion through the dispatcher.
            try
            {

                recieved_data = serial.ReadLine().Trim();
                if (recieved_data.Contains("OK"))
                {
                    stopTimer();
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MessageBox.Show(FindResource("SendingComplete") as string);

                        UploadProgress.Visibility = System.Windows.Visibility.Hidden;
                        ProgressText.Visibility = System.Windows.Visibility.Hidden;
                    }));
                }
            }
            catch (Exception)
            {
                // A failed or timed-out ReadLine shows the sending error message.
                MessageBox.Show(FindResource("SendingError") as string);
            }
        }
        #endregion
        #region TimeOut
        /// <summary>
        /// The timer ticks once a second. After timeoutSetting ticks (9 seconds) with no OK reply,
        /// the send is reported complete anyway.
        /// </summary>
        System.Timers.Timer timer;
        private int timerCount = 0;
        private int timeoutSetting = 9;

        /// <summary>
        /// 啟動倒數計時器
        /// </summary>
        public void startTimer()
        {
            // Any running timer is stopped first, so only one countdown exists and the count
            // restarts at 0.
            stopTimer();
            timer = new System.Timers.Timer();
            timerCount = 0;
            timer.Interval = 1000;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timerTick);
            timer.Start();
        }

        /// <summary>
        /// timer倒數計時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerTick(object sender, EventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so the UI changes go through BeginInvoke.
            timerCount++;
            Console.WriteLine("timer:" + timerCount);
            if (timerCount >= timeoutSetting)
            {
                stopTimer();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MessageBox.Show(FindResource("SendingComplete") as string);

                    UploadProgress.Visibility = System.Windows.Visibility.Hidden;
                    ProgressText.Visibility = System.Windows.Visibility.Hidden;
                }));
            }
        }

        /// <summary>
        /// 停止timer
        /// </summary>
        private void stopTimer()
        {
            // Stops and disposes the current timer; calling it with no timer does nothing.
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
            }
        }
        #endregion


        /// <summary>
        /// 更新傳送訊息
        /// </summary>
        /// <param name="msg">傳送的資料值</param>
        private void ReceiveMessageUIUpdate(string msg)
        {
            // The bar is reset to 0 on every call, so it shows the latest reported percentage
            // rather than a running total.
            UploadProgress.Value = 0;
            UploadProgress.Visibility = System.Windows.Visibility.Visible;
            ProgressText.Visibility = System.Windows.Visibility.Visible;
            UploadProgress.Maximum = 100;
            UploadProgress.Minimum = 0;
            // FB:OK completes the upgrade: the bar fills, the Update button comes back, and any
            // running USB send thread is aborted. The success message is skipped for LDFL data.
            if (msg.Contains("FB:OK"))
            {
                UploadProgress.Value += 100;

                UpdateFile_btn.IsEnabled = true;
                if (!isLDFL)
                {
                    MessageBox.Show(FindResource("ReceiveFBOK") as string);
                }

                UploadProgress.Visibility = System.Windows.Visibility.Hidden;
                ProgressText.Visibility = System.Windows.Visibility.Hidden;
                if (isAbortThreadUSB)
                {
                    try
                    {
                        ThreadUSB.Abort();
                        isAbortThreadUSB = false;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                ProgressText.Text = "Upgrading,Please Wait...";
                // Any other message must be a plain number, because int.Parse turns it into the
                // percentage.
                UploadProgress.Value += int.Parse(msg);
            }
        }
        private void ReceiveRS232MessageUIUpdate(string msg)
        {
            // RS232 form of the progress update. The bar is set to the reported percentage, and a
            // message containing 100 ends the upgrade; text that is not a number is ignored.
            UploadProgress.Value = 0;
            UploadProgress.Visibility = System.Windows.Visibility.Visible;
            ProgressText.Visibility = System.Windows.Visibility.Visible;
            UploadProgress.Maximum = 100;
            UploadProgress.Minimum = 0;
            ProgressText.Text = "Upgrading,Please Wait...";

            try
            {
                UploadProgress.Value += int.Parse(msg);
                if (msg.Contains("100"))
                {
                    UpdateFile_btn.IsEnabled = true;
                    MessageBox.Show(FindResource("ReceiveFBOK") as string);

                    UploadProgress.Visibility = System.Windows.Visibility.Hidden;
                    ProgressText.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception)
            {

            }

        }
        /// <summary>
        /// 更新傳送資料進度
        /// </summary>
        /// <param name="progerss">本次傳送的資料量</param>
        private void beginUpdate(int progerss)
        {
            // Adds the chunk size to the bar. For example, 2500 bytes go 1024, 2048, 2500, and the
            // button is re-enabled when the total equals progressMax.
            ProgressText.Text = "Data Sending...";
            UploadProgress.Value += progerss;
            if (UploadProgress.Value == progressMax)
            {
                UpdateFile_btn.IsEnabled = true;
            }
        }
        /// <summary>
        /// 更新UI TextBox值
        /// </summary>
        /// <param name="txtName">TextBox名稱</param>
        /// <param name="msg">更新訊息</param>
        private void ReceiveTextBoxUIUpdate(TextBox txtName, string msg)
        {
            // Sets a text box; used as a dispatcher target from non-UI code.
            txtName.Text = msg;
        }
        /// <summary>
        /// UI控制項更新
        /// </summary>
        /// <param name="isTrue"></param>
        private void UIUPdate(bool isTrue)
        {
            // Sets the Update button state and hides the progress controls after a failed RS232
            // send.
            UpdateFile_btn.IsEnabled = isTrue;
            UploadProgress.Visibility = System.Windows.Visibility.Hidden;
            ProgressText.Visibility = System.Windows.Visibility.Hidden;
        }
        /// <summary>
        /// 更新更新訊息視窗
        /// </summary>
        /// <param name="msg"></param>
        private void MessageBoxUIUpdate(string msg)
        {
            // Shows a message box; used as a dispatcher target.
            MessageBox.Show(msg);
        }

        /// <summary>
        /// 轉換接收資料對應到韌體版本值
        /// </summary>
        /// <param name="buffer">資料值</param>
        /// <param name="addFBLen">資料偏移長度</param>
        private void SetPrinterInfo(byte[] buffer, int addFBLen)
        {
            // The reply is read as fixed 16-character fields starting at addFBLen (0 for USB, 3
            // for RS232 and Ethernet): boot version, second version, kernel version, and at offset
            // 76 a 32-character model name.
            string temp = null;
            for (int index = 0 + addFBLen; index < 16 + addFBLen; index++)
            {
                temp += Convert.ToChar(buffer[index]).ToString();
            }
            // When the text contains "FB:" its first three characters are dropped; when it then
            // contains "B:" its first two are dropped.
            if (temp.Contains("FB:"))
            {
                temp = temp.Remove(0, 3);
            }
            if (temp.Contains("B:"))
            {
                temp = temp.Remove(0, 2);
            }
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ReceiveTextBoxUIUpdateDelegate(ReceiveTextBoxUIUpdate), BOSTVersionTxt, temp);
            temp = null;
            for (int index = 16 + addFBLen; index < 32 + addFBLen; index++)
            {
                temp += Convert.ToChar(buffer[index]).ToString();
            }
            if (temp.Contains("U:"))
            {
                temp = temp.Remove(0, 2);
            }
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ReceiveTextBoxUIUpdateDelegate(ReceiveTextBoxUIUpdate), BOTVersionTxt, temp);
            temp = null;
            for (int index = 32 + addFBLen; index < 48 + addFBLen; index++)
            {
                temp += Convert.ToChar(buffer[index]).ToString();
            }
            if (temp.Contains(","))
            {
                temp = temp.Replace(",", "");
            }
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ReceiveTextBoxUIUpdateDelegate(ReceiveTextBoxUIUpdate), KenlVersionTxt, temp);
            temp = null;
            for (int index = 76 + addFBLen; index < 76 + 32 + addFBLen; index++)
            {
                temp += Convert.ToChar(buffer[index]).ToString();
            }

            // NUL padding is removed, so a shorter model name compares cleanly in openUpgradeFile.
            ModelNameP = temp.Replace("\0", "");
            temp = null;
        }

        /// <summary>
        /// Set by USBreceive when an OK reply arrives; forceCompleteProgress polls it.
        /// </summary>
        bool isReceiveOK;

        protected void forceCompleteProgress()
        {
            // Polls once a second. If no OK has arrived after 60 seconds, it pushes FB:OK to the
            // UI to finish the progress, and it stops after about 91 seconds or on OK.
            int count = 0;
            while (count <= 90)
            {
                if (isReceiveOK)
                {
                    break;
                }
                count++;
                Thread.Sleep(1000);
                Console.WriteLine("count:" + count);

                if (count == 60)
                {
                   this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ReceiveMessageUIUpdateDelegate(ReceiveMessageUIUpdate), "FB:OK");
                }
               
            }
        }


        /// <summary>
        /// usb接收資料 
        /// </summary>
        public void USBreceive()
        {
            // Reads 8-byte USB reports until an OK reply arrives or the loop condition turns
            // false, while a watchdog task forces completion after 60 seconds.
            byte[] buffer = new byte[8];
            UInt32 Readbyte = 0;
            int checkCount = 0;
            string strdata = null;

            Task.Factory.StartNew(() =>
            {
                forceCompleteProgress();
            });

            while (isAbortThreadUSB || isLDFL|| binData.Length > 4194304)
            {
                if (FWTool.Tool.Kernel32.ReadFile(USBConnect.USBHandle, buffer, 8, ref Readbyte, IntPtr.Zero) == true)
                {
                    strdata = Encoding.Default.GetString(buffer);
                    strdata = strdata.Trim();
                    Console.WriteLine(strdata);

                    checkCount += (int)Readbyte;

                    if (strdata.Contains("OK"))
                    {
                        isReceiveOK = true;
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ReceiveMessageUIUpdateDelegate(ReceiveMessageUIUpdate), strdata);
                        break;
                    }
                    else if (!strdata.Contains("OK") && !strdata.Contains("%"))
                    {
                        isReceiveOK = false;
                        strdata = strdata.Substring(3, strdata.Length - 3).Replace("\n", "").Replace("\r", "");
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new ReceiveMessageUIUpdateDelegate(ReceiveMessageUIUpdate), strdata);
                    }else if(strdata.Contains("%"))
                    {
                        isReceiveOK = false;
                        strdata = strdata.Substring(3, strdata.Length - 4);
                        strdata = strdata.Replace("\n", "").Replace("\r", "").Replace("%", "");

                        Console.WriteLine("receiveData:" + strdata);
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new ReceiveMessageUIUpdateDelegate(ReceiveMessageUIUpdate), strdata);

                    }
                }
            }
            // The device handle is closed after the loop ends, whether by OK or by the condition
            // turning false.
            FWTool.Tool.USBConnect.closeHandle();
        }


        /// <summary>
        /// USB連線進行命令傳輸
        /// </summary>
        /// <param name="dataType">傳輸命令類別</param>
        /// <param name="sizeCmd">傳輸命令size</param>
        /// <param name="dataCmd">傳輸命令data()</param>
        private void USBConnectAndSendCmd(string dataType, string sizeCmd, string dataCmd)
        {

            // Connects to the USB device, sends the size and data commands, then waits on this
            // thread until USBConnect stores a reply, which is parsed with offset 0.
            if (OSVersion != "5.1")
            {
                USBpath = USBpathWIN10;
            }
            else
            {
                USBpath = usbPage.getUSBPAHT();
            }
            if (USBpath != null)
            {
                int result = FWTool.Tool.USBConnect.ConnectUSBDevice(USBpath);
                // Only a connect result of 1 continues. Any other result shows the port message
                // and the raw result code, then closes the handle.
                if (result == 1)
                {
                    byte[] command = Encoding.Default.GetBytes(sizeCmd);

                    FWTool.Tool.USBConnect.USBSendCMD("Size", command, dataCmd, null);
                    isUSBFinishReceiveData = FWTool.Tool.USBConnect.isReceiveData;
                    while (isUSBFinishReceiveData == false)
                    {
                        if (FWTool.Tool.USBConnect.mRecevieData != null)
                        {
                            Console.WriteLine("result:" + Encoding.Default.GetString(FWTool.Tool.USBConnect.mRecevieData));
                            SetPrinterInfo(FWTool.Tool.USBConnect.mRecevieData, 0);
                            break;
                        }
                    }
                }
                else
                {
                    isUSBFinishReceiveData = true;
                    MessageBox.Show(FindResource("NotSettingUSBport") as string);
                    MessageBox.Show("result:" + result);
                    FWTool.Tool.USBConnect.closeHandle();
                }
            }
            else
            {
                MessageBox.Show(FindResource("NotSettingUSBport") as string);
                FWTool.Tool.USBConnect.closeHandle();
            }

        }

        #region Socket
        /// <summary>
        /// 連線進行命令傳輸
        /// </summary>
        /// <param name="dataType">傳輸命令類別</param>
        /// <param name="sizeCmd">傳輸命令size</param>
        /// <param name="dataCmd">傳輸命令data()</param>
        private void SocketConnectAndSendCmd(string dataType, string sizeCmd, string dataCmd)
        {

            // Status 1 means connected, 0 failure and 2 timeout, judging by the messages shown.
            // Without an address or port, the status stays 0, so the failure message follows the
            // settings message.
            FWTool.Tool.SocketConnect soc = new FWTool.Tool.SocketConnect();
            int status = 0;
            if (EthIP != null && EthPort != 0)
            {
                status = FWTool.Tool.SocketConnect.SocketConnectStatus(EthIP, EthPort);
            }
            else
            {
                MessageBox.Show(FindResource("NotSettingEthport") as string);
            }

            switch (status)
            {

                case 0:
                    MessageBox.Show(FindResource("ConnectEhternetFail") as string);
                    break;
                case 1:
                    // A file send passes the whole binData; an info query sends the size command
                    // and waits for a reply, parsed with a three-byte offset.
                    if (dataType == "File")
                    {
                        soc.SocketSendCmd("ReceiveString", binData, null, null, null);
                    }
                    else
                    {
                        byte[] command = Encoding.Default.GetBytes(sizeCmd);

                        soc.SocketSendCmd("Size", command, dataCmd, null, null);
                        while (FWTool.Tool.SocketConnect.isReceiveData == false)
                        {
                            if (FWTool.Tool.SocketConnect.mRecevieData != null)
                            {
                                Console.WriteLine("result:" + Encoding.Default.GetString(FWTool.Tool.SocketConnect.mRecevieData));
                                SetPrinterInfo(FWTool.Tool.SocketConnect.mRecevieData, 3);
                                break;
                            }
                        }
                    }
                    // After the exchange, the connection status recorded by SocketConnect may
                    // report a failure or timeout, and the socket is always disconnected.
                    switch (FWTool.Tool.SocketConnect.connectStatus)
                    {
                        case 0:
                            MessageBox.Show(FindResource("ConnectEhternetFail") as string);
                            break;
                        case 2:
                            MessageBox.Show(FindResource("ConnectTimeout") as string);
                            break;
                    }
                    FWTool.Tool.SocketConnect.disconnect();
                    break;
                case 2:
                    MessageBox.Show(FindResource("ConnectTimeout") as string);
                    break;
            }

        }
        #endregion
        #region Language
        /// <summary>
        /// 切換語言
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Language_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Maps list index 0, 1 and 2 to zh-TW, zh-CN and en-US. The choice is saved to the
            // registry, so the next start uses it.
            switch (language.SelectedIndex)
            {

                case 0:
                    LoadLanguage("zh-TW");
                    Resourecs = TWRes;
                    break;
                case 1:
                    LoadLanguage("zh-CN");
                    Resourecs = CNRes;
                    break;
                case 2:
                    LoadLanguage("en-US");
                    Resourecs = USRes;
                    break;
            }

            setRegistry(Resourecs);
            LanResourecs = Resourecs;
        }

        /// <summary>
        /// Load語言檔，更新視窗語言
        /// </summary>
        /// <param name="name">語言檔名</param>
        private void LoadLanguage(string name)
        {
            // Loads Language\<name>.xaml. A load failure leaves everything unchanged.
            CultureInfo culture = CultureInfo.CurrentCulture;
            ResourceDictionary dict = null;

            try
            {
                dict = Application.LoadComponent(new System.Uri(@"Language\" + name + ".xaml ", System.UriKind.Relative)) as ResourceDictionary;
            }
            catch
            {

            }
            if (dict != null)
            {
                // Every merged dictionary after the first is removed before the new language is
                // added, so only the first one survives switches.
                int count = Resources.MergedDictionaries.Count;
                if (count > 0)
                {
                    for (int i = 1; i < count; i++)
                    {
                        Resources.MergedDictionaries.RemoveAt(1);
                    }
                }

                Resources.MergedDictionaries.Add(dict);
                // The USB page is rebuilt and reselected so it picks up the new language; a
                // language change therefore returns the window to the USB transport.
                usbPage = new usb_page();
                usbPage.ParentWindow = this;
                frmMain.Content = usbPage;
                usb.IsChecked = true;
            }
        }

        /// <summary>
        /// 更新Page語言檔
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrmMain_ContentRendered(object sender, EventArgs e)
        {
            // Each time the frame renders, the current language dictionary is merged into the page
            // it shows.
            ResourceDictionary dict = new ResourceDictionary();

            dict.Source = new System.Uri(@"Language\" + Resourecs + ".xaml ", System.UriKind.Relative);
            ((Page)frmMain.Content).Resources.MergedDictionaries.Add(dict);
        }

        /// <summary>
        /// 設定預設值語言，如果未設定過，需要取得當下電腦語言版本
        /// </summary>
        private void setDefaultLanguage()
        {
            // An empty registry value means no language was saved yet. The OS UI culture is then
            // saved and used.
            string getLan = getRegistry();
            if (getLan == "")
            {
                getLan = CultureInfo.CurrentUICulture.Name;
                setRegistry(getLan);
            }

            switch (getLan)
            {


                case "zh-TW":
                    language.SelectedIndex = 0;
                    break;
                case "zh-CN":
                    language.SelectedIndex = 1;
                    break;
                case "en-US":
                    language.SelectedIndex = 2;
                    break;
                // Any culture other than the three supported ones falls back to English, and
                // Resourecs is set here as well.
                default:

                    language.SelectedIndex = 2;
                    Resourecs = "en-US";
                    break;

            }
        }
        /// <summary>
        /// 開啟子視窗
        /// </summary>
        /// <param name="window"></param>
        private void widowInitial(Window window)
        {
            // Opens a child window centered, owned by this window, with the current language
            // dictionary. ShowDialog blocks until the child closes.
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Owner = this;

            ResourceDictionary dict = Application.LoadComponent(new System.Uri(@"Language\" + Resourecs + ".xaml ", System.UriKind.Relative)) as ResourceDictionary;
            int count = window.Resources.MergedDictionaries.Count;
            if (count > 0)
            {
                for (int i = 1; i < count; i++)
                {
                    window.Resources.MergedDictionaries.RemoveAt(1);
                }
            }

            window.Resources.MergedDictionaries.Add(dict);
            window.ShowDialog();
        }
        /// <summary>
        /// 將語言註冊至系統中，以保持系統下次啟動自美系統取得語言檔
        /// </summary>
        /// <param name="lan"></param>
        private void setRegistry(string lan)
        {
            // Writes the culture name as value Lan under the application's key in HKLM\SOFTWARE,
            // creating the key if needed.
            RegistryKey appKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\VelriZa");

            appKey.SetValue("Lan", lan);

        }

        /// <summary>
        /// 取得系統目前所註冊語言名稱
        /// </summary>
        /// <returns></returns>
        private string getRegistry()
        {
            // Creates the application key if it is missing, and returns an empty string when no
            // Lan value has been stored.
            RegistryKey appKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\VelriZa");

            string getLan = null;
            if (appKey == null)
            {
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\VelriZa");
            }

            if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\VelriZa").GetValue("Lan") == null)
            {
                getLan = "";
            }
            else
            {
                getLan = (string)Registry.LocalMachine.OpenSubKey(@"SOFTWARE\VelriZa").GetValue("Lan");
            }

            return getLan;
        }
        #endregion
    }
}
