/*
 * Exposes static wrappers that pass a raw byte buffer to functions in the native HIDUsb.dll and
 * return what they return, using P/Invoke with the cdecl calling convention. The class also holds
 * limits used elsewhere, such as the 30-byte macro name cap that KeyMacro.ToBuffer applies.
 */
using System.Runtime.InteropServices;
namespace CSHIDUsb
{
    /// <summary>
    /// 该类主要负责解析sdk返回的数据。目前分两大类：HIDUsb.dll接口函数返回值解析、协议数据包解析。
    /// </summary>
    public class ProtocolDataParser
    {
        [DllImport("HIDUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern DeviceCidMid CS_GetCidMid(byte[] data);
        /// <summary>
        /// I1 marshals the native return as a one-byte bool; without it, .NET would read a 4-byte
        /// Win32 BOOL.
        /// </summary>
        [DllImport("HIDUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool CS_isDeviceOnLine(byte[] data);
        [DllImport("HIDUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern BatteryStatus CS_GetDeviceBatteryStatus(byte[] data);
        /// <summary>
        /// The struct is passed by reference so the native call can fill in the caller's copy.
        /// </summary>
        [DllImport("HIDUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void CS_GetDeviceStatusChanged(byte[] data,ref DeviceStatusChanged deviceStatusChanged);
        [DllImport("HIDUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int CS_GetDeviceVersion(byte[] data);
        public const int  MAX_DPI_CONFIG = 8;
        public const int MAX_KEY_COUNT= 16;
        public const int MAX_KEY_MACRO_COUNT = 70;
        public const int MAX_MACRO_NAME_LENGTH = 30;
        /// <summary>
        /// DeviceFlashMap sizes its images with its own MAX_FLASH_SIZE of 6912, not with this
        /// constant.
        /// </summary>
        public const int MAX_FLASH_SIZE = 8192;

        public static DeviceCidMid GetCidMid(byte[] buffer)
        {
            return CS_GetCidMid(buffer);
        }
        public static bool isDeviceOnLine(byte[] buffer)
        {
            return CS_isDeviceOnLine(buffer);
        }
        public static BatteryStatus GetDeviceBatteryStatus(byte[] buffer)
        {
            return CS_GetDeviceBatteryStatus(buffer);
        }
        /// <summary>
        /// 用于侦听plugin、plugout、batteryLevel
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="deviceStatusChanged"></param>
        public static void GetDeviceStatusChanged(byte[] buffer, ref DeviceStatusChanged deviceStatusChanged)
        {
            CS_GetDeviceStatusChanged(buffer, ref deviceStatusChanged);
        }
        public static int GetDeviceVersion(byte[] buffer)
        {
            return CS_GetDeviceVersion(buffer);
        }
    }
}
