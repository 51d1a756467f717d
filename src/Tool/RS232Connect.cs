using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows;

namespace FWTool.Tool
{
    /// <summary>
    /// RS232連線及命令傳輸，MainWindow更新檔案時也使用同一個mSerialPort
    /// </summary>
    public static class RS232Connect
    {
        public static SerialPort mSerialPort = new SerialPort();
        public static byte[] mRecevieData;

        public static void CloseSerialPort()
        {
            if (mSerialPort.IsOpen)
            {
                mSerialPort.Close();
            }
        }

        /// <summary>
        /// 開啟串口，設定與更新檔案時相同(115200, 8, None, One)
        /// </summary>
        /// <param name="portName">串口名稱</param>
        /// <param name="message">無法開啟時顯示的訊息</param>
        /// <returns>開啟成功回傳false，無法開啟回傳true</returns>
        public static bool OpenSerialPort(string portName, string message)
        {
            try
            {
                mSerialPort.PortName = portName;
                mSerialPort.BaudRate = 115200;
                mSerialPort.Parity = Parity.None;
                mSerialPort.DataBits = 8;
                mSerialPort.StopBits = StopBits.One;
                mSerialPort.ReadTimeout = 1000;
                mSerialPort.WriteTimeout = 1000;
                mSerialPort.DtrEnable = true;
                mSerialPort.RtsEnable = true;
                mSerialPort.Open();
                return false;
            }
            catch (Exception)
            {
                MessageBox.Show(message);
                return true;
            }
        }

        /// <summary>
        /// 傳送命令並接收回覆
        /// "Size": the printer answers the byte count of its info reply in ASCII digits on one
        /// line; the same command ending in ",d\r\n" asks for that many bytes, kept in mRecevieData.
        /// </summary>
        /// <returns>mRecevieData有資料時回傳false，寫入或讀取失敗、逾時回傳true</returns>
        public static bool SerialPortSendCMD(string type, byte[] command)
        {
            mRecevieData = null;
            try
            {
                if (type == "Size")
                {
                    mSerialPort.Write(command, 0, command.Length);
                    int size = int.Parse(new string(mSerialPort.ReadLine().Where(char.IsDigit).ToArray()));
                    string dataCmd = Encoding.Default.GetString(command).Replace(",s\r\n", ",d\r\n");
                    mSerialPort.Write(dataCmd);
                    byte[] data = new byte[size];
                    int count = 0;
                    while (count < size)
                    {
                        count += mSerialPort.Read(data, count, size - count);
                    }
                    mRecevieData = data;
                }
            }
            catch (Exception)
            {
            }
            return mRecevieData == null;
        }
    }
}
