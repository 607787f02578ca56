/*
 * On every load, writes the result of BuildHtml.CreateIndexJudgeHtml to the response. It also
 * carries a static helper that posts form-encoded data to a URL.
 */
using System;
using System.Data;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using BuildMELVALIN;

namespace MELVALIN
{
    public class JudgeIndexPage : System.Web.UI.Page
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            //创建首页
            Response.Write(new BuildHtml().CreateIndexJudgeHtml());
        }

        /// <summary>
        /// Sends paramStr as a form-encoded POST body and decodes the reply with the same encoding,
        /// UTF-8 when none is given. WebClient errors propagate to the caller.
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
    }
}
