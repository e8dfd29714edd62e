/*
 * Maps the light bar settings to two checksummed records: mode, RGB colour, breathing speed and
 * brightness at 0xa0–0xa5 with a checksum at 0xa6, and an on/off byte at 0xa7 with its checksum at
 * 0xa8. Parser sets defaults first and overwrites them only from a record whose checksum matches,
 * so each record falls back on its own.
 */
namespace CSHIDUsb
{
    /// <summary>
    /// 灯条
    /// </summary>
    public class LedBar
    {
        public byte[] color = new byte[3];
        public byte breathSpeed;
        public byte brightness;
        public byte mode;
        public byte enable;
        public void Parser(byte[] buffer)
        {
            mode = 0x01;
            color[0] = 0xff;
            color[1] = 0xff;
            color[2] = 0xff;
            breathSpeed = 0x08;
            brightness = 0x09;	
            //		160			Periphery_LED_Mode1	1.19	0x09
            //		161			Periphery_LED_R1	1.19	0x09			背灯颜色
            //		162			Periphery_LED_G1	1.19	0x09			背灯颜色
            //		163			Periphery_LED_B1	1.19	0x09			背灯颜色
            //		164			Mouse_BreathSpeed1	1.19	0x09   2b       背灯速度
            //		165			Mouse_Brightness1	1.19	0x09	0x09	背灯亮度
            //		166			Led_Bar_CRC1		1.19	0x09			校验
            if (buffer[0xa6] == DeviceFlashMap.GetArrayCrc(buffer, 0xa0, 0xa6))
            {
                mode = buffer[0xa0];
                color[0] = buffer[0xa1];
                color[1] = buffer[0xa2];
                color[2] = buffer[0xa3];
                breathSpeed = buffer[0xa4];
                brightness = buffer[0xa5];
            }
            //0xA7		Periphery_LED 	1.19		0x0A			是否打开灯条0(关闭) 1(打开)
            //0xA8		Led_Bar_CRC2	1.19		0x0A			校验
            enable = 1;
            // Enable falls back to 1 when this single-byte record fails its check, even if the
            // first record was valid.
            if (buffer[0xa8] == DeviceFlashMap.GetArrayCrc(buffer, 0xa7, 0xa8))
            {
                enable = buffer[0xa7];
            }
        }
        public void ToBuffer(byte[] buffer)
        {
            buffer[0xa0] = mode;
            buffer[0xa1] = color[0];
            buffer[0xa2] = color[1];
            buffer[0xa3] = color[2];
            buffer[0xa4] = breathSpeed;
            buffer[0xa5] = brightness;
            // Covers the six bytes just written at 0xa0–0xa5, so it must follow them.
            buffer[0xa6] = DeviceFlashMap.GetArrayCrc(buffer, 0xa0, 0xa6);
            buffer[0xa7] = enable;
            buffer[0xa8] = DeviceFlashMap.GetArrayCrc(buffer, 0xa7, 0xa8);
        }
    }
}
