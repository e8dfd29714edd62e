/*
 * Keeps chosen byte ranges of a rebuilt flash image equal to the previous image by copying them
 * over after every section has written its fields. The only range set up is 82–95 (0x52–0x5F),
 * between the DPI light records that end at 0x51 and the key records that start at 0x60.
 */
using System.Collections.Generic;
namespace CSHIDUsb
{
    /// <summary>
    /// 存在Flash中每字节数据最高位如果为1，会影响CRC的计算导致校验失败。
    /// 这个类就是用来处理这种情况，统一在写入Flash数据前填补Flash中存在的冲突的数据，保证CRC计算正确
    /// </summary>
    public class BufferCompareFill
    {
        List<FillAdress> fillAdresses = new List<FillAdress>();
        public BufferCompareFill()
        {
            fillAdresses.Add(new FillAdress(82, 95));
        }
        /// <summary>
        /// 比较函数
        /// </summary>
        /// <param name="newData">比较后的数据</param>
        /// <param name="lastData">上一次保存的数据</param>
        public void CompareFill(byte[] newData, byte[] lastData)
        {
            for (int i=0;i<fillAdresses.Count;i++)
            {
                // Both ends are inclusive, so 82–95 copies 14 bytes, and both arrays must be at
                // least 96 bytes long.
                for(int j= fillAdresses[i].start;j<= fillAdresses[i].end;j++)
                {
                    newData[j] = lastData[j];
                }
            }
        }
    }
    public class FillAdress
    {
        public int start;
        public int end;
        public FillAdress(int _start,int _end)
        {
            start = _start;
            end = _end;
        }
    }
}
