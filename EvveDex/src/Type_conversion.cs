/*
 * Static helpers that turn a 24-bit integer into three big-endian bytes and back, format byte
 * arrays as space-separated decimal or hex text, and lay GB2312 text into a fixed 64-byte field
 * padded with spaces.
 */
using System;
using System.Text;

namespace EvveDex
{
    class Type_conversion
    {
        /// <summary>
        /// 整形转换 三位byte数
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public static byte[] intToByte(int i)
        {
            byte[] targets = new byte[3];
            // Big-endian low 24 bits; for example, 70000 (0x011170) gives {0x01, 0x11, 0x70}, and
            // any higher bits are dropped.
            targets[2] = (byte)(0xFF & i);
            targets[1] = (byte)((0xFF00 & i) >> 8);
            targets[0] = (byte)((0xFF0000 & i) >> 16);
            return targets;
        }

        public static int bytesToInt(byte[] bytes)
        {
            // Reads only the first three bytes, so the array needs at least three; the result lies
            // in 0 to 16777215.
            int addr = bytes[2] & 0xFF;
            addr |= ((bytes[1] << 8) & 0xFF00);
            addr |= ((bytes[0] << 16) & 0xFF0000);
            return addr;
        }
        /// <summary>
        ///字节数组转换成字符串  十进制
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>  
        public static string ByteToString(byte[] data)
        {
            string result = "";
            string s = "";
            for (int i = 0; i < data.Length; i++)
            {
                // For example, {1, 255} gives "1 255", and an empty array gives "".
                result = result + s + data[i];
                s = " ";
            }
            return result;
        }
        /// <summary>
        ///字节数组转换成字符串  十六进制
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>  
        public static string ByteToString16(byte[] data)
        {
            string result = "";
            string s = "";
            for (int i = 0; i < data.Length; i++)
            {
                // Lowercase two-digit hex; for example, {10, 255} gives "0a ff".
                result = result + s + Convert.ToString(data[i], 16).PadLeft(2, '0');
                s = " ";

            }
            return result;
        }
        /// <summary>
        /// 调整第一个汉字位置
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] FillStr(string str)
        {

            byte[] mBytes = new byte[64];

            short wordLength = 0;
            byte[] strBytes = System.Text.Encoding.GetEncoding("gb2312").GetBytes(str);
            // Empty input puts a space here, so the result is 64 spaces.
            mBytes[0] = strBytes.Length > 0 ? strBytes[0] : (byte)0x20;  //首位自动对齐

            for (int i = 1; i < strBytes.Length; i++)  //从第二位开始接收
            {
                wordLength++;
                // Output stops at 64 bytes, so longer input is cut off.
                if (wordLength >= 64)    //循环赋值64位
                    break;
                //逢双偶数位判断  输入全英文将无法调整
                if (strBytes[i - 1] < 128 && strBytes[i] > 128 && wordLength % 2 == 1)  //仅限于英文+空格+繁体调整
                {
                    // When a byte above 128 follows an ASCII byte at an odd offset, a space is
                    // inserted so the two-byte character starts on an even offset; "a" followed by
                    // one Chinese character gives 'a', a space, then the character's two bytes at
                    // offsets 2 and 3.
                    mBytes[wordLength] = 0x20;      //如果字母不在偶数点位的话，就将后面直接的基础代码数字前边添加一个空格，用于换行
                    wordLength++;
                    if (wordLength >= 64)
                        break;
                    mBytes[wordLength] = strBytes[i];
                }
                else
                {
                    mBytes[wordLength] = strBytes[i];
                }
 
            }
            // Steps past the last written byte so the padding starts right after it.
            wordLength++;
           
            for (; wordLength < 64; wordLength++)
                mBytes[wordLength] = 0x20;



            return mBytes;
        }

    }
}
