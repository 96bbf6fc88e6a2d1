using Xunit;

public class StartTest
{
    [Fact]
    public void TitleMenuMovesAndStartsANewGame()
    {
        Play p = new Play();
        p.Keys(Play.Down);
        Assert.Equal(1, TUWnd2.m_ia2Pos[p.mc.m_iWndTitleMenu]);
        p.Keys(Play.Up, Play.Select);
        Assert.Equal(3, p.mc.m_iState);
    }
}
