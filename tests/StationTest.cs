/*
 * Checks building and removing stations on a new game, where their platforms appear, and the
 * platform dia and the station state window. Everything is driven through Play's cursor and menu
 * helpers. The checks are then read straight from the map and from the static Form and Station
 * tables.
 */
using Xunit;

public class StationTest
{
    [Fact]
    public void StationBesideARailGetsAPlatformAndRemovingItTakesThePlatformAway()
    {
        Play p = new Play();
        p.NewGame();
        p.LayRail(88, 88, 88, 96);
        long fund = p.mc.m_la[1];
        // The rail runs down column 88, so a station at 89,92 gets a platform on the rail cell
        // 88,92, which points to station 0. Building it costs 20064 from the fund.
        p.BuildStation(89, 92);
        Assert.Equal(6, p.mc.getMapTyp(89, 92));
        Assert.Equal(fund - 20064, p.mc.m_la[1]);
        int f = Form.searchIndex(88, 92);
        Assert.Equal(0, Form.m_station[f]);
        Assert.Equal(0, p.mc.getMapPr2(88, 92));
        p.MoveTo(89, 92);
        // Removal uses station menu entry 1 and a confirming Select. It clears the map cell and
        // both table entries, and it costs 1000 more (21064 spent in all).
        p.Cmd(Play.Station, 1);
        p.Keys(Play.Select);
        Assert.Equal(0, p.mc.getMapTyp(89, 92));
        Assert.Equal(-1, Form.searchIndex(88, 92));
        Assert.Equal(-1, Station.searchIndex(89, 92));
        Assert.Equal(fund - 21064, p.mc.m_la[1]);
    }

    [Fact]
    public void PlatformsOnlyOnRailAlongTheSideAndNoStationOnRail()
    {
        Play p = new Play();
        p.NewGame();
        // The rail runs along row 100 from x 80 to 86. The station at 83,101 lies beside it and
        // gets a platform at 83,100. The one at 87,100 sits beyond the rail's end, so it is built
        // but gets no platform.
        p.LayRail(80, 100, 86, 100);
        p.BuildStation(83, 101);
        p.BuildStation(87, 100);
        Assert.NotEqual(-1, Form.searchIndex(83, 100));
        Assert.Equal(-1, Form.searchIndex(86, 100));
        Assert.Equal(2, Station.size());
        p.MoveTo(84, 100);
        // The cursor is on rail at 84,100. Building there is refused with a message, and no yes/no
        // prompt is opened.
        p.Cmd(Play.Station, 0);
        Assert.Equal(0, p.mc.m_bYesNo);
        Assert.Equal("Can't build a station here", Play.Text(p.mc.m_iWndMsg, 0));
    }

    [Fact]
    public void PlatformDiaSetsTheMinutesOfASlotAndStateShowsTheStation()
    {
        Play p = new Play();
        p.NewGame();
        p.LayRail(88, 88, 88, 96);
        p.BuildStation(89, 92);
        p.MoveTo(88, 92);
        // Station menu entry 2 on a platform cell opens its dia, which has 48 slots per platform
        // stored at f * 48 + slot.
        p.Cmd(Play.Station, 2);
        Assert.Equal(1, p.mc.m_bFormDia);
        p.Keys(Play.Left);
        int slot = p.mc.m_iDiaPos;
        int f = Form.searchIndex(88, 92);
        p.Pick(p.mc.m_iWndFormCmd, 4);
        // Command 4 sets the chosen slot to 5 and the following one to 1, wrapping at 48. For
        // example, slot 47 also writes slot 0. Command 0 clears the slot to 0.
        Assert.Equal(5, Form.m_DD[f * 48 + slot]);
        Assert.Equal(1, Form.m_DD[f * 48 + (slot + 1) % 48]);
        p.Pick(p.mc.m_iWndFormCmd, 0);
        Assert.Equal(0, Form.m_DD[f * 48 + slot]);
        // Station 0's counters are set by hand, and Right switches to the state window that shows
        // them.
        Station.m_PTM[0] = 7;
        Station.m_PDO[0] = 3;
        p.Keys(Play.Right);
        Assert.Equal("Riders this month 7", Play.Text(p.mc.m_iWndStationState, 3));
        Assert.Equal("Waiting 0 home, 3 office", Play.Text(p.mc.m_iWndStationState, 1));
        p.Keys(Play.Cancel);
        Assert.Equal(0, p.mc.m_bFormDia);
    }
}
