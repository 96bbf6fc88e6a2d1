/*
 * Checks the TUJLib helpers and the Rail, Form and Station arrays directly, with no game running.
 * Each array is cleared with resize(0) before use.
 */
using Xunit;

public class RulesTest
{
    [Fact]
    public void PointOnLineCountsBothEndsAndNothingPastThem()
    {
        Assert.Equal(1, TUJLib.isPointOnLine(0, 0, 0, 0, 0, 128));
        Assert.Equal(1, TUJLib.isPointOnLine(0, 128, 0, 0, 0, 128));
        Assert.Equal(0, TUJLib.isPointOnLine(0, 192, 0, 0, 0, 128));
        Assert.Equal(1, TUJLib.isPointOnLine(64, 64, 0, 0, 128, 128));
        // (128 − 0)(65 − 0) = 8320 differs from (128 − 0)(64 − 0) = 8192, so the point is off the
        // line.
        Assert.Equal(0, TUJLib.isPointOnLine(64, 65, 0, 0, 128, 128));
    }

    [Fact]
    public void AnglesAndParallelsReadEitherWay()
    {
        // atan2(3,3) is 45°, and (45 + 22) / 45 = 1. atan2(−5,1) rounds to −79°, which becomes
        // 281°, and (281 + 22) / 45 = 6.
        Assert.Equal(1, TUJLib.getAngle8(3, 3));
        Assert.Equal(6, TUJLib.getAngle8(-5, 1));
        // 315 − 45 = 270, which is over 180 and folds to 360 − 270 = 90.
        Assert.Equal(90, TUJLib.diffAngle360(315, 45));
        Assert.Equal(1, TUJLib.isParallel(new int[] { 0, -64 }, new int[] { 0, 1 }));
        Assert.Equal(0, TUJLib.isParallel(new int[] { 64, 64 }, new int[] { 0, 1 }));
    }

    [Fact]
    public void DivisionHandsThePlatformsPastTheCutToTheNewRail()
    {
        Rail.resize(0);
        Form.resize(0);
        Rail.add(32, 32, 32, 32 + 64 * 8);
        // Positions are given as cells × 64 × 288000000. This form sits 6 cells along the rail,
        // and the next one 2 cells along.
        int far = Form.add(0, 0, 6 * 64 * 288000000L, 0, 6);
        int near = Form.add(0, 0, 2 * 64 * 288000000L, 0, 2);
        // Cutting at 4 cells moves the far form to the new rail t, with its position reduced by 4
        // cells. The near form stays on rail 0.
        int t = Rail.division(0, 32, 32 + 64 * 4);
        Assert.Equal(t, Form.getRail(far));
        Assert.Equal(2 * 64 * 288000000L, Form.m_rp[far]);
        Assert.Equal(0, Form.getRail(near));
        // A second cut at the same point is refused with −1.
        Assert.Equal(-1, Rail.division(0, 32, 32 + 64 * 4));
        Form.remove(0);
        Assert.Equal(-1, Form.searchIndex(0, 6));
    }

    [Fact]
    public void StationsAreFoundBesideButNotDiagonallyAndNotTwice()
    {
        Station.resize(0);
        Assert.Equal(0, Station.add(10, 10));
        // Adding the same cell twice returns −1. Only side neighbours are found, so the diagonal
        // (9,9) is not.
        Assert.Equal(-1, Station.add(10, 10));
        Assert.Equal(0, Station.searchIndexNeighbor(9, 10));
        Assert.Equal(0, Station.searchIndexNeighbor(10, 11));
        Assert.Equal(-1, Station.searchIndexNeighbor(9, 9));
        Assert.Equal(0, Station.remove(10, 10));
        // After the removal, index 0 is free again and the next station takes it.
        Assert.Equal(0, Station.add(20, 20));
    }
}
