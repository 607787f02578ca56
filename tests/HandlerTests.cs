/*
 * Checks handler answers that need no seeded rows, and in CheckTests calls the format checks that
 * LoginRegAjax and Function both expose as static methods, without the site.
 */
using System;
using System.Globalization;
using System.Threading;
using Xunit;

namespace MELVALIN.Tests
{
    [Collection("site")]
    public class HandlerTests
    {
        private const string Account = "Account/LoginRegAjax.ashx?";

        [Fact]
        public void LogOutClearsTheLogin()
        {
            Assert.Equal("{\"Status\":\"1\",\"Return\":\"退出成功\"}", SiteFixture.Get(Account + "func=LogOut"));
        }

        [Fact]
        public void GetMsgSendsACodeWithoutAnsweringIt()
        {
            Assert.Equal("{\"Status\":\"1\",\"Return\":\"发送成功\"}", SiteFixture.Get(Account + "func=GetMsg&mobile=13811112222"));
            // The code is six digits and appears only in the SMS, not in the JSON answer.
            Assert.Matches("^您好，您的验证码是\\d{6}。$", SiteFixture.LastMessageTo("13811112222"));
            Assert.Equal("{\"Status\":\"-1\",\"Return\":\"请输入正确的手机号\"}", SiteFixture.Get(Account + "func=GetMsg&mobile=1381111222"));
        }

        [Fact]
        public void GetRegMsgSendsTheRegistrationText()
        {
            Assert.Equal("{\"Status\":\"1\",\"Return\":\"发送成功\"}", SiteFixture.Get(Account + "func=GetRegMsg&mobile=13833334444"));
            Assert.Matches("^欢迎注册远航学苑账号，您的验证码是\\d{6}。$", SiteFixture.LastMessageTo("13833334444"));
        }

        [Fact]
        public void CheckLoginAsksTheExamPortal()
        {
            // Return echoes the portal's 1 or 0, while Status stays 1 whether the pair matches or
            // not.
            Assert.Equal("{\"Status\":\"1\",\"Return\":\"1\"}", SiteFixture.Get(Account + "func=CheckLogin&user=exam001&pwd=123456"));
            Assert.Equal("{\"Status\":\"1\",\"Return\":\"0\"}", SiteFixture.Get(Account + "func=CheckLogin&user=exam001&pwd=abc123"));
            // Escaping keeps the & and + inside the password value instead of splitting the query
            // or turning into a space.
            Assert.Equal("{\"Status\":\"1\",\"Return\":\"1\"}", SiteFixture.Get(Account + "func=CheckLogin&user=exam003&pwd=" + Uri.EscapeDataString("li&ming+1")));
        }

        [Fact]
        public void MissingOrUnknownFuncIsIllegal()
        {
            const string illegal = "{\"Status\":\"-1\",\"Return\":\"非法参数\"}";
            Assert.Equal(illegal, SiteFixture.Get(Account));
            Assert.Equal(illegal, SiteFixture.Get(Account + "func=Nothing"));
            Assert.Equal(illegal, SiteFixture.Get("Tool/Function.ashx"));
            Assert.Equal(illegal, SiteFixture.Get("Tool/Function.ashx?func=Nothing"));
        }
    }

    /// <summary>
    /// Needs no site; asserts alternate between the two classes' copies of each check.
    /// </summary>
    public class CheckTests
    {
        [Fact]
        public void MobilePhoneNumbers()
        {
            Assert.True(LoginRegAjax.IsMobilePhoneNumber("13812345678"));
            // A +86 prefix is accepted; a second digit of 2 or a ten-digit number is not.
            Assert.True(Function.IsMobilePhoneNumber("+8613812345678"));
            Assert.False(LoginRegAjax.IsMobilePhoneNumber("12812345678"));
            Assert.False(Function.IsMobilePhoneNumber("1381234567"));
        }

        [Fact]
        public void IdCard18NeedsItsCheckDigit()
        {
            // Lowercase x is accepted as the check character; changing it, using month 13 or a
            // leading 99 fails.
            Assert.True(LoginRegAjax.IsIDCard18("11010519491231002X"));
            Assert.True(Function.IsIDCard("11010519491231002x"));
            Assert.False(LoginRegAjax.IsIDCard18("110105194912310021"));
            Assert.False(Function.IsIDCard18("11010519491331002X"));
            Assert.False(LoginRegAjax.IsIDCard18("99010519491231002X"));
        }

        [Fact]
        public void IdCard15ReadsItsDateInZhCn()
        {
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            // Restored in finally, so later tests on this thread keep their culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
            try
            {
                // Dates are yymmdd in characters 7 to 12: 750101 and 751231 pass, month 13 fails,
                // and so does a leading 99.
                Assert.True(LoginRegAjax.IsIDCard15("110101750101001"));
                Assert.True(Function.IsIDCard("110101751231001"));
                Assert.False(LoginRegAjax.IsIDCard15("110101751301001"));
                Assert.False(Function.IsIDCard15("990101750101001"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }

        [Fact]
        public void EmailZipCodeAndLength()
        {
            // An address whose domain has no dot fails; a letter in a zip code fails.
            Assert.True(LoginRegAjax.IsEmail("li.ming@example.com"));
            Assert.False(Function.IsEmail("li.ming@example"));
            Assert.True(LoginRegAjax.IsZipCode("100101"));
            Assert.False(Function.IsZipCode("10010a"));
            // 远航ab1 is five characters, inside 1 to 5; turning off the third flag fails it, and
            // abc fails with all flags off.
            Assert.True(LoginRegAjax.IsStringLengthByInclude("远航ab1", true, true, true, 1, 5));
            Assert.False(Function.IsStringLengthByInclude("远航ab1", true, true, false, 1, 5));
            Assert.False(LoginRegAjax.IsStringLengthByInclude("abc", false, false, false, 1, 5));
        }
    }
}
