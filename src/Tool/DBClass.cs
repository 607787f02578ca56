/*
 * Runs SQL Server commands and queries for the site, each on a fresh connection built from
 * connString, which a request can switch to another database through HttpContext.Items without
 * affecting other requests.
 */
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace TOOL
{
    /// <summary>
    /// 数据库访问类（SQL Server）
    /// </summary>
    public static class DBClass
    {
        /// <summary>
        /// Read once, when the class is first used; a missing connString entry makes that first use
        /// fail.
        /// </summary>
        private static readonly string defaultConnString = ConfigurationManager.ConnectionStrings["connString"].ConnectionString;

        /// <summary>
        /// 当前请求使用的连接字符串，默认为 Web.config 中的 connString；改动只对本次请求有效
        /// </summary>
        public static string connString
        {
            // Falls back to the default when there is no current request, or when the item is
            // absent or not a string.
            get { return (HttpContext.Current == null ? null : HttpContext.Current.Items["connString"] as string) ?? defaultConnString; }
            set { HttpContext.Current.Items["connString"] = value; }
        }

        /// <summary>
        /// 执行语句或存储过程，返回影响的行数；输出参数的值写回 pa
        /// </summary>
        public static int ExecuteNonQuery(string cmdText, SqlParameter[] pa, CommandType cmdType)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            using (SqlCommand cmd = new SqlCommand(cmdText, conn))
            {
                cmd.CommandType = cmdType;
                if (pa != null)
                {
                    cmd.Parameters.AddRange(pa);
                }
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行查询，返回结果表
        /// </summary>
        public static DataTable ExecuteDataTable(string cmdText)
        {
            DataTable dt = new DataTable();
            // Fill opens and closes the connection itself; an empty result gives a table with no
            // rows, not null.
            using (SqlDataAdapter da = new SqlDataAdapter(cmdText, connString))
            {
                da.Fill(dt);
            }
            return dt;
        }
    }
}
