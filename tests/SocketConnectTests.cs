using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using FWTool.Stubs;
using FWTool.Tool;
using Xunit;

namespace FWTool.Tests
{
    // Ethernet jobs, called as MainWindow.SocketConnectAndSendCmd calls them, against the
    // stand-in printer. One class, so the static connection is not shared between tests at once.
    public class SocketConnectTests
    {
        [Fact]
        public void GetPrinterInfo_ReadsVersionsAndModelWhereSetPrinterInfoReadsThem()
        {
            using (StandInPrinter printer = new StandInPrinter("B:1.01", "U:2.02", "K:3.03,", "LP-3000"))
            {
                Assert.Equal(1, SocketConnect.SocketConnectStatus("127.0.0.1", printer.Port));
                new SocketConnect().SocketSendCmd("Size", Encoding.Default.GetBytes("&GET,PI,E,s\r\n"), "&GET,PI,E,d\r\n", null, null);
                SocketConnect.disconnect();

                // SetPrinterInfo(mRecevieData, 3): 16-byte fields after the 3-byte tag, the model at 76.
                byte[] data = SocketConnect.mRecevieData;
                Assert.False(SocketConnect.isReceiveData);
                Assert.Equal("B:1.01", Encoding.ASCII.GetString(data, 3, 16).TrimEnd('\0'));
                Assert.Equal("U:2.02", Encoding.ASCII.GetString(data, 3 + 16, 16).TrimEnd('\0'));
                Assert.Equal("K:3.03,", Encoding.ASCII.GetString(data, 3 + 32, 16).TrimEnd('\0'));
                Assert.Equal("LP-3000", Encoding.ASCII.GetString(data, 3 + 76, 32).Replace("\0", ""));
            }
        }

        [Fact]
        public void Update_SendsTheWholeFile()
        {
            byte[] file = new byte[300000];
            new Random(1).NextBytes(file);
            using (StandInPrinter printer = new StandInPrinter("B:1.01", "U:2.02", "K:3.03", "LP-3000"))
            {
                Assert.Equal(1, SocketConnect.SocketConnectStatus("127.0.0.1", printer.Port));
                new SocketConnect().SocketSendCmd("ReceiveString", file, null, null, null);
                SocketConnect.disconnect();

                Assert.Equal(1, SocketConnect.connectStatus);
                Assert.Contains("FB:OK", Encoding.ASCII.GetString(SocketConnect.mRecevieData));
                Assert.Equal(file, printer.Firmware.ToArray());
            }
        }

        [Fact]
        public void GetPrinterInfo_StopsTheWaitWhenThePrinterHangsUp()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Assert.Equal(1, SocketConnect.SocketConnectStatus("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
            listener.AcceptSocket().Close();

            new SocketConnect().SocketSendCmd("Size", Encoding.Default.GetBytes("&GET,PI,E,s\r\n"), "&GET,PI,E,d\r\n", null, null);
            SocketConnect.disconnect();
            listener.Stop();

            // MainWindow spins while isReceiveData is false and mRecevieData is null.
            Assert.True(SocketConnect.isReceiveData);
            Assert.Null(SocketConnect.mRecevieData);
            Assert.Equal(0, SocketConnect.connectStatus);
        }

        [Fact]
        public void SocketConnectStatus_FailsWhereNothingListens()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Assert.Equal(0, SocketConnect.SocketConnectStatus("127.0.0.1", port));
        }
    }
}
