/*
 * Lays, removes and branches rails through the Rail menu, then checks cost, fund, map cells and
 * the Rail, Bunki and Train arrays. Rail coordinates run 64 units to a cell, and C turns a cell
 * number into its centre. Most tests start from NewGame's flat block around (88,88); the
 * junction-rule test uses a bare canvas at the title.
 */
using Xunit;

public class RailTest
{
    /// <summary>
    /// Centre of cell m; for example, C(88) = 88 × 64 + 32 = 5664.
    /// </summary>
    static int C(int m)
    {
        return m * 64 + 32;
    }

    [Fact]
    public void BuildShowsThePlanAndCostAsksAndLaysFromCentreToCentre()
    {
        Play p = new Play();
        p.NewGame();
        long fund = p.mc.m_la[1];
        p.MoveTo(88, 88);
        p.Cmd(Play.Rail, 0);
        p.MoveTo(88, 94);
        // Cells 88 to 94 are 7 cells at 1064 each, which is 7448.
        Assert.Equal(7 * 1064, p.mc.m_sqwCost);
        p.Keys(Play.Select);
        Assert.Equal(1, p.mc.m_bYesNo);
        // The first Select only raises the question (m_bYesNo is 1); the second pays, and assets
        // grow by 64 a cell.
        p.Keys(Play.Select);
        Assert.Equal(fund - 7 * 1064, p.mc.m_la[1]);
        Assert.Equal(7 * 64, p.mc.m_la[3]);
        Assert.Equal(new short[] { (short)C(88), (short)C(88), (short)C(88), (short)C(94) }, new short[] { Rail.m_iFY[0], Rail.m_iFX[0], Rail.m_iTY[0], Rail.m_iTX[0] });
        // The end cells hold bit 1 or bit 16, and the middle cell holds both, which is 17.
        Assert.Equal(new int[] { 4, 1, 4, 17, 4, 16 }, new int[] { p.mc.getMapTyp(88, 88), p.mc.getMapPrm(88, 88), p.mc.getMapTyp(88, 91), p.mc.getMapPrm(88, 91), p.mc.getMapTyp(88, 94), p.mc.getMapPrm(88, 94) });
        p.MoveTo(91, 97);
        // Building goes on from the last end, laying a diagonal from (88,94) to (91,97) as rail 1.
        p.Keys(Play.Select, Play.Select);
        Assert.Equal(C(91), Rail.m_iTY[1]);
        Assert.Equal(C(97), Rail.m_iTX[1]);
        Assert.Equal(2 | 32, p.mc.getMapPrm(89, 95));
        // The old end keeps 16 and gains 2. Its diagonal neighbour (89,95) also holds bit 2,
        // together with 32.
        Assert.Equal(16 | 2, p.mc.getMapPrm(88, 94));
    }

    [Fact]
    public void RemoveLeavesAOneCellGapAndUnplacesTheTrainOnIt()
    {
        Play p = new Play();
        p.NewGame();
        p.LayRail(88, 88, 88, 96);
        int n = p.BuyAndPlace(88, 92, 0, 1);
        long fund = p.mc.m_la[1];
        p.MoveTo(88, 92);
        p.Cmd(Play.Rail, 1);
        p.Keys(Play.Select);
        Assert.Equal(fund - 100, p.mc.m_la[1]);
        // Removing one cell costs 100. The cells on either side are left as ends holding 16 and 1,
        // with an empty cell between.
        Assert.Equal(new int[] { 16, 0, 1 }, new int[] { p.mc.getMapPrm(88, 91), p.mc.getMapTyp(88, 92), p.mc.getMapPrm(88, 93) });
        Assert.Equal(C(91), Rail.m_iTX[0]);
        Assert.NotNull(Rail.searchMP(88, 93));
        Assert.Null(Rail.searchMP(88, 92));
        Assert.Equal(1, Train.isNonPlacement(n));
    }

    [Fact]
    public void BranchOffTheMiddleMakesAJunctionWhoseDiaSetsTheBranch()
    {
        Play p = new Play();
        p.NewGame();
        p.LayRail(88, 88, 88, 96);
        p.LayRail(88, 90, 85, 93);
        int b = Bunki.searchIndex(C(88), C(90));
        Assert.NotEqual(-1, b);
        // Three rail ends meet at the branch point (88,90).
        Assert.Equal(3, Rail.searchRailEnd(new int[] { C(88), C(90) }).Length);
        p.MoveTo(88, 90);
        p.Cmd(Play.Rail, 2);
        Assert.Equal(1, p.mc.m_bPointDia);
        p.Keys(Play.Right);
        int slot = p.mc.m_iDiaPos;
        p.Pick(p.mc.m_iWndPointCmd, 1);
        Assert.Equal(0, Bunki.isStraight(b, slot));
        // Only the chosen slot turns, and the next slot stays straight; slots wrap at 48.
        Assert.Equal(1, Bunki.isStraight(b, (slot + 1) % 48));
        p.Pick(p.mc.m_iWndPointCmd, 0);
        Assert.Equal(1, Bunki.isStraight(b, slot));
        // A point with no junction reads as straight. The following division where no rail runs
        // has no assertion: it must only return without throwing.
        Assert.Equal(1, Bunki.isStraight(new int[] { C(80), C(80) }, 0));
        Rail.division((short)C(80), (short)C(80));
    }

    [Fact]
    public void RemovingTheCellBesideAJoinLeavesADeadEndThatTurnsTheTrain()
    {
        Play p = new Play();
        p.NewGame();
        p.LayRail(88, 84, 88, 88);
        p.LayRail(88, 88, 88, 94);
        p.MoveTo(88, 89);
        p.Cmd(Play.Rail, 1);
        // Removes (88,89), beside the join at (88,88), so rail 0 is left with a dead end there.
        p.Keys(Play.Select, Play.Cancel, Play.Cancel);
        Assert.Equal(1, Rail.isStop(0));
        int n = p.BuyAndPlace(88, 86, 0, 1);
        int head = Train.m_aRN[n * 2];
        for (int i = 0; i < 30 && head == Train.m_aRN[n * 2]; i++)
        {
            p.Run(1);
        }
        // The XOR must equal 0x4000, so only that one bit of the value may differ after the turn.
        Assert.Equal(0x4000, head ^ Train.m_aRN[n * 2]);
    }

    [Fact]
    public void JunctionsAreRefusedForOverlapsCrossingsAndSharpBranches()
    {
        Play p = new Play();
        // Called at the title with no map. Bit 1 already lies in 17, so it is refused as an
        // overlap; 68, and 64 against either 17 or 3, are refused too. Only 17 with 128 is
        // accepted, returning their union, 145.
        Assert.Equal(-1, p.mc.checkAddPoint(17, 1));
        Assert.Equal(-1, p.mc.checkAddPoint(17, 68));
        Assert.Equal(-1, p.mc.checkAddPoint(17, 64));
        Assert.Equal(-1, p.mc.checkAddPoint(3, 64));
        Assert.Equal(17 | 128, p.mc.checkAddPoint(17, 128));
    }

    [Fact]
    public void ALineThroughAStationOrAcrossARailLaysNothing()
    {
        Play p = new Play();
        p.NewGame();
        p.BuildStation(88, 92);
        p.MoveTo(88, 88);
        p.Cmd(Play.Rail, 0);
        p.MoveTo(88, 96);
        // A line through the station is priced below zero, and Select followed by Cancel leaves no
        // question open.
        Assert.True(p.mc.m_sqwCost < 0);
        p.Keys(Play.Select, Play.Cancel);
        Assert.Equal(0, p.mc.m_bYesNo);
        p.LayRail(80, 100, 86, 100);
        p.LayRail(83, 97, 83, 103);
        // The second line would cross the first at (83,100). Its start cell stays plain land and
        // rail slot 1 holds nothing valid.
        Assert.Equal(2, p.mc.getMapTyp(83, 97));
        Assert.Equal(0, Rail.isValid(1));
    }
}
