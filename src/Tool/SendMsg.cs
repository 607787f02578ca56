/*
 * Sends one SMS by POSTing mobile and content as form fields to the URL in the SmsUrl app setting,
 * then returns the gateway's reply decoded as UTF-8 and trimmed.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Text;

namespace TOOL
{
    /// <summary>
    /// 短信发送类
    /// </summary>
    public static class SendMsg
    {
        /// <summary>
        /// 向一个手机号发送一条短信，返回短信网关的应答（大于0为发送成功的短信编号）
        /// </summary>
        public static string SendSingleMsg(string mobile, string content)
        {
            using (WebClient wc = new WebClient())
            {
                NameValueCollection values = new NameValueCollection();
                values.Add("mobile", mobile);
                values.Add("content", content);
                // Network and HTTP failures from UploadValues reach the caller as exceptions.
                return Encoding.UTF8.GetString(wc.UploadValues(ConfigurationManager.AppSettings["SmsUrl"], "POST", values)).Trim();
            }
        }
    }
}
