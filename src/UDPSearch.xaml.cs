/*
 * Finds devices on the local network by UDP broadcast and lets the user pick one. A search binds a
 * send socket on port 50001 and a receive socket on 60001, marshals a SEND_CMD carrying command
 * "R" into bytes, starts a background thread that reads replies, starts a one-second countdown
 * timer and then broadcasts the command once. Each reply that parses to PRINTER_INFO_RECEIVE with
 * the expected signature becomes an Ethernet row added on the UI thread. The timer closes the
 * receive socket on its third tick, which makes the blocked Receive throw and ends the thread.
 * Selecting a row hands it on through Application properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Input;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace FWTool
{
    /// <summary>
    /// UDPSearch.xaml 的互動邏輯
    /// </summary>
    public partial class UDPSearch : Window
    {
        /// <summary>
        /// Both sockets are created anew for each search. The send socket is closed right after the
        /// broadcast, and the receive socket at timeout, on exit or after a failed bind.
        /// </summary>
        private UdpClient udpClientSend;
        private UdpClient udpClientReceive;
        /// <summary>
        /// Overwritten by the receive thread for every datagram long enough to parse.
        /// </summary>
        FWTool.Struct.UDP.PRINTER_INFO_RECEIVE ReceivePrinterInfo = new FWTool.Struct.UDP.PRINTER_INFO_RECEIVE();
        FWTool.Struct.UDP.SEND_CMD SendData = new FWTool.Struct.UDP.SEND_CMD();
        FWTool.Models.Ethernet selectedItem;
        /// <summary>
        /// Static, so all windows share one reference. The receive loop checks its IsAlive and
        /// calls Abort on it.
        /// </summary>
        static public Thread ThreadReceivInfo;
        int INFO;
        System.Timers.Timer timer;
        /// <summary>
        /// timerCount counts ticks up to timeoutSetting, while countTimer counts the shown seconds
        /// down from it.
        /// </summary>
        int timerCount = 0, countTimer = 0;
        /// <summary>
        /// The broadcast goes to this same port number, and replies are read on ReceivePort.
        /// </summary>
        int SendPort = 50001;
        int ReceivePort = 60001;
        /// <summary>
        /// Passed to StructToBytes, where 1 selects marshaling SendData.
        /// </summary>
        int SEND_DATA = 1;
        int timeoutSetting = 3;

        public UDPSearch()
        {
            InitializeComponent();
        }

        private void BtnIsEnabled(Boolean control)
        {
            SearchBtn.IsEnabled = control;
            SelectBtn.IsEnabled = control;
        }

        private void SearchBtn_Click(object sender, RoutedEventArgs e)
        {
            // Sockets are bound first, and the receive thread is running before the broadcast goes
            // out. The buttons stay disabled until the timer's stop step re-enables them.
            if (initialUDPClient())
            {
                TCPIPList.Items.Clear();
                SendData = new Struct.UDP.SEND_CMD();
                // A zero-filled 255-byte payload, which getSendingDataToStruct stores as usBuf.
                byte[] dataTosend = new byte[255];                
                SendData = getSendingDataToStruct(SendData, dataTosend, "R");
                byte[] sendBytes = StructToBytes(SEND_DATA);
                ThreadReceivInfo = new Thread(receiveINFOData);
                ThreadReceivInfo.IsBackground = true;
                ThreadReceivInfo.Start();
                BtnIsEnabled(false);
                startTimer();
                sendCmd(sendBytes);
            }
            else
            {
                // A failed bind, for example when a port is already in use, closes both sockets
                // and leaves the buttons usable.
                MessageBox.Show(this.FindResource("FailToConnectUDP") as String);
                closeSend();
                closeReceive();
                BtnIsEnabled(true);
            }
        }

        private void SelectBtn_Click(object sender, RoutedEventArgs e)
        {
            if (selectedItem != null)
            {
                // The device is stored under "ethDevice" before ethernet_page.getEthernetInfo is
                // called, so the value is present when that call runs.
                Application.Current.Properties["ethDevice"] = selectedItem;
                ethernet_page.getEthernetInfo();
                this.Close();
            }
            else
            {
                MessageBox.Show(this.FindResource("NotSelectDevice") as String);
            }
        }

        private void TCPIPList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var item = (sender as ListView).SelectedItem;

            if (item != null)
            {
                // The list holds only Ethernet rows added by the receive thread, so the cast
                // matches. A click on empty space keeps the earlier selection.
                selectedItem = (FWTool.Models.Ethernet)item;
            }
        }

        private void ExitBtn_Click(object sender, RoutedEventArgs e)
        {
            // Closing the receive socket makes a running receive loop leave through its catch.
            closeReceive();
            this.Close();
        }

        private bool initialUDPClient()
        {
            Boolean initial = false;
            udpClientSend = new UdpClient();
            udpClientReceive = new UdpClient();
            try
            {
                udpClientSend.Client.Bind(new IPEndPoint(IPAddress.Any, SendPort));
                udpClientReceive.Client.Bind(new IPEndPoint(IPAddress.Any, ReceivePort));
                initial = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                initial = false;
            }
            return initial;
        }

        private void sendCmd(Byte[] data)
        {
            // Sent to the limited broadcast address, so every host on the local segment gets one
            // datagram. The socket is not needed afterward and is closed.
            udpClientSend.Send(data, data.Length, "255.255.255.255", SendPort);
            closeSend();
        }

        private void receiveINFOData()
        {            
            IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
            // IsAlive stays true while this loop runs, so the loop ends only through the catch,
            // reached when Receive fails after the socket closes.
            while (ThreadReceivInfo.IsAlive)
            {
                try
                {
                    Byte[] dataReceive = udpClientReceive.Receive(ref remoteEP);
                    Console.WriteLine("receiveinfo:" + Encoding.ASCII.GetString(dataReceive));
                    // Datagrams shorter than the reply structure are skipped, which also keeps
                    // BytesToStruct from throwing.
                    if (dataReceive == null || dataReceive.Length < Marshal.SizeOf(typeof(FWTool.Struct.UDP.PRINTER_INFO_RECEIVE)))
                    {
                        continue;
                    }
                    ReceivePrinterInfo = (FWTool.Struct.UDP.PRINTER_INFO_RECEIVE)BytesToStruct(dataReceive, typeof(FWTool.Struct.UDP.PRINTER_INFO_RECEIVE));
                    // The signature number is formatted as hex, most significant byte first. Each
                    // two hex digits then become one character before the comparison.
                    string signature = ReceivePrinterInfo.ulSignature.ToString("X");
                    if (HexStringToString(signature) == "GSEP")
                    { 
                        // getCombineValue renders the address arrays: colon-separated hex for MAC,
                        // dotted decimal for the others.
                        FWTool.Models.Ethernet ethernetData = new FWTool.Models.Ethernet
                        {
                            PrinterName = ReceivePrinterInfo.assNetName,
                            HW_Ver = ReceivePrinterInfo.assVersion,
                            IP = getCombineValue(ReceivePrinterInfo.ausAddr_IP,"IP"),
                            Port = ReceivePrinterInfo.umPortNum,
                            DHCP = ReceivePrinterInfo.umDHCP,
                            MAC = getCombineValue(ReceivePrinterInfo.ausAddr_MAC,"MAC"),
                            GATEWAY = getCombineValue(ReceivePrinterInfo.ausAddr_Gateway,"GATEWAY"),
                            MASK = getCombineValue(ReceivePrinterInfo.ausAddr_NetMask,"MASK")
                        };                            
                        // ListView items belong to the UI thread, so the row is queued through the
                        // Dispatcher rather than added here.
                        this.Dispatcher.BeginInvoke(new Action(() => TCPIPList.Items.Add(ethernetData)), null);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                    ThreadReceivInfo.Abort();
                    if (timer != null)
                    {
                        timer.Stop();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Waits on a task for a single datagram and shows the completion message if its ASCII text
        /// contains "OK". It closes the receive socket once a datagram has arrived, whatever its
        /// content.
        /// </summary>
        private void receiveResultData()
        {
            IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
            Task.Factory.StartNew(() =>
            {
                Byte[] receiveResult = udpClientReceive.Receive(ref remoteEP);
                if (Encoding.ASCII.GetString(receiveResult).Contains("OK"))
                {
                    Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(this.FindResource("GNSettingComplete") as String)), null);
                }
                closeReceive();
            });
        }

        private void closeReceive()
        {
            if (udpClientReceive != null)
            {
                udpClientReceive.Close();
            }
        }

        private void closeSend()
        {
            if (udpClientSend != null)
            {
                udpClientSend.Close();
            }
        }

        /// <summary>
        /// Called from the timer thread, so both UI changes are queued through the Dispatcher.
        /// Closing the socket also ends the receive loop.
        /// </summary>
        private void stopReceiveInfoAndTimer()
        {
            closeReceive();
            if (timer != null)
            {
                timer.Stop();
            }
            this.Dispatcher.BeginInvoke(new Action(() => SearchBtn.Content = this.FindResource("SearchTcp") as String), null);
            this.Dispatcher.BeginInvoke(new Action(() => BtnIsEnabled(true)), null);
        }

        public void startTimer()
        {
            // A new timer is made for each search, and its Elapsed handler runs on a thread-pool
            // thread, not the UI thread.
            timer = new System.Timers.Timer();
            timerCount = 0;
            timer.Interval = 1000;
            timer.Elapsed += new ElapsedEventHandler(timerTick);
            timer.Start();
            // The countdown starts at timeoutSetting (3). With a 1000 ms interval the label shows
            // (3), then (2), (1), (0), and the search stops on the third tick.
            countTimer = timeoutSetting;
            this.Dispatcher.BeginInvoke(new Action(() => SearchBtn.Content = this.FindResource("SearchTcp") as String + "(" + countTimer.ToString() + ")"), null);
        }

        private void timerTick(object sender, EventArgs e)
        {
            timerCount++;
            countTimer = countTimer - 1;
            // The lambda reads countTimer when the Dispatcher runs it, not when it is queued.
            this.Dispatcher.BeginInvoke(new Action(() => SearchBtn.Content = this.FindResource("SearchTcp") as String + "(" + countTimer.ToString() + ")"), null);
            // With timeoutSetting 3, the third tick makes timerCount 3 and stops the search about
            // three seconds after it started.
            if (timerCount >= timeoutSetting)
            {
                stopReceiveInfoAndTimer();
                this.Dispatcher.BeginInvoke(new Action(() => SearchBtn.Content = this.FindResource("SearchTcp") as String), null);
            }
        }

        private FWTool.Struct.UDP.SEND_CMD getSendingDataToStruct(FWTool.Struct.UDP.SEND_CMD SendData, byte[] data, string CmdType)
        {
            // Fixed ASCII fields. CmdType must be exactly one character, because Convert.ToChar on
            // a string of any other length throws FormatException.
            SendData.usFlag = Encoding.ASCII.GetBytes("FLAGCALNETIA0000");
            SendData.usMAC_Printer = Encoding.ASCII.GetBytes("000000");
            SendData.usMAC_PC = Encoding.ASCII.GetBytes("000000");
            SendData.usCmd = Convert.ToChar(CmdType);
            SendData.usCmd1 = Convert.ToChar("0");
            SendData.usCmd2 = Convert.ToChar("0");
            SendData.usCmd3 = Convert.ToChar("0");
            // Array.Resize pads a shorter array with zeros and truncates a longer one, so ulBufLen
            // is always 255 whatever length the caller passed.
            Array.Resize<Byte>(ref data, 255); ///將data調整為255長度 資料結構內的長度參數預留255長度 
            SendData.ulBufLen = Convert.ToUInt32(data.Length);///此處的長度 是指Buf[255]內的Data長度 即 傳內容的長度       
            SendData.usBuf = data; ///data最後為255長度 然後把data的內容依序放到usBuf內
            return SendData;
        }

        //Convert struct to Byte[]
        private Byte[] StructToBytes(int sendType)
        {
            // Type 0 yields an empty array, and type 1 sizes the buffer to the marshaled SendData.
            int st = 0;
            switch (sendType)
            {
                case 0:
                    break;
                case 1:                   
                    st = Marshal.SizeOf(SendData);
                    break;
            }
            byte[] bytes = new byte[st];
            IntPtr BufferPtr = Marshal.AllocHGlobal(st);
            try
            {
                if (!(sendType == 0))
                {
                    Marshal.StructureToPtr(SendData, BufferPtr, true);/// Stru作為表頭封包傳送
                }
                Marshal.Copy(BufferPtr, bytes, 0, st);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(BufferPtr);
            }
        }

        //Convert Byte[] to struct
        private object BytesToStruct(Byte[] bytes, Type type)
        {
            // The receive loop already filters short datagrams. For any other caller, this check
            // throws ArgumentException on a null or short buffer before unmanaged memory is
            // touched.
            int size = Marshal.SizeOf(type);
            if (bytes == null || bytes.Length < size)
            {
                throw new ArgumentException("Buffer is shorter than the structure size.", "bytes");
            }
            IntPtr BufferPtr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, BufferPtr, size);
                for (int i = 0; i < size; i++)
                {
                    Marshal.WriteByte(BufferPtr, i, bytes[i]);
                }
                // PtrToStructure builds a managed copy, so freeing the block in finally leaves the
                // result valid.
                return Marshal.PtrToStructure(BufferPtr, type);
            }
            finally
            {
                Marshal.FreeHGlobal(BufferPtr);
            }
        }
        /// Hex to String
        private string HexStringToString(string hexString)
        {
            // The regex splits after every two characters except at the end, so "4142" becomes
            // "41" and "42" and then "AB". An odd-length input ends in a one-digit piece.
            return string.Join("", System.Text.RegularExpressions.Regex.Split(hexString, @"(?<=\G..)(?!$)").Select(x => (char)Convert.ToByte(x, 16)));
        }

        /// <summary>
        /// Reads the ASCII codes of input as one hex number: "AB" gives "4142", which is 16706.
        /// More than four characters give more than eight hex digits, and Convert.ToUInt32 throws
        /// OverflowException.
        /// </summary>
        public uint ConvertStringToInt(string input)
        {
            byte[] encbuff = System.Text.Encoding.ASCII.GetBytes(input);
            StringBuilder sb = new StringBuilder(encbuff.Length * 2);        
            foreach (byte b in encbuff)
            {
                sb.AppendFormat("{0:X2}", b);
            }          
            return Convert.ToUInt32(sb.ToString(), 16);
        }

        /// Convert String of IP and MAC to Byte[]
        public byte[] StringToHexToByteArray(string datastring, string type)
        {
            string afterConvert=null;
            if (type == "mac")
            {
                afterConvert = datastring.Replace(":",""); 
            }
            else
            {                                
              afterConvert = string.Concat(datastring.Split('.').Select(x => int.Parse(x).ToString("X2")));               
            }
            string afterRemoveStr = afterConvert.Replace(" ", "");//replace space
            byte[] ret = null;
            try
            {
                ret = Enumerable.Range(0, afterRemoveStr.Length).Where(x => 0 == x % 2).Select(x => Convert.ToByte(afterRemoveStr.Substring(x, 2), 16)).ToArray();
            }
            catch (Exception e)
            {
                MessageBox.Show(this.FindResource("HexStringError") as String);
            }
            return ret;
        }

        /// Convert Value of MAC and IP address to one string
        private string getCombineValue(byte[] data, string dataType)
        {
            string datavalue = null;
            for (int i = 0; i < data.Length; i++)
            {              
                if (dataType == "MAC")
                {
                    if (i == data.Length - 1)
                    {
                        datavalue = datavalue + data[i].ToString("X2");
                    }
                    else
                    {
                        datavalue = datavalue + data[i].ToString("X2") + ":";
                    }
                }
                else
                {
                    if (i == data.Length - 1)
                    {
                        datavalue = datavalue + data[i];
                    }
                    else
                    {
                        datavalue = datavalue + data[i] + ".";
                    };
                };
            }
            return datavalue;
        }
    }  
}
