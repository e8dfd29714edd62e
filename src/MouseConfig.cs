/*
 * Converts the mouse's general settings between fields and the flash image. Every setting is one
 * value byte followed by a checksum byte over it, with six pairs at 0x00–0x0b and nine at
 * 0xa9–0xba. Parser assigns a default to each field and replaces it only when the pair's checksum
 * matches, and ToBuffer writes each value before its checksum. Some fields are stored in coded or
 * scaled form, so not every value survives a write and a read unchanged.
 */
namespace CSHIDUsb
{
    public class MouseConfig
    {
        /// <summary>
        /// 回报率，   0x01 -> 1000; 0x02->500;0x04->250;0x08->125;0x10->2000;0x20->4000
        /// </summary>
        public int reportRate;
        /// <summary>
        /// 8档DPI开关，每一档均可以作为DPI开关，最少开起1次，最多8次
        /// </summary>
        public byte maxDPI;
        /// <summary>
        /// 默认第三档开启
        /// </summary>
        public byte currentDPI;
        /// <summary>
        /// X轴角偏校正
        /// </summary>
        public byte xSpindown;
        /// <summary>
        /// Y轴角偏校正
        /// </summary>
        public byte ySpindown;
        /// <summary>
        /// 静默高度
        /// </summary>
        public byte silenceHeight;
        /// <summary>
        /// 按键消抖时间
        /// </summary>
        public byte keyDebounceTime;
        /// <summary>
        /// 按键同步率
        /// </summary>
        public bool motionSyncEnable;
        /// <summary>
        /// 所有灯光关闭时间
        /// </summary>
        public int allLedOffTime;
        /// <summary>
        /// 线性校正开关
        /// </summary>
        public bool linearCorrectionEnable;
        /// <summary>
        /// 纹波控制开关
        /// </summary>
        public bool rippleControlEnable;
        /// <summary>
        /// 离线灯光开关
        /// </summary>
        public bool moveOffLedEnable;
        /// <summary>
        /// 传感器休眠时间自定义开关
        /// </summary>
        public bool sensorCustomSleepTimeEnable;
        /// <summary>
        /// 传感器休眠时间
        /// </summary>
        public int sensorSleepTime;
        /// <summary>
        /// 传感器节能开关
        /// </summary>
        public byte sensorPowerSavingModeEnable;

        public void Parser(byte[] buffer)
        {
            //回报率
            reportRate = 1000;
            // Byte 0 holds a rate code and byte 1 its checksum over byte 0 alone; a valid but
            // unknown code gives 1000, as a valid 1 does.
            if (buffer[0x01] == DeviceFlashMap.GetArrayCrc(buffer, 0, 1))
            {
                switch (buffer[0])
                {
                    case 2:
                        reportRate = 500;
                        break;
                    case 4:
                        reportRate = 250;
                        break;
                    case 8:
                        reportRate = 125;
                        break;
                    case 0x10:
                        reportRate = 2000;
                        break;
                    case 0x20:
                        reportRate = 4000;
                        break;
                    case 1:
                    default:
                        reportRate = 1000;
                        break;
                }
            }
            maxDPI = 6;
            // The default of 6 applies when the 0x02/0x03 pair fails its check; a valid byte is
            // taken as stored.
            if (buffer[0x03] == DeviceFlashMap.GetArrayCrc(buffer, 2, 3))
            {
                maxDPI = buffer[0x02];
            }
            currentDPI = 2;
            // currentDPI must be parsed after maxDPI: a stored level is kept only when it is below
            // maxDPI, so with maxDPI 6 a stored 5 is kept and a stored 6 becomes 2.
            if (buffer[0x05] == DeviceFlashMap.GetArrayCrc(buffer, 4, 5))
            {
                // With maxDPI 0, no stored level passes and currentDPI stays 2.
                if (buffer[0x04] >= maxDPI)
                {
                    currentDPI = 2;
                }
                else
                {
                    currentDPI = buffer[0x04];
                }
            }
            xSpindown = 0;
            // Spindown and silence-height bytes are taken as stored and fall back to 0.
            if (buffer[0x07] == DeviceFlashMap.GetArrayCrc(buffer, 6, 7))
            {
                xSpindown = buffer[0x06];
            }
            ySpindown = 0;
            if (buffer[0x09] == DeviceFlashMap.GetArrayCrc(buffer, 8, 9))
            {
                ySpindown = buffer[0x08];
            }
            silenceHeight = 0;
            if (buffer[0x0b] == DeviceFlashMap.GetArrayCrc(buffer, 10, 11))
            {
                silenceHeight = buffer[0x0a];
            }
            keyDebounceTime = 8;
            // The debounce time falls back to 8 when the 0xa9/0xaa pair fails its check.
            if (buffer[0xaa] == DeviceFlashMap.GetArrayCrc(buffer, 0xa9, 0xaa))
            {
                keyDebounceTime = buffer[0xa9];
            }
            motionSyncEnable = true;
            if (buffer[0xac] == DeviceFlashMap.GetArrayCrc(buffer, 0xab, 0xac))
            {
                // Any non-zero byte counts as enabled.
                motionSyncEnable = buffer[0xab] > 0 ? true : false;
            }
            //       所有灯关闭时间，需要倍率为10s
            allLedOffTime = 60;
            if (buffer[0xae] == DeviceFlashMap.GetArrayCrc(buffer, 0xad, 0xae))
            {
                // Stored in units of 10, so byte 6 gives 60 and byte 255 gives 2550.
                allLedOffTime = buffer[0xad] * 10;
            }
            //       未打开开关默认为0
            linearCorrectionEnable = false;
            if (buffer[0xb0] == DeviceFlashMap.GetArrayCrc(buffer, 0xaf, 0xb0))
            {
                linearCorrectionEnable = buffer[0xaf] > 0 ? true : false;
            }
            //       未打开开关默认为0
            rippleControlEnable = false;
            if (buffer[0xb2] == DeviceFlashMap.GetArrayCrc(buffer, 0xb1, 0xb2))
            {
                rippleControlEnable = buffer[0xb1] > 0 ? true : false;
            }
            moveOffLedEnable = false;
            if (buffer[0xb4] == DeviceFlashMap.GetArrayCrc(buffer, 0xb3, 0xb4))
            {
                moveOffLedEnable = buffer[0xb3] > 0 ? true : false;
            }
            //       未打开开关默认为0
            sensorCustomSleepTimeEnable = false;
            if (buffer[0xb6] == DeviceFlashMap.GetArrayCrc(buffer, 0xb5, 0xb6))
            {
                sensorCustomSleepTimeEnable = buffer[0xb5] > 0 ? true : false;
            }
            //       传感器睡眠时间 需要倍率0x0a
            sensorSleepTime = 60;
            if (buffer[0xb8] == DeviceFlashMap.GetArrayCrc(buffer, 0xb7, 0xb8))
            {
                // Same scaling as allLedOffTime: the stored byte times 10.
                sensorSleepTime = buffer[0xb7] * 10;
            }
            //       未打开开关默认为0
            sensorPowerSavingModeEnable = 0;
            if (buffer[0xba] == DeviceFlashMap.GetArrayCrc(buffer, 0xb9, 0xba))
            {
                // Kept as the raw byte rather than a flag, so ToBuffer writes back whatever value
                // it holds.
                sensorPowerSavingModeEnable = buffer[0xb9];
            }
        }
        public void ToBuffer(byte[] buffer)
        {
            int start = 0;
            // Reverses Parser's rate table; a rate outside it, such as 800, is written as 0x01 and
            // reads back as 1000.
            switch (reportRate)
            {
                case 500:
                    buffer[0] = 0x02;
                    break;
                case 250:
                    buffer[0] = 0x04;
                    break;
                case 125:
                    buffer[0] = 0x08;
                    break;
                case 2000:
                    buffer[0] = 0x10;
                    break;
                case 4000:
                    buffer[0] = 0x20;
                    break;
                case 1000:
                default:
                    buffer[0] = 0x01;
                    break;
            }
            // Each checksum is computed after its value byte is written, because the checksum
            // covers that byte.
            buffer[01] = DeviceFlashMap.GetArrayCrc(buffer, 0, 1);
            buffer[02] = maxDPI;
            buffer[03] = DeviceFlashMap.GetArrayCrc(buffer, 2, 03);
            buffer[04] = currentDPI;
            buffer[05] = DeviceFlashMap.GetArrayCrc(buffer, 04, 05);
            buffer[06] = xSpindown;
            buffer[07] = DeviceFlashMap.GetArrayCrc(buffer, 06, 07);
            buffer[08] = ySpindown;
            buffer[09] = DeviceFlashMap.GetArrayCrc(buffer, 08, 09);
            buffer[10] = silenceHeight;
            buffer[11] = DeviceFlashMap.GetArrayCrc(buffer, 10, 11);

            start = 0xa9;
            buffer[start + 0] = keyDebounceTime;
            buffer[start + 1] = DeviceFlashMap.GetArrayCrc(buffer, start, start + 1);
            // From here, offsets count from 0xab: start+2 is 0xad and start+15 is 0xba, matching
            // the addresses Parser reads.
            start = 0xab;
            // Flags are written as 0x01 or 0x00, and Parser treats any non-zero byte as true.
            buffer[start + 0] = (byte)(motionSyncEnable ? 0x01 : 0x00);
            buffer[start + 1] = DeviceFlashMap.GetArrayCrc(buffer, start, start + 1);
            //10秒间隔
            buffer[start + 2] = (byte)(allLedOffTime / 10);
            buffer[start + 3] = DeviceFlashMap.GetArrayCrc(buffer, start + 2, start + 3);
            buffer[start + 4] = (byte)(linearCorrectionEnable ? 0x01 : 0x00);
            buffer[start + 5] = DeviceFlashMap.GetArrayCrc(buffer, start + 4, start + 5);
            buffer[start + 6] = (byte)(rippleControlEnable ? 0x01 : 0x00);
            buffer[start + 7] = DeviceFlashMap.GetArrayCrc(buffer, start + 6, start + 7);
            buffer[start + 8] = (byte)(moveOffLedEnable ? 0x01 : 0x00);
            buffer[start + 9] = DeviceFlashMap.GetArrayCrc(buffer, start + 8, start + 9);
            buffer[start + 10] = (byte)(sensorCustomSleepTimeEnable ? 0x01 : 0x00);
            buffer[start + 11] = DeviceFlashMap.GetArrayCrc(buffer, start + 10, start + 11);
            //以10s为单位
            buffer[start + 12] = (byte)(sensorSleepTime / 10);
            buffer[start + 13] = DeviceFlashMap.GetArrayCrc(buffer, start + 12, start + 13);
            buffer[start + 14] = sensorPowerSavingModeEnable;
            buffer[start + 15] = DeviceFlashMap.GetArrayCrc(buffer, start + 14, start + 15);

        }
    }
}
