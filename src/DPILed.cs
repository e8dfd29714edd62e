/*
 * Maps three light settings (mode, brightness and breathing speed) to one value byte plus one
 * checksum byte each at 0x4c–0x51 of the flash image. Parser falls back to 2 for any setting whose
 * checksum fails, and ToBuffer writes each checksum after its value.
 */
namespace CSHIDUsb
{
    /// <summary>
    /// DPI灯
    /// </summary>
    public class DPILed
    {
        public byte[] color = new byte[3];
        public byte breathSpeed;
        public byte brightness;
        public byte mode;
        public byte enable;
        public void Parser(byte[] buffer)
        {
            //0x4C		Peripheral_LED_Mode2	1.19	0x09	
            //0x4D		Peripheral_LED_CRC3		1.19	0x0a	
            mode = 0x02;
            // The range 0x4c to 0x4d covers just the mode byte, because the end index is
            // exclusive.
            if (buffer[0x4d] == DeviceFlashMap.GetArrayCrc(buffer, 0x4c, 0x4d))
            {
                mode = buffer[0x4c];
            }
            //0x4E		Mouse_Brightness2		1.19	0x09	0x09	背灯亮度
            //0x4F		Mouse_Brightness_CRC1	1.19	0x0a	
            brightness = 0x02;
            if (buffer[0x4f] == DeviceFlashMap.GetArrayCrc(buffer, 0x4e, 0x4f))
            {
                brightness = buffer[0x4e];
            }
            //0x50		Mouse_BreathSpeed2		1.19	0x09	0x2b	背灯速度
            //0x51		Mouse_Breath_CRC_1		1.19	0x0a	
            breathSpeed = 0x02;
            if (buffer[0x51] == DeviceFlashMap.GetArrayCrc(buffer, 0x50, 0x51))
            {
                breathSpeed = buffer[0x50];
            }
        }
        public void ToBuffer(byte[] buffer)
        {
            buffer[0x4c] = mode;
            // Each checksum is taken after its value byte is stored, so the pair verifies on the
            // next Parser call.
            buffer[0x4d] = DeviceFlashMap.GetArrayCrc(buffer, 0x4c, 0x4d);
            buffer[0x4e] = brightness;
            buffer[0x4f] = DeviceFlashMap.GetArrayCrc(buffer, 0x4e, 0x4f);
            buffer[0x50] = breathSpeed;
            buffer[0x51] = DeviceFlashMap.GetArrayCrc(buffer, 0x50, 0x51);
        }
    }
}
