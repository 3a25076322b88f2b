/*
 * Runs each softBack call once against the server whose URL is the first argument, and prints each
 * result. It checks for updates, registers NAME-PASSWORD and logs in with it. If the login reply
 * has at least four dash-separated fields, it then sets points, recharges 10 and collects the
 * recharge. Last, it downloads IMAGE into the img folder beside the executable and times a 100 ms
 * delay.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using WindowsFormsApp1;

class Program
{
    /// <summary>
    /// Example.exe URL NAME PASSWORD IMAGE
    /// </summary>
    static void Main(string[] a)
    {
        softBack.genUrl = a[0];
        Console.WriteLine("isUpDate: " + softBack.isUpDate());
        Console.WriteLine("userReg: " + softBack.userReg(a[1] + "-" + a[2]));
        string load = softBack.getLoad(a[1] + "-" + a[2]);
        Console.WriteLine("getLoad: " + load);
        // A login reply has the form id-name-points-timestamp, so user[0] is the id and user[2]
        // the points. A refusal such as "no" splits into one field, and the run stops there.
        string[] user = load.Split('-');
        if (user.Length < 4) return;
        softBack.userId = user[0];
        softBack.jiFen = user[2];
        Console.WriteLine("upDateJiFen: " + softBack.upDateJiFen(softBack.userId + "-" + softBack.jiFen));
        Console.WriteLine("userCz: " + softBack.userCz(softBack.userId + "-10"));
        Console.WriteLine("searchCzFlag: " + softBack.searchCzFlag() + ", jiFen " + softBack.jiFen);
        Directory.CreateDirectory(Application.StartupPath + "/img");
        softBack.saveImg(a[0] + "/" + a[3], a[3]);
        Console.WriteLine("saveImg: " + new FileInfo(Application.StartupPath + "/img/" + a[3]).Length + " bytes");
        Stopwatch watch = Stopwatch.StartNew();
        softBack.Delay(100);
        Console.WriteLine("Delay: " + watch.ElapsedMilliseconds + " ms");
    }
}
