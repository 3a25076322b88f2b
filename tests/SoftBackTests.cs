/*
 * Tests softBack's static calls over HTTP against an in-process WebForm1. The server is started
 * once for the class on a free loopback port and uses a temporary folder as its file root.
 * softBack's genUrl, userId and jiFen are static and shared by all tests, so each test registers
 * its own user name to keep users and recharges apart.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using WindowsFormsApp1;
using Xunit;

public class SoftBackTests
{
    /// <summary>
    /// The static initializer runs Start once before any test runs, which also points
    /// softBack.genUrl at the server.
    /// </summary>
    static WebForm1 web = Start();

    static WebForm1 Start()
    {
        // Binding port 0 lets the OS choose a free port. The listener is stopped so WebForm1 can
        // bind that same number.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        WebForm1 web = new WebForm1 { folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "webform1-" + port)).FullName };
        web.Start(port);
        softBack.genUrl = "http://127.0.0.1:" + port;
        return web;
    }
    /// <summary>
    /// Registers name with password "pw", ignoring a refusal if the name already exists. Returns
    /// the id, the first dash field of the login reply.
    /// </summary>
    static string Login(string name)
    {
        softBack.userReg(name + "-pw");
        return softBack.getLoad(name + "-pw").Split('-')[0];
    }

    [Fact]
    public void RegisterThenLogIn()
    {
        Assert.True(softBack.userReg("ann-pw"));
        Assert.False(softBack.userReg("ann-other"));
        // The reply holds the id, the name, the points (0 for a new user) and a 14-digit
        // timestamp.
        Assert.Matches("^\\d+-ann-0-\\d{14}$", softBack.getLoad("ann-pw"));
        Assert.Equal("no", softBack.getLoad("ann-other"));
    }

    [Fact]
    public void UpDateJiFenSetsThePointsOfTheNextLogin()
    {
        string id = Login("bob");
        Assert.True(softBack.upDateJiFen(id + "-70"));
        Assert.StartsWith(id + "-bob-70-", softBack.getLoad("bob-pw"));
    }

    [Fact]
    public void RechargeIsCollectedOnce()
    {
        // Starting from 5 points with a recharge of 20, collecting the recharge gives 25. The
        // second search finds no uncollected recharge and returns false.
        softBack.userId = Login("cat");
        softBack.jiFen = "5";
        Assert.True(softBack.userCz(softBack.userId + "-20"));
        Assert.True(softBack.searchCzFlag());
        Assert.Equal("25", softBack.jiFen);
        Assert.False(softBack.searchCzFlag());
    }

    [Fact]
    public void IsUpDate()
    {
        // The fourth field of the update reply, 45, ends up in jiFenXz. A bare "no" reply leaves
        // jiFenXz unchanged.
        web.softUpdate = "False-False-none-45";
        Assert.False(softBack.isUpDate());
        Assert.Equal("45", softBack.jiFenXz);
        web.softUpdate = "no";
        Assert.False(softBack.isUpDate());
        Assert.Equal("45", softBack.jiFenXz);

        // With True as the second field, isUpDate opens a form. The WinForms timer closes every
        // open form after 300 ms so the call can return, and shown proves a form was open.
        web.softUpdate = "False-True-ftp://none-30";
        bool shown = false;
        Timer close = new Timer { Interval = 300, Enabled = true };
        close.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) { f.Close(); shown = true; } };
        Assert.True(softBack.isUpDate());
        close.Dispose();
        Assert.True(shown);
    }

    [Fact]
    public void SaveImgWritesTheServedBytes()
    {
        // The server returns any existing file in its folder, so writing pic.png there makes it
        // downloadable at genUrl/pic.png.
        File.WriteAllBytes(Path.Combine(web.folder, "pic.png"), new byte[] { 1, 2, 3 });
        Directory.CreateDirectory(Application.StartupPath + "/img");
        softBack.saveImg(softBack.genUrl + "/pic.png", "pic.png");
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Application.StartupPath + "/img/pic.png"));
    }

    [Fact]
    public void DelayWaitsWhileTimersTick()
    {
        // A WinForms timer ticks only while messages are pumped. So ticks > 0 holds only if Delay
        // keeps processing messages during its 300 ms wait.
        int ticks = 0;
        Timer timer = new Timer { Interval = 20, Enabled = true };
        timer.Tick += (s, e) => ticks++;
        int start = Environment.TickCount;
        softBack.Delay(300);
        timer.Dispose();
        Assert.True(Environment.TickCount - start >= 300);
        Assert.True(ticks > 0);
    }
}
