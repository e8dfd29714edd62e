/*
 * Checks DeviceFlashMap's image format without a device. Images start as all-0xff buffers from
 * Erased, are parsed with Parser, edited, written with ToBuffer and parsed again. AssertDefaults
 * fixes what each field reads as when nothing valid is stored; DeviceTests reuses it along with
 * Erased and Step. ChangedImage moves every part of the map off its default, so the round-trip and
 * checksum tests can tell a stored value from a fallback. The other tests each pin one rule of the
 * format: name length, kept and erased regions, per-field checks, out-of-range values and time
 * units.
 */
using CSHIDUsb;
using Xunit;

namespace CSHIDUsb.Tests;

public class FlashImageTests
{
    /// <summary>
    /// 0xff is the erased byte. A full image of it parses to the defaults, and DeviceTests uses
    /// shorter runs of it as packet filler.
    /// </summary>
    internal static byte[] Erased(int size = DeviceFlashMap.MAX_FLASH_SIZE)
    {
        return Enumerable.Repeat((byte)0xff, size).ToArray();
    }

    static DeviceFlashMap Parsed(byte[] image)
    {
        DeviceFlashMap map = new DeviceFlashMap();
        map.Parser(image);
        return map;
    }

    /// <summary>
    /// These are the values an erased image parses to, and also what the mouse reports after a
    /// reset. The DPI bytes 0xff and colour ff ff ff match the erased byte itself.
    /// </summary>
    internal static void AssertDefaults(DeviceFlashMap map)
    {
        MouseConfig c = map.mouseConfig;
        Assert.Equal(1000, c.reportRate);
        Assert.Equal(6, c.maxDPI);
        Assert.Equal(2, c.currentDPI);
        Assert.Equal(new byte[] { 0, 0, 0, 8 }, new[] { c.xSpindown, c.ySpindown, c.silenceHeight, c.keyDebounceTime });
        Assert.Equal(new[] { true, false, false, false, false },
            new[] { c.motionSyncEnable, c.linearCorrectionEnable, c.rippleControlEnable, c.moveOffLedEnable, c.sensorCustomSleepTimeEnable });
        Assert.Equal(60, c.allLedOffTime);
        Assert.Equal(60, c.sensorSleepTime);
        Assert.Equal(0, c.sensorPowerSavingModeEnable);
        foreach (DPIConfig dpi in map.dpiConfigs)
        {
            Assert.Equal(new byte[] { 0xff, 0xff, 0 }, new[] { dpi.xDPI, dpi.yDPI, dpi.DPIex });
            Assert.Equal(new byte[] { 0xff, 0xff, 0xff }, dpi.color);
        }
        Assert.Equal(new byte[] { 2, 2, 2 }, new[] { map.dpiLed.mode, map.dpiLed.brightness, map.dpiLed.breathSpeed });
        Assert.Equal(new byte[] { 1, 8, 9, 1 }, new[] { map.ledBar.mode, map.ledBar.breathSpeed, map.ledBar.brightness, map.ledBar.enable });
        Assert.Equal(new byte[] { 0xff, 0xff, 0xff }, map.ledBar.color);
        foreach (KeyFunMap key in map.keyFunMap)
        {
            Assert.Equal(new byte[] { 0, 0, 0 }, new[] { key.type, key.value, key.param });
            Assert.Empty(key.shortcutKey.contexts);
            Assert.Empty(key.keyMacro.contexts);
        }
    }

    /// <summary>
    /// delay defaults to 0 so shortcut steps can omit it; only value[0] is set.
    /// </summary>
    internal static MacroContext Step(KEY_STATE state, KEY_TYPE type, byte value, int delay = 0)
    {
        MacroContext step = new MacroContext { keyState = state, type = type, delay = delay };
        step.value[0] = value;
        return step;
    }

    /// <summary>An image written by ToBuffer after every part of the map was changed.</summary>
    static byte[] ChangedImage()
    {
        // Parsing an erased image gives a map at all defaults, which the assignments below move
        // away from.
        DeviceFlashMap map = Parsed(Erased());
        MouseConfig c = map.mouseConfig;
        c.reportRate = 500;
        c.maxDPI = 5;
        c.currentDPI = 4;
        c.xSpindown = 3;
        c.ySpindown = 7;
        c.silenceHeight = 2;
        c.keyDebounceTime = 4;
        c.motionSyncEnable = false;
        // 120 and 300 are multiples of 10, so they survive the ten-second storage unit checked in
        // TimesAreStoredInTenSecondSteps.
        c.allLedOffTime = 120;
        c.linearCorrectionEnable = true;
        c.rippleControlEnable = true;
        c.moveOffLedEnable = true;
        c.sensorCustomSleepTimeEnable = true;
        c.sensorSleepTime = 300;
        c.sensorPowerSavingModeEnable = 1;
        // Each level gets values from its index, so no two levels match: level 3 gets x 13, y 23,
        // DPIex 3 and colour 3, 6, 9.
        for (int i = 0; i < DeviceFlashMap.MAX_DPI_LEVEL; i++)
        {
            map.dpiConfigs[i].xDPI = (byte)(10 + i);
            map.dpiConfigs[i].yDPI = (byte)(20 + i);
            map.dpiConfigs[i].DPIex = (byte)i;
            map.dpiConfigs[i].color = new byte[] { (byte)i, (byte)(2 * i), (byte)(3 * i) };
        }
        map.dpiLed.mode = 1;
        map.dpiLed.brightness = 5;
        map.dpiLed.breathSpeed = 3;
        map.ledBar.mode = 3;
        map.ledBar.color = new byte[] { 0x10, 0x20, 0x30 };
        map.ledBar.breathSpeed = 4;
        map.ledBar.brightness = 6;
        map.ledBar.enable = 0;
        // Key 2 gets a type-5 shortcut and key 7 a type-6 macro; the round-trip test expects every
        // other key to stay type 0.
        KeyFunMap shortcut = map.keyFunMap[2];
        shortcut.type = 5;
        shortcut.shortcutKey.contexts.Add(Step(KEY_STATE.KeyDown, KEY_TYPE.Modify_Key, 0x01));
        shortcut.shortcutKey.contexts.Add(Step(KEY_STATE.KeyUp, KEY_TYPE.Normal_Key, 0x06));
        KeyFunMap macro = map.keyFunMap[7];
        macro.type = 6;
        macro.keyMacro.name = "copy";
        macro.keyMacro.contexts.Add(Step(KEY_STATE.KeyDown, KEY_TYPE.Normal_Key, 0x06, 5));
        // A delay of 300, above 255, is expected to read back unchanged in the round-trip test.
        macro.keyMacro.contexts.Add(Step(KEY_STATE.KeyUp, KEY_TYPE.Media_Key, 0x07, 300));
        return map.ToBuffer();
    }

    [Fact]
    public void ErasedImageParsesToDefaults()
    {
        AssertDefaults(Parsed(Erased()));
    }

    [Fact]
    public void ImageFromToBufferParsesBackToTheChangedFields()
    {
        DeviceFlashMap map = Parsed(ChangedImage());

        MouseConfig c = map.mouseConfig;
        Assert.Equal(500, c.reportRate);
        Assert.Equal(5, c.maxDPI);
        Assert.Equal(4, c.currentDPI);
        Assert.Equal(new byte[] { 3, 7, 2, 4, 1 },
            new[] { c.xSpindown, c.ySpindown, c.silenceHeight, c.keyDebounceTime, c.sensorPowerSavingModeEnable });
        Assert.Equal(new[] { false, true, true, true, true },
            new[] { c.motionSyncEnable, c.linearCorrectionEnable, c.rippleControlEnable, c.moveOffLedEnable, c.sensorCustomSleepTimeEnable });
        Assert.Equal(120, c.allLedOffTime);
        Assert.Equal(300, c.sensorSleepTime);
        for (int i = 0; i < DeviceFlashMap.MAX_DPI_LEVEL; i++)
        {
            DPIConfig dpi = map.dpiConfigs[i];
            Assert.Equal(new[] { (byte)(10 + i), (byte)(20 + i), (byte)i }, new[] { dpi.xDPI, dpi.yDPI, dpi.DPIex });
            Assert.Equal(new[] { (byte)i, (byte)(2 * i), (byte)(3 * i) }, dpi.color);
        }
        Assert.Equal(new byte[] { 1, 5, 3 }, new[] { map.dpiLed.mode, map.dpiLed.brightness, map.dpiLed.breathSpeed });
        Assert.Equal(new byte[] { 3, 4, 6, 0 }, new[] { map.ledBar.mode, map.ledBar.breathSpeed, map.ledBar.brightness, map.ledBar.enable });
        Assert.Equal(new byte[] { 0x10, 0x20, 0x30 }, map.ledBar.color);

        Assert.Equal(5, map.keyFunMap[2].type);
        List<MacroContext> shortcut = map.keyFunMap[2].shortcutKey.contexts;
        Assert.Equal(2, shortcut.Count);
        Assert.Equal((KEY_STATE.KeyDown, KEY_TYPE.Modify_Key, (byte)0x01), (shortcut[0].keyState, shortcut[0].type, shortcut[0].value[0]));
        Assert.Equal((KEY_STATE.KeyUp, KEY_TYPE.Normal_Key, (byte)0x06), (shortcut[1].keyState, shortcut[1].type, shortcut[1].value[0]));

        Assert.Equal(6, map.keyFunMap[7].type);
        KeyMacro macro = map.keyFunMap[7].keyMacro;
        Assert.Equal("copy", macro.name);
        Assert.Equal(2, macro.contexts.Count);
        Assert.Equal((KEY_STATE.KeyDown, KEY_TYPE.Normal_Key, (byte)0x06, 5),
            (macro.contexts[0].keyState, macro.contexts[0].type, macro.contexts[0].value[0], macro.contexts[0].delay));
        Assert.Equal((KEY_STATE.KeyUp, KEY_TYPE.Media_Key, (byte)0x07, 300),
            (macro.contexts[1].keyState, macro.contexts[1].type, macro.contexts[1].value[0], macro.contexts[1].delay));

        // The index form of Where covers every key except the two ChangedImage set.
        Assert.All(map.keyFunMap.Where((key, id) => id != 2 && id != 7), key => Assert.Equal(0, key.type));
    }

    [Fact]
    public void MacroNameIsCutTo30BytesBeforeTheCount()
    {
        DeviceFlashMap map = Parsed(Erased());
        map.keyFunMap[1].type = 6;
        // A 40-character name must come back as its first 30 characters, and the single step must
        // still parse, so the cut leaves the count intact.
        map.keyFunMap[1].keyMacro.name = new string('m', 40);
        map.keyFunMap[1].keyMacro.contexts.Add(Step(KEY_STATE.KeyDown, KEY_TYPE.Normal_Key, 0x06));

        KeyMacro macro = Parsed(map.ToBuffer()).keyFunMap[1].keyMacro;
        Assert.Equal(new string('m', 30), macro.name);
        Assert.Single(macro.contexts);
    }

    [Fact]
    public void ToBufferKeepsBytes82To95OfTheLastImageAndLeavesGapsErased()
    {
        byte[] image = Erased();
        // Bytes 82 to 95 get distinct non-0xff values, so any of them ToBuffer rewrote would show.
        for (int i = 82; i <= 95; i++)
        {
            image[i] = (byte)i;
        }
        // Bytes 0xc0 and 0x200 are changed too; they must read 0xff after ToBuffer, so they are
        // not carried over from the parsed image.
        image[0xc0] = 0x12;
        image[0x200] = 0x34;

        byte[] written = Parsed(image).ToBuffer();

        Assert.Equal(image[82..96], written[82..96]);
        Assert.Equal(0xff, written[0xc0]);
        Assert.Equal(0xff, written[0x200]);
        Assert.Equal(0xff, written[0x300]);
    }

    [Fact]
    public void BadChecksumFallsBackForItsOwnFieldOnly()
    {
        // A flipped bit in a field's data or its check byte makes only that field fall back to its
        // default. The report rate flip hits byte 0x01, which
        // ReportRatesOutsideTheTableReadAndWriteAs1000 shows holds the checksum of byte 0.
        byte[] image = ChangedImage();
        image[0x01] ^= 1;                 // report rate
        image[0x2c + 3 * 4 + 3] ^= 1;     // colour of DPI level 3, not its speed
        image[0xa6] ^= 1;                 // light bar block, not its enable byte
        image[0x60 + 7 * 4 + 3] ^= 1;     // key 7's function, so its macro is not read

        DeviceFlashMap map = Parsed(image);

        // The report rate falls back to 1000 while maxDPI keeps the 5 from ChangedImage, so it
        // lies outside that check.
        Assert.Equal(1000, map.mouseConfig.reportRate);
        Assert.Equal(5, map.mouseConfig.maxDPI);
        Assert.Equal(new byte[] { 0xff, 0xff, 0xff }, map.dpiConfigs[3].color);
        // Level 3 keeps its speed 13 and level 4 its colour 4, 8, 12, so each DPI colour has a
        // check of its own.
        Assert.Equal(13, map.dpiConfigs[3].xDPI);
        Assert.Equal(new byte[] { 4, 8, 12 }, map.dpiConfigs[4].color);
        // The light bar mode reverts to 1 but enable keeps the 0 from ChangedImage, so enable is
        // checked apart from the rest of the block.
        Assert.Equal(new byte[] { 1, 0 }, new[] { map.ledBar.mode, map.ledBar.enable });
        // A broken function entry reads as type 0 and its macro is not read, while key 2 keeps
        // type 5.
        Assert.Equal(0, map.keyFunMap[7].type);
        Assert.Empty(map.keyFunMap[7].keyMacro.contexts);
        Assert.Equal(5, map.keyFunMap[2].type);
    }

    [Fact]
    public void CurrentDPIAtOrAboveMaxDPIReadsAsTwo()
    {
        DeviceFlashMap map = Parsed(Erased());
        // With maxDPI 4, the currentDPI values read back are 2 for a stored 4 and 3 for a stored
        // 3.
        map.mouseConfig.maxDPI = 4;
        map.mouseConfig.currentDPI = 4;
        Assert.Equal(2, Parsed(map.ToBuffer()).mouseConfig.currentDPI);
        map.mouseConfig.currentDPI = 3;
        Assert.Equal(3, Parsed(map.ToBuffer()).mouseConfig.currentDPI);
    }

    [Fact]
    public void ReportRatesOutsideTheTableReadAndWriteAs1000()
    {
        DeviceFlashMap map = Parsed(Erased());
        // 333 has no entry in the rate table, so ToBuffer writes byte 0 as 0x01.
        map.mouseConfig.reportRate = 333;
        byte[] image = map.ToBuffer();
        Assert.Equal(0x01, image[0]);

        image[0] = 0x03;
        // Recomputing the checksum for the new byte means the 1000 below comes from the unknown
        // code 0x03, not from a failed check.
        image[1] = DeviceFlashMap.GetArrayCrc(image, 0, 1);
        Assert.Equal(1000, Parsed(image).mouseConfig.reportRate);
    }

    [Fact]
    public void TimesAreStoredInTenSecondSteps()
    {
        DeviceFlashMap map = Parsed(Erased());
        // Times are stored divided by 10 with the remainder dropped: 65 is stored as 6 and reads
        // back as 60, while 250 is stored as 25 and reads back whole.
        map.mouseConfig.allLedOffTime = 65;
        map.mouseConfig.sensorSleepTime = 250;
        byte[] image = map.ToBuffer();

        Assert.Equal(new byte[] { 6, 25 }, new[] { image[0xad], image[0xb7] });
        MouseConfig parsed = Parsed(image).mouseConfig;
        Assert.Equal(60, parsed.allLedOffTime);
        Assert.Equal(250, parsed.sensorSleepTime);
    }
}
