/*
 * Pads or truncates strings to a display width in which characters above U+00FF count as two
 * columns and all others as one, aligning left, right or center. Also checks that a string is an
 * 11-digit mobile number starting with one of a fixed set of prefixes.
 */
using System.Text.RegularExpressions;

namespace RalneLio.CE
{
    /// <summary>
    /// 字符操作
    /// </summary>
    public class TextManager
    {
        /// <summary>
        /// 单字节字符的最大值(255)，大于此值的字符按2个宽度计算
        /// </summary>
        private const char MAX_BYTE_CHAR = 'ÿ';

        #region 截取字符
        /// <summary>
        /// 将source左对齐，右侧补空格或截断为count个位数的值（中文2个字节；英文1个字节）
        /// </summary>
        /// <param name="source">值</param>
        /// <param name="count">长度</param>
        public static string PadLeft(string source, int count)
        {
            // A null or empty source gives count spaces; a negative count here throws
            // ArgumentOutOfRangeException from String.PadRight.
            if (string.IsNullOrEmpty(source))
                return string.Empty.PadRight(count);

            for (int i = 0; i < source.Length; i++)
            {
                // Example: count 3 with source "中文": '中' leaves 1 and '文' leaves -1, so the result
                // is "中" plus one space to fill the odd column.
                count -= (source[i] > MAX_BYTE_CHAR) ? 2 : 1;
                if (count <= 0)
                {
                    if (count == 0)
                        return source.Substring(0, i + 1);
                    else
                        return source.Substring(0, i) + ' ';
                }
            }
            // A source narrower than count is padded with the leftover width; "ab" with count 5
            // gets three spaces.
            return source + new string(' ', count);
        }

        /// <summary>
        /// 将source右对齐，左侧补空格或截断为count个位数的值（中文2个字节；英文1个字节）
        /// </summary>
        /// <param name="source">值</param>
        /// <param name="count">长度</param>
        public static string PadRight(string source, int count)
        {
            if (string.IsNullOrEmpty(source))
                return string.Empty.PadLeft(count);

            for (int i = 0; i < source.Length; i++)
            {
                count -= (source[i] > MAX_BYTE_CHAR) ? 2 : 1;
                if (count <= 0)
                {
                    if (count == 0)
                        return source.Substring(0, i + 1);
                    else
                        return ' ' + source.Substring(0, i);
                }
            }
            return new string(' ', count) + source;
        }

        /// <summary>
        /// 先将source左右侧插入空格，后取出count个位数的值（中文2个字节；英文1个字节）
        /// </summary>
        /// <param name="source">值</param>
        /// <param name="count">长度</param>
        public static string Pad(string source, int count)
        {
            if (string.IsNullOrEmpty(source))
                return string.Empty.PadLeft(count);

            int i;
            for (i = 0; i < source.Length; i++)
            {
                count -= (source[i] > MAX_BYTE_CHAR) ? 2 : 1;
                if (count <= 0)
                {
                    if (count == 0)
                        return source.Substring(0, i + 1);
                    else
                        return source.Substring(0, i) + ' ';
                }
            }
            // The leftover width is split evenly and an odd remainder adds one space on the right;
            // "ab" with count 5 leaves 3 and gives " ab  ".
            i = count / 2;
            source = new string(' ', i) + source + new string(' ', i);
            return count % 2 != 0 ? source + ' ' : source;
        }
        #endregion

        /// <summary>
        /// 检查手机号码是否合法
        /// </summary>
        /// <param name="cellphone">手机号码</param>
        /// <returns>号码合法返回true，号码异常返回false</returns>
        public static bool CheckCellphone(string cellphone)
        {
            // Accepts exactly 11 digits starting with one of the listed three-digit prefixes; a
            // null argument throws ArgumentNullException from Regex.IsMatch.
            return Regex.IsMatch(cellphone, @"^(13[0-9]|15[012356789]|17[678]|18[0-9]|14[57])[0-9]{8}$");
        }
    }
}
