/*
 * Checks the Function menu, saving, continuing and auto-save, and the 3D view. Bytes writes every
 * item of getSaveAry through SPWrite into one buffer, so two snapshots compare equal only when
 * every saved array matches byte for byte.
 */
using Xunit;

public class SaveTest
{
    static byte[] Bytes(MainCanvas mc)
    {
        System.IO.MemoryStream m = new System.IO.MemoryStream();
        foreach (MTP mtp in mc.getSaveAry())
        {
            mc.SPWrite(new DataOutputStream(m), mtp);
        }
        return m.ToArray();
    }

    [Fact]
    public void FunctionMenuSetsBalanceSpeedFontPauseAndGoesToTheTitle()
    {
        Play p = new Play();
        p.NewGame();
        p.Cmd(Play.Function, 0);
        p.Pick(p.mc.m_iWndCFCBalance, 2);
        // Balance choice 2 gives the fund window two lines of text.
        Assert.Equal(2, TUWnd.m_iaText[p.mc.m_iWndFund].Length);
        p.Pick(p.mc.m_iWndCFunc, 1);
        p.Pick(p.mc.m_iWndCFCRRate, 6);
        Assert.Equal(1000, p.mc.getRRate());
        p.Pick(p.mc.m_iWndCFunc, 2);
        p.Pick(p.mc.m_iWndCFCFont, 2);
        Assert.Same(p.mc.m_fontT, p.mc.getDJFont());
        p.Pick(p.mc.m_iWndCFunc, 6);
        // While paused, nextFrame takes none of the 60000 it is given; after resuming it takes all
        // of it. Play.Run subtracts that amount from m_iNextCount.
        Assert.Equal(0, p.mc.nextFrame(60000));
        p.Pick(p.mc.m_iWndCFunc, 6);
        Assert.Equal(60000, p.mc.nextFrame(60000));
        p.Pick(p.mc.m_iWndCFunc, 7);
        Assert.Equal(2, p.mc.m_iState);
    }

    [Fact]
    public void SaveAndContinueRestoreEveryArrayAndAutoSaveFollowsBuilding()
    {
        Play p = new Play();
        p.NewGame();
        p.LayRail(88, 80, 88, 100);
        p.BuildStation(89, 90);
        int n = p.BuyAndPlace(88, 84, 0, 1);
        p.Run(30);
        p.Cmd(Play.Function, 4);
        byte[] saved = Bytes(p.mc);
        p.Pick(p.mc.m_iWndCFunc, 7);
        p.NewGame();
        // The new game must change the snapshot; otherwise the equality after Continue would prove
        // nothing.
        Assert.NotEqual(saved, Bytes(p.mc));
        p.Cmd(Play.Function, 7);
        p.Pick(p.mc.m_iWndTitleMenu, 0);
        p.Pick(p.mc.m_iWndTitleHajime, 1);
        Assert.Equal(11, p.mc.m_iState);
        Assert.Equal(saved, Bytes(p.mc));
        int head = Train.m_aMX[n * 2];
        p.Run(10);
        Assert.NotEqual(head, Train.m_aMX[n * 2]);
        p.Cmd(Play.Function, 5);
        // Function item 5 sets m_sba[5]. Rail built afterwards is saved without an explicit save:
        // m_lSaveDT equals m_la[0], and the rail is still there after a new game and Continue.
        Assert.Equal(1, p.mc.m_sba[5]);
        p.Keys(Play.Cancel, Play.Cancel);
        p.Run(1);
        p.LayRail(90, 80, 90, 82);
        Assert.Equal(4, p.mc.getMapTyp(90, 81));
        Assert.Equal(p.mc.m_la[0], p.mc.m_lSaveDT);
        p.Cmd(Play.Function, 7);
        p.NewGame();
        p.Cmd(Play.Function, 7);
        p.Pick(p.mc.m_iWndTitleMenu, 0);
        p.Pick(p.mc.m_iWndTitleHajime, 1);
        Assert.Equal(11, p.mc.m_iState);
        Assert.Equal(4, p.mc.getMapTyp(90, 81));
    }

    [Fact]
    public void ThreeDViewRendersTheWholeSceneAndTheGroundFollowsTheMap()
    {
        Play p = new Play();
        p.NewGame();
        p.LayRail(88, 80, 88, 100);
        p.BuildStation(89, 90);
        p.BuyAndPlace(88, 84, 0, 1);
        p.Run(5);
        p.Cmd(Play.Function, 3);
        Assert.Equal(1, p.mc.m_sba[6]);
        int buildings = 0;
        for (int i = 0; i < 176 * 176; i++)
        {
            buildings += p.mc.m_sbaMapTyp[i] >= 7 ? 1 : 0;
        }
        p.Keys(Play.Cancel, Play.Cancel);
        p.mc.m_tug.m_g3.m_iObjects = 0;
        p.Keys(Play.Up);
        // The counter counts every object handed to the renderer in one frame. 484 is 22 × 22, the
        // ground patches indexed below; one is added per building, plus fixed extras.
        Assert.Equal(1 + 484 + buildings + 1 + 1 + 1 + 2, p.mc.m_tug.m_g3.m_iObjects);
        Assert.Equal(p.mc.m_swa[2] / 64, p.mc.m_swa[4]);
        p.mc.setMapTyp(80, 81, 0);
        // Changing a map cell recolours its ground patch at once, with no frame between. Index 10
        // × 22 + 10 = 230 is row 10, column 10.
        Assert.Equal(p.mc.getMapColor(0), p.mc.m_praGround[10 * 22 + 10].getColorArray()[1]);
        p.Cmd(Play.Function, 3);
        Assert.Equal(0, p.mc.m_sba[6]);
    }
}
