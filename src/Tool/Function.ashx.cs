/*
 * Answers the single CheckPaperExist action. It verifies a student's credentials through the
 * Student_Login stored procedure, then checks whether that student has already submitted the
 * requested test paper. If not, it returns an exam link that GetExamUrl builds from the paper's
 * database row. Replies use the same {"Status","Return"} text form, UTF-8 text/plain body and
 * headers as the login handler. The class does not implement IRequiresSessionState, and none of
 * its methods read or write session. The remaining static members check phone, zip, email, length
 * and ID-number formats and post form data to a URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Web;
using BuildMELVALIN;
using System.Web.SessionState;
using TOOL;
using System.Data;
using System.Data.SqlClient;
using BuildMELVALIN.Model;

namespace MELVALIN
{
    /// <summary>
    /// Function 的摘要说明
    /// </summary>
    public class Function : IHttpHandler
    {

        /// <summary>
        /// Every outcome, thrown exceptions included, ends as one text body, with Status -1 marking
        /// rejected or failed requests.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string returnStr = "";
            try
            {
                string func = context.Request["func"];
                if (!string.IsNullOrEmpty(func))
                {
                    switch (func)
                    {
                        ////////获取用户是否存在//////
                        case "CheckPaperExist":
                            // A missing paperid is not rejected here and is passed on as null.
                            returnStr = CheckPaper(context.Request["user"], context.Request["pwd"], context.Request["paperid"]);
                            break;
                        ////////////////验证是否存在的结束处///////
                        default:
                            // Any func other than CheckPaperExist gets the invalid-parameter
                            // reply.
                            returnStr = "{\"Status\":\"-1\",\"Return\":\"非法参数\"}";
                            break;
                    }
                }
                else
                {
                    returnStr = "{\"Status\":\"-1\",\"Return\":\"非法参数\"}";
                }
            }
            catch (Exception ex1)
            {
                // Exceptions from CheckPaper end up here with their Message as Return. Examples
                // are a FormatException from parsing the procedure output, or a
                // NullReferenceException when the returned ID has no Student row.
                returnStr = "{\"Status\":\"-1\",\"Return\":\"" + ex1.Message + "\"}";
            }
            context.Response.Clear();
            context.Response.ContentEncoding = System.Text.Encoding.UTF8;
            context.Response.ContentType = "text/plain";
            //解决控件相同域下JS交互问题，不存在跨域安全问题带来影响
            context.Response.AddHeader("Access-Control-Allow-Origin", "*");
            context.Response.Write(returnStr);
            // Response.End raises ThreadAbortException to stop the request, so it sits after the
            // try block and stays out of the catch above.
            context.Response.End();
        }

        #region 验证是否存在该试卷并返回

        /// <summary>
        /// 验证是否存在该试卷并返回
        /// </summary>
        /// <param name="userStr">用户名</param>
        /// <param name="pwdStr">密码</param>
        /// <param name="paperID">试卷ID</param>
        /// <returns></returns>
        protected string CheckPaper(string userStr, string pwdStr, string paperID)
        {
            //定义返回值
            string returnStr = string.Empty;
            // Both credentials must be non-empty, while paperID is left for the queries to judge.
            if (!string.IsNullOrEmpty(userStr) && !string.IsNullOrEmpty(pwdStr))
            {
                SqlParameter[] pa = new SqlParameter[]{
				new SqlParameter("@StudentName",SqlDbType.NVarChar, 50),
				new SqlParameter("@StudentPassword", SqlDbType.NVarChar, 50),
				new SqlParameter("@ReturnCode", SqlDbType.Int)};
                pa[0].Value = userStr;
                pa[1].Value = pwdStr;
                // @ReturnCode is filled by the procedure; a positive value is the student ID.
                pa[2].Direction = ParameterDirection.Output;
                // GetExamUrl sets no connection string of its own, so its query runs on the one
                // assigned here. It must therefore be called after this line.
                DBClass.connString = BuildConfig.connStringLms;
                DBClass.ExecuteNonQuery("Student_Login", pa, CommandType.StoredProcedure);
                returnStr = pa[2].Value.ToString();
                //返回的是用户ID则登录成功，否则登录失败
                if (int.Parse(returnStr) > 0)
                {
                    LmsStudentModel modelTemp = BuildData.GetStudentModel("S_ID='" + returnStr + "'");
                    // A null paperID stays null, and concatenating null gives an empty literal, so
                    // both lookups then search for the key ''.
                    string paperIDSql = paperID == null ? null : paperID.Replace("'", "''");
                    // Fetches the user's record for this paper, if any, including the
                    // TestPaperSubStatus flag checked below.
                    DataTable dtTemp = DBClass.ExecuteDataTable("select TestPaAddPeople,TestPaperSubStatus,TestPaBelongProject,(select CT_Belong_CT_ID From Class_Type where Class_Type.CT_ID = New_View_User_TestPaper.TestPaBelongProject) As FarBelongProject from New_View_User_TestPaper where TestPaPKID ='" + paperIDSql + "' And UserPKID = '" + modelTemp.S_ID + "'");
                    //判断试卷表中是否已存在该试卷
                    if (dtTemp.Rows.Count > 0)
                    {
                        //判断返回的状态，True为答题已提交
                        if (dtTemp.Rows[0]["TestPaperSubStatus"].ToString().Trim() == "True")
                        {
                            // A bit column reads as "True" once answers are submitted, which gives
                            // Status 0. "False" and a missing row both go on to GetExamUrl.
                            returnStr = "{\"Status\":\"0\",\"Return\":\"请勿重复答题！\"}";
                        }
                        else
                        {
                            returnStr = GetExamUrl(paperID);
                        }
                    }
                    else
                    {
                        returnStr = GetExamUrl(paperID);
                    }
                }
                else
                {
                    // Student_Login returned zero or less, so the credentials did not match.
                    returnStr = "{\"Status\":\"-1\",\"Return\":\"用户名或密码不正确\"}";
                }
            }
            else
            {
                returnStr = "{\"Status\":\"-1\",\"Return\":\"非法参数\"}";
            }
            return returnStr;
        }
        #endregion

        #region 拼接出url链接地址返回

        /// <summary>
        /// 拼接出url链接地址
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        protected string GetExamUrl(string paperID)
        {
            // Looks the paper up by key among papers with TestPaIsUse = 1. A paper that is missing
            // or not in use gets the illegal-request reply.
            string returnStr = string.Empty;
            string paperIDSql = paperID == null ? null : paperID.Replace("'", "''");
            // DoCount is the number of rows for this paper in New_TestPaper_User_TBL.
            DataTable dtTemp = DBClass.ExecuteDataTable("select *,(select Count(*) from New_TestPaper_User_TBL Where TestPaperPKID = New_View_TestPaper_TBL.TestPaPKID) As DoCount from New_View_TestPaper_TBL where TestPaPKID='" + paperIDSql + "' and TestPaIsUse = 1");
            if (dtTemp.Rows.Count > 0)
            {
                // The link carries the paperID as given in keyVal, the row's CT_Belong_CT_ID in
                // numval and its TestPaBelongProject in Pro.
                string str = "http://www.exam-portal.example/exam/setdatatest.asp?keyVal=" + paperID + "&numval=" + dtTemp.Rows[0]["CT_Belong_CT_ID"].ToString() + "&Pro=" + dtTemp.Rows[0]["TestPaBelongProject"].ToString();
                // Status 1 with the link as Return tells the client to open the exam.
                returnStr = "{\"Status\":\"1\",\"Return\":\"" + str + "\"}";
            }
            else
            {
                returnStr = "{\"Status\":\"-1\",\"Return\":\"非法试卷请求\"}";
            }
            return returnStr;
        }
        #endregion
        #region 输入是否为移动电话号码    
        /// <summary>   
        /// 输入是否为移动电话号码    
        /// <para>中国移动：China Mobile</para>   
        /// <para>134/135/136/137/138/139/147/150/151/152/157/158/159/178/182/183/184/187/188</para>   
        /// <para>中国联通：China Unicom</para>   
        /// <para>130/131/132/145/155/156/185/186/18</para>   
        /// <para>中国电信：China Telecom</para>   
        /// <para>133/153/180/181/189 </para>   
        /// <para>虚拟运营商：176/177  </para>   
        /// <para>卫星通信：1349          </para>   
        /// </summary>   
        /// <param name="input">源内容</param>   
        /// <returns>是否验证通过</returns>    
        public static bool IsMobilePhoneNumber(string input)
        {
            // Takes an optional (86), (+86), 86 or +86 prefix, an optional 0, then eleven digits
            // starting with 1 and one of 3, 4, 5, 7, 8. "+8615012345678" matches, and a null input
            // throws.
            string pattern = @"^(\((\+)?86\)|((\+)?86)?)0?1[34578]\d{9}$";
            return System.Text.RegularExpressions.Regex.IsMatch(input, pattern);
        }
        #endregion

        #region 输入是否为电话号码    
        /// <summary>   
        /// 输入是否为电话号码    
        /// <para>区号：3位或4位</para>   
        /// <para>电话号码：7位或8位</para>   
        /// <para>如：(010)88886666，(0510)6789999-123</para>   
        /// </summary>   
        /// <param name="input">源内容</param>   
        /// <returns>是否验证通过</returns>    
        public static bool IsTelePhoneNumber(string input)
        {
            // A three-digit area code pairs with eight digits and a four-digit one with seven,
            // with an optional -ddd extension. "021 12345678" passes, while "0571-12345678" does
            // not.
            string pattern = @"^(((\(0\d{2}\)|0\d{2})[- ]?)?\d{8}|((\(0\d{3}\)|0\d{3})[- ]?)?\d{7})(-\d{3})?$";
            return System.Text.RegularExpressions.Regex.IsMatch(input, pattern);
        }
        #endregion

        #region 输入是否为电话号码、手机号码

        /// <summary>   
        /// 输入是否为电话号码、手机号码
        /// <para>移动电话参考：IsMobilePhoneNumber</para>   
        /// <para>固定电话：由区号和电话号码组成</para>   
        /// <para>手机号码：11位</para>   
        /// <para>如：(010)88886666，(0510)6789999-123</para>   
        /// </summary>   
        /// <param name="input">源内容</param>   
        /// <returns>是否验证通过</returns>    
        public static bool IsPhoneNumber(string input)
        {
            // Passes when either the mobile or the fixed-line alternative matches the whole input.
            string pattern = @"^(\((\+)?86\)|((\+)?86)?)0?1[34578]\d{9}$|^(((\(0\d{2}\)|0\d{2})[- ]?)?\d{8}|((\(0\d{3}\)|0\d{3})[- ]?)?\d{7})(-\d{3})?$";
            return System.Text.RegularExpressions.Regex.IsMatch(input, pattern);
        }
        #endregion

        #region 输入是否为邮政编码
        /// <summary>   
        /// 输入是否为邮政编码
        /// </summary>   
        /// <param name="input">源内容</param>   
        /// <returns>是否验证通过</returns>    
        public static bool IsZipCode(string input)
        {
            // Input must be exactly six characters; null throws here.
            if (input.Length != 6)
            {
                return false;
            }
            int number;
            if (int.TryParse(input, out number))
            {
                return true;
            }
            return false;
        }
        #endregion

        #region 输入是否为Email地址    
        /// <summary>   
        /// 输入是否为Email地址
        /// </summary>   
        /// <param name="input">源内容</param>   
        /// <returns>是否验证通过</returns>    
        public static bool IsEmail(string input)
        {
            // The part after @ must contain a dot followed by letters or digits at the end.
            string pattern = @"^([\w-\.]+)@([\w-\.]+)(\.[a-zA-Z0-9]+)$";
            return System.Text.RegularExpressions.Regex.IsMatch(input, pattern);
        }
        #endregion

        #region 字符串的长度是否在某个范围内，中文、英文、符号都算一个字符
        /// <summary>   
        /// 字符串的长度是否在某个范围内，中文、英文、符号都算一个字符
        /// <para>示例：判断某字符串否在1-5字符之间</para>
        /// <para>例如：abc，１２３　都返回true</para>
        /// <para>IsStringLength(input, 1, 5) 返回True</para>
        /// </summary>   
        /// <param name="input">源内容</param>   
        /// <param name="lengthBegin">字符长度开始</param>   
        /// <param name="lengthEnd">字符长度结束</param>   
        /// <returns>是否验证通过</returns>    
        public static bool IsStringLength(string input, int lengthBegin, int lengthEnd)
        {
            // Bounds are inclusive and count UTF-16 code units.
            if (input.Length >= lengthBegin && input.Length <= lengthEnd)
            {
                return true;
            }
            return false;
        }

        /// <summary>   
        /// 字符串的长度是否在某个范围内，中文、英文、符号都算一个字符
        /// <para>示例：判断某字符串否在1-5字符之间，允许包括数字,中文,字母</para>
        /// <para>IsStringLengthByInclude(input, false, false, false, 1, 5) 返回false</para>
        /// </summary>   
        /// <param name="input">源内容</param>   
        /// <param name="withEnglishCharacter">是否允许字母</param>   
        /// <param name="withNumber">是否允许数字</param>   
        /// <param name="withChineseCharacter">是否允许中文</param>   
        /// <param name="lengthBegin">字符长度开始</param>   
        /// <param name="lengthEnd">字符长度结束</param>   
        /// <returns>是否验证通过</returns>    
        public static bool IsStringLengthByInclude(string input, bool withEnglishCharacter, bool withNumber, bool withChineseCharacter, int lengthBegin, int lengthEnd)
        {
            // With no character class enabled, the result is false without building a pattern.
            if (!withEnglishCharacter && !withNumber && !withChineseCharacter)
            {
                return false;
            }
            StringBuilder pattern = new StringBuilder();
            pattern.Append("^[");
            if (withEnglishCharacter)
            {
                pattern.Append("a-zA-Z");
            }

            if (withNumber)
            {
                pattern.Append("0-9");
            }

            if (withChineseCharacter)
            {
                pattern.Append(@"\u4E00-\u9FA5");
            }
            pattern.Append("]{" + lengthBegin + "," + lengthEnd + "}$");

            return System.Text.RegularExpressions.Regex.IsMatch(input, pattern.ToString());
        }
        #endregion

        #region 输入是否为15位身份证号
        /// <summary>
        /// 输入是否为15位身份证号
        /// <para>示例：110101750101001*</para>
        /// </summary>
        /// <param name="input">源内容</param>
        /// <returns>是否验证通过</returns>
        public static bool IsIDCard15(string input)
        {
            long temp = 0;
            // The parsed value must print back as 15 digits, which rules out a leading zero or
            // sign.
            if (!long.TryParse(input, out temp) || temp.ToString().Length != 15)
            {
                //模式1：验证全为数字
                return false;
            }
            //前两位为省份代码
            string provinceCodes ="11,12,13,14,15,21,22,23,31,32,33,34,35,36,37,41,42,43,44,45,46,50,51,52,53,54,61,62,63,64,65,71,81,82,91,";
            // The trailing comma makes the two-character prefix match a whole entry of the list.
            if (!provinceCodes.Contains(input.Remove(2)+ ","))
            {
                return false;
            }
            //格式化时间
            string dateTimeStr = input.Substring(6, 6).Insert(4, "/").Insert(2, "/");
            DateTime dt;
            // YYMMDD from index 6 becomes YY/MM/DD and is parsed with the current culture.
            if (!DateTime.TryParse(dateTimeStr, out dt))
            {
                return false;
            }
            return true;//以上皆可验证通过
        }
        #endregion

        #region 输入是否为18位身份证号
        /// <summary>
        /// 输入是否为18位身份证号
        /// <para>示例：11010119491231002X</para>
        /// </summary>
        /// <param name="input">源内容</param>
        /// <returns>是否验证通过</returns>
        public static bool IsIDCard18(string input)
        {
            // Checks run in this order: 17 digits with no leading zero, a final digit or x/X, the
            // province, the date, then the check character. Remove(17) throws on input shorter
            // than 17 characters.
            long temp = 0;
            //验证前17位为数字
            if (!long.TryParse(input.Remove(17), out temp) || temp.ToString().Length != 17 || !long.TryParse(input.Replace('x', '0').Replace('X', '0'), out temp))
            {
                return false;
            }
            //前两位为省份代码
            string provinceCodes = "11,12,13,14,15,21,22,23,31,32,33,34,35,36,37,41,42,43,44,45,46,50,51,52,53,54,61,62,63,64,65,71,81,82,91,";
            if (!provinceCodes.Contains(input.Remove(2) + ","))
            {
                return false;
            }
            //格式化时间
            string dateTimeStr = input.Substring(6, 8).Insert(6, "/").Insert(4, "/");
            DateTime dt;
            // Characters 6 to 13 become YYYY/MM/DD, for example "20000229" becomes "2000/02/29"
            // and parses as a leap day.
            if (!DateTime.TryParse(dateTimeStr, out dt))
            {
                return false;
            }
            //验证码效验
            string[] checkDigits = "1,0,x,9,8,7,6,5,4,3,2".Split(',');
            string[] weights = "7,9,10,5,8,4,2,1,6,3,7,9,10,5,8,4,2".Split(',');
            char[] charArray = input.Remove(17).ToCharArray();
            int sum = 0;
            for (int i = 0; i < 17; i++)
            {
                sum += int.Parse(weights[i]) * int.Parse(charArray[i].ToString());
            }
            int remainder = -1;
            // The weighted digit sum modulo 11 indexes checkDigits. For example, remainder 10
            // requires a final "2".
            Math.DivRem(sum, 11, out remainder);//输出余数
            if (checkDigits[remainder] != input.Substring(17, 1).ToLower())
            {
                return false;
            }
            return true;//以上皆可验证通过
        }
        #endregion

        #region 输入是否为15位或18位身份证号
        /// <summary>   
        /// 输入是否为15位或18位身份证号   
        /// <para>示例：110101750101001*，11010119491231002X</para>
        /// </summary>   
        /// <param name="input">源内容</param>   
        /// <returns>是否验证通过</returns>    
        public static bool IsIDCard(string input)
        {
            // Chooses by length; other lengths fail and null throws.
            if (input.Length == 18)
            {
                return IsIDCard18(input);
            }
            else if (input.Length == 15)
            {
                return IsIDCard15(input);
            }
            return false;
        }
        #endregion
        /// <summary>
        /// Posts a form-encoded body and decodes the reply with the same encoding, UTF-8 by
        /// default. WebClient errors propagate.
        /// </summary>
        public static string GetPostContent(string url, string paramStr, Encoding encoding)   //向URL发送POST请求
        {
            if (encoding == null)
            {
                encoding = Encoding.UTF8;
            }
            WebClient wc = new WebClient();
            wc.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            //使用POST方法提交内容
            var value = encoding.GetBytes(paramStr);
            byte[] postResult = wc.UploadData(url, "POST", value);
            return encoding.GetString(postResult);
        }
        public bool IsReusable
        {
            get
            {
                // Returning false makes ASP.NET create a new handler for each request.
                return false;
            }
        }
    }
}
