/*
 * Handles account requests from a web client. A "func" request value selects one action: sending
 * an SMS verification code, checking credentials against an external exam portal, logging in,
 * registering or logging out. Every result is written back as a text body shaped like
 * {"Status":…,"Return":…}. Codes from CreateCheckCode are texted through SendMsg and kept only in
 * session under CheckMobile and CheckCode, so GetMsg or GetRegMsg must succeed in the same session
 * before GetReg can register that number. Login keeps the student model in session under
 * LmsUserModel and can remember the login name in the USER_COOKIE cookie for seven days, and
 * LogOut clears both. The static methods after LogOut check phone, zip, email, length and
 * ID-number formats, and GetPostContent performs the form POST that CheckLogin uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.SessionState;
using TOOL;
using System.Data.SqlClient;
using BuildMELVALIN;
using System.Data;
using BuildMELVALIN.Model;
using System.Web.Security;

namespace MELVALIN
{
    /// <summary>
    /// LoginRegAjax 的摘要说明
    /// </summary>
    public class LoginRegAjax : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Reads "func", calls the matching method and always writes exactly one text body. Every
        /// branch, thrown exceptions included, ends as a {"Status","Return"} string, with Status
        /// "-1" for rejected or failed calls.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string returnStr = "";
            try
            {
                // The HttpRequest indexer searches the query string, form, cookies and server
                // variables in turn, so the client may send func and the other values by GET or
                // POST.
                string func = context.Request["func"];
                if (!string.IsNullOrEmpty(func))
                {
                    switch (func)
                    {
                        ////////获取验证码//////
                        case "GetMsg":
                            returnStr = GetMsg(context.Request["mobile"]);                            
                            break;
                        ////////////////获取验证码的结束处///////
                        //////////////获取注册验证码//////
                        case "GetRegMsg":
                            returnStr = GetRegMsg(context.Request["mobile"]);                            
                            break;
                        ////////////////获取注册验证码的结束处///////
                        ///////////////检查登录信息//////
                        case "CheckLogin":
                            returnStr = CheckLogin(context.Request["user"], context.Request["pwd"]);
                            break;
                        ////////////////检查登录信息的结束处///////
                        ///////////////登录//////
                        case "GetLogin":
                            // ischeck stays false when the value is absent or empty, so "remember
                            // me" is off unless the client asks for it.
                            bool ischeck = false;
                            if (!string.IsNullOrEmpty(context.Request["ischeck"]))
                            {
                                // bool.Parse accepts only "true" or "false" in any letter case.
                                // Any other text, such as "on" or "1", throws FormatException,
                                // which the outer catch turns into a -1 reply carrying the
                                // exception message.
                                ischeck = bool.Parse(context.Request["ischeck"]);
                            }
                            // The three-argument GetLogin overload is the one reached from this
                            // dispatch.
                            returnStr = GetLogin(context.Request["user"], context.Request["pwd"], ischeck);
                            break;
                        ////////////////登录的结束处///////
                        ///////////////检查注册信息//////
                        case "GetReg":
                            returnStr = GetReg(context.Request["mobile"], context.Request["pwd"], context.Request["realname"], context.Request["code"]);
                            break;
                        ////////////////检查注册信息的结束处///////
                        //////////////注销登录状态//////
                        case "LogOut":
                            returnStr = LogOut();
                            break;
                        ////////////////注销登录状态的结束处///////
                        //////////////默认处理//////
                        default:
                            // An unrecognized func gets the same invalid-parameter reply as a
                            // missing func does.
                            returnStr = "{\"Status\":\"-1\",\"Return\":\"非法参数\"}";
                            break;
                        ////////////////默认处理的结束处///////
                    }
                }
                else
                {
                    returnStr = "{\"Status\":\"-1\",\"Return\":\"非法参数\"}";
                }
            }
            catch (Exception ex1)
            {
                // Exceptions from the called methods end up here with their Message as the Return
                // value. Examples are an ArgumentNullException from Regex.IsMatch when mobile is
                // absent, or a FormatException from number parsing.
                returnStr = "{\"Status\":\"-1\",\"Return\":\"" + ex1.Message + "\"}";
            }
            // Clear drops anything already buffered, so the body holds only returnStr.
            context.Response.Clear();
            context.Response.ContentEncoding = System.Text.Encoding.UTF8;
            // The body is JSON-shaped but served as text/plain, so the calling script parses it
            // itself.
            context.Response.ContentType = "text/plain";
            //解决控件相同域下JS交互问题，不存在跨域安全问题带来影响
            context.Response.AddHeader("Access-Control-Allow-Origin", "*");
            context.Response.Write(returnStr);
            // Response.End stops the request by raising ThreadAbortException. Placing it after the
            // try block keeps that exception away from the catch that builds error replies.
            context.Response.End();
        }

        #region 生成验证码
        /// <summary>
        /// 生成6位数字验证码
        /// </summary>
        /// <returns></returns>
        private static string CreateCheckCode()
        {
            // Four bytes from the cryptographic generator form one unsigned 32-bit value.
            byte[] randomBytes = new byte[4];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(randomBytes);
            }
            // The value modulo 899999 lies in 0..899998, so adding 100000 always gives six digits,
            // from 100000 to 999998. For example, a random value of 1800003 gives 1800003 % 899999
            // = 5, so the code is "100005".
            return (100000 + BitConverter.ToUInt32(randomBytes, 0) % 899999).ToString();
        }
        #endregion

        #region 获取验证码，并发送到手机
        /// <summary>
        /// 获取验证码，并发送到手机
        /// </summary>
        /// <param name="mobile"></param>
        /// <returns></returns>
        protected string GetMsg(string mobile)
        {
            // Texts a fresh code to the number and records number and code in session only after
            // the SMS call reports success.
            string returnStr = string.Empty;
            // IsMobilePhoneNumber throws on a null mobile. A request without mobile therefore ends
            // in the outer catch rather than in the wrong-number reply below.
            if (IsMobilePhoneNumber(mobile))
            {
                //生成验证码
                string checkcode = CreateCheckCode();
                //调用发送短信接口
                returnStr = SendMsg.SendSingleMsg(mobile, "您好，您的验证码是" + checkcode + "。");
                // The SMS call's result is read as a number, and a positive value counts as sent.
                // Convert.ToInt64 turns a null result into 0, giving the failure reply, but throws
                // on non-numeric text, which ProcessRequest then reports.
                if (Convert.ToInt64(returnStr) > 0)
                {
                    //验证码只留在服务器端，注册时核对
                    HttpContext.Current.Session["CheckMobile"] = mobile;
                    // Both keys are overwritten on every successful send, so only the latest code
                    // in a session is accepted. GetRegMsg writes the same keys, so a code from
                    // either method satisfies GetReg.
                    HttpContext.Current.Session["CheckCode"] = checkcode;
                    returnStr = "{\"Status\":\"1\",\"Return\":\"发送成功\"}";
                }
                else
                {
                    returnStr = "{\"Status\":\"-1\",\"Return\":\"发送失败\"}";
                }
            }
            else
            {
                returnStr = "{\"Status\":\"-1\",\"Return\":\"请输入正确的手机号\"}";
            }
            return returnStr;
        }
        #endregion
        #region 获取注册验证码，并发送到手机
        /// <summary>
        /// 获取注册验证码，并发送到手机
        /// </summary>
        /// <param name="mobile"></param>
        /// <returns></returns>
        protected string GetRegMsg(string mobile)
        {
            // Same flow as GetMsg, except for the message text and the number used: the number is
            // sent to and stored in the form returned by Detection.replacebiaoji.
            string returnStr = string.Empty;
            if (IsMobilePhoneNumber(mobile))
            {
                string mobileStr = Detection.replacebiaoji(mobile);
                //生成验证码
                string checkcode = CreateCheckCode();
                //调用发送短信接口
                returnStr = SendMsg.SendSingleMsg(mobileStr, "欢迎注册远航学苑账号，您的验证码是" + checkcode + "。");
                if (Convert.ToInt64(returnStr) > 0)
                {
                    //验证码只留在服务器端，注册时核对
                    HttpContext.Current.Session["CheckMobile"] = mobileStr;
                    // GetReg compares the mobile it receives with this stored CheckMobile value.
                    // Registration therefore only passes when the client submits exactly the form
                    // stored here.
                    HttpContext.Current.Session["CheckCode"] = checkcode;
                    returnStr = "{\"Status\":\"1\",\"Return\":\"发送成功\"}";
                }
                else
                {
                    returnStr = "{\"Status\":\"-1\",\"Return\":\"发送失败\"}";
                }
            }
            else
            {
                returnStr = "{\"Status\":\"-1\",\"Return\":\"请输入正确的手机号\"}";
            }
            return returnStr;
        }
        #endregion
        #region 检查登录是否成功

        /// <summary>
        /// 检查登录是否成功
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        protected string CheckLogin(string username, string password)
        {
            // Checks the credentials against the external exam portal rather than the local
            // database. The first character of the portal's reply is returned as Return with
            // Status "1".
            string returnStr = string.Empty;
            try
            {
                //先在网站上验证是否存在该员工号
                string url = System.Configuration.ConfigurationManager.AppSettings["ExamPortal"] + "/web/Check/CheckCurent.asp";
                // Both values are URL-encoded so that characters such as & or = inside a password
                // cannot split the form body. S_Login=5 is sent as is.
                string paramStr = "Field_UserName=" + HttpUtility.UrlEncode(username) + "&Field_PassWord=" + HttpUtility.UrlEncode(password) + "&S_Login=5";
                // Substring(0, 1) throws on an empty reply. That case, and any address or network
                // failure inside GetPostContent, falls to the catch below.
                returnStr = "{\"Status\":\"1\",\"Return\":\"" + GetPostContent(url, paramStr, Encoding.UTF8).Substring(0, 1) + "\"}";
            }
            catch
            {
                // Unlike ProcessRequest, this catch discards the exception message and gives the
                // generic invalid-parameter reply.
                returnStr = "{\"Status\":\"-1\",\"Return\":\"非法参数\"}";
            }
            return returnStr;
        }
        #endregion

        #region 登录

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        protected string GetLogin(string username, string password)
        {
            // Checks credentials through the Student_Login stored procedure. Its output code is
            // the student ID on success, and that ID becomes the Status value of the reply.
            string returnStr = string.Empty;
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                SqlParameter[] pa = new SqlParameter[]{
				new SqlParameter("@StudentName",SqlDbType.NVarChar, 50),
				new SqlParameter("@StudentPassword", SqlDbType.NVarChar, 50),
				new SqlParameter("@ReturnCode", SqlDbType.Int)};
                pa[0].Value = username;
                pa[1].Value = password;
                // @ReturnCode is output-only and is filled by the procedure during
                // ExecuteNonQuery.
                pa[2].Direction = ParameterDirection.Output;
                // DBClass holds its connection string in a shared setting, so the LMS string is
                // assigned right before each DBClass call in this class.
                DBClass.connString = BuildConfig.connStringLms;
                DBClass.ExecuteNonQuery("Student_Login", pa, CommandType.StoredProcedure);
                 // A DBNull output becomes "", which the int.Parse below rejects with a
                 // FormatException.
                 returnStr = pa[2].Value.ToString();
                //返回的是用户ID则登录成功，否则登录失败
                if (int.Parse(returnStr) > 0)
                {
                    // The ID is placed into the filter text directly because it has just been
                    // parsed as an integer.
                    LmsStudentModel modelTemp = BuildData.GetStudentModel("S_ID='" + returnStr + "'");
                    // When the row exists, any USER_COOKIE is expired, the model goes into session
                    // and Status carries the student ID. When no row matches, returnStr is left
                    // holding the bare ID string.
                    if (modelTemp != null)
                    {
                        //清除以前保存的cookie
                        HttpContext.Current.Response.Cookies["USER_COOKIE"].Expires = DateTime.Now;
                        //保存Session
                        HttpContext.Current.Session["LmsUserModel"] = modelTemp;
                        // userIcon is always sent empty.
                        returnStr = "{\"Status\":\"" + returnStr + "\",\"Return\":{\"userName\":\"" + modelTemp.S_Name + "\",\"userRealName\":\"" + modelTemp.S_RealName + "\",\"userIcon\":\"\"}}";
                    }
                }
                else
                {
                    // A zero or negative code from the procedure is echoed as Status.
                    returnStr = "{\"Status\":\"" + returnStr + "\",\"Return\":\"登录失败\"}";
                }
            }
            else
            {
                returnStr = "{\"Status\":\"-1\",\"Return\":\"登录失败\"}";
            }
            return returnStr;
        }
        #endregion
        #region 登录（可记住用户）

        /// <summary>
        /// 登录，可选择在cookie中记住用户7天
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ischeck">是否记住用户</param>
        /// <returns></returns>
        protected string GetLogin(string username, string password, bool ischeck)
        {
            // Looks the student up directly by S_Name and S_PassWord through
            // BuildData.GetStudentModel. It then stores the model in session and, when ischeck is
            // set, a seven-day cookie.
            string returnStr = string.Empty;
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                // Doubling each single quote keeps the values inside the quoted literals of the
                // filter. For example, O'Neil becomes 'O''Neil'.
                LmsStudentModel modelTemp = BuildData.GetStudentModel("S_Name='" + username.Replace("'", "''") + "' AND S_PassWord='" + password.Replace("'", "''") + "'");
                if (modelTemp != null)
                {
                    // The cookie is built up front but added only when ischeck is true. Otherwise
                    // any existing USER_COOKIE is expired, so an earlier remembered login is
                    // forgotten.
                    HttpCookie userCookie = new HttpCookie("USER_COOKIE");
                    //保存cookie
                    if (ischeck)
                    {
                        // Only the login name is stored, under LmsComName, and it expires seven
                        // days from now.
                        userCookie.Values.Add("LmsComName", modelTemp.S_Name);
                        userCookie.Expires = DateTime.Now.AddDays(7);
                        HttpContext.Current.Response.Cookies.Add(userCookie);
                    }
                    else
                    {
                        //清除以前保存的cookie
                        HttpContext.Current.Response.Cookies["USER_COOKIE"].Expires = DateTime.Now;
                    }
                    //保存Session
                    HttpContext.Current.Session["LmsUserModel"] = modelTemp;
                    // Unlike the two-argument overload, success is reported as Status "1" rather
                    // than the student ID.
                    returnStr = "{\"Status\":\"1\",\"Return\":{\"userName\":\"" + modelTemp.S_Name + "\",\"userRealName\":\"" + modelTemp.S_RealName + "\",\"userIcon\":\"\"}}";
                }
                else
                {
                    // A null model covers both an unknown name and a wrong password, so the reply
                    // does not tell them apart.
                    returnStr = "{\"Status\":\"-1\",\"Return\":\"用户名或密码错误\"}";
                }
            }
            else
            {
                returnStr = "{\"Status\":\"-1\",\"Return\":\"登录失败\"}";
            }
            return returnStr;
        }
        #endregion
        #region 注册

        /// <summary>
        /// 注册
        /// </summary>
        /// <param name="mobile"></param>
        /// <param name="password"></param>
        /// <param name="realname"></param>
        /// <param name="checkcode">发到这个手机号的验证码</param>
        /// <returns></returns>
        protected string GetReg(string mobile, string password, string realname, string checkcode)
        {
            // Registers a new student whose login name and telephone are both the mobile number.
            // It checks the number's format, then the SMS code, then uniqueness, in that order.
            string returnStr = string.Empty;
            // realname may be absent and is then stored as an empty string.
            if (!string.IsNullOrEmpty(mobile) && !string.IsNullOrEmpty(password))
            {
                if (!IsMobilePhoneNumber(mobile))
                {
                    return "{\"Status\":\"-1\",\"Return\":\"请输入正确的手机号\"}";
                }
                // All three conditions must hold: a non-empty code, the same mobile that received
                // it, and the same code. If no code was ever sent in this session, both session
                // values are null and the check fails.
                if (string.IsNullOrEmpty(checkcode) || mobile != HttpContext.Current.Session["CheckMobile"] as string || checkcode != HttpContext.Current.Session["CheckCode"] as string)
                {
                    return "{\"Status\":\"-1\",\"Return\":\"验证码错误\"}";
                }
                //判断下，是否已经存在了这个手机号
                DBClass.connString = BuildConfig.connStringLms;
                // Doubling single quotes keeps the mobile inside the quoted literals of both
                // statements below.
                string mobileSql = mobile.Replace("'", "''");
                // A match on either S_Telephone or S_Name counts as already registered, because
                // the new row uses the mobile for both columns.
                DataTable dtTemp = DBClass.ExecuteDataTable("select top 1 * from Student where S_Telephone='" + mobileSql + "' or S_Name='" + mobileSql + "' order by S_LastLogin desc");
                if (dtTemp.Rows.Count > 0)
                {
                    // Status "0" separates an existing account from the -1 error replies.
                    returnStr = "{\"Status\":\"0\",\"Return\":\"已注册\"}";
                }
                else
                {
                    // The N prefix makes each literal Unicode, and S_LastLogin takes the database
                    // server's current time. No parameters are passed, since the values are
                    // embedded in the text.
                    DBClass.ExecuteNonQuery("insert into Student(S_Name,S_PassWord,S_RealName,S_Telephone,S_LastLogin) values(N'" + mobileSql + "',N'" + password.Replace("'", "''") + "',N'" + (realname ?? "").Replace("'", "''") + "',N'" + mobileSql + "',getdate())", null, CommandType.Text);
                    returnStr = "{\"Status\":\"1\",\"Return\":\"注册成功\"}";
                }
            }
            else
            {
                returnStr = "{\"Status\":\"-1\",\"Return\":\"注册失败\"}";
            }
            return returnStr;
        }
        #endregion

        #region 退出登录

        /// <summary>
        /// 退出登录
        /// </summary>
        /// <returns></returns>
        protected string LogOut()
        {
            // Expiring USER_COOKIE makes the browser drop the remembered name, and clearing
            // LmsUserModel ends the session login. The reply is success even when nobody was
            // logged in.
            HttpContext.Current.Response.Cookies["USER_COOKIE"].Expires = DateTime.Now;
            HttpContext.Current.Session["LmsUserModel"] = null;
            return "{\"Status\":\"1\",\"Return\":\"退出成功\"}";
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
            // An optional (86), (+86), 86 or +86 prefix and an optional 0 come first. Then exactly
            // eleven digits follow, starting with 1 and a second digit of 3, 4, 5, 7 or 8. For
            // example, "13812345678" and "+8613812345678" match, while "12812345678" does not.
            string pattern = @"^(\((\+)?86\)|((\+)?86)?)0?1[34578]\d{9}$";
            // Regex.IsMatch throws ArgumentNullException on null input.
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
            // Accepts two shapes, each with an optional -ddd extension. A three-character area
            // code (0 plus two digits, bracketed or not) goes with an eight-digit number, and a
            // four-character area code with a seven-digit number. So "0510-6789999" matches, while
            // "010-1234567" does not.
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
            // The mobile and fixed-line patterns above are joined by |, so either kind passes.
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
            // A null input throws here on Length.
            if (input.Length != 6)
            {
                return false;
            }
            int number;
            // Only the original length is checked besides parsing, so leading zeros such as
            // "010000" still pass.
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
            // Length counts UTF-16 code units, and both bounds are inclusive.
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
            // With every class disabled there is nothing to put between the brackets, so false is
            // returned before a pattern is built.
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
            // Allowing letters and digits with bounds 1 and 5 builds "^[a-zA-Z0-9]{1,5}$", so
            // "ab12" passes and "ab_12" fails.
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
            // Printing the parsed long back rejects a leading zero or sign. For example,
            // "012345678901234" parses but prints as only 14 digits.
            if (!long.TryParse(input, out temp) || temp.ToString().Length != 15)
            {
                //模式1：验证全为数字
                return false;
            }
            //前两位为省份代码
            string provinceCodes = "11,12,13,14,15,21,22,23,31,32,33,34,35,36,37,41,42,43,44,45,46,50,51,52,53,54,61,62,63,64,65,71,81,82,91,";
            // Remove(2) keeps the first two characters, and the trailing comma makes the lookup
            // match a whole two-digit entry of the list.
            if (!provinceCodes.Contains(input.Remove(2) + ","))
            {
                return false;
            }
            //格式化时间
            string dateTimeStr = input.Substring(6, 6).Insert(4, "/").Insert(2, "/");
            DateTime dt;
            // The six characters from index 6 are YYMMDD. Inserting at 4 before 2 keeps the
            // earlier index valid, so "750101" becomes "75/01/01". DateTime.TryParse reads that
            // with the current culture's settings.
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
            // Checks run in this order: 17 leading digits with no leading zero, a final digit or
            // x/X, the province code, a YYYYMMDD date, and the weighted check character.
            // Remove(17) throws on input shorter than 17 characters, and IsIDCard only passes
            // 18-character strings.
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
            // Substring(6, 8) is YYYYMMDD, and inserting at 6 then 4 turns "19491231" into
            // "1949/12/31" before parsing.
            if (!DateTime.TryParse(dateTimeStr, out dt))
            {
                return false;
            }
            //验证码效验
            string[] checkDigits = "1,0,x,9,8,7,6,5,4,3,2".Split(',');
            // Each of the first 17 digits is multiplied by the weight at the same position and
            // summed. The sum modulo 11 then selects the expected last character from checkDigits.
            string[] weights = "7,9,10,5,8,4,2,1,6,3,7,9,10,5,8,4,2".Split(',');
            char[] charArray = input.Remove(17).ToCharArray();
            int sum = 0;
            for (int i = 0; i < 17; i++)
            {
                sum += int.Parse(weights[i]) * int.Parse(charArray[i].ToString());
            }
            int remainder = -1;
            Math.DivRem(sum, 11, out remainder);//输出余数
            // The last character is lowercased before comparing. So remainder 0 requires "1", and
            // remainder 2 accepts "x" or "X".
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
            // Chooses by length alone. Lengths other than 15 or 18 fail, and a null input throws.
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
        /// Sends paramStr as a form-encoded POST body and decodes the reply with the same encoding,
        /// UTF-8 when none is given. WebClient throws WebException on HTTP or network errors, which
        /// CheckLogin catches.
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
                // Returning false makes ASP.NET create a new handler instance for each request.
                return false;
            }
        }
    }
}
