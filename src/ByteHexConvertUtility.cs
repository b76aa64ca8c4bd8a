/*
 * Converts a hex text into bytes. StringToByteArray first checks the requested substring against
 * the text's bounds. It then checks every character with IsHexString and IsHexChar, pads an
 * odd-length run with a leading '0', and turns each character pair into one byte by looking both
 * characters up in hexBase. If asked, it reverses the bytes with ReverseArray. The static
 * constructor fills hexBase once, before any member is used, and HexBase hands out that same
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BluetoothManager
{
    /// <summary>
    /// 字节确定转换类
    /// </summary>
    public static class ByteHexConvertUtility
    {
        #region (1)字段
        //16进制数基底
        private static Dictionary<char, int> hexBase;
        #endregion

        #region (2)静态构造函数
        /// <summary>
        /// 静态构造函数
        /// </summary>
        static ByteHexConvertUtility()
        {
            // The table has 22 keys: digits, 'A'–'F' and 'a'–'f'. This is exactly the set
            // IsHexChar accepts, so every character that passes validation has a key and the
            // lookups in StringToByteArray cannot miss.
            hexBase = new Dictionary<char, int>();
            hexBase.Add('0', 0x0);
            hexBase.Add('1', 0x1);
            hexBase.Add('2', 0x2);
            hexBase.Add('3', 0x3);
            hexBase.Add('4', 0x4);
            hexBase.Add('5', 0x5);
            hexBase.Add('6', 0x6);
            hexBase.Add('7', 0x7);
            hexBase.Add('8', 0x8);
            hexBase.Add('9', 0x9);
            hexBase.Add('A', 0xA);
            hexBase.Add('B', 0xB);
            hexBase.Add('C', 0xC);
            hexBase.Add('D', 0xD);
            hexBase.Add('E', 0xE);
            hexBase.Add('F', 0xF);
            hexBase.Add('a', 0xA);
            hexBase.Add('b', 0xB);
            hexBase.Add('c', 0xC);
            hexBase.Add('d', 0xD);
            hexBase.Add('e', 0xE);
            hexBase.Add('f', 0xF);
        }
        #endregion

        #region (3)属性
        /// <summary>
        /// Hex数基底
        /// </summary>
        public static Dictionary<char, int> HexBase
        {
            // Returns the field itself, so any change a caller makes to the dictionary changes the
            // table the conversion uses.
            get { return hexBase; }
        }
        #endregion

        #region (4)转换
        /// <summary>
        /// 将16进制的字符串转换为字节数组
        /// </summary>
        /// <param name="hexString">要转换的16进制字符串</param>
        /// <param name="start">起始转换位置</param>
        /// <param name="length">转换长度</param>
        /// <param name="reverse">最终结果是否反序(使用Intel结构时就要反序)</param>
        /// <returns>转换后的字节数组</returns>
        public static byte[] StringToByteArray(string hexString,int start,int length,bool reverse)
        {
            //转换参数验证
            if (string.IsNullOrEmpty(hexString))
            {
                throw new NullReferenceException("字符串为空!");
            }
            // Bounds example with "1A2B" (length 4): start 1 and length 3 passes, because 1 + 3 =
            // 4. Start 2 and length 3 gives 5 > 4 and throws at the length check.
            if (start < 0 || start >= hexString.Length)
            {
                throw new IndexOutOfRangeException("转换的起始位置超出索引边界!");
            }
            if ( length <= 0  || start + length > hexString.Length )
            {
                throw new IndexOutOfRangeException("转换长度错误!");
            }

            //截取字符串
            string temp = hexString.Substring(start, length);
            // Working on the substring only, so padding never touches the caller's string.
            System.Text.StringBuilder newStr = new StringBuilder(temp);

            //检验是否为有效的16进制字符串
            if (!IsHexString(newStr.ToString()))
            {
                throw new InvalidOperationException("字符串转换失败,不符合16进制字符串!");
            }

            //为奇数字符，则补\'0\'
            if (newStr.ToString().Length % 2 != 0)
            {
                // Padding at the front keeps the value: "ABC" becomes "0ABC" and yields {0x0A,
                // 0xBC}.
                newStr.Insert(0, "0");
            }

            //创建字节数组
            byte[] returnBytes = new byte[newStr.Length / 2];

            //转换为BYTE
            for (int i = 0; i < newStr.Length; i += 2)
            {
                // Each pair is high nibble times 16 plus low nibble. For example, "1A" gives 1 *
                // 16 + 10 = 26.
                returnBytes[i / 2] = (byte)(HexBase[newStr[i]] * 16 + HexBase[newStr[i + 1]]);
            }

            //反序
            if (reverse)
            {
                // With reverse, {0x0A, 0xBC} becomes {0xBC, 0x0A}, putting the last pair of the
                // text first.
                returnBytes = ReverseArray<byte>(returnBytes);
            }

            //返回
            return returnBytes;
        }
        #endregion

        #region (5)辅助方法
        /// <summary>
        /// 反序一个数组
        /// </summary>
        /// <typeparam name="T">数组基类型</typeparam>
        /// <param name="data">数组</param>
        /// <returns>反序之后的数组</returns>
        public static T[] ReverseArray<T>(T[] data)
        {
            //非法参数
            if (data == null)
            {
                return null;
            }
            else
            {
                //开始反序
                T tempData;
                // Swaps in place and returns the same array. For an odd length the middle element
                // is swapped with itself. For an empty array iEnd starts at -1, so the loop body
                // never runs.
                for (int iBegin = 0, iEnd = data.Length - 1; iBegin <= iEnd ; iBegin++ , iEnd--)
                {
                    tempData = data[iBegin];
                    data[iBegin] = data[iEnd];
                    data[iEnd] = tempData;
                }
                return data;
            }
        }

        /// <summary>
        /// 判断一个字符串是否为有有效的HEX字符串
        /// </summary>
        /// <param name="hexString">要判断的字符串</param>
        /// <returns>真:是有效的Hex字符串 假:非有效Hex字符串</returns>
        public static bool IsHexString(string hexString)
        {
            // An empty string has no characters to reject and yields true.
            foreach (char c in hexString)
            {
                if (!ByteHexConvertUtility.IsHexChar(c))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 判断一个字符是不是有效的16进制数字符
        /// </summary>
        /// <param name="c">要进行判断的字符</param>
        /// <returns>真:有效的Hex数 假:无效的Hex数</returns>
        public static bool IsHexChar(char c)
        {
            //0~9
            if (c >= '0' && c <= '9')
            {
                // Only the ASCII ranges pass, so full-width digits or letters are rejected.
                return true;
            }
            //A~F
            else if (c >= 'A' && c <= 'F')
            {
                return true;
            }
            //a~f
            else if (c >= 'a' && c <= 'f')
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
