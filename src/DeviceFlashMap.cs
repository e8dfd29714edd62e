/*
 * Turns a 6912-byte mouse flash image into section objects and back, and builds the data for
 * writing changes. Parser keeps a copy of the image and creates the DPI and key objects, so it
 * must run before ToBuffer or Update, which use them. ToBuffer rebuilds an image from the
 * sections. Update compares that image with the last one, packs the differing spans into 10-byte
 * packets, passes both images to the writer and then stores the new image as the last one.
 */
using System;
using System.Collections.Generic;
namespace CSHIDUsb
{
    /// <summary>
    /// 该类主要负责将鼠标flash数据按地址建立数据映射关系
    /// </summary>
    public class DeviceFlashMap
    {
        public const int USB_PACKET_DATA_SIZE = 10;
        public const int MAX_FLASH_SIZE = 6912;
        public const int MAX_KEY_COUNT = 16;
        public const int MAX_DPI_LEVEL = 8;

        public MouseConfig mouseConfig = new MouseConfig();
        public DPIConfig[] dpiConfigs = new DPIConfig[MAX_DPI_LEVEL];
        public DPILed dpiLed = new DPILed();
        public LedBar ledBar = new LedBar();
        public ShortcutKey shortcutKey = new ShortcutKey();
        public KeyFunMap[] keyFunMap = new KeyFunMap[MAX_KEY_COUNT];

        private BufferCompareFill bufferCompareFill = new BufferCompareFill();
        /// <summary>
        /// 该数组主要用来存储前一次flash数据，制作差异包时使用
        /// </summary>
        public byte[] lastFlashData = new byte[MAX_FLASH_SIZE];
        /// <summary>
        /// 将读取到的flash数据按映射关系parser到对应数据类中
        /// </summary>
        /// <param name="buffer"></param>
        public void Parser(byte[] buffer)
        {
            // The buffer must hold at least 6912 bytes or the copy throws.
            Array.Copy(buffer, 0, lastFlashData, 0, MAX_FLASH_SIZE);
            mouseConfig.Parser(buffer);
            for (int i = 0; i < MAX_DPI_LEVEL; i++)
            {
                dpiConfigs[i] = new DPIConfig();
                dpiConfigs[i].Parser(buffer, i);
            }
            dpiLed.Parser(buffer);
            ledBar.Parser(buffer);
            for (int i = 0; i < MAX_KEY_COUNT; i++)
            {
                keyFunMap[i] = new KeyFunMap();
                keyFunMap[i].Parser(buffer, i);
            }
        }

        public List<byte[]> Update()
        {
            List<byte[]> list = new List<byte[]>();
            byte[] buffer = ToBuffer();

            for (int i = 0; i < buffer.Length; i++)
            {
                if (buffer[i] != lastFlashData[i])
                {
                    // On a difference at i, the packet takes bytes i to i+9, padded with 0xff past
                    // the end, and the loop skips the rest of that span; differences at 100 and
                    // 105 give one packet, and scanning resumes at 110.
                    byte[] packet = new byte[USB_PACKET_DATA_SIZE];
                    for (int j = 0; j < USB_PACKET_DATA_SIZE; j++)
                    {
                        packet[j] = 0xff;
                    }
                    if (i + USB_PACKET_DATA_SIZE < buffer.Length)
                    {
                        Array.Copy(buffer, i, packet, 0, USB_PACKET_DATA_SIZE);
                    }
                    else
                    {
                        Array.Copy(buffer, i, packet, 0, buffer.Length - i);
                    }
                    list.Add(packet);
                    i += USB_PACKET_DATA_SIZE - 1;
                }
            }
            // Called before lastFlashData is overwritten, so the writer still sees the old image
            // next to the new one.
            UsbWriteReader.WriteDiffenceFalshData(buffer, lastFlashData, buffer.Length);
            Array.Copy(buffer, 0, lastFlashData, 0, buffer.Length);
            return list;
        }
        /// <summary>
        /// 根据已建立的内存映射关系，将既有的sdk数据转为flash格式数据，然后通过更新功能写入到鼠标
        /// </summary>
        /// <returns>返回转换后的flash数据</returns>
        public byte[] ToBuffer()
        {
            byte[] buffer = new byte[MAX_FLASH_SIZE];
            for(int i=0;i< MAX_FLASH_SIZE; i++)
            {
                // Bytes that no section writes stay 0xff, except those CompareFill then copies
                // from the last image.
                buffer[i] = 0xff;
            }
            mouseConfig.ToBuffer(buffer);
            for(int i=0;i< MAX_DPI_LEVEL; i++)
            {
                dpiConfigs[i].ToBuffer(buffer, i);
            }
            dpiLed.ToBuffer(buffer);
            ledBar.ToBuffer(buffer);
            for (int i = 0; i < MAX_KEY_COUNT; i++)
            {
                keyFunMap[i].ToBuffer(buffer, i);
            }
            
            if(lastFlashData!=null)
            {
                bufferCompareFill.CompareFill(buffer, lastFlashData);
            }
            return buffer;
        }

        /// <summary>
        /// Adds bytes start to end-1 with wrap-around and returns 0x55 minus the sum, mod 256. One
        /// byte 0x01 gives 0x54, an empty range gives 0x55, and an erased 0xff byte gives 0x56, so
        /// a 2-byte record left at 0xff 0xff fails its check.
        /// </summary>
        public static byte GetArrayCrc(byte[] array, int start, int end)
        {
            byte crc =0;
            for (int i = start; i < end; i++)
            {
                crc += array[i];
            }
            return (byte)(0x55 - crc);
        }
    }
}
