using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Xunit;

namespace MELVALIN.Tests
{
    /// <summary>
    /// Starts the site with the README's command before the tests and stops it after them.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        public const string Address = "http://127.0.0.1:18080/";
        public static readonly string Root = FindRoot();

        public SiteFixture()
        {
            string output = Run("start.sh");
            // The start script must print the site address. Its output is shown in the failure if
            // it does not.
            Assert.True(output.Contains(Address), output);
        }

        public void Dispose()
        {
            Run("start.sh stop");
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries. Without start.sh anywhere, dir becomes null at the
            // root and File.Exists' Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "start.sh")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }

        private static string Run(string args)
        {
            ProcessStartInfo info = new ProcessStartInfo("bash", args);
            info.WorkingDirectory = Root;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process p = Process.Start(info))
            {
                // Output is read before WaitForExit so a full pipe cannot block the script.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// GET of a path of the site, in the session that cookies keep if given; the response's headers come back in headers.
        /// </summary>
        public static string Get(string path, out WebHeaderCollection headers, CookieContainer cookies = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Address + path);
            // A null container sends and keeps no cookies, so each such call is a fresh session.
            request.CookieContainer = cookies;
            // GetResponse throws WebException on a non-success status such as 404, which fails the
            // test.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                headers = response.Headers;
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Runs T-SQL on the site's database; the first value of its result, if any.
        /// </summary>
        public static object Sql(string sql)
        {
            using (SqlConnection conn = new SqlConnection("Data Source=127.0.0.1,14330;Initial Catalog=MELVALIN;User ID=melvalin;Password=melvalin"))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                // Gives null when the statement returns no rows, as for an insert.
                return cmd.ExecuteScalar();
            }
        }

        public static string Get(string path, CookieContainer cookies = null)
        {
            WebHeaderCollection headers;
            return Get(path, out headers, cookies);
        }

        /// <summary>
        /// The last text that the SMS gateway stand-in recorded for a mobile.
        /// </summary>
        public static string LastMessageTo(string mobile)
        {
            // Throws if the mobile has no line. The tab after the mobile keeps a shorter number
            // from matching a longer one.
            return File.ReadAllLines(Path.Combine(Root, "run/sms.log")).Last(line => line.StartsWith(mobile + "\t")).Substring(mobile.Length + 1);
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }
}
