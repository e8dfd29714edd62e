/*
 * Reads and writes one DPI level's settings in a flash image, using the level number to pick two
 * 4-byte records: one for X, Y and an extra DPI byte, and one for an RGB colour. Each record ends
 * in a checksum from DeviceFlashMap.GetArrayCrc. Parser keeps its 0xff or 0 defaults when that
 * checksum fails, and ToBuffer writes the checksum after the data it covers.
 */
namespace CSHIDUsb
{
    public class DPIConfig
    {
        public byte xDPI;
        public byte yDPI;
        public byte DPIex;
        public byte[] color = new byte[3];

        public void Parser(byte[] buffer,int id)
        {
            xDPI = 0xff;
            yDPI = 0xff;
            DPIex = 0;
            // Levels sit 4 bytes apart: id 2 gives start 0x14, so its checksum is at 0x17, and ids
            // 0–7 fill 0x0c–0x2b.
            int start = 0x0c + id * 4;
            //		12			Mouse_DPI_X1		1.19		0x08 bit7控制DPIData.xMoviment.decimal的最高位,0x80的时候会乘以10
            //		13			Mouse_DPI_Y1		1.19		0x08 bit6控制DPIData.xMoviment.decimal的最高位,0x80的时候会乘以10
            //		14			Mouse_DPI_Ex1		1.19		0x08 参考X，DPIData.xMoviment.decimal最高位的设置，根据情况可能会乘以10
            //		15			Mouse_DPI_CRC1		1.19		0x08

            if (buffer[start + 3] == DeviceFlashMap.GetArrayCrc(buffer, start, start + 3))
            {
                xDPI = buffer[start + 0];
                yDPI = buffer[start + 1];
                DPIex = buffer[start + 2];
            }
            color[0] = 0xff;
            color[1] = 0xff;
            color[2] = 0xff;
            // Colour records use the same stride from 0x2c, so ids 0–7 fill 0x2c–0x4b.
            start = 0x2c + id * 4;
            //		44			Mouse_DPI_R1		1.19		0x08
            //		45			Mouse_DPI_G1		1.19		0x08 
            //		46			Mouse_DPI_B1		1.19		0x08 
            //		47			Mouse_DPI_CRC1		1.19		0x08 
            if (buffer[start + 3] == DeviceFlashMap.GetArrayCrc(buffer, start, start + 3))
            {
                color[0] = buffer[start + 0];
                color[1] = buffer[start + 1];
                color[2] = buffer[start + 2];
            }
        }

        public void ToBuffer(byte[] buffer, int id)
        {
            int start = 0x0c + id * 4;
            buffer[start + 0] = xDPI;
            buffer[start + 1] = yDPI;
            buffer[start + 2] = DPIex;
            // Computed only after the three data bytes are written, since the checksum covers
            // them.
            buffer[start + 3] = DeviceFlashMap.GetArrayCrc(buffer, start, start + 3);
            start = 0x2c + id * 4;
            buffer[start + 0] = color[0];
            buffer[start + 1] = color[1];
            buffer[start + 2] = color[2];
            buffer[start + 3] = DeviceFlashMap.GetArrayCrc(buffer, start, start + 3);
        }
    }
}
