/*
 * Runs a Python stub server on a free loopback port for each test and drives whole game sessions
 * against it: login, saving to and loading from the server, and the end-of-game ranking. The
 * constructor finds a port, starts the stub with it, points the static HttpConnection.m_sUrl at
 * it, and then waits until the stub accepts connections. Dispose stops the stub again. xUnit
 * builds a new instance for every test, so each test talks to its own fresh server, and every Play
 * in that test shares it through the static URL.
 */
using Xunit;

public class ServerTest : System.IDisposable
{
    System.Diagnostics.Process server;

    public ServerTest()
    {
        // Binding to port 0 makes the OS pick a free port. The listener is stopped again so that
        // the stub can bind the same port.
        var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        // Climbs four directories up from the test output directory to find stubs/server.py.
        string root = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        // The script path is quoted so that spaces in it survive. The port goes in as the script's
        // only argument.
        server = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("python3", "\"" + System.IO.Path.Combine(root, "stubs", "server.py") + "\" " + port) { UseShellExecute = false });
        HttpConnection.m_sUrl = "http://127.0.0.1:" + port + "/";
        // Tries to connect up to 100 times, 50 ms apart, which is about five seconds. If the stub
        // never answers, the loop simply ends and the tests fail later.
        for (int i = 0; i < 100; i++)
        {
            try
            {
                new System.Net.Sockets.TcpClient("127.0.0.1", port).Close();
                break;
            }
            catch (System.Net.Sockets.SocketException)
            {
                System.Threading.Thread.Sleep(50);
            }
        }
    }

    public void Dispose()
    {
        // The login test kills the server itself, so here it is only killed when it is still
        // running.
        if (!server.HasExited)
        {
            server.Kill();
        }
    }

    /// <summary>A new game one minute before the end of time, with the given fund, run to its end.</summary>
    static Play End(long fund)
    {
        Play p = new Play();
        p.NewGame();
        // One minute is subtracted from the end-of-time clock value, so that a single frame()
        // reaches the result screen.
        p.mc.m_la[0] = 165542400000L - 60000;
        p.mc.m_la[1] = fund;
        p.mc.m_dwLastRefresh = 0;
        p.mc.frame();
        return p;
    }

    static void Login(Play p, string id, string pass)
    {
        // Walks from the title menu into the login form. Two Ups reach the ID field, Down reaches
        // the password field, and Down then Select sends the form.
        p.Pick(p.mc.m_iWndTitleMenu, 1);
        p.Pick(p.mc.m_iWndTitleSonotaA, 0);
        p.Keys(Play.Up, Play.Up);
        p.mc.putIME(id);
        p.Keys(Play.Down);
        p.mc.putIME(pass);
        p.Keys(Play.Down, Play.Select);
    }

    [Fact]
    public void LoginKeepsTheFirstPasswordRefusesAnotherAndSaysWhenThereIsNoServer()
    {
        // A first login with a new ID is stored and logs in (state 7). A second login with another
        // password is refused (state 5).
        Play p = new Play();
        Login(p, "bob", "pw1");
        Assert.Equal("bob", new J_String(p.mc.LoginID).ToString());
        Assert.Equal(7, p.mc.m_iState);
        Assert.Equal(1, p.mc.m_bLogin);
        Play q = new Play();
        Login(q, "bob", "bad");
        Assert.Equal(5, q.mc.m_iState);
        Assert.Equal("Refused: wrong ID or password, or nothing saved", Play.Text(q.mc.m_iWndMsg, 0));
        // WaitForExit makes sure the port is closed before the next login, so that login sees no
        // server.
        server.Kill();
        server.WaitForExit();
        Play r = new Play();
        Login(r, "bob", "pw1");
        Assert.Equal(5, r.mc.m_iState);
        Assert.Equal("No server", Play.Text(r.mc.m_iWndMsg, 0));
        r.Keys(Play.Cancel);
        // After the error message is cancelled, the other entry of the same submenu brings the
        // game back to state 2.
        r.Pick(r.mc.m_iWndTitleSonotaA, 1);
        Assert.Equal(2, r.mc.m_iState);
    }

    [Fact]
    public void SaveGoesToTheServerAndComesBackIntoTheSaveFile()
    {
        Play p = new Play();
        p.NewGame();
        p.LayRail(88, 80, 88, 90);
        p.Cmd(Play.Function, 4);
        p.Pick(p.mc.m_iWndCFunc, 7);
        Login(p, "amy", "pw");
        // Loading before anything has been uploaded must be refused. Entry 0 uploads the game.
        p.Pick(p.mc.m_iWndTitleSonotaB, 1);
        Assert.Equal("Refused: wrong ID or password, or nothing saved", Play.Text(p.mc.m_iWndMsg, 0));
        p.Pick(p.mc.m_iWndTitleSonotaB, 0);
        Assert.Equal("Saved to the server", Play.Text(p.mc.m_iWndMsg, 0));
        byte[] saved = System.IO.File.ReadAllBytes("save.dat");
        // Deleting save.dat and then loading from the server must write a file byte for byte equal
        // to the one that was uploaded.
        System.IO.File.Delete("save.dat");
        p.Pick(p.mc.m_iWndTitleSonotaB, 1);
        Assert.Equal(saved, System.IO.File.ReadAllBytes("save.dat"));
    }

    [Fact]
    public void EndOfTimeShowsTheResultAndABeatenStartEntersTheRanking()
    {
        // A fund of 9,000,000 beats the empty ranking, so the game goes to state 12, whose row 5
        // shows the fund with thousands separators. Select opens name entry (13), the typed name
        // is taken by one frame(), and entry command 1 registers it and shows the ranking (15).
        Play p = End(9000000);
        Assert.Equal(12, p.mc.m_iState);
        Assert.Equal("9,000,000", Play.Text(p.mc.m_iWndRank, 5));
        p.Keys(Play.Select);
        Assert.Equal(13, p.mc.m_iState);
        p.mc.putIME("carol");
        p.mc.frame();
        p.Pick(p.mc.m_iWndEntryCmd, 1);
        Assert.Equal(15, p.mc.m_iState);
        Assert.Equal("1. carol 9000000", Play.Text(p.mc.m_iWndRankResultMain, 1));
        p.Keys(Play.Select);
        Assert.Equal(2, p.mc.m_iState);
        // 1,000,000 does not beat carol's entry, so the game goes to state 14. Opening the ranking
        // from the title menu then still shows carol first, read back from the same server.
        Play q = End(1000000);
        Assert.Equal(14, q.mc.m_iState);
        q.Keys(Play.Select);
        q.Pick(q.mc.m_iWndTitleMenu, 1);
        q.Pick(q.mc.m_iWndTitleSonotaA, 1);
        Assert.Equal(15, q.mc.m_iState);
        Assert.Equal("1. carol 9000000", Play.Text(q.mc.m_iWndRankResultMain, 1));
    }
}
