namespace BluetoothManager
{
    /// <summary>
    /// ESC/POS command sequences for font size, alignment, reset and line feed.
    /// </summary>
    class PrintOrder
    {
        /// <summary>
        /// ＜ESC＞＜!＞n  设置字体放大
        /// </summary>
        public static byte[] EnlargeFont = { 27, (byte)'!', 40 };

        /// <summary>
        /// ＜ESC＞＜!＞n  取消字体放大
        /// </summary>
        public static byte[] CancelEnlargeFont = { 27,(byte)'!' , 0 };

        /// <summary>
        /// 设置居中对齐
        /// </summary>
        public static byte[] AlignCenter = { 27, (byte)'a', 1 };//0x1b,0x61,0x01
        /// <summary>
        /// 设置左对齐
        /// </summary>
        public static byte[] AlignLeft = { 0x1b, 0x61, 0x00 };

        /// <summary>
        /// 设置右对齐
        /// </summary>
        public static byte[] AlignRight = { 0x1b, 0x61, 0x02 };
        /// <summary>
        /// 清除缓存
        /// </summary>
         public static byte[] ClearBuffer = { 27, (byte)'@' };//0x1b,0x40
         /// <summary>
         /// A single line feed byte.
         /// </summary>
         public static byte[] LineFeed = { 10 };
    }
}
