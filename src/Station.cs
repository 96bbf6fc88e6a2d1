/// <summary>
/// Stations as parallel arrays; a y of -1 marks a free slot. m_aSS holds the boarding station of
/// each passenger slot of each train (n*16+slot).
/// </summary>
class Station {

	public static short[] m_Y = null;
	public static short[] m_X = null;
	public static int[] m_PDH = null;
	public static int[] m_PDO = null;
	public static int[] m_PLM = null;
	public static int[] m_PTM = null;
	public static sbyte[] m_aSS = new sbyte[1000 * 16];

	/// <summary>
	/// Returns -1 when a station stands there already or all 127 indexes are taken.
	/// </summary>
	public static int add(int y, int x) {
		int	i;

		if(searchIndex(y, x) != -1) return(-1);
		for(i=0; i<size(); i++) {
			if(m_Y[i] == -1) break;
		}
		if(i == 127) return(-1);
		if(i == size()) resize(i+1);
		m_Y[i] = (short)y;
		m_X[i] = (short)x;
		m_PDH[i] = 0;
		m_PDO[i] = 0;
		m_PLM[i] = 0;
		m_PTM[i] = 0;
		return(i);
	}

	public static int remove(int y, int x) {
		int	i;

		i = searchIndex(y, x);
		if(i != -1) m_Y[i] = -1;
		return(i);
	}

	public static void resize(int i) {
		m_Y = TUJLib.arrayresize(m_Y, i, -1);
		m_X = TUJLib.arrayresize(m_X, i);
		m_PDH = TUJLib.arrayresize(m_PDH, i);
		m_PDO = TUJLib.arrayresize(m_PDO, i);
		m_PLM = TUJLib.arrayresize(m_PLM, i);
		m_PTM = TUJLib.arrayresize(m_PTM, i);
	}

	public static int searchIndex(int y, int x) {
		int	i;

		if(y < 0) return(-1);
		for(i=0; i<size(); i++) {
			if(m_Y[i] == y && m_X[i] == x) return(i);
		}
		return(-1);
	}

	/// <summary>
	/// A station on one of the four cells beside (y,x), or -1.
	/// </summary>
	public static int searchIndexNeighbor(int y, int x) {
		int	i;

		i = searchIndex(y - 1, x);
		if(i == -1) i = searchIndex(y + 1, x);
		if(i == -1) i = searchIndex(y, x - 1);
		if(i == -1) i = searchIndex(y, x + 1);
		return(i);
	}

	public static int size() {
		return(m_Y.Length);
	}
}
