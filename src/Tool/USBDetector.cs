using System;
using System.Runtime.InteropServices;

namespace FWTool.Tool
{
    /// <summary>
    /// 註冊USB裝置插拔通知，讓視窗收到WM_DEVICECHANGE
    /// </summary>
    public static class USBDetector
    {
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private static readonly Guid GUID_DEVINTERFACE_USB_DEVICE = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);

        public static void RegisterUsbDeviceNotification(IntPtr windowHandle)
        {
            USBBroadcastinterface dbi = new USBBroadcastinterface
            {
                DeviceType = DBT_DEVTYP_DEVICEINTERFACE,
                Reserved = 0,
                ClassGuid = GUID_DEVINTERFACE_USB_DEVICE,
                Name = 0
            };
            dbi.Size = Marshal.SizeOf(dbi);
            IntPtr buffer = Marshal.AllocHGlobal(dbi.Size);
            try
            {
                // RegisterDeviceNotification copies the filter, so the buffer can be freed after it.
                Marshal.StructureToPtr(dbi, buffer, false);
                RegisterDeviceNotification(windowHandle, buffer, 0);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
