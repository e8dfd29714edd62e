/*
 * Drives a connected mouse end to end through UsbWriteReader. Each reply comes back through a
 * callback and is decoded by ProtocolDataParser or parsed into a DeviceFlashMap. The constructor
 * registers that callback, turns the PC driver status off and resets the settings, so every test
 * begins at the values FlashImageTests.AssertDefaults checks. Request and ReadMap expect each
 * reply to arrive before the request call returns. They collect it in the shared replies list and
 * check its code.
 */
using System.Runtime.InteropServices;
using CSHIDUsb;
using Xunit;

namespace CSHIDUsb.Tests;

/// <summary>
/// The device jobs, run against the stand-in for HIDUsb.dll (stubs/HIDUsb), whose mouse is one per
/// process: these tests share one collection and each starts from a factory reset.
/// </summary>
[Collection("HIDUsb stand-in")]
public class DeviceTests
{
    const string DeviceName = "HIDUsb-StandIn-Mouse";
    /// <summary>
    /// Each constant is the first command byte of one kind of reply, which Request compares. For
    /// ReplyFlashData, the address follows that byte.
    /// </summary>
    const byte ReplyOnline = 0x01, ReplyBattery = 0x02, ReplyVersion = 0x03, ReplyEncryption = 0x04,
        ReplyFlashData = 0x05, ReplyAllFlashData = 0x06, ReplyStatusChanged = 0x07;

    /// <summary>
    /// Filled by the callback in arrival order; Request clears it before each request.
    /// </summary>
    readonly List<(byte[] cmd, byte[] data)> replies = new List<(byte[] cmd, byte[] data)>();
    /// <summary>
    /// Held in a field so the delegate stays reachable for native callbacks as long as the test
    /// object lives.
    /// </summary>
    readonly UsbWriteReader.OnDataReceived onDataReceived;

    public DeviceTests()
    {
        onDataReceived = (pcmd, cmdLength, pdata, dataLength) =>
        {
            byte[] cmd = new byte[cmdLength];
            byte[] data = new byte[dataLength];
            Marshal.Copy(pcmd, cmd, 0, cmdLength);
            Marshal.Copy(pdata, data, 0, dataLength);
            replies.Add((cmd, data));
        };
        UsbWriteReader.StartUsbServer(DeviceName, onDataReceived);
        // With the driver status off, Update draws no status reply, so tests that count replies
        // see only those they asked for.
        UsbWriteReader.SetPCDriverStatus(false);
        UsbWriteReader.SetClearSetting();
        // Drops any replies the setup calls produced.
        replies.Clear();
    }

    /// <summary>Sends one request and returns the payload of its only reply, which must carry code.</summary>
    byte[] Request(Action request, byte code)
    {
        // Clearing first lets Single count only this request's replies; a reply delivered after
        // request returns would be missed.
        replies.Clear();
        request();
        Assert.Single(replies);
        Assert.Equal(code, replies[0].cmd[0]);
        return replies[0].data;
    }

    DeviceFlashMap ReadMap()
    {
        DeviceFlashMap map = new DeviceFlashMap();
        map.Parser(Request(UsbWriteReader.ReadAllFlashData, ReplyAllFlashData));
        return map;
    }

    [Fact]
    public void ConnectAndQuery()
    {
        Assert.True(UsbWriteReader.GetDeviceAttributes(DeviceName, out HIDP_CAPS caps, out HIDD_ATTRIBUTES attributes));
        Assert.Equal(12, attributes.Size);
        Assert.Equal((0x1234, 0x5678), (attributes.VendorID, attributes.ProductID));
        Assert.Equal((1, 2, 65), (caps.UsagePage, caps.Usage, caps.InputReportByteLength));
        Assert.False(UsbWriteReader.GetDeviceAttributes("another mouse", out _, out _));

        Assert.True(ProtocolDataParser.isDeviceOnLine(Request(UsbWriteReader.GetDeviceOnLine, ReplyOnline)));
        BatteryStatus battery = ProtocolDataParser.GetDeviceBatteryStatus(Request(UsbWriteReader.GetDeviceBatteryLevel, ReplyBattery));
        Assert.Equal((80, 0), (battery.level, battery.isCharging));
        Assert.Equal(0x0102, ProtocolDataParser.GetDeviceVersion(Request(UsbWriteReader.GetDeviceVersion, ReplyVersion)));
        DeviceCidMid cidMid = ProtocolDataParser.GetCidMid(Request(UsbWriteReader.ReadDeviceEncryptedData, ReplyEncryption));
        Assert.Equal((0x21, 0x07), (cidMid.CID, cidMid.MID));

        // Registering under another name changes what the queries reach. The online query still
        // replies, but with false, and the battery query gets no reply at all.
        UsbWriteReader.StartUsbServer("another endpoint", onDataReceived);
        Assert.False(ProtocolDataParser.isDeviceOnLine(Request(UsbWriteReader.GetDeviceOnLine, ReplyOnline)));
        replies.Clear();
        UsbWriteReader.GetDeviceBatteryLevel();
        Assert.Empty(replies);
    }

    [Fact]
    public void ReadAndWriteFlash()
    {
        // A full read returns the whole image, MAX_FLASH_SIZE bytes long.
        Assert.Equal(ProtocolDataParser.MAX_FLASH_SIZE, Request(UsbWriteReader.ReadAllFlashData, ReplyAllFlashData).Length);
        FlashImageTests.AssertDefaults(ReadMap());

        byte[] data = { 1, 2, 3, 4 };
        UsbWriteReader.WriteFalshData(data, 0x1234, data.Length);
        Assert.Equal(data, Request(() => UsbWriteReader.ReadFalshData(0x1234, data.Length), ReplyFlashData));
        // The 0x05 reply's command carries the address after the code, high byte first: 0x1234
        // becomes 0x12, 0x34.
        Assert.Equal(new byte[] { ReplyFlashData, 0x12, 0x34 }, replies[0].cmd);
    }

    [Fact]
    public void UpdateSendsTheChangesToTheMouse()
    {
        DeviceFlashMap map = ReadMap();
        // This Update runs before the edits, so the packet list checked below can be matched
        // against those edits alone.
        map.Update();
        map.mouseConfig.reportRate = 2000;
        map.dpiConfigs[1].xDPI = 0x30;
        KeyFunMap key = map.keyFunMap[15];
        key.type = 6;
        key.keyMacro.name = "m";
        for (int i = 0; i < ProtocolDataParser.MAX_KEY_MACRO_COUNT; i++)
        {
            key.keyMacro.contexts.Add(FlashImageTests.Step(KEY_STATE.KeyDown, KEY_TYPE.Normal_Key, 4, 1));
        }

        List<byte[]> packets = map.Update();

        // The macro of key 15 is the last area of the image: its name at 6528, its count and steps
        // from 6559, its checksum at 6910.
        int[] starts = new[] { 0x00, 0x10, 0x60 + 15 * 4, 6528 }.Concat(Enumerable.Range(0, 36).Select(k => 6559 + 10 * k)).ToArray();
        // Each packet should hold the written image from one offset in starts, in order. The
        // offsets are the report rate area, 0x10, key 15's function entry, the macro name, then 36
        // ten-byte slices of the count and steps.
        byte[] image = map.ToBuffer();
        Assert.Equal(starts.Length, packets.Count);
        for (int i = 0; i < starts.Length; i++)
        {
            byte[] expected = FlashImageTests.Erased(DeviceFlashMap.USB_PACKET_DATA_SIZE);
            // Math.Min keeps the copy inside the image when a packet runs past its end; the rest
            // of expected stays 0xff.
            Array.Copy(image, starts[i], expected, 0, Math.Min(DeviceFlashMap.USB_PACKET_DATA_SIZE, image.Length - starts[i]));
            Assert.Equal(expected, packets[i]);
        }
        // The last packet starts at 6909 (6559 + 35 * 10); its bytes 3 to 9 must be 0xff filler.
        Assert.Equal(new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff }, packets[^1][3..]);
        // With nothing changed since the last call, Update sends no packets.
        Assert.Empty(map.Update());

        DeviceFlashMap read = ReadMap();
        Assert.Equal(2000, read.mouseConfig.reportRate);
        Assert.Equal(0x30, read.dpiConfigs[1].xDPI);
        Assert.Equal("m", read.keyFunMap[15].keyMacro.name);
        // Every step the loop added reads back from the mouse, 70 of them.
        Assert.Equal(70, read.keyFunMap[15].keyMacro.contexts.Count);
    }

    [Fact]
    public void StatusChangeIsReportedWhileThePCDriverIsActive()
    {
        DeviceFlashMap map = ReadMap();
        replies.Clear();
        // This Update, made while the driver status is off, must produce no reply.
        map.Update();
        Assert.Empty(replies);

        // Once the driver status is on, an Update that changes the report rate draws exactly one
        // 0x07 reply.
        UsbWriteReader.SetPCDriverStatus(true);
        map.mouseConfig.reportRate = 125;
        DeviceStatusChanged status = new DeviceStatusChanged();
        ProtocolDataParser.GetDeviceStatusChanged(Request(() => map.Update(), ReplyStatusChanged), ref status);

        // A report rate change sets both the report-rate and the config flags; the DPI and light
        // bar flags stay clear.
        Assert.True(status.isReportRateChanged);
        Assert.True(status.isConfigChanged);
        Assert.False(status.isLedBarChanged);
        Assert.False(status.isDPIChanged);
    }

    [Fact]
    public void FactoryResetRestoresTheDefaults()
    {
        DeviceFlashMap map = ReadMap();
        map.mouseConfig.reportRate = 250;
        map.ledBar.enable = 0;
        map.Update();

        // Resetting after a write shows the reset also clears settings already stored on the
        // mouse.
        UsbWriteReader.SetClearSetting();

        FlashImageTests.AssertDefaults(ReadMap());
    }
}
