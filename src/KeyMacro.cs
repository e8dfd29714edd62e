/*
 * Reads and writes one macro slot of the flash image; the key number picks a 384-byte slot from
 * offset 768 (256*3), and slot 15 ends exactly at 6912. A slot holds a name-length byte and an
 * ASCII name from its start, a step count at start+31, five bytes per step, and right after them a
 * checksum over the count and steps. Parser clears the steps and refills them only when that
 * checksum matches.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace CSHIDUsb
{
    public class KeyMacro
    {
        ///先放1个字节的宏名称长度，插入0-30字节的宏名称
        public string name = "";

        public List<MacroContext> contexts = new List<MacroContext>();
        public void Parser(byte[] buffer,int id)
        {
            //256字节空间预留快捷键序列
            if (buffer.Length < 256*3)
            {
                return;
            }
            int start = 256*3 + id * 384;
            int crcPos = start + 31;
            // For id 1 with 2 steps: start is 1152, the count is at 1183, size is 11 and the
            // checksum is at 1194.
            int size = buffer[crcPos] * 5 +1;
            contexts.Clear();
            if (buffer[crcPos + size] == DeviceFlashMap.GetArrayCrc(buffer, crcPos, crcPos + size))
            {
                byte ln = buffer[start];
                // Only reset when the checksum matches, so a failed read leaves the earlier name
                // in place.
                name = "";

                if (ln > 0)
                {
                    byte[] nameBuffer = new byte[ln];
                    Array.Copy(buffer, start + 1, nameBuffer, 0, ln);
                    try
                    {
                        name = Encoding.ASCII.GetString(nameBuffer);
                    }
                    catch
                    {
                    }
                }
                var count = buffer[crcPos++];
                for (int i = 0; i < count; i++)
                {
                    MacroContext context = new MacroContext();
                    context.keyState = KEY_STATE.KeyUp;
                    // Top two bits 10 mean key down; any other pattern is read as key up. The low
                    // four bits give the key type, so 0x81 is a down step of type 1.
                    if ((buffer[crcPos] & 0xc0) == 0x80)
                    {
                        context.keyState = KEY_STATE.KeyDown;
                    }
                    context.type = (KEY_TYPE)(buffer[crcPos] & 0x0f);
                    context.value[0] = buffer[crcPos + 1];
                    context.value[1] = buffer[crcPos + 2];
                    // The delay is big-endian: bytes 0x01 0x2C give 300.
                    context.delay = buffer[crcPos + 3] << 8 | buffer[crcPos + 4];
                    crcPos += 5;
                    contexts.Add(context);
                }
            }

        }
        public void ToBuffer(ref byte[] buffer,int id)
        {
            int start = 256 * 3 + id * 384;
            // A name longer than 30 ASCII bytes is cut to 30, so it ends before the count at start+31.
            buffer[start] = (byte)Math.Min(name.Length, ProtocolDataParser.MAX_MACRO_NAME_LENGTH);
            int crcPos, size;
            if (name.Length > 0)
            {
                byte[] nameBuffer = Encoding.ASCII.GetBytes(name);
                Array.Copy(nameBuffer, 0, buffer, start + 1, Math.Min(nameBuffer.Length, ProtocolDataParser.MAX_MACRO_NAME_LENGTH));
            }
            crcPos = start + 31;
            buffer[crcPos++] = (byte)contexts.Count;
            size = contexts.Count * 5 + 1;
            for (int i = 0; i < contexts.Count; i++)
            {
                if (contexts[i].keyState == KEY_STATE.KeyDown)
                {
                    // 0x80 marks key down and 0x40 key up, which Parser reads back through the top
                    // two bits.
                    buffer[crcPos] = 0x80;
                }
                else
                {
                    buffer[crcPos] = 0x40;
                }
                buffer[crcPos] |= (byte)((byte)contexts[i].type & 0x0f);
                buffer[crcPos + 1] = contexts[i].value[0];
                buffer[crcPos + 2] = contexts[i].value[1];
                buffer[crcPos + 3] = (byte)(contexts[i].delay >> 8);
                buffer[crcPos + 4] = (byte)(contexts[i].delay & 0xFF);
                crcPos += 5;
            }
            // The loop moved crcPos past the steps, so it is reset to the count byte, where the
            // checksum range begins.
            crcPos = start + 31;
            buffer[crcPos + size] = DeviceFlashMap.GetArrayCrc(buffer, crcPos, crcPos + size);
        }

    }
}
