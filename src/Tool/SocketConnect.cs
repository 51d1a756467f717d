using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace FWTool.Tool
{
    /// <summary>
    /// Ethernet連線及命令、檔案傳輸
    /// </summary>
    public class SocketConnect
    {
        public static bool isReceiveData;
        public static byte[] mRecevieData;
        /// <summary>
        /// 0 failed, 1 done, 2 time limit passed
        /// </summary>
        public static int connectStatus;
        private static Socket socket;
        private static int connectTimeout = 3000;
        private static int transferTimeout = 10000;

        /// <summary>
        /// 連線印表機，連線保留給之後的SocketSendCmd
        /// </summary>
        /// <returns>1 connected, 2 time limit passed, 0 failed</returns>
        public static int SocketConnectStatus(string ip, int port)
        {
            disconnect();
            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.SendTimeout = transferTimeout;
                socket.ReceiveTimeout = transferTimeout;
                IAsyncResult result = socket.BeginConnect(IPAddress.Parse(ip), port, null, null);
                if (!result.AsyncWaitHandle.WaitOne(connectTimeout))
                {
                    disconnect();
                    return 2;
                }
                socket.EndConnect(result);
                return 1;
            }
            catch (Exception)
            {
                disconnect();
                return 0;
            }
        }

        /// <summary>
        /// 傳送命令或檔案並接收回覆
        /// "Size": the printer answers the byte count of its info reply in ASCII digits; dataCmd
        /// then asks for that many bytes, kept in mRecevieData.
        /// "ReceiveString": data is the whole file; the printer's answer is kept in mRecevieData.
        /// When a send or receive fails, isReceiveData is set with connectStatus 0, or 2 when the
        /// time limit passed, so the waiting caller stops.
        /// </summary>
        public void SocketSendCmd(string type, byte[] data, string dataCmd, byte[] fileData, string fileName)
        {
            mRecevieData = null;
            connectStatus = 0;
            try
            {
                socket.Send(data);
                byte[] answer = new byte[1024];
                int length = socket.Receive(answer);
                if (type == "Size")
                {
                    int size = int.Parse(new string(Encoding.ASCII.GetString(answer, 0, length).Where(char.IsDigit).ToArray()));
                    socket.Send(Encoding.Default.GetBytes(dataCmd));
                    byte[] info = new byte[size];
                    int count = 0;
                    int readByte = 1;
                    while (count < size && readByte > 0)
                    {
                        readByte = socket.Receive(info, count, size - count, SocketFlags.None);
                        count += readByte;
                    }
                    // A connection closed before the whole reply leaves mRecevieData null.
                    if (count == size)
                    {
                        mRecevieData = info;
                    }
                }
                else
                {
                    mRecevieData = answer.Take(length).ToArray();
                }
            }
            catch (Exception ex)
            {
                if ((ex as SocketException)?.SocketErrorCode == SocketError.TimedOut)
                {
                    connectStatus = 2;
                }
            }
            if (mRecevieData != null)
            {
                connectStatus = 1;
            }
            isReceiveData = mRecevieData == null;
        }

        public static void disconnect()
        {
            if (socket != null)
            {
                socket.Close();
                socket = null;
            }
        }
    }
}
