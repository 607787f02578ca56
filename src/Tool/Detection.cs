/*
 * Removes quotes, angle brackets, semicolons, ampersands, backslashes and SQL comment markers from
 * input; null or empty input comes back unchanged.
 */
using System.Text.RegularExpressions;

namespace TOOL
{
    /// <summary>
    /// 用户输入检测类
    /// </summary>
    public static class Detection
    {
        /// <summary>
        /// 去掉输入中可能破坏SQL语句或页面标记的符号
        /// </summary>
        public static string replacebiaoji(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            return Regex.Replace(str, @"['""<>;&\\]|--|/\*|\*/", "");
        }
    }
}
