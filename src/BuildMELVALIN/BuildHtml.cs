/*
 * Writes the site's static pages from the Article and Article_List tables under
 * HttpRuntime.AppDomainAppPath: one page per article, one page per list, and the home page. Each
 * public method queries through DBClass.ExecuteDataTable and builds the body as a string. HtmlPage
 * then wraps that body in one shared HTML shell, and File.WriteAllText writes the result over any
 * old copy. Generating an article page also regenerates its list page, so an added or edited
 * article appears in its list. Links are relative, so article and list pages must sit together in
 * html/ with the home page one level above them.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using TOOL;

namespace BuildMELVALIN
{
    /// <summary>
    /// 根据数据库生成网站静态页面：首页 index.html，文章页 html/{A_ID}.html，列表页 html/list_{AL_ID}.html
    /// </summary>
    public class BuildHtml
    {
        /// <summary>
        /// 生成文章页，并重新生成它所在的列表页；没有该文章返回 false
        /// </summary>
        public bool CreatePageHtml(int articleID)
        {
            DataTable dt = DBClass.ExecuteDataTable("select A_Title,A_Content,A_AddTime,A_Belong_AL_ID from Article where A_ID=" + articleID);
            // An unknown ID writes no page and refreshes no list.
            if (dt.Rows.Count == 0)
            {
                return false;
            }
            DataRow row = dt.Rows[0];
            // Only the title is HTML-encoded, so A_Content goes into the page as stored and is
            // read as markup.
            string title = HttpUtility.HtmlEncode(row["A_Title"].ToString());
            // The links are relative to html/: list_{AL_ID}.html sits beside this page, and
            // ../index.html is the site root.
            WriteHtml("html/" + articleID + ".html", title, "<h1>" + title + "</h1><p>" + row["A_AddTime"] + "</p><div>" + row["A_Content"]
                + "</div><p><a href=\"list_" + row["A_Belong_AL_ID"] + ".html\">返回列表</a> <a href=\"../index.html\">首页</a></p>");
            // The list's result is not checked, so this method returns true even when the
            // article's list row is missing.
            CreateListHtml(Convert.ToInt32(row["A_Belong_AL_ID"]));
            return true;
        }

        /// <summary>
        /// 生成列表页，列出该列表下的文章；没有该列表返回 false
        /// </summary>
        public bool CreateListHtml(int listID)
        {
            DataTable dtList = DBClass.ExecuteDataTable("select AL_Name from Article_List where AL_ID=" + listID);
            if (dtList.Rows.Count == 0)
            {
                return false;
            }
            string name = HttpUtility.HtmlEncode(dtList.Rows[0]["AL_Name"].ToString());
            // Newest first; A_ID breaks ties between equal times, so the order stays stable from
            // one build to the next.
            DataTable dt = DBClass.ExecuteDataTable("select A_ID,A_Title,A_AddTime from Article where A_Belong_AL_ID=" + listID + " order by A_AddTime desc,A_ID desc");
            // The folder is empty because the article pages sit beside the list page in html/.
            WriteHtml("html/list_" + listID + ".html", name, "<h1>" + name + "</h1>" + ArticleLinks(dt, "") + "<p><a href=\"../index.html\">首页</a></p>");
            return true;
        }

        /// <summary>
        /// 生成首页 index.html
        /// </summary>
        public bool CreateIndexHtml()
        {
            // Any IO failure throws, so this method never returns false.
            File.WriteAllText(Path.Combine(HttpRuntime.AppDomainAppPath, "index.html"), CreateIndexJudgeHtml());
            return true;
        }

        /// <summary>
        /// 生成首页的HTML：最新的文章
        /// </summary>
        public string CreateIndexJudgeHtml()
        {
            // Takes the ten newest articles across all lists.
            DataTable dt = DBClass.ExecuteDataTable("select top 10 A_ID,A_Title,A_AddTime from Article order by A_AddTime desc,A_ID desc");
            return HtmlPage("远航学苑", "<h1>远航学苑</h1><h2>最新文章</h2>" + ArticleLinks(dt, "html/"));
        }

        private static string ArticleLinks(DataTable dt, string folder)
        {
            StringBuilder sb = new StringBuilder("<ul>");
            foreach (DataRow row in dt.Rows)
            {
                // folder is put before each link, for example ID 7 gives "7.html" on a list page
                // and "html/7.html" on the home page.
                sb.Append("<li><a href=\"" + folder + row["A_ID"] + ".html\">" + HttpUtility.HtmlEncode(row["A_Title"].ToString()) + "</a> " + Convert.ToDateTime(row["A_AddTime"]).ToString("yyyy-MM-dd") + "</li>");
            }
            return sb.Append("</ul>").ToString();
        }

        private static string HtmlPage(string title, string body)
        {
            // title and body are inserted as given, so callers must encode titles themselves.
            return "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\" /><title>" + title + "</title></head><body>" + body + "</body></html>\n";
        }

        private static void WriteHtml(string file, string title, string body)
        {
            string path = Path.Combine(HttpRuntime.AppDomainAppPath, file);
            // Creates html/ on first use, since WriteAllText fails when the folder is missing.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, HtmlPage(title, body));
        }
    }
}
