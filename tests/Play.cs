using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game as its window does: keys held as keypad bits, one frame at a time.
/// </summary>
class Play
{
    public const int Up = 1 << 17, Down = 1 << 19, Left = 1 << 16, Right = 1 << 18, Select = 1 << 20, Cancel = 1 << 21;
    public const int Rail = 0, Train = 1, Station = 2, Land = 3, Function = 4;
    public MainCanvas mc;

    /// <summary>
    /// GDI+ starts without the display: with one, it opens and closes a connection of its own for the dpi,
    /// and under load Xvfb can drop the window's connection that follows at once.
    /// </summary>
    static Play()
    {
        string display = System.Environment.GetEnvironmentVariable("DISPLAY");
        System.Environment.SetEnvironmentVariable("DISPLAY", null);
        new System.Drawing.Bitmap(1, 1).Dispose();
        System.Environment.SetEnvironmentVariable("DISPLAY", display);
    }

    public Play()
    {
        DJFont.m_iScr = 0;
        mc = new MainCanvas();
        string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
        System.IO.Directory.CreateDirectory(dir);
        System.IO.Directory.SetCurrentDirectory(dir);
        while (2 != mc.m_iState)
        {
            mc.frame();
        }
    }

    public static string Text(int wnd, int i)
    {
        return TUW_Text.m_s[TUWnd.getText(wnd, i)].ToString();
    }

    /// <summary>Presses each key for one frame and lets it go for the next.</summary>
    public void Keys(params int[] keys)
    {
        foreach (int k in keys)
        {
            mc.m_iKeypad = k;
            mc.frame();
            mc.m_iKeypad = 0;
            mc.frame();
        }
    }

    /// <summary>Title, Start, New game: a new map in state 11, with plain land around the middle.</summary>
    public void NewGame()
    {
        Pick(mc.m_iWndTitleMenu, 0);
        Pick(mc.m_iWndTitleHajime, 0);
        while (11 != mc.m_iState)
        {
            mc.frame();
        }
        for (int y = 76; y < 100; y++)
        {
            for (int x = 76; x < 110; x++)
            {
                mc.setMapTyp(y, x, 2);
                mc.m_sbaMapVal[y * 176 + x] = 0;
            }
        }
    }

    /// <summary>Moves the cursor of a menu to item i and selects it.</summary>
    public void Pick(int wnd, int i)
    {
        for (int k = 0; k < 50 && TUWnd2.m_ia2Pos[wnd] != i; k++)
        {
            Keys(TUWnd2.m_ia2Pos[wnd] < i ? Down : Up);
        }
        Keys(Select);
    }

    /// <summary>Select on the map, then item i of the Cmd menu and item sub of its submenu.</summary>
    public void Cmd(int i, int sub)
    {
        Keys(Select);
        Pick(mc.m_iWndCmd, i);
        Pick(new int[] { mc.m_iWndCRail, mc.m_iWndCTrain, mc.m_iWndCStation, mc.m_iWndCTochi, mc.m_iWndCFunc }[i], sub);
    }

    public void MoveTo(int y, int x)
    {
        for (int k = 0; k < 400 && (mc.m_swa[4] != y || mc.m_swa[5] != x); k++)
        {
            Keys(mc.m_swa[4] < y ? Up : mc.m_swa[4] > y ? Down : mc.m_swa[5] < x ? Right : Left);
        }
    }

    /// <summary>Rail, Build from one cell to another, Yes, and the end of building.</summary>
    public void LayRail(int y0, int x0, int y1, int x1)
    {
        MoveTo(y0, x0);
        Cmd(Rail, 0);
        MoveTo(y1, x1);
        Keys(Select, Select, Cancel);
    }

    public void BuildStation(int y, int x)
    {
        MoveTo(y, x);
        Cmd(Station, 0);
        Keys(Select, Cancel, Cancel);
    }

    /// <summary>Train, Buy with the first type, then List, the train, Place at a cell heading (vy, vx).</summary>
    public int BuyAndPlace(int y, int x, int vy, int vx)
    {
        Cmd(Train, 0);
        Keys(Select);
        int no = mc.m_iTrainS + mc.m_iTrainC;
        Pick(mc.m_iWndCTrain, 1);
        for (int k = 0; k < 50 && mc.m_iTrainS + mc.m_iTrainC != no; k++)
        {
            Keys(Down);
        }
        Keys(Select);
        Pick(mc.m_iWndTrainCmd, 0);
        MoveTo(y, x);
        Keys(Select);
        for (int k = 0; k < 8 && (mc.getVY(mc.m_iArrow) != vy || mc.getVX(mc.m_iArrow) != vx); k++)
        {
            Keys(Right);
        }
        Keys(Select);
        return global::Train.toIndex(no);
    }

    /// <summary>Runs the game clock as the frame does, a game minute at a time.</summary>
    public void Run(int minutes)
    {
        for (int i = 0; i < minutes; i++)
        {
            mc.m_iNextCount = mc.m_iNextCount + 60000;
            mc.m_iNextCount = mc.m_iNextCount - mc.nextFrame(mc.m_iNextCount);
        }
    }
}
