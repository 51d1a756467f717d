// Stand-in printer for the tests: the printer is a device and is not rebuilt. A TCP listener on
// 127.0.0.1 (a free port) that answers what SocketConnect sends it: "&GET,PI,E,s\r\n" with the
// byte count of its info reply, "&GET,PI,E,d\r\n" with that reply (the "FB:" tag, then BOOT,
// UBOOT and KERNEL in 16-byte fields and the model in the 32 bytes from 76, NUL-padded). Any
// other bytes are firmware: it keeps them and, once nothing more comes, answers "FB:OK".
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FWTool.Stubs
{
    public class StandInPrinter : IDisposable
    {
        private TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private byte[] info = new byte[3 + 76 + 32];
        public List<byte> Firmware = new List<byte>();

        public StandInPrinter(string boot, string uboot, string kernel, string model)
        {
            Encoding.ASCII.GetBytes("FB:").CopyTo(info, 0);
            Encoding.ASCII.GetBytes(boot).CopyTo(info, 3);
            Encoding.ASCII.GetBytes(uboot).CopyTo(info, 3 + 16);
            Encoding.ASCII.GetBytes(kernel).CopyTo(info, 3 + 32);
            Encoding.ASCII.GetBytes(model).CopyTo(info, 3 + 76);
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        private void serve()
        {
            try
            {
                while (true)
                {
                    using (Socket client = listener.AcceptSocket())
                    {
                        answer(client);
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void answer(Socket client)
        {
            // 300 ms without data ends a firmware file.
            client.ReceiveTimeout = 300;
            byte[] buffer = new byte[65536];
            bool isFirmware = false;
            while (true)
            {
                int length;
                try
                {
                    length = client.Receive(buffer);
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                {
                    if (isFirmware)
                    {
                        client.Send(Encoding.ASCII.GetBytes("FB:OK\r\n"));
                        isFirmware = false;
                    }
                    continue;
                }
                if (length == 0)
                {
                    return;
                }
                string command = Encoding.ASCII.GetString(buffer, 0, length);
                if (command == "&GET,PI,E,s\r\n")
                {
                    client.Send(Encoding.ASCII.GetBytes(info.Length + "\r\n"));
                }
                else if (command == "&GET,PI,E,d\r\n")
                {
                    client.Send(info);
                }
                else
                {
                    isFirmware = true;
                    for (int i = 0; i < length; i++)
                    {
                        Firmware.Add(buffer[i]);
                    }
                }
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
