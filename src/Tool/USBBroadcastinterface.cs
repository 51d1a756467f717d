/*
 * Field order mirrors a Windows device-interface broadcast header for marshalling.
 */
using System;
using System.Runtime.InteropServices;

namespace FWTool.Tool
{
    public struct USBBroadcastinterface
    {
        internal int Size;
        internal int DeviceType;
        internal int Reserved;
        internal Guid ClassGuid;
        /// <summary>
        /// Holds only the name's first 16-bit character.
        /// </summary>
        internal short Name;
    }
}
