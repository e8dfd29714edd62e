// A settings program's part, run on the stand-in mouse of stubs/HIDUsb (its device name below):
// query the mouse, read its settings, change a few, send them, and read them back.
using System.Runtime.InteropServices;
using CSHIDUsb;

// Both the attribute lookup and StartUsbServer select the mouse by this name; the device tests
// show that a name with no match makes GetDeviceAttributes return false.
const string DeviceName = "HIDUsb-StandIn-Mouse";
// Holds the payload of the latest 0x06 reply: the callback writes it and both Parser calls read
// it. This works only because each reply arrives before its request call returns, as the device
// tests also rely on.
byte[] flash = null;

if (!UsbWriteReader.GetDeviceAttributes(DeviceName, out HIDP_CAPS caps, out HIDD_ATTRIBUTES attributes))
{
    Console.WriteLine($"{DeviceName} not found");
    // Exit code 1 tells the caller no device matched; the path that reaches the end returns 0.
    return 1;
}
Console.WriteLine($"Device: vendor 0x{attributes.VendorID:X4}, product 0x{attributes.ProductID:X4}, " +
    $"input report {caps.InputReportByteLength} bytes, output report {caps.OutputReportByteLength} bytes");

// Native code calls this back after StartUsbServer returns: GC.KeepAlive at the end keeps it alive.
UsbWriteReader.OnDataReceived onDataReceived = (pcmd, cmdLength, pdata, dataLength) =>
{
    // The native buffers are copied out with Marshal.Copy, so the handlers below and flash work on
    // managed arrays of the given lengths.
    byte[] cmd = new byte[cmdLength];
    byte[] data = new byte[dataLength];
    Marshal.Copy(pcmd, cmd, 0, cmdLength);
    Marshal.Copy(pdata, data, 0, dataLength);
    // The first command byte is the reply code; codes with no case, such as the 0x05 reply to a
    // single flash read, are ignored.
    switch (cmd[0])
    {
        case 0x01:
            Console.WriteLine($"Online: {ProtocolDataParser.isDeviceOnLine(data)}");
            break;
        case 0x02:
            BatteryStatus battery = ProtocolDataParser.GetDeviceBatteryStatus(data);
            Console.WriteLine($"Battery: {battery.level}%, charging: {battery.isCharging}");
            break;
        case 0x03:
            Console.WriteLine($"Firmware version: 0x{ProtocolDataParser.GetDeviceVersion(data):X4}");
            break;
        case 0x04:
            DeviceCidMid cidMid = ProtocolDataParser.GetCidMid(data);
            Console.WriteLine($"CID: 0x{cidMid.CID:X2}, MID: 0x{cidMid.MID:X2}");
            break;
        case 0x06:
            // The whole image is only stored here; it is parsed once ReadAllFlashData has
            // returned.
            flash = data;
            break;
        case 0x07:
            DeviceStatusChanged status = new DeviceStatusChanged();
            // The parser fills status through ref, so each reply starts from a freshly created
            // value.
            ProtocolDataParser.GetDeviceStatusChanged(data, ref status);
            Console.WriteLine($"Status changed: DPI {status.isDPIChanged}, report rate {status.isReportRateChanged}, " +
                $"config {status.isConfigChanged}, DPI light {status.isDPILedChanged}, light bar {status.isLedBarChanged}");
            break;
    }
};
UsbWriteReader.StartUsbServer(DeviceName, onDataReceived);
// With the driver status on, the Update call below also draws a 0x07 status reply, which the
// callback prints; the tests see no such reply while it is off.
UsbWriteReader.SetPCDriverStatus(true);
UsbWriteReader.GetDeviceOnLine();
UsbWriteReader.GetDeviceBatteryLevel();
UsbWriteReader.GetDeviceVersion();
UsbWriteReader.ReadDeviceEncryptedData();

DeviceFlashMap map = new DeviceFlashMap();
UsbWriteReader.ReadAllFlashData();
map.Parser(flash);
Console.WriteLine("Settings read from the mouse:");
Print(map);

map.mouseConfig.reportRate = 2000;
// The chained assignment gives both axes of DPI level 0 the same raw byte, 0x20.
map.dpiConfigs[0].xDPI = map.dpiConfigs[0].yDPI = 0x20;
map.dpiConfigs[0].color = new byte[] { 0x00, 0xff, 0x00 };
map.ledBar.color = new byte[] { 0x00, 0x80, 0xff };
// key is the map's own entry, so edits made through it are what Update sends; the device tests
// read such edits back.
KeyFunMap key = map.keyFunMap[3];
// Type 6 marks a macro key; Print lists macros only for keys of this type.
key.type = 6;
key.keyMacro.name = "copy";
// Print shows each delay times 10 ms, so the 2 here prints as +20 ms and the 5 below as +50 ms.
key.keyMacro.contexts.Add(Step(KEY_STATE.KeyDown, KEY_TYPE.Modify_Key, 0x01, 2));
key.keyMacro.contexts.Add(Step(KEY_STATE.KeyDown, KEY_TYPE.Normal_Key, 0x06, 5));
key.keyMacro.contexts.Add(Step(KEY_STATE.KeyUp, KEY_TYPE.Normal_Key, 0x06, 2));
key.keyMacro.contexts.Add(Step(KEY_STATE.KeyUp, KEY_TYPE.Modify_Key, 0x01, 0));
// Update returns the packets it sent, one list entry per packet, and their number grows with the
// areas of the image that changed.
Console.WriteLine($"Update sent {map.Update().Count} packets");

// A fresh map shows what the mouse stored rather than the edited map; the second 0x06 reply
// overwrites flash before it is parsed.
DeviceFlashMap readBack = new DeviceFlashMap();
UsbWriteReader.ReadAllFlashData();
readBack.Parser(flash);
Console.WriteLine("Settings read back from the mouse:");
Print(readBack);
GC.KeepAlive(onDataReceived);
return 0;

static MacroContext Step(KEY_STATE state, KEY_TYPE type, byte value, int delay)
{
    MacroContext step = new MacroContext { keyState = state, type = type, delay = delay };
    // Only the first byte of value is set; the array itself comes from the MacroContext
    // initializer.
    step.value[0] = value;
    return step;
}

static void Print(DeviceFlashMap map)
{
    Console.WriteLine($"  report rate {map.mouseConfig.reportRate} Hz, {map.mouseConfig.maxDPI} DPI levels, current {map.mouseConfig.currentDPI}");
    // All MAX_DPI_LEVEL entries are printed, not only the first maxDPI of them.
    for (int i = 0; i < DeviceFlashMap.MAX_DPI_LEVEL; i++)
    {
        DPIConfig dpi = map.dpiConfigs[i];
        // ToHexString writes the three colour bytes as six hex digits, so { 0x00, 0xff, 0x00 }
        // prints as #00FF00.
        Console.WriteLine($"  DPI level {i}: x 0x{dpi.xDPI:X2}, y 0x{dpi.yDPI:X2}, colour #{Convert.ToHexString(dpi.color)}");
    }
    Console.WriteLine($"  light bar: mode {map.ledBar.mode}, colour #{Convert.ToHexString(map.ledBar.color)}, enabled {map.ledBar.enable}");
    Console.WriteLine($"  key types: {string.Join(" ", map.keyFunMap.Select(k => k.type))}");
    // Only type-6 keys get their macro steps printed; other keys appear only by type in the line
    // above.
    foreach (KeyFunMap key in map.keyFunMap.Where(k => k.type == 6))
    {
        Console.WriteLine($"  macro \"{key.keyMacro.name}\": " + string.Join(", ",
            key.keyMacro.contexts.Select(c => $"{c.keyState} {c.type} 0x{c.value[0]:X2} +{c.delay * 10} ms")));
    }
}
