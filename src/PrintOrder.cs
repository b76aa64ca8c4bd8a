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
        public static byte[] ztfd = { (byte)27, (byte)'!', (byte)40 };

        /// <summary>
        /// ＜ESC＞＜!＞n  取消字体放大
        /// </summary>
        public static byte[] qxztfg = { (byte)27,(byte)'!' , (byte)00 };

        /// <summary>
        /// 设置居中对齐
        /// </summary>
        public static byte[] zfjz = { (byte)27, (byte)'a', (byte)01 };//0x1b,0x61,0x01
        /// <summary>
        /// 设置左对齐
        /// </summary>
        public static byte[] zfzdq = { 0x1b, 0x61, 0x00 };

        /// <summary>
        /// 设置右对齐
        /// </summary>
        public static byte[] zfydq = { 0x1b, 0x61, 0x02 };
        /// <summary>
        /// 清除缓存
        /// </summary>
         public static byte[] qchc = { (byte)27, (byte)'@' };//0x1b,0x40
         /// <summary>
         /// A single line feed byte.
         /// </summary>
         public static byte[] hh = { (byte)10 };
    }
}
