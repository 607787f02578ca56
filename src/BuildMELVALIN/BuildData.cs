/*
 * Looks up one student in the LMS database: it points DBClass at the LMS connection for the
 * current request, runs a top-1 query with the caller's condition and copies four columns into a
 * model.
 */
using System;
using System.Data;
using BuildMELVALIN.Model;
using TOOL;

namespace BuildMELVALIN
{
    /// <summary>
    /// 数据读取类
    /// </summary>
    public static class BuildData
    {
        /// <summary>
        /// 取符合条件的第一个学员，没有则返回 null
        /// </summary>
        /// <param name="strWhere">查询条件（SQL）</param>
        public static LmsStudentModel GetStudentModel(string strWhere)
        {
            // Must come first, or the query would run on the default connString database instead
            // of the LMS one.
            DBClass.connString = BuildConfig.connStringLms;
            DataTable dt = DBClass.ExecuteDataTable("select top 1 * from Student where " + strWhere);
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = dt.Rows[0];
            LmsStudentModel model = new LmsStudentModel();
            model.S_ID = Convert.ToInt32(row["S_ID"]);
            model.S_Name = row["S_Name"].ToString();
            model.S_PassWord = row["S_PassWord"].ToString();
            model.S_RealName = row["S_RealName"].ToString();
            return model;
        }
    }
}
