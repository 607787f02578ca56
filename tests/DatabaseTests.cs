/*
 * Drives the site over HTTP against its SQL Server database: each test seeds rows with
 * SiteFixture.Sql, calls a handler or page with SiteFixture.Get and compares the exact JSON or
 * HTML, reading SMS codes back from the gateway log.
 */
using System;
using System.Net;
using Xunit;

namespace MELVALIN.Tests
{
    /// <summary>
    /// Shares one running site and database with the other site tests and never runs in parallel
    /// with them, so rows persist between tests; each test inserts names no other test uses,
    /// because its lookups select by name.
    /// </summary>
    [Collection("site")]
    public class DatabaseTests
    {
        private const string Account = "Account/LoginRegAjax.ashx?";

        [Fact]
        public void GetLoginChecksThePairAndKeepsTheCookie()
        {
            SiteFixture.Sql("insert into Student(S_Name,S_PassWord,S_RealName) values(N'wangwu',N'pw1',N'王五')");
            WebHeaderCollection headers;
            Assert.Equal("{\"Status\":\"1\",\"Return\":{\"userName\":\"wangwu\",\"userRealName\":\"王五\",\"userIcon\":\"\"}}",
                SiteFixture.Get(Account + "func=GetLogin&user=wangwu&pwd=pw1&ischeck=true", out headers));
            // The cookie comes from the ischeck=true call; it holds the user name and must not
            // hold the password.
            Assert.Contains("USER_COOKIE=LmsComName=wangwu;", headers["Set-Cookie"]);
            Assert.DoesNotContain("pw1", headers["Set-Cookie"]);
            Assert.Equal("{\"Status\":\"-1\",\"Return\":\"用户名或密码错误\"}", SiteFixture.Get(Account + "func=GetLogin&user=wangwu&pwd=pw2"));
            // An empty password is answered differently from a wrong one.
            Assert.Equal("{\"Status\":\"-1\",\"Return\":\"登录失败\"}", SiteFixture.Get(Account + "func=GetLogin&user=wangwu&pwd="));
        }

        [Fact]
        public void GetRegRegistersAMobileOnceWithItsCode()
        {
            const string wrongCode = "{\"Status\":\"-1\",\"Return\":\"验证码错误\"}";
            // Holds the session cookie; a code sent by GetRegMsg is only accepted back in the same
            // session.
            CookieContainer session = new CookieContainer();
            string reg = Account + "func=GetReg&mobile=13912345678&pwd=pw3&realname=" + Uri.EscapeDataString("赵六") + "&code=";
            Assert.Equal(wrongCode, SiteFixture.Get(reg, session));
            SiteFixture.Get(Account + "func=GetRegMsg&mobile=13912345678", session);
            // The registration text has 17 characters before the code (ten for the greeting, the
            // comma, then six), so Substring(17, 6) takes the six digits.
            string code = SiteFixture.LastMessageTo("13912345678").Substring(17, 6);
            Assert.Equal(wrongCode, SiteFixture.Get(reg + code));
            // The same session and code with another mobile are refused, so the code is bound to
            // the mobile too.
            Assert.Equal(wrongCode, SiteFixture.Get(Account + "func=GetReg&mobile=13912345670&pwd=pw3&code=" + code, session));
            Assert.Equal("{\"Status\":\"1\",\"Return\":\"注册成功\"}", SiteFixture.Get(reg + code, session));
            Assert.Contains("\"userRealName\":\"赵六\"", SiteFixture.Get(Account + "func=GetLogin&user=13912345678&pwd=pw3"));
            // A second registration of the same mobile answers status 0, even with a valid code.
            Assert.Equal("{\"Status\":\"0\",\"Return\":\"已注册\"}", SiteFixture.Get(reg + code, session));
            Assert.Equal("{\"Status\":\"-1\",\"Return\":\"注册失败\"}", SiteFixture.Get(Account + "func=GetReg&mobile=13912345679"));
            Assert.Equal("{\"Status\":\"-1\",\"Return\":\"请输入正确的手机号\"}", SiteFixture.Get(Account + "func=GetReg&mobile=zhaoliu&pwd=pw3&code=" + code, session));
        }

        [Fact]
        public void CheckPaperExistAnswersByPaperAndStudent()
        {
            SiteFixture.Sql("insert into Student(S_Name,S_PassWord,S_RealName) values(N'sunqi',N'pw4',N'孙七')");
            int student = Convert.ToInt32(SiteFixture.Sql("select S_ID from Student where S_Name='sunqi'"));
            // The CT_Belong_CT_ID given here, 37, is what the exam link below carries as numval.
            SiteFixture.Sql("insert into Class_Type(CT_Name,CT_Belong_CT_ID) values(N'电工',37)");
            int classType = Convert.ToInt32(SiteFixture.Sql("select CT_ID from Class_Type where CT_Name=N'电工'"));
            SiteFixture.Sql("insert into New_TestPaper_TBL(TestPaName,TestPaBelongProject,TestPaIsUse) values(N'电工在用'," + classType + ",1)");
            SiteFixture.Sql("insert into New_TestPaper_TBL(TestPaName,TestPaBelongProject,TestPaIsUse) values(N'电工已交'," + classType + ",1)");
            int inUse = Convert.ToInt32(SiteFixture.Sql("select TestPaPKID from New_TestPaper_TBL where TestPaName=N'电工在用'"));
            int submitted = Convert.ToInt32(SiteFixture.Sql("select TestPaPKID from New_TestPaper_TBL where TestPaName=N'电工已交'"));
            // Only the second paper gets a submitted record for this student, with
            // TestPaperSubStatus 1.
            SiteFixture.Sql("insert into New_TestPaper_User_TBL(TestPaperPKID,UserPKID,TestPaperSubStatus) values(" + submitted + "," + student + ",1)");

            string check = "Tool/Function.ashx?func=CheckPaperExist&user=sunqi&pwd=pw4&paperid=";
            // A paper in use and not yet submitted yields an exam link built from the paper id,
            // numval and the class type id.
            Assert.Equal("{\"Status\":\"1\",\"Return\":\"http://www.exam-portal.example/exam/setdatatest.asp?keyVal=" + inUse + "&numval=37&Pro=" + classType + "\"}",
                SiteFixture.Get(check + inUse));
            Assert.Equal("{\"Status\":\"0\",\"Return\":\"请勿重复答题！\"}", SiteFixture.Get(check + submitted));
            Assert.Equal("{\"Status\":\"-1\",\"Return\":\"非法试卷请求\"}", SiteFixture.Get(check + "99999"));
            Assert.Equal("{\"Status\":\"-1\",\"Return\":\"用户名或密码不正确\"}", SiteFixture.Get("Tool/Function.ashx?func=CheckPaperExist&user=sunqi&pwd=bad&paperid=" + inUse));
        }

        [Fact]
        public void CreatHtmlWritesTheArticleItsListAndTheHomePage()
        {
            SiteFixture.Sql("insert into Article_List(AL_Name) values(N'通知公告')");
            int list = Convert.ToInt32(SiteFixture.Sql("select AL_ID from Article_List where AL_Name=N'通知公告'"));
            SiteFixture.Sql("insert into Article(A_Title,A_Content,A_Belong_AL_ID) values(N'考试安排'," + "N'<p>周六考试</p>'," + list + ")");
            int article = Convert.ToInt32(SiteFixture.Sql("select A_ID from Article where A_Title=N'考试安排'"));

            Assert.StartsWith("True", SiteFixture.Get("CreatHtml.aspx?idval=" + article));
            string page = SiteFixture.Get("html/" + article + ".html");
            Assert.Contains("<h1>考试安排</h1>", page);
            Assert.Contains("<p>周六考试</p>", page);
            // The list page links to the article by a bare file name, while index.html, one
            // directory up, prefixes html/.
            Assert.Contains("<a href=\"" + article + ".html\">考试安排</a>", SiteFixture.Get("html/list_" + list + ".html"));
            Assert.Contains("<a href=\"html/" + article + ".html\">考试安排</a>", SiteFixture.Get("index.html"));
            Assert.StartsWith("False", SiteFixture.Get("CreatHtml.aspx?idval=99999"));
        }

        [Fact]
        public void CreatIndexAndJudgeIndexPageShowTheNewestArticles()
        {
            SiteFixture.Sql("insert into Article_List(AL_Name) values(N'培训动态')");
            int list = Convert.ToInt32(SiteFixture.Sql("select AL_ID from Article_List where AL_Name=N'培训动态'"));
            // The ten later inserts leave A_AddTime to the table; the assertions expect them all
            // newer than the 2001 article, which must drop out of the index.
            SiteFixture.Sql("insert into Article(A_Title,A_Belong_AL_ID,A_AddTime) values(N'旧闻'," + list + ",'2001-01-01')");
            for (int i = 1; i <= 10; i++)
            {
                SiteFixture.Sql("insert into Article(A_Title,A_Belong_AL_ID) values(N'新闻" + i + "'," + list + ")");
            }

            Assert.StartsWith("True", SiteFixture.Get("CreatIndex.aspx"));
            string index = SiteFixture.Get("index.html");
            Assert.Contains(">新闻10</a>", index);
            Assert.DoesNotContain("旧闻", index);
            // JudgeIndexPage serves text that contains the generated index.html, trimmed.
            Assert.Contains(index.Trim(), SiteFixture.Get("JudgeIndexPage.aspx"));
        }
    }
}
