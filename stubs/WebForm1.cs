// Stand-in for the program's web service WebForm1.aspx: not the real server, only what softBack's calls need, its data kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace WindowsFormsApp1
{
    public class WebForm1
    {
        public string folder = ".";
        public string softUpdate = "False-False-none-30";
        List<string[]> users = new List<string[]>(); // name, password, points
        List<string[]> czs = new List<string[]>(); // userId, amount, collected
        HttpListener listener = new HttpListener();

        /// <summary>
        /// WebForm1.exe PORT [FOLDER] [softUpdate]
        /// </summary>
        static void Main(string[] args)
        {
            WebForm1 web = new WebForm1();
            if (args.Length > 1) web.folder = args[1];
            if (args.Length > 2) web.softUpdate = args[2];
            web.Start(Convert.ToInt32(args[0]));
            Thread.Sleep(Timeout.Infinite);
        }
        public void Start(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() => { while (true) Answer(listener.GetContext()); }) { IsBackground = true }.Start();
        }
        void Answer(HttpListenerContext c)
        {
            byte[] body;
            if (c.Request.HttpMethod.ToUpper() == "POST" && c.Request.Url.AbsolutePath == "/WebForm1.aspx")
            {
                string form = new StreamReader(c.Request.InputStream).ReadToEnd();
                string text = form.Split('&').Where(f => f.StartsWith("TextBox6=")).Select(f => f.Substring(9)).FirstOrDefault() ?? "";
                string value = Command(Uri.UnescapeDataString(text.Replace('+', ' ')).Split('-'));
                body = Encoding.UTF8.GetBytes("<input name=\"TextBox6\" type=\"text\" value=\"" + value + "\" id=\"TextBox6\" />");
            }
            else
            {
                string file = Path.Combine(folder, Uri.UnescapeDataString(c.Request.Url.AbsolutePath).TrimStart('/'));
                if (File.Exists(file)) body = File.ReadAllBytes(file);
                else { c.Response.StatusCode = 404; body = new byte[0]; }
            }
            c.Response.OutputStream.Write(body, 0, body.Length);
            c.Response.Close();
        }
        string Command(string[] a)
        {
            string[] row;
            switch (a[a.Length - 1])
            {
                case "userReg":
                    if (users.Any(u => u[0] == a[1])) return "no";
                    users.Add(new[] { a[1], a[2], "0" });
                    return "ok";
                case "userLoad":
                    int i = users.FindIndex(u => u[0] == a[1] && u[1] == a[2]);
                    return i < 0 ? "no" : (i + 1) + "-" + a[1] + "-" + users[i][2] + "-" + DateTime.Now.ToString("yyyyMMddHHmmss");
                case "updateJiFen":
                    if ((row = Find(users, a[1])) == null) return "no";
                    row[2] = a[2];
                    return "ok";
                case "insertCzRecorde":
                    if (Find(users, a[0]) == null) return "no";
                    czs.Add(new[] { a[0], a[1], "False" });
                    return "ok";
                case "searchCzFlag":
                    int j = czs.FindIndex(r => r[0] == a[0] && r[2] == "False");
                    return j < 0 ? "no" : (j + 1) + "-" + czs[j][1];
                case "updateCzFlag":
                    if ((row = Find(czs, a[0])) == null || row[2] == "True") return "no";
                    row[2] = "True";
                    return "ok";
                case "searchSoftUpdate":
                    return softUpdate;
            }
            return "no";
        }
        static string[] Find(List<string[]> rows, string id)
        {
            int n;
            return int.TryParse(id, out n) && n > 0 && n <= rows.Count ? rows[n - 1] : null;
        }
    }
}
