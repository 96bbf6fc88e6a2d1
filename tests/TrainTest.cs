/*
 * Tests trains from purchase to operation: buying with a chosen type and colour, and the
 * direction, reverse, follow and sale commands on a placed train. It also covers the paged train
 * list, and runs of the simulation that check stops at platforms, fares against running costs,
 * turning at dead ends and routing at junctions. Train data lives in static arrays indexed by
 * train number. m_aRN, m_aRP, m_aMX and m_aMY hold two entries per train, and these tests read the
 * one at n * 2.
 */
using Xunit;

public class TrainTest
{
    /// <summary>
    /// Opens the train list and moves the cursor until scroll top plus cursor row equals the wanted
    /// index, then selects it. The loop is capped at 50 presses, so a list that never reaches the
    /// index cannot hang the test.
    /// </summary>
    static void OpenTrain(Play p, int no)
    {
        p.Cmd(Play.Train, 1);
        for (int k = 0; k < 50 && p.mc.m_iTrainS + p.mc.m_iTrainC != no; k++)
        {
            p.Keys(p.mc.m_iTrainS + p.mc.m_iTrainC < no ? Play.Down : Play.Up);
        }
        p.Keys(Play.Select);
    }

    [Fact]
    public void BuyTrainOfTheChosenTypeAndColour()
    {
        Play p = new Play();
        p.NewGame();
        long fund = p.mc.m_la[1];
        p.Cmd(Play.Train, 0);
        Assert.Equal(1, p.mc.m_bBuyTrain);
        // These keys step through type and the R, G and B fields. Row 3 brackets the field being
        // edited. The result is type 2 and colour 0xFF0300 (R 255, G 3, B 0), costing 40000, and
        // the bought train is not placed yet.
        p.Keys(Play.Up, Play.Up, Play.Right, Play.Right, Play.Down, Play.Right, Play.Right, Play.Up, Play.Up, Play.Up);
        Assert.Equal("R 255 [G 3] B 0", Play.Text(p.mc.m_iWndBuyTrain, 3));
        p.Keys(Play.Select);
        Assert.Equal(2, Train.m_Typ[0]);
        Assert.Equal(0xFF0300, Train.m_Clr[0]);
        Assert.Equal(fund - 40000, p.mc.m_la[1]);
        Assert.Equal(1, Train.isNonPlacement(0));
    }

    [Fact]
    public void PlacedTrainTakesDirectionReverseFollowAndSale()
    {
        Play p = new Play();
        p.NewGame();
        p.LayRail(88, 80, 88, 100);
        int n = p.BuyAndPlace(88, 90, 0, 1);
        // A train placed in direction 1 has bit 0x4000 set in m_aRN. Setting the flipped direction
        // at the centre of cell 88,90 (64 units per cell, +32) must move m_aRP by exactly
        // 9100800000, and the test then puts the old value back.
        Assert.Equal(0x4000, Train.m_aRN[n * 2] & 0x4000);
        long centred = Train.m_aRP[n * 2];
        Train.setRP(n, Train.m_aRN[n * 2] ^ 0x4000, 88 * 64 + 32, 90 * 64 + 32);
        Assert.Equal(centred + 9100800000L, Train.m_aRP[n * 2]);
        Train.m_aRP[n * 2] = centred;
        OpenTrain(p, 0);
        p.Pick(p.mc.m_iWndTrainCmd, 1);
        // Direction command 1 opens an arrow. Right is pressed until getVX gives -1, at most 8
        // times, and Select then clears the bit.
        for (int k = 0; k < 8 && p.mc.getVX(p.mc.m_iArrow) != -1; k++)
        {
            p.Keys(Play.Right);
        }
        p.Keys(Play.Select);
        Assert.Equal(0, Train.m_aRN[n * 2] & 0x4000);
        OpenTrain(p, 0);
        // Command 2 reverses the train, which sets the bit again. Command 3 locks the view onto
        // it.
        p.Pick(p.mc.m_iWndTrainCmd, 2);
        Assert.Equal(0x4000, Train.m_aRN[n * 2] & 0x4000);
        p.Pick(p.mc.m_iWndTrainCmd, 3);
        Assert.Equal(1, p.mc.m_bTrainLock);
        p.Run(5);
        p.mc.frame();
        // After five steps the train must be on its own map cell, and m_swa[5] must equal its x
        // cell (getRCX / 64).
        Assert.Equal(n, p.mc.getMapTrain(Train.m_aMY[n * 2], Train.m_aMX[n * 2]));
        Assert.Equal(Train.getRCX(n) / 64, p.mc.m_swa[5]);
        p.Keys(Play.Cancel);
        Assert.Equal(0, p.mc.m_bTrainLock);
        long fund = p.mc.m_la[1];
        OpenTrain(p, 0);
        // Selling with command 4 returns 14000 to the fund and marks the slot as not purchased.
        p.Pick(p.mc.m_iWndTrainCmd, 4);
        p.Keys(Play.Select);
        Assert.Equal(1, Train.isNonPurchase(n));
        Assert.Equal(fund + 14000, p.mc.m_la[1]);
    }

    [Fact]
    public void ListShowsEveryNumberScrollsAndOpensTheChosenTrainsState()
    {
        Play p = new Play();
        p.NewGame();
        p.Cmd(Play.Train, 0);
        p.Keys(Play.Select);
        p.Pick(p.mc.m_iWndCTrain, 0);
        p.Keys(Play.Select);
        p.Pick(p.mc.m_iWndCTrain, 1);
        Assert.Equal("No.1  type 0  not placed  0", Play.Text(p.mc.m_iWndTrainList, 1));
        Assert.Equal("No.2  ---", Play.Text(p.mc.m_iWndTrainList, 2));
        // Nine Downs scroll the list so that its top is at 2, and row 7 then shows No.9. Eight Ups
        // followed by Select open train index 1.
        for (int i = 0; i < 9; i++)
        {
            p.Keys(Play.Down);
        }
        Assert.Equal(2, p.mc.m_iTrainS);
        Assert.Equal("No.9  ---", Play.Text(p.mc.m_iWndTrainList, 7));
        for (int i = 0; i < 8; i++)
        {
            p.Keys(Play.Up);
        }
        p.Keys(Play.Select);
        Assert.Equal(1, p.mc.m_iTrainNo);
        Assert.Equal("No.1  type 0  400 km/h top", Play.Text(p.mc.m_iWndTrainState, 0));
    }

    [Fact]
    public void TrainsStopAtPlatformsCarryPassengersEarnFaresAndCostTheirRunning()
    {
        Play p = new Play();
        p.NewGame();
        p.LayRail(88, 80, 88, 104);
        p.BuildStation(89, 82);
        p.BuildStation(89, 102);
        // Fills the band of cells x 78 to 106, y 90 to 92 with map type 12 west of x 92 and 24
        // from there on.
        for (int x = 78; x < 107; x++)
        {
            for (int y = 90; y < 93; y++)
            {
                p.mc.setMapTyp(y, x, x < 92 ? 12 : 24);
            }
        }
        int n = p.BuyAndPlace(88, 90, 0, 1);
        // m_sdwa[0] and m_sdwa[6] are taken out of the starting fund, so the last check proves
        // that the fund changed by exactly m_sdwa[0] minus m_sdwa[6].
        long fund = p.mc.m_la[1] - p.mc.m_sdwa[0] + p.mc.m_sdwa[6];
        bool stopped = false;
        int most = 0;
        // Over 240 single steps, a negative m_SP marks a stop. getTakeP gives the riders on board,
        // which must stay within 1 to 255.
        for (int i = 0; i < 240; i++)
        {
            p.Run(1);
            stopped |= Train.m_SP[n] < 0;
            most = System.Math.Max(most, Train.getTakeP(n));
        }
        Assert.True(stopped);
        Assert.True(most > 0 && most <= 255);
        Assert.True(p.mc.m_sdwa[0] > 0);
        Assert.True(Train.m_IncomeD[n] != 0 && p.mc.m_sdwa[6] > 0);
        Assert.True(Station.m_PTM[0] > 0 && Station.m_PTM[1] > 0);
        Assert.Equal(fund + p.mc.m_sdwa[0] - p.mc.m_sdwa[6], p.mc.m_la[1]);
    }

    [Fact]
    public void TrainStopsAtAPlatformOnTheLinesLastCellThenTurns()
    {
        Play p = new Play();
        p.NewGame();
        p.LayRail(88, 80, 88, 85);
        p.BuildStation(89, 85);
        int n = p.BuyAndPlace(88, 82, 0, 1);
        int head = Train.m_aRN[n * 2];
        bool stopped = false;
        // The train starts mid-line and runs until its m_aRN entry changes, at most 60 steps. The
        // change must be exactly bit 0x4000, a turn, and a stop must have come first.
        for (int i = 0; i < 60 && head == Train.m_aRN[n * 2]; i++)
        {
            p.Run(1);
            stopped |= Train.m_SP[n] < 0;
        }
        Assert.True(stopped);
        Assert.Equal(0x4000, head ^ Train.m_aRN[n * 2]);
    }

    [Fact]
    public void DeadEndsTurnTheTrainAndJunctionsFollowTheirDia()
    {
        Play p = new Play();
        p.NewGame();
        p.LayRail(88, 80, 88, 100);
        // A branch leaves the main line at 88,90 and runs towards 84,94. While the junction
        // follows its dia, m_aMY never drops below 88, and the train still turns at the line's
        // dead ends.
        p.LayRail(88, 90, 84, 94);
        int n = p.BuyAndPlace(88, 84, 0, 1);
        int lowest = 88;
        for (int i = 0; i < 40; i++)
        {
            p.Run(1);
            lowest = System.Math.Min(lowest, Train.m_aMY[n * 2]);
        }
        Assert.Equal(88, lowest);
        int turns = 0;
        int head = Train.m_aRN[n * 2];
        for (int i = 0; i < 120 && lowest == 88; i++)
        {
            p.Run(1);
            turns += (head ^ Train.m_aRN[n * 2]) == 0x4000 ? 1 : 0;
            head = Train.m_aRN[n * 2];
        }
        Assert.True(turns > 0);
        for (int i = 0; i < 6; i++)
        {
            // Setting all six dia entries of the junction at cell 88,90 to -1 changes its routing.
            // m_aMY then falls below 88.
            Bunki.m_sbaDia[Bunki.searchIndex(88 * 64 + 32, 90 * 64 + 32) * 6 + i] = -1;
        }
        for (int i = 0; i < 120; i++)
        {
            p.Run(1);
            lowest = System.Math.Min(lowest, Train.m_aMY[n * 2]);
        }
        Assert.True(lowest < 88);
    }
}
