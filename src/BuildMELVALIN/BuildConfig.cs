using System.Configuration;

namespace BuildMELVALIN
{
    /// <summary>
    /// 站点配置
    /// </summary>
    public static class BuildConfig
    {
        /// <summary>
        /// 学员与考试（LMS）库的连接字符串
        /// </summary>
        public static readonly string connStringLms = ConfigurationManager.ConnectionStrings["connStringLms"].ConnectionString;
    }
}
