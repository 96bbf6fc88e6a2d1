/*
 * Drives land buying, land selling and town growth through Play's key presses, then checks the
 * fund m_la[1], m_la[3] and map cells. The second test grows a town around a station. It then
 * points m_swa[0] at the station cell's place in RndMap before running another hour.
 */
using Xunit;

public class LandTest
{
    [Fact]
    public void BuyCountsOnlyBuyableCellsAndSellPays95Percent()
    {
        Play p = new Play();
        p.NewGame();
        // Cell (81,81) gets type 4 and is the one cell the expected price leaves out. The 3 × 3
        // block from (80,80) to (82,82) holds 9 cells, priced 8 × 64 + 100 = 612.
        p.mc.setMapTyp(81, 81, 4, 17);
        p.mc.setMapTyp(80, 82, 3);
        long fund = p.mc.m_la[1];
        p.MoveTo(80, 80);
        p.Cmd(Play.Land, 0);
        p.Keys(Play.Select);
        p.MoveTo(82, 82);
        Assert.Equal(8 * 64 + 100, p.mc.m_sqwCost);
        p.Keys(Play.Select, Play.Select);
        Assert.Equal(fund - 612, p.mc.m_la[1]);
        Assert.Equal(612, p.mc.m_la[3]);
        Assert.Equal(new int[] { 0, 4, 0 }, new int[] { p.mc.getMapTyp(80, 82), p.mc.getMapTyp(81, 81), p.mc.getMapTyp(82, 80) });
        p.Keys(Play.Cancel);
        p.MoveTo(80, 80);
        p.Cmd(Play.Land, 1);
        p.Keys(Play.Select);
        p.MoveTo(80, 81);
        p.Keys(Play.Select, Play.Select);
        // 121 is 95% of two cells at 64 each (121.6), rounded down.
        Assert.Equal(fund - 612 + 121, p.mc.m_la[1]);
        Assert.Equal(new int[] { 1, 1, 0 }, new int[] { p.mc.getMapTyp(80, 80), p.mc.getMapTyp(80, 81), p.mc.getMapTyp(80, 82) });
    }

    [Fact]
    public void TownGrowsAroundAStationWithRidersAndLandValuesMoveTheAssets()
    {
        Play p = new Play();
        p.NewGame();
        p.BuildStation(88, 88);
        int built = 0;
        // Stops at the first hour that leaves any cell of type 7 or more in the square 76..99 by
        // 76..99, giving up after 48 hours.
        for (int i = 0; i < 48 && 0 == built; i++)
        {
            Station.m_PDH[0] = 3000;
            p.Run(60);
            for (int y = 76; y < 100; y++)
            {
                for (int x = 76; x < 100; x++)
                {
                    built += p.mc.getMapTyp(y, x) >= 7 ? 1 : 0;
                }
            }
        }
        Assert.True(built > 0);
        Station.m_PLM[0] = 100;
        p.mc.setMapVal(88 * 176 + 88, 0);
        long assets = p.mc.m_la[3];
        // Leaves m_swa[0] at the place in RndMap that holds 88 * 176 + 88 = 15576, the flat index
        // of cell (88,88) on the 176-wide map.
        for (p.mc.m_swa[0] = 0; p.mc.RndMap[p.mc.m_swa[0]] != 88 * 176 + 88; p.mc.m_swa[0]++)
        {
        }
        p.Run(60);
        Assert.Equal(1, p.mc.getMapVal(88, 88));
        // Assets must move by exactly the difference between the land values for 1 and 0, the
        // cell's value after and before.
        Assert.Equal(assets - p.mc.getLandValue(0) + p.mc.getLandValue(1), p.mc.m_la[3]);
    }
}
