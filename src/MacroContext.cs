/*
 * Holds one shortcut or macro step: key state, key type, two value bytes and a delay.
 */
namespace CSHIDUsb
{
    public class MacroContext
    {
        public KEY_STATE keyState;
        public KEY_TYPE type;
        /// <summary>
        /// 以10MS为单位
        /// </summary>
        public int delay = 0;
        public byte[] value = new byte[2];
    }
}
