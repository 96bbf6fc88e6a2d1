/// <summary>
/// Keeps a pool of grid points in parallel static arrays: a (y, x) pair per slot, where m_y of -1
/// marks a free slot, plus six bytes of flags per slot in m_sbaDia. init must run first to set the
/// capacity m_max and create one slot. add reuses the first free slot or grows the arrays by one
/// until m_max is reached.
/// </summary>
class Bunki {

	static public int m_max = 0;
	static public sbyte[] m_sbaDia = null;
	static public short[] m_y = null;
	static public short[] m_x = null;

	public static int add(int y, int x) {
		int i;
		int n;

		n = addIndex();
		if(n == -1) return(-1);
		m_y[n] = (short)y;
		m_x[n] = (short)x;
		// Six bytes per slot give 48 flag bits, cleared so a reused slot starts with none set.
		for(i=0; i<6; i++) m_sbaDia[n * 6 + i] = 0;
		return(n);
	}

	public static int addIndex() {
		int	n;

		for(n=0; n<size(); n++) {
			if(m_y[n] == -1) break;
		}
		if(n == size()) {
			if(n == m_max) return(-1);
			resize(n+1);
		}
		return(n);
	}

	public static void init(int m) {
		m_max = m;
		resize(0x0001);
		return;
	}

	public static byte isStraight(int[] yx, int t) {
		int	n;

		n = searchIndex(yx);
		if(n == -1) return(1);
		return(isStraight(n, t));
	}

	public static byte isStraight(int n, int t) {
		// The bit index is n*48+t; slot 2 with t 5 reads bit 101.
		return(isStraight(n * 48 + t));
	}

	public static byte isStraight(int i) {
		byte	b;

		if(TUJLib.toBitFromASB(m_sbaDia, i) == 0x0000) b = 1; else b = 0;
		return(b);
	}

	public static byte remove(int y, int x) {
		int	n;

		n = searchIndex(y, x);
		if(n == -1) return(0);
		m_y[n] = -1;
		return(1);
	}

	public static void resize(int i) {
		m_sbaDia = TUJLib.arrayresize(m_sbaDia, i*6);
		m_y = TUJLib.arrayresize(m_y, i, -1);
		m_x = TUJLib.arrayresize(m_x, i);
	}

	public static int searchIndex(int y, int x) {
		int	i;

		for(i = 0; i < size(); i++) {
			if(m_y[i] == y && m_x[i] == x) return(i);
		}

		return(-1);
	}

	public static int searchIndex(int[] yx) {
		return(searchIndex(yx[0], yx[1]));
	}

	public static int size() {
		return(m_y.Length);
	}
}
