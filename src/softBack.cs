/*
 * Sends commands to a remote ASP.NET form page to register users, log in, record top-ups, adjust
 * points and check for new versions, and saves downloaded images to disk. Each remote call builds
 * a dash-separated command string, wraps it between postStr1 and postStr2, posts it through
 * getPost, and strMach extracts the reply from the value attribute of a text input in the returned
 * HTML. Static fields hold session state such as userId, jiFen and jiFenXz, which searchCzFlag and
 * isUpDate update.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Net.Http;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace WindowsFormsApp1
{
    public class softBack
    {
        /// <summary>
        /// 智能延时
        /// </summary>
        public static void Delay(int milliSecond)
        {
            // Loops until the given milliseconds of TickCount have passed, calling DoEvents on
            // each pass so the form keeps painting and handling input while it waits.
            int start = Environment.TickCount;
            while (Math.Abs(Environment.TickCount - start) < milliSecond)
            {
                Application.DoEvents();
            }
        }
        static public string genUrl = "https://service.example";

        static public int[] f1pos = new int[2];
        static public string userId = "0";
        static public string userName = "0";
        static public string softId = "1";
        static public string bId = "2";
        static public string upOneTime = "0";
        static public string addJiFen = "0";
        static public string jiFen = "-1";
        static public string severNowTime = "0";
        static public string jiFenXz = "30";
        static public bool czFlag = false;
        /// <summary>
        /// 根据用户id查找充值
        /// </summary>
        static public bool searchCzFlag()
        {
            bool re = false;
            // postStr1 ends with "TextBox6=", so the command becomes that field's value; userId
            // "7" sends "7-searchCzFlag".
            string _postStr = postStr1 + userId + "-searchCzFlag" + postStr2;
            string[] nums = strMach(_postStr).Split('-');
            // The reply is expected as "recordId-amount", e.g. "15-50": record 15 is then marked
            // via updateCzFlag and jiFen "100" becomes "150". Any other shape, including an empty
            // reply, yields false with no change.
            if (nums.Length == 2)
            {
                string _postStr1 = postStr1 + nums[0] + "-updateCzFlag" + postStr2;
                if (strMach(_postStr1) == "ok")
                {
                    // Convert.ToInt32 throws on non-numeric text, so jiFen and the reply amount
                    // must be integer strings.
                    int current = Convert.ToInt32(jiFen);
                    jiFen = (current + Convert.ToInt32(nums[1])).ToString();
                    re = true;
                }
            }
            return re;
        }


        /// <summary>
        /// postStr2 supplies the fixed page-state fields and names Button6 as the control that
        /// triggers the postback.
        /// </summary>
        static public string postStr1 = "ScriptManager1=UpdatePanel6%7CButton6&__EVENTTARGET=&__EVENTARGUMENT=&TextBox3=&TextBox1=&TextBox2=&TextBox4=&TextBox5=&TextBox6=";
        static public string postStr2 = "&__VIEWSTATE=%2FwEPDwUIMzIwMjkwNTJkZBunhvTe1dBkQym03W%2F27rpwP0xp9TMbjSqM9qyRW7LD&__VIEWSTATEGENERATOR=B6E7D48B&__EVENTVALIDATION=%2FwEdAA2kCLafYVEzLamfTysnwOJ8uqPfnWPjLhGGtOfEKkH%2FVYu5CyZ6QfAf1Ne7p1jVn6HuG%2FvoEfy%2B7uIzi2Rvx6fV5bDqD1t67%2FYn%2FStpk4YjYREghZBVv0boc2NaC2%2FzVFTN%2BDvxnwFeFeJ9MIBWR693Hadc%2Fp2FmfqYq2ZMY0d3cz9YyyR4qjX0bKJ2X6bXV1NrF7gV%2BisKZD%2BYuU%2FzxdxzLYs0kNxQz8%2BI4QZL2jaBNY1AodCUr7891sIvnWuWSKFxHgg4R4S10gWK3akGiboUmg9PFdKvY%2FhvIEChQh8%2BTtu2M0Aho%2FIf0xzP9Jb8XK8%3D&__ASYNCPOST=true&Button6=Button";
        static public void saveImg(string url, string name)
        {
            byte[] data = downloadData(url);
            if (data == null) throw new WebException("下载失败：" + url);
            // The img folder under the startup path must already exist; FileMode.Create overwrites
            // any file with the same name.
            BinaryWriter writer = new BinaryWriter(new FileStream(Application.StartupPath + "\\img\\" + name, FileMode.Create));
            writer.Write(data);
            writer.Close();
        }
        /// <summary>
        /// Blocks on .Result, and returns null for a non-success status, which saveImg turns into a
        /// WebException.
        /// </summary>
        static private byte[] downloadData(string url)
        {
            using (var client = new HttpClient())
            using (var response = client.GetAsync(url).Result)
            {
                if (response.IsSuccessStatusCode)
                {
                    return response.Content.ReadAsByteArrayAsync().Result;
                }
                else return null;
            }
        }
        /// <summary>
        /// 保存用户充值记录
        /// </summary>
        static public bool userCz(string txt)
        {
            bool re = false;
            string _postStr = postStr1 + txt + "-insertCzRecorde" + postStr2;
            string nums = strMach(_postStr);
            // Only the exact reply "ok" counts as success; the same rule applies in upDateJiFen
            // and userReg.
            if (nums == "ok") re = true;


            return re;
        }
        /// <summary>
        /// 修更积分
        /// </summary>
        static public bool upDateJiFen(string txt)
        {
            bool re = false;
            // With bId "2", the command is "2-" + txt + "-updateJiFen".
            string _postStr = postStr1 + bId + "-" + txt + "-updateJiFen" + postStr2;
            string nums = strMach(_postStr);
            if (nums == "ok") re = true;


            return re;
        }
        static public bool userReg(string txt)
        {
            bool re = false;
            string _postStr = postStr1 + bId + "-" + txt + "-userReg" + postStr2;
            string nums = strMach(_postStr);
            if (nums == "ok") re = true;

            return re;
        }
        static public string getLoad(string _txt)
        {
            // Prefixes softId, so "1-" + _txt is sent, and returns the raw reply without
            // interpreting it.
            string txt = softId + "-" + _txt;
            string _postStr = postStr1 + txt + "-userLoad" + postStr2;
            string num = strMach(_postStr);

            return num;
        }
        static public bool isUpDate()
        {
            string _postStr = postStr1 + bId + "-searchSoftUpdate" + postStr2;
            string[] nums = strMach(_postStr).Split('-');
            // The reply needs at least four dash parts: optional-update flag, forced-update flag,
            // download URL and the points limit, which is stored before either flag is checked.
            if (nums.Length < 4) return false;
            jiFenXz = nums[3];
            // When the optional flag is "True" and the user answers No, the forced flag is not
            // checked and false is returned.
            if (nums[0] == "True")
            {
                DialogResult dr = MessageBox.Show("发现新版本，请升级！", "提示",
                         MessageBoxButtons.YesNo);
                if (dr == DialogResult.Yes)
                {
                    openWebPage(nums[2]);
                    return true;
                }
            }
            else if (nums[1] == "True")
            {
                MessageBox.Show("发现新版本，请立即升级！", "提示");
                openWebPage(nums[2]);
                return true;
            }
            return false;
        }
        static private void openWebPage(string url)
        {
            Uri uri;
            // Only absolute http or https URLs are opened; anything else is ignored without a
            // message.
            if (Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(uri.AbsoluteUri);
            }
        }
        static private string strMach(string _postStr)
        {
            string log = getPost(genUrl + "/WebForm1.aspx", _postStr);
            // The capture is non-greedy, and when nothing matches, Groups[1].Value is an empty
            // string, so callers receive "" rather than null.
            Match match = Regex.Match(log, "text\" value=\"(.*?)\" id");
            string re = match.Groups[1].Value;

            return re;
        }
        static private string getPost(string url, string datas)
        {
            string re = "";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "post";
            request.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
            request.UserAgent = "Mozilla/5.0 (Windows NT 10.0; Win64; x64; rv:73.0) Gecko/20100101 Firefox/73.0";
            // Turning off Expect: 100-continue makes the body go out with the headers instead of
            // waiting for an interim reply.
            request.ServicePoint.Expect100Continue = false;
            request.KeepAlive = false;
            //提交请求数据
            byte[] btBodys = Encoding.UTF8.GetBytes(datas);
            request.ContentLength = btBodys.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(btBodys, 0, btBodys.Length);//发送请求数据
                stream.Close();
            }
            // GetResponse throws WebException on error statuses, and nothing here catches it, so
            // callers see the exception.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream webStream = response.GetResponseStream();
            using (StreamReader sr = new StreamReader(webStream, Encoding.UTF8))
            {
                re = sr.ReadToEnd();
            }
            return re;
        }
    }
}
