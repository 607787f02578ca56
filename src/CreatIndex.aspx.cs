/*
 * Regenerates the index page through BuildHtml on every request, postbacks included, and writes
 * the boolean result as "True" or "False".
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using BuildMELVALIN;
using BuildMELVALIN.Model;
using TOOL;

namespace MELVALIN
{
    public class CreatIndex : System.Web.UI.Page
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Write(CreateIndexHtml());
        }
        protected bool CreateIndexHtml()
        {
            return new BuildHtml().CreateIndexHtml();
        }
    }
}
