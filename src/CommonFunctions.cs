namespace PresenSota
{
    /// <summary>
    /// 共通関数
    /// </summary>
    public static class CommonFunctions
    {
        /// <summary>
        /// 文字列全体が Int32 の数値かどうか
        /// </summary>
        /// <param name="text">調べる文字列</param>
        /// <returns>数値なら true</returns>
        public static bool IsNumericInt(string text)
        {
            int value;
            return int.TryParse(text, out value);
        }
    }
}
