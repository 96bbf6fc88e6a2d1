/// <summary>
/// Platforms: the rail cell (m_my, m_mx) beside station m_station, at m_rp um from the rail's
/// from-point. Each platform owns 48 bytes of m_DD, the minutes a train stops in each half-hour
/// slot (0 passes). A station of -1 marks a free slot.
/// </summary>
class Form {

	public static short[] m_station = null;
	public static short[] m_rail = null;
	public static short[] m_my = null;
	public static short[] m_mx = null;
	public static long[] m_rp = null;
	public static sbyte[] m_DD = null;

	public static int add(int station, int rail, long rp, int y, int x) {
		int	i,j;

		for(i=0; i<size(); i++) {
			if(m_station[i] == -1) break;
		}
		if(i == size()) resize(i+1);
		m_station[i] = (short)station;
		m_rail[i] = (short)rail;
		m_rp[i] = rp;
		m_my[i] = (short)y;
		m_mx[i] = (short)x;
		for(j=0; j<48; j++) m_DD[i * 48 + j] = 1;
		return(i);
	}

	/// <summary>
	/// A rail n that division shortened to l um hands the platforms past its new end on to the
	/// new rail t.
	/// </summary>
	public static void checkRail(int n, long l, int t) {
		int	i;

		for(i=0; i<size(); i++) {
			if(getRail(i) != n || m_rp[i] <= l) continue;
			m_rail[i] = (short)t;
			m_rp[i] -= l;
		}
	}

	public static int getIndex_Rail(int rail, long rp) {
		int	i;

		for(i=0; i<size(); i++) {
			if(getRail(i) == rail && m_rp[i] == rp) return(i);
		}
		return(-1);
	}

	public static int getRail(int i) {
		if(m_station[i] == -1) return(-1);
		return(m_rail[i]);
	}

	public static void remove(int station) {
		int	i;

		if(station == -1) return;
		for(i=0; i<size(); i++) {
			if(m_station[i] == station) m_station[i] = -1;
		}
	}

	public static void resize(int i) {
		m_station = TUJLib.arrayresize(m_station, i, -1);
		m_rail = TUJLib.arrayresize(m_rail, i, -1);
		m_my = TUJLib.arrayresize(m_my, i, -1);
		m_mx = TUJLib.arrayresize(m_mx, i, -1);
		m_rp = TUJLib.arrayresize(m_rp, i);
		m_DD = TUJLib.arrayresize(m_DD, i * 48);
	}

	public static int searchIndex(int y, int x) {
		int	i;

		for(i=0; i<size(); i++) {
			if(m_station[i] != -1 && m_my[i] == y && m_mx[i] == x) return(i);
		}
		return(-1);
	}

	public static int size() {
		return(m_station.Length);
	}
}
