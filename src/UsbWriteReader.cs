/*
 * Wraps the native HIDUsb.dll for a HID USB device. Each public static method forwards to one
 * P/Invoke export, copying strings into a StringBuilder and passing byte arrays as raw pointers.
 * GetDeviceAttributes returns a bool and fills the HIDP_CAPS and HIDD_ATTRIBUTES structs declared
 * here. Every other call returns void, so the only inbound data path this class exposes is the
 * OnDataReceived callback handed to StartUsbServer. The structs are laid out sequentially, so
 * their field order and widths are their marshaled memory layout.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace CSHIDUsb
{    
    
    
    /// <summary>
    /// Mirrors the Windows HID capabilities structure, so field order and sizes must match the
    /// native layout exactly.
    /// </summary>
    public struct HIDP_CAPS
    {
      public ushort Usage;
      public ushort UsagePage;
      public ushort InputReportByteLength;
      public ushort OutputReportByteLength;
      internal short FeatureReportByteLength;
      /// <summary>
      /// Marshaled inline as 17 ushorts (34 bytes) rather than as a pointer, which keeps the
      /// following fields at their native offsets.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
      public ushort[] Reserved;
      public ushort NumberLinkCollectionNodes;
      public ushort NumberInputButtonCaps;
      public ushort NumberInputValueCaps;
      public ushort NumberInputDataIndices;
      public ushort NumberOutputButtonCaps;
      public ushort NumberOutputValueCaps;
      public ushort NumberOutputDataIndices;
      public ushort NumberFeatureButtonCaps;
      public ushort NumberFeatureValueCaps;
      public ushort NumberFeatureDataIndices;
    }

    /// <summary>
    /// Size comes first, as in the Windows HIDD_ATTRIBUTES layout, followed by the vendor, product
    /// and version numbers.
    /// </summary>
    public struct HIDD_ATTRIBUTES
    {
      public int Size;
      public ushort VendorID;
      public ushort ProductID;
      public ushort VersionNumber;
    }

    public struct DeviceCidMid
    {
      public byte CID;
      public byte MID;
    }
  
    /// <summary>
    /// Under default marshaling each bool field in a struct becomes a 4-byte Win32 BOOL.
    /// </summary>
    public struct DeviceStatusChanged
    {
        public bool isDPIChanged;
        public bool isReportRateChanged;
        public bool isConfigChanged;
        public bool isDPILedChanged;
        public bool isLogoLedChanged;
        public bool isLedBarChanged;
        public bool isBatteryLevelChanged;
    }
    /// <summary>
    /// isCharging is a byte, not a bool, so it stays one byte wide.
    /// </summary>
    public struct BatteryStatus
    {
      public byte level;
      public byte isCharging;
    }

    /// <summary>
    /// Values are 0 through 4 in declaration order, so reordering members changes their numbers.
    /// </summary>
    public enum KEY_TYPE
    {
      Modify_Key,
      Normal_Key,
      Media_Key,
      Power_Key,
      Mouse_Key,
    }

    /// <summary>
    /// KeyDown is 0 and KeyUp is 1.
    /// </summary>
    public enum KEY_STATE
    {
        KeyDown,
        KeyUp
    }



    public class UsbWriteReader
    {
        /// <summary>
        /// No CallingConvention is given, so this import uses the platform default (StdCall on
        /// Windows), unlike the Cdecl imports below. The StringBuilder is marshaled as a character
        /// buffer, ANSI by default.
        /// </summary>
        [DllImport("HIDUsb.dll", EntryPoint = "UsbReader_GetDeviceAttributes")]
        private static extern bool UsbReader_GetDeviceAttributes(
            StringBuilder deviceName, 
            out HIDP_CAPS hidpCaps, 
            out HIDD_ATTRIBUTES attributes);

        /// <summary>
        /// The managed delegate is marshaled to a native function pointer, and the endpoint text
        /// reaches the native side through the StringBuilder.
        /// </summary>
        [DllImport("HIDUsb.dll", EntryPoint = "CS_StartUsbServer",
        CallingConvention = CallingConvention.Cdecl)]
        private static extern void CS_StartUsbServer(StringBuilder endpoint,
                                                      OnDataReceived onDataReceived);
        //读取加密数据
        [DllImport("HIDUsb.dll", EntryPoint = "CS_UsbWriteReader_GetDeviceEncryption",
        CallingConvention = CallingConvention.Cdecl)]
        private static extern void CS_UsbWriteReader_GetDeviceEncryption();

        [DllImport("HIDUsb.dll", EntryPoint = "CS_UsbWriteReader_SetPCDriverStatus",
        CallingConvention = CallingConvention.Cdecl)]
        private static extern void CS_UsbWriteReader_SetPCDriverStatus(bool isActived);

        //读取设备在线
        [DllImport("HIDUsb.dll", EntryPoint = "CS_UsbWriteReader_GetDeviceOnLine",
        CallingConvention = CallingConvention.Cdecl)]
        private static extern void CS_UsbWriteReader_GetDeviceOnLine();

        [DllImport("HIDUsb.dll", EntryPoint = "CS_UsbWriteReader_GetDeviceBatteryLevel",
        CallingConvention = CallingConvention.Cdecl)]
        private static extern void CS_UsbWriteReader_GetDeviceBatteryLevel();

        [DllImport("HIDUsb.dll", EntryPoint = "CS_UsbWriteReader_SetClearSetting",
        CallingConvention = CallingConvention.Cdecl)]
        private static extern void CS_UsbWriteReader_SetClearSetting();

        //读取设备软件版本号
        [DllImport("HIDUsb.dll", EntryPoint = "CS_UsbWriteReader_GetDeviceVersion",
        CallingConvention = CallingConvention.Cdecl)]
        private static extern void CS_UsbWriteReader_GetDeviceVersion();
  
        [DllImport("HIDUsb.dll", EntryPoint = "CS_UsbWriteReader_ReadFalshData",
        CallingConvention = CallingConvention.Cdecl)]
        private static extern void CS_UsbWriteReader_ReadFalshData(int startAddress, int length);

        /// <summary>
        /// The array is passed as a pointer to its first element with no length of its own, so
        /// length must not exceed data.Length.
        /// </summary>
        [DllImport("HIDUsb.dll", EntryPoint = "CS_UsbWriteReader_WriteFalshData",
        CallingConvention = CallingConvention.Cdecl)]
        private static extern void CS_UsbWriteReader_WriteFalshData(
                                    [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] data,
                                      int startAddress,
                                      int length);

        /// <summary>
        /// Both arrays are passed as bare pointers that share one length, so each must hold at
        /// least length bytes.
        /// </summary>
        [DllImport("HIDUsb.dll", EntryPoint = "CS_UsbWriteReader_WriteDiffenceFalshData",
        CallingConvention = CallingConvention.Cdecl)]
        private static extern void CS_UsbWriteReader_WriteDiffenceFalshData(
                                    [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] newData,
                                    [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] lastData,
                                    int length);

        [DllImport("HIDUsb.dll", EntryPoint = "CS_UsbWriteReader_ReadAllFlashData",
        CallingConvention = CallingConvention.Cdecl)]
        private static extern void CS_UsbWriteReader_ReadAllFlashData();
        

        /// <summary>
        /// Gets two native buffers as pointers plus byte counts. To use them, copy them out, for
        /// example with Marshal.Copy into a byte[cmdLength] and a byte[dataLength].
        /// </summary>
        public delegate void OnDataReceived(System.IntPtr pcmd,
                                            int cmdLength,
                                            System.IntPtr pdata,
                                            int dataLength);

        /// <summary>
        /// The name is wrapped in a StringBuilder because the import takes one. The bool result and
        /// both out structs come straight from the native call.
        /// </summary>
        public static bool GetDeviceAttributes(string deviceName, out HIDP_CAPS hidpCaps, out HIDD_ATTRIBUTES attributes)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(deviceName);
            return UsbReader_GetDeviceAttributes(stringBuilder, out hidpCaps, out attributes);
        }


        /// <summary>
        /// Only triggers the native request; nothing is returned to the caller here.
        /// </summary>
        public static void ReadDeviceEncryptedData()
        {
            UsbWriteReader.CS_UsbWriteReader_GetDeviceEncryption();
        }

        public static void SetPCDriverStatus(bool isActived)
        {
            UsbWriteReader.CS_UsbWriteReader_SetPCDriverStatus(isActived);
        }

        public static void GetDeviceOnLine()
        {
            UsbWriteReader.CS_UsbWriteReader_GetDeviceOnLine();
        }

        public static void GetDeviceBatteryLevel()
        {
            UsbWriteReader.CS_UsbWriteReader_GetDeviceBatteryLevel();
        }

        public static void SetClearSetting()
        {
            UsbWriteReader.CS_UsbWriteReader_SetClearSetting();
        }

        public static void GetDeviceVersion()
        {
            UsbWriteReader.CS_UsbWriteReader_GetDeviceVersion();
        }

        /// <summary>
        /// The address and length are forwarded unchanged, with no range check on this side.
        /// </summary>
        public static void ReadFalshData(int address, int length)
        {
            UsbWriteReader.CS_UsbWriteReader_ReadFalshData(address, length);
        }

        /// <summary>
        /// The same length rule as the import applies: data must hold at least length bytes.
        /// </summary>
        public static void WriteFalshData(byte[] data, int address, int length)
        {
            UsbWriteReader.CS_UsbWriteReader_WriteFalshData(data, address, length);
        }

        /// <summary>
        /// Keep a reference to onDataReceived alive for as long as native code may call it. Only
        /// managed references keep the delegate from being garbage-collected.
        /// </summary>
        public static void StartUsbServer(string endpoint, UsbWriteReader.OnDataReceived onDataReceived)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(endpoint);
            UsbWriteReader.CS_StartUsbServer(stringBuilder, onDataReceived);
        }

        /// <summary>
        /// newData and lastData must each hold at least length bytes, because only one length is
        /// passed for both.
        /// </summary>
        public static void WriteDiffenceFalshData(byte[] newData, byte[] lastData, int length)
        {
            UsbWriteReader.CS_UsbWriteReader_WriteDiffenceFalshData(newData, lastData, length);
        }

        /// <summary>
        /// Takes no address or length, unlike ReadFalshData.
        /// </summary>
        public static void ReadAllFlashData()
        {
            UsbWriteReader.CS_UsbWriteReader_ReadAllFlashData();
        }
    }
}
