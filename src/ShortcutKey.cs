/*
 * Reads and writes one key's shortcut in a 32-byte slot at 256 + id*32, so ids 0–15 fill 256–767
 * and end where the macro slots begin. A slot holds a step count, three bytes per step, and right
 * after them a checksum over the count and steps. No delay is stored, so parsed steps get a delay
 * of 0.
 */
using System.Collections.Generic;
namespace CSHIDUsb
{
    /// <summary>
    /// 快捷键数据域，一个快捷键分配32字节。
    /// </summary>
    public class ShortcutKey{

        public List<MacroContext> contexts = new List<MacroContext>();
        public void Parser(byte[] buffer,int id)
        {
            //预留了256个静态地址空间
            if (buffer.Length < 256)
            {
                return;
            }
            int start = 256 + id * 32;
            // For id 0 with 2 steps, size is 7 and the checksum is at 263. Up to 10 steps fit the
            // slot (1 + 30 + 1 = 32).
            int size = buffer[start + 0] * 3 + 1;
            contexts.Clear();
            //数据crc校验通过
            if (buffer[start + size] == DeviceFlashMap.GetArrayCrc(buffer, start, start + size))
            {
                // The post-increment moves start past the count byte to the first step.
                byte count = buffer[start++];
                for (int i = 0; i < count; i++)
                {
                    MacroContext context = new MacroContext();
                    context.keyState = KEY_STATE.KeyUp;
                    // Top two bits 10 mean key down and any other pattern means key up; the low
                    // four bits give the type.
                    if ((buffer[start] & 0xc0) == 0x80)
                    {
                        context.keyState = KEY_STATE.KeyDown;
                    }
                    context.type = (KEY_TYPE)(buffer[start] & 0x0f);
                    context.value[0] = buffer[start + 1];
                    context.value[1] = buffer[start + 2];
                    context.delay = 0;
                    start += 3;
                    contexts.Add(context);
                }
            }
        }
        public void ToBuffer(ref byte[] buffer,int id)
        {
            int start = 256 + id * 32;
            int crcPos = start;
            int size = contexts.Count * 3 + 1;
            buffer[start++] = (byte)contexts.Count;
            for (int i = 0; i < contexts.Count; i++)
            {
                buffer[start] = 0x40;
                if (contexts[i].keyState == KEY_STATE.KeyDown)
                {
                    buffer[start] = 0x80;
                }
                buffer[start++] |= (byte)contexts[i].type;
                buffer[start++] = contexts[i].value[0];
                buffer[start++] = contexts[i].value[1];
            }
            // crcPos still holds the slot start, since start was advanced through the steps.
            buffer[crcPos + size] = DeviceFlashMap.GetArrayCrc(buffer, crcPos, crcPos + size);
        }
    }
}
