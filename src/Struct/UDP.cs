using System.Runtime.InteropServices;

namespace FWTool.Struct
{
    public class UDP
    {
        /// <summary>
        /// 廣播搜尋命令，Pack = 1 讓欄位依序緊接，字元欄位在封包內各佔一個byte
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct SEND_CMD
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] usFlag;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] usMAC_Printer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] usMAC_PC;
            public char usCmd;
            public char usCmd1;
            public char usCmd2;
            public char usCmd3;
            public uint ulBufLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public byte[] usBuf;
        }

        /// <summary>
        /// 印表機回覆的網路資訊
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct PRINTER_INFO_RECEIVE
        {
            public uint ulSignature;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string assNetName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string assVersion;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] ausAddr_IP;
            public ushort umPortNum;
            public byte umDHCP;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] ausAddr_MAC;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] ausAddr_Gateway;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] ausAddr_NetMask;
        }
    }
}
