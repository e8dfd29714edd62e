namespace CSHIDUsb
{
    /// <summary>
    /// 按键功能映射
    /// </summary>
    public class KeyFunMap
    {
        /// <summary>
        /// Four bytes per key at 0x60 + id*4: type, value, param and checksum. With id 0..15 this
        /// spans 0x60-0x9F.
        /// </summary>
        public byte type;
        public byte value;
        public byte param;
        /// <summary>
        /// 快捷键
        /// </summary>
        public ShortcutKey shortcutKey = new ShortcutKey();

        /// <summary>
        /// 宏
        /// </summary>
        public KeyMacro keyMacro = new KeyMacro();

        public void Parser(byte[] buffer,int id)
        {
            // Zeros stay when the checksum fails. That gives type 0, so neither the shortcut area
            // nor the macro area is read.
            type = 0;
            value = 0;
            param = 0;
            //Mouse_Scroll_Up  				0x60-0x63
            //Mouse_Scroll_Down				0x64-0x67
            //Mouse_Key1_Fun   				0x68-0x6B
            //Mouse_Key2_Fun   				0x6C-0x6F
            //Mouse_Key3_Fun   				0x70-0x73
            //Mouse_Key4_Fun   				0x74-0x77
            //Mouse_Key5_Fun   				0x78-0x7B
            //Mouse_Key6_Fun   				0x7C-0x7F
            //Mouse_Vsick_Up   				0x80-0x83
            //Mouse_Vsick_Down 				0x84-0x87
            //Mouse_Vsick_Left 				0x88-0x8B
            //Mouse_Vsick_Right				0x8C-0x8f
            int startAdr = 0x60 + id * 4;
            if (buffer[startAdr + 3] == DeviceFlashMap.GetArrayCrc(buffer, startAdr, startAdr + 3))
            {
                type = buffer[startAdr];
                value = buffer[startAdr + 1];
                param = buffer[startAdr + 2];
            }
            // Type 5 reads a shortcut and type 6 a macro, both from areas indexed by the same id.
            // Other types leave both empty.
            if (type == 5)
            {
                shortcutKey.Parser(buffer, id);
            }
            else if (type == 6)
            {
                keyMacro.Parser(buffer, id);
            }
        }
        public void ToBuffer(byte[] buffer, int id)
        {
            int start = 0x60 + id * 4;
            //Mouse_Scroll_Up  				0x60-0x63
            //Mouse_Scroll_Down				0x64-0x67
            //Mouse_Key1_Fun   				0x68-0x6B
            //Mouse_Key2_Fun   				0x6C-0x6F
            //Mouse_Key3_Fun   				0x70-0x73
            //Mouse_Key4_Fun   				0x74-0x77
            //Mouse_Key5_Fun   				0x78-0x7B
            //Mouse_Key6_Fun   				0x7C-0x7F
            //Mouse_Vsick_Up   				0x80-0x83
            //Mouse_Vsick_Down 				0x84-0x87
            //Mouse_Vsick_Left 				0x88-0x8B
            //Mouse_Vsick_Right				0x8C-0x8f
            buffer[start] = type;
            buffer[start + 1] = value;
            buffer[start + 2] = param;
            buffer[start + 3] = DeviceFlashMap.GetArrayCrc(buffer, start, start + 3);
            // Only the area for the current type is written. The other area keeps whatever the
            // caller's buffer already holds.
            if (type == 5)
            {
                shortcutKey.ToBuffer(ref buffer,id);
            }
            else if (type == 6)
            {
                keyMacro.ToBuffer(ref buffer,id);
            }
        }
    }
}
