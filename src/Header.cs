/*
 * Defines a byte-packed header layout and a helper that turns raw bytes into such a structure
 * through unmanaged memory. With typeof(HEADER_INFO), the fields are filled in order: 4 signature
 * bytes, then fixed strings of 4, 8, 24 and 24 characters.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace FWTool
{
	internal class Header
	{
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct HEADER_INFO													//纯管理数据结构
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public byte[] header_signed;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
			public string file_ext;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
			public string keyword;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
            public string module_name;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
            public string version_code;
        }

		/// <summary>
		/// Short input is padded with zeros up to the struct size. For example, 10 bytes into a
		/// 64-byte struct leave bytes 10 to 63 as zero. Longer input is cut to the first size
		/// bytes. In both branches the WriteByte loop rewrites what Marshal.Copy has already
		/// placed.
		/// </summary>
		public static Object BytesToStruct(byte[] bytes, Type type)						//byte数组转结构体
		{
			int size = Marshal.SizeOf(type);
			IntPtr structPtr = IntPtr.Zero;
			try
			{
				if (bytes.Length < size)
				{
					structPtr = Marshal.AllocHGlobal(size);
					Marshal.Copy(bytes, 0, structPtr, bytes.Length);
					for (int i = 0; i < size; i++)
						Marshal.WriteByte(structPtr, i, i < bytes.Length ? bytes[i] : (byte)0);

					return Marshal.PtrToStructure(structPtr, type);
				}
				else
				{
					structPtr = Marshal.AllocHGlobal(size);
					Marshal.Copy(bytes, 0, structPtr, size);
					for (int i = 0; i < size; i++)
						Marshal.WriteByte(structPtr, i, bytes[i]);

					return Marshal.PtrToStructure(structPtr, type);
				}

			}
			finally
			{
				// Runs even if PtrToStructure throws. PtrToStructure has already built a managed
				// object, so the buffer is not needed once the method returns.
				Marshal.FreeHGlobal(structPtr);
			}
		}
	}
}
