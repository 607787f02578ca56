// Stand-ins for two outside servers, for trying and testing the site on this machine, on one HTTP port of 127.0.0.1:
// - the SMS gateway (POST /sms, form fields mobile and content): writes "mobile<TAB>content" as a line of its log
//   file instead of sending, and answers a positive message id; an empty mobile or content gets -1;
// - the exam portal's sign-in check (POST /web/Check/CheckCurent.asp, Field_UserName and Field_PassWord): answers 1
//   when the pair is a line "user password" of its accounts file, read at start, else 0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

static class Portal
{
    public static void Run(int port, string accountsFile, string smsLog)
    {
        HashSet<string> accounts = new HashSet<string>();
        foreach (string line in File.ReadAllLines(accountsFile))
        {
            if (line.Trim().Length > 0 && !line.StartsWith("#"))
            {
                accounts.Add(string.Join(" ", line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)));
            }
        }
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("SMS gateway and exam portal stand-ins on http://127.0.0.1:" + port + "/");
        int messages = 0;
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            Dictionary<string, string> form = new Dictionary<string, string>();
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                foreach (string pair in reader.ReadToEnd().Split('&'))
                {
                    string[] parts = pair.Split('=', 2);
                    form[WebUtility.UrlDecode(parts[0])] = parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : "";
                }
            }
            string answer;
            switch (context.Request.Url.AbsolutePath)
            {
                case "/sms":
                    form.TryGetValue("mobile", out string mobile);
                    form.TryGetValue("content", out string content);
                    if (string.IsNullOrEmpty(mobile) || string.IsNullOrEmpty(content))
                    {
                        answer = "-1";
                        break;
                    }
                    File.AppendAllText(smsLog, mobile + "\t" + content.Replace("\n", " ") + "\n");
                    answer = (++messages).ToString();
                    break;
                case "/web/Check/CheckCurent.asp":
                    form.TryGetValue("Field_UserName", out string user);
                    form.TryGetValue("Field_PassWord", out string password);
                    answer = accounts.Contains(user + " " + password) ? "1" : "0";
                    break;
                default:
                    context.Response.StatusCode = 404;
                    answer = "";
                    break;
            }
            byte[] body = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
