/*
 * A window that builds a MAC address and writes it to a device over USB. On construction,
 * collectMacAddress takes four bytes from the current Unix time in hex and the last two bytes of
 * this PC's adapter address. It shows the six pairs in text boxes and keeps them as bytes. Burn
 * wraps those bytes in a text command ending in CRLF and sends it through Tool.USBConnect to the
 * device at MainWindow.USBpath. It waits on that class's flags, then closes. The public static
 * isBurnOK decides whether the success or failure message is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace FWTool
{
    /// <summary>
    /// setmac.xaml 的互動邏輯
    /// </summary>
    public partial class SetMac : Window
    {

        private byte[] macArray;
        private string USBpath;
        private bool isUSBFinishReceiveData ;
        public static bool isBurnOK ;
        public SetMac()
        {
            InitializeComponent();
            USBpath = MainWindow.USBpath;
            macArray = collectMacAddress();
        }

        private void Burn_Btn_Click(object sender, RoutedEventArgs e)
        {
            // getCmdArray overwrites macArray with the full command, so macArray holds the
            // command, not the bare address, after this call.
            byte[] cmdArray = getCmdArray();
            USBConnectAndSendCmd("Set", cmdArray, null);
            // The result is true whether or not the send succeeded, just as with Cancel, so it
            // cannot tell the outcomes apart.
            this.DialogResult = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void USBConnectAndSendCmd(string dataType, byte[] sendArray, string dataCmd)
        {
            if (USBpath != null)
            {
                if (Tool.USBConnect.ConnectUSBDevice(USBpath) == 1)
                {
                    Tool.USBConnect.USBSendCMD(dataType, sendArray, dataCmd, null);
                    // The flag is copied once and not updated inside the loop. So the loop ends
                    // only when USBConnect.isSettingOK becomes true. If isReceiveData was already
                    // true, the loop is skipped and no message is shown.
                    isUSBFinishReceiveData = Tool.USBConnect.isReceiveData;
                    while (!isUSBFinishReceiveData)
                    {
                        if (Tool.USBConnect.isSettingOK)
                        {
                            if (isBurnOK)
                            {
                                MessageBox.Show(this.FindResource("MacSetOk") as string);
                            }
                            else
                            {
                                MessageBox.Show(this.FindResource("MacSetFail") as string);
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // Any connection result other than 1 counts as failure.
                    isUSBFinishReceiveData = true;
                    MessageBox.Show(this.FindResource("NotSettingUSBport") as string);
                    Tool.USBConnect.closeHandle();
                }
            }
            else
            {
                MessageBox.Show(this.FindResource("NotSettingUSBport") as string);
                Tool.USBConnect.closeHandle();
            }
        }

        private byte[] getCmdArray()
        {
            // The command is this ASCII prefix, then the six raw MAC bytes (not hex text), then CR
            // LF: 22 + 6 + 2 = 30 bytes.
            string cmd = "&TEST,WRITE,U,ETH_MAC,";
            byte[] readcmd = System.Text.Encoding.Default.GetBytes(cmd);
            byte[] readtags = System.Text.Encoding.Default.GetBytes("\r\n");
           
            List<byte> intoArray = new List<byte> { };
            for (int i = 0; i < readcmd.Length; i++)
            {
                intoArray.Add(readcmd[i]);
            }
            for (int i = 0; i < macArray.Length; i++)
            {
                intoArray.Add(macArray[i]);
            }
            for (int i = 0; i < readtags.Length; i++)
            {
                intoArray.Add(readtags[i]);
            }
            macArray = intoArray.ToArray();
            return macArray;
        }

        /// <summary>
        /// 取得時間秒數轉成MAC Address
        /// 操作原理:Timestamp 是從Jan 1 1970 00:00:00 所經過的秒數
        /// 因此將經過秒數轉成16進制，作為MAC。
        /// </summary>
        /// <returns></returns>
        public byte[] collectMacAddress()
        {
            // The Unix time in seconds as uppercase hex; its four pairs become the first four MAC
            // bytes. For example, 1700000000 seconds is 6553F100, giving 65 53 F1 00. Counts from
            // 0x10000000 upward have exactly eight digits, as the Substring calls need.
            string macs = Convert.ToString((int)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalSeconds), 16).ToUpper();
            string mac1 = macs.Substring(0, 2);
            string mac2 = macs.Substring(2, 2);
            string mac3 = macs.Substring(4, 2);
            string mac4 = macs.Substring(6, 2);

            NetworkInterface[] netWorkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            // Set retrieved ethernet MAC
            string mac = null;
            // The first Ethernet adapter with a 6-byte address is used; with none (Wi-Fi only),
            // the first wireless adapter with one.
            foreach (NetworkInterface netWork in netWorkInterfaces)
            {
                if (netWork.GetPhysicalAddress().GetAddressBytes().Length != 6)
                {
                    continue;
                }
                if (netWork.NetworkInterfaceType.Equals(NetworkInterfaceType.Ethernet))
                {
                    mac = BitConverter.ToString(netWork.GetPhysicalAddress().GetAddressBytes());
                    break;
                }
                if (mac == null && netWork.NetworkInterfaceType.Equals(NetworkInterfaceType.Wireless80211))
                {
                    mac = BitConverter.ToString(netWork.GetPhysicalAddress().GetAddressBytes());
                }
            }
            // BitConverter gives pairs such as 00-1A-2B-3C-4D-5E. Removing the dashes leaves 12
            // hex digits, and digits 8 to 11 are the last two bytes, here 4D and 5E.
            mac = mac.Replace("-", "");

            string mac5 = mac.Substring(8, 2);
            string mac6 = mac.Substring(10, 2);

            // The boxes only display the pairs. The returned bytes come from the same strings and
            // are not read back from the boxes, so edits there do not change what is sent.
            MacAddressText1.Text = mac1;
            MacAddressText2.Text = mac2;
            MacAddressText3.Text = mac3;
            MacAddressText4.Text = mac4;
            MacAddressText5.Text = mac5;
            MacAddressText6.Text = mac6;

            return StringToByteArray(mac1 + mac2 + mac3 + mac4 + mac5 + mac6);
        }

        public byte[] StringToByteArray(string hex)
        {
            // Spaces are removed, then each two-digit pair starting at an even index is parsed as
            // a hex byte. For example, "6553F1004D5E" gives 65 53 F1 00 4D 5E. A non-hex pair, or
            // an odd length that runs past the end, shows the HexStringError message and returns
            // null.
            string afterConvert = hex.Replace(" ", "");
            byte[] sendBytes = null;
            try
            {
                sendBytes = Enumerable.Range(0, afterConvert.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(afterConvert.Substring(x, 2), 16)).ToArray();
            }
            catch (Exception)
            {
                MessageBox.Show((this.FindResource("HexStringError") as string));
            }
            return sendBytes;
        }
    }
}
