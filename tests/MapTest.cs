/*
 * Tests the title menus, the new-game map, clock and fund, and the map view by feeding keys and
 * mouse positions through Play one frame at a time. Each step is checked against the game's state
 * number, window texts or view fields.
 */
using Xunit;

public class MapTest
{
    [Fact]
    public void TitleMenusOpenTheirMenusAndCancelGoesBack()
    {
        Play p = new Play();
        p.Keys(Play.Down);
        Assert.Equal(1, TUWnd2.m_ia2Pos[p.mc.m_iWndTitleMenu]);
        p.Keys(Play.Select);
        Assert.Equal(4, p.mc.m_iState);
        p.Keys(Play.Cancel);
        Assert.Equal(2, p.mc.m_iState);
        p.Pick(p.mc.m_iWndTitleMenu, 0);
        Assert.Equal(3, p.mc.m_iState);
        // Play's constructor works in a fresh temporary directory, so continuing finds no save.
        // The game stays on the title and shows a message.
        p.Pick(p.mc.m_iWndTitleHajime, 1);
        Assert.Equal(2, p.mc.m_iState);
        Assert.Equal("No saved game", Play.Text(p.mc.m_iWndMsg, 0));
    }

    [Fact]
    public void NewGameMakesAMapAndShowsTheRunningDateTimeAndFund()
    {
        Play p = new Play();
        p.NewGame();
        int forests = 0;
        int houses = 0;
        // Counts over all 176 × 176 = 30976 cells; the block NewGame flattened to type 2 counts as
        // neither forest nor house.
        for (int i = 0; i < 176 * 176; i++)
        {
            forests += 3 == p.mc.m_sbaMapTyp[i] ? 1 : 0;
            houses += p.mc.m_sbaMapTyp[i] >= 7 ? 1 : 0;
        }
        Assert.True(forests > 1000 && houses >= 128);
        Assert.Equal("1970/04/01", Play.Text(p.mc.m_iWndDate, 0));
        Assert.Equal("00:00:00", Play.Text(p.mc.m_iWndTime, 0));
        Assert.Equal("Fund 5,000,000", Play.Text(p.mc.m_iWndFund, 0));
        // 24 × 60 + 61 = 1501 minutes is one day, one hour and one minute, so the clock moves from
        // 00:00:00 to 01:01:00 on the next day.
        p.Run(24 * 60 + 61);
        Assert.Equal("1970/04/02", Play.Text(p.mc.m_iWndDate, 0));
        Assert.Equal("01:01:00", Play.Text(p.mc.m_iWndTime, 0));
    }

    [Fact]
    public void CursorMovesAndScrollsMouseDragsPanAndKeysZoom()
    {
        Play p = new Play();
        p.NewGame();
        p.Keys(Play.Up, Play.Right);
        // From the start cell (88,88), one Up and one Right each add 1, giving 89.
        Assert.Equal(89, p.mc.m_swa[4]);
        Assert.Equal(89, p.mc.m_swa[5]);
        int view = p.mc.m_swa[6];
        for (int i = 0; i < 20; i++)
        {
            p.Keys(Play.Up);
        }
        Assert.True(p.mc.m_swa[6] > view);
        int size = p.mc.m_iBlockSize;
        p.Keys(1 << 1);
        Assert.True(p.mc.m_iBlockSize > size);
        p.Keys(1 << 3);
        Assert.Equal(size, p.mc.m_iBlockSize);
        // OnMouseDown is not public, so reflection calls it to start a drag at (400,300).
        var mouse = typeof(MainCanvas).GetMethod("OnMouseDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        mouse.Invoke(p.mc, new object[] { new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 400, 300, 0) });
        p.mc.m_iMouseY = 300;
        p.mc.m_iMouseX = 400;
        int cy = p.mc.m_swa[6];
        int cx = p.mc.m_swa[7];
        p.mc.frame();
        p.mc.m_iMouseY = 300 + size;
        p.mc.m_iMouseX = 400 - size;
        // Between the two frames the mouse moves one block down and one block left. Both view
        // fields must then grow by 64, the width of one cell in map units.
        p.mc.frame();
        Assert.Equal(cy + 64, p.mc.m_swa[6]);
        Assert.Equal(cx + 64, p.mc.m_swa[7]);
    }
}
