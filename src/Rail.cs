/// <summary>
/// Stores rails as straight segments in four parallel arrays of From and To coordinates, where a
/// zero-length segment counts as a free slot that add reuses. Many methods take a rail reference
/// rather than a bare index: the low 12 bits hold the index, and bit 0x4000 makes the To end the
/// start point and reverses the vector. Cell coordinates become segment coordinates as cell*64+32,
/// the cell centre. Positions along a rail are integer distances from the start point, scaled by
/// 250*1000*1152 into the long values shared with Form and Train.
/// </summary>
class Rail {

	public static short[] m_iFY = null;
	public static short[] m_iFX = null;
	public static short[] m_iTY = null;
	public static short[] m_iTX = null;

	public static int add(short fy, short fx, short ty, short tx) {
		int	i;

		for(i=0; i<size(); i++) {
			if(isValid(i) == 0) break;
		}
		// No free slot, so the arrays grow by exactly one and the new rail takes the last index.
		if(i == size()) resize(i+1);
		m_iFY[i] = fy;
		m_iFX[i] = fx;
		m_iTY[i] = ty;
		m_iTX[i] = tx;

		return(i);
	}

	public static int diffAngle360(int n0, int n1) {
		return(TUJLib.diffAngle360(getAngle360(n0), getAngle360(n1)));
	}

	public static int division(int n, short y, short x) {
		int	t;
		int	a;

		// A point equal to either endpoint leaves the rail whole and returns -1.
		if(y == m_iFY[n] && x == m_iFX[n]) {
			a = -1;
		} else if(y == m_iTY[n] && x == m_iTX[n]) {
			a = -1;
		} else {
			// The new piece must be added before To is overwritten, because it takes over the old
			// To end; rail n then ends at the split point.
			t = add(y, x, m_iTY[n], m_iTX[n]);
			m_iTY[n] = y;
			m_iTX[n] = x;
			Form.checkRail(n, length_um(n), t);
			a = t;
		}

		return(a);
	}

	public static void division(short y, short x) {
		int		i;
		int[]	na = null;

		na = getRailAll(y, x);
		if(na == null) return;
		for(i=0; i<na.Length; i++) {
			division(na[i], y, x);
		}
	}

	public static int getAngle360(int n, int[] yx) {
		return(TUJLib.getAngle360(getVector(n, yx)));
	}

	public static int getAngle360(int n) {
		return(TUJLib.getAngle360(getVector(n)));
	}

	public static int getForm(int y, int x) {
		int		i,j;
		int[]	na = null;

		na = searchMP(y, x);
		// Returns -2 when no rail passes through the cell centre and -1 when rails do but none has
		// a Form at that position.
		if(na == null) return(-2);

		for(i=0; i<na.Length; i++) {
			j = Form.getIndex_Rail(na[i], getRP_MYX(na[i], y, x));
			if(j != -1) return(j);
		}

		return(-1);
	}

	public static int getPos(int nb, int y, int x) {
		int[]	yx = null;

		yx = getStartYX(nb);
		if(yx == null) return(-1);

		return(TUJLib.getLength(yx[0], yx[1], y, x));
	}

	public static int[] getPos(int nb, int l) {
		return(TUJLib.addVector(getStartYX(nb), getVector(nb), l));
	}

	public static long getPos_um(int nb, int y, int x) {
		int		l;

		l = getPos(nb, y, x);
		if(l == -1) return(-1);

		// Same scale as length_um; a distance of 2 becomes 576,000,000.
		return(l * 250L * 1000L * 1152L);
	}

	public static int[] getRailAll(int y, int x) {
		int	i,j;
		int[]	na = null;

		na = new int[16];

		j = 0;
		for(i=0; i<size(); i++) {
			if(isValid(i) == 0) continue;
			if(TUJLib.isPointOnLine(y, x, m_iFY[i], m_iFX[i], m_iTY[i], m_iTX[i]) == 0) continue;
			na[j] = i;
			j++;
		}
		// Returns null rather than an empty array when no valid rail contains the point.
		if(j == 0) return(null);

		return(TUJLib.arrayresize(na, j));
	}

	public static int[] getRailAll(int[] yx) {
		return(getRailAll(yx[0], yx[1]));
	}

	public static int[] getEndYX(int nb) {
		int		r;
		int[]	yx = null;

		yx = new int[2];
		r = nb & 0xFFF;
		if((nb & 0x4000) == 0x0000) {
			yx[0] = m_iTY[r];
			yx[1] = m_iTX[r];
		} else {
			yx[0] = m_iFY[r];
			yx[1] = m_iFX[r];
		}

		return(yx);
	}

	public static long getRP(int nbr, long rp) {
		if((nbr & 0x4000) == 0x0000) {
			return(rp);
		} else {
			// Mirrors a position for a reversed reference; with length_um 2,880,000,000 and rp
			// 700,000,000 the result is 2,180,000,000.
			return(length_um(nbr & 0xFFF) - rp);
		}
	}

	public static long getRP_MYX(int n, int y, int x) {
		return(getPos_um(n, y * 64 + 32, x * 64 + 32));
	}

	public static int[] getStartYX(int n, byte b) {
		int[]	yx = null;

		if(isValid(n) == 0) return(null);

		yx = new int[2];
		if(b != 0) {
			yx[0] = m_iTY[n];
			yx[1] = m_iTX[n];
		} else {
			yx[0] = m_iFY[n];
			yx[1] = m_iFX[n];
		}
		return(yx);
	}

	public static int[] getStartYX(int nb) {
		byte	b;

		b = 0;
		if((nb & 0x4000) != 0x0000) b = 1;

		return(getStartYX(nb & 0xFFF, b));
	}

	public static int[] getVector(int n, int[] yx) {
		byte	b;

		if(m_iTY[n] == yx[0] && m_iTX[n] == yx[1]) b = 1; else b = 0;

		return(getVector(n, b));
	}

	public static int[] getVector(int n, byte b) {
		int[]	yx = null;

		if(isValid(n) == 0) return(null);

		yx = new int[2];

		yx[0] = m_iTY[n] - m_iFY[n];
		yx[1] = m_iTX[n] - m_iFX[n];
		if(b != 0) {
			yx[0] = -yx[0];
			yx[1] = -yx[1];
		}

		return(yx);
	}

	public static int[] getVector(int rn) {
		byte	b;

		b = 0;
		if((rn & 0x4000) != 0x0000) b = 1;

		return(getVector(rn & 0xFFF, b));
	}

	public static byte isParallel(int n, int w, int v) {
		int[]	na = null;

		na = new int[2];
		na[0] = w;
		na[1] = v;

		return(TUJLib.isParallel(getVector(n), na));
	}

	public static byte isStart(int n, int[] yx) {
		byte	b;

		// Returns 1 only when yx is the From end.
		if(m_iFY[n] == yx[0] && m_iFX[n] == yx[1]) b = 1; else b = 0;

		return(b);
	}

	public static byte isStop(int nb) {
		byte	b;

		if(searchNext(nb) == -2) b = 1; else b = 0;
		return(b);
	}

	public static int length_cm(int n) {
		return(TUJLib.getLength(m_iFY[n], m_iFX[n], m_iTY[n], m_iTX[n]));
	}

	public static long length_um(int n) {
		return(length_cm(n) * 250L * 1000L * 1152L);
	}

	public static int[] remove(int y, int x) {
		int	i;
		int	j,k;
		int[]	na = null;

		na = new int[256];

		k = 0;
		// Cell coordinates are turned into the cell centre before testing and splitting.
		y = y * 64 + 32;
		x = x * 64 + 32;
		for(i=0; i<size(); i++) {
			if(isValid(i) == 0) continue;
			if(TUJLib.isPointOnLine(y, x, m_iFY[i], m_iFX[i], m_iTY[i], m_iTX[i]) == 0) continue;

			// j is -1 when the centre is already an endpoint of rail i, and shortening then
			// ignores it.
			j = division(i, (short)y, (short)x);

			// Each piece loses one cell (64 units) at its end on the centre, leaving a gap. For a
			// rail from x 32 to 352 and cell x 2 (centre 160), the pieces become 32..96 and
			// 224..352. A piece only one cell long shrinks to zero length and so becomes a free
			// slot.
			shortening(i,  y, x);
			shortening(j,  y, x);

			na[k] = i;
			k++;
			na[k] = j;
			k++;
		}

		return(TUJLib.arrayresize(na, k));
	}

	public static void shortening(int n, int y, int x) {
		if(n < 0) return;

		// Whichever end sits on the point is moved 64 units toward the other end; if neither does,
		// the To end moves.
		if(m_iFY[n] == y && m_iFX[n] == x) {
			m_iFY[n] = (short)(m_iFY[n] + TUJLib.getSign(m_iTY[n] - m_iFY[n]) * 64);
			m_iFX[n] = (short)(m_iFX[n] + TUJLib.getSign(m_iTX[n] - m_iFX[n]) * 64);
		} else {
			m_iTY[n] = (short)(m_iTY[n] + TUJLib.getSign(m_iFY[n] - m_iTY[n]) * 64);
			m_iTX[n] = (short)(m_iTX[n] + TUJLib.getSign(m_iFX[n] - m_iTX[n]) * 64);
		}
	}

	public static byte isValid(int i) {
		byte	b;

		if(size() <= i || i < 0) {
			b = 0;
		} else if(m_iFY[i] != m_iTY[i] || m_iFX[i] != m_iTX[i]) {
			b = 1;
		} else {
			b = 0;
		}

		return(b);
	}

	public static void resize(int i) {
		m_iFY = TUJLib.arrayresize(m_iFY, i);
		m_iFX = TUJLib.arrayresize(m_iFX, i);
		m_iTY = TUJLib.arrayresize(m_iTY, i);
		m_iTX = TUJLib.arrayresize(m_iTX, i);
	}

	public static void resizeAuto(int i) {
		// Only grows; a smaller size leaves the arrays unchanged.
		if(m_iFY.Length < i) resize(i);
	}

	public static int searchArrow(int y, int x, int w, int v) {
		int		i;
		int[]	na = null;
		int		a;
		int		r;

		na = getRailAll(y, x);
		if(na == null) return(-1);

		a = TUJLib.getAngle360(w, v);
		// With (w, v) at 90 degrees, a rail at 90 is returned with bit 0x4000 set, and a rail at
		// 270 is returned as the plain index.
		r = (a + 180) % 360;
		for(i=0; i<na.Length; i++) {
			if(getAngle360(na[i]) == a) return(na[i] + 0x4000);
			if(getAngle360(na[i]) == r) return(na[i]);
		}

		return(-1);
	}

	public static long[] searchForm(int nbr, long rp) {
		long[]	na = null;
		int		i;
		long	rp2;
		int		rn;

		na = new long[2];
		rn = nbr & 0xFFF;
		na[0] = -1;
		// na holds the chosen Form index (-1 when none) and the distance to it, which starts at
		// the rail length.
		na[1] = length_um(rn);
		for(i=0; i<Form.size(); i++) {
			if(Form.getRail(i) != rn) continue;

			// Distance from the position rp to Form i, measured in the direction of the reference
			// and offset by 9100800000; Forms giving zero or less are skipped.
			rp2 = rp - getRP(nbr, Form.m_rp[i]) + 9100800000L;
			if(rp2 <= 0) continue;

			// The first candidate is always taken; after that the smallest distance wins, and on a
			// tie the later Form.
			if(na[0] == -1 || rp2 <= na[1]) {
				na[0] = i;
				na[1] = rp2;
			}
		}

		return(na);
	}

	public static int size() {
		return(m_iFY.Length);
	}

	public static int[] searchRailEnd(int[] yx) {
		int		i,j;
		int[]	na = null;

		na = new int[16];

		j = 0;
		for(i=0; i<size(); i++) {
			if(isValid(i) == 0) continue;
			if(m_iFY[i] == yx[0] && m_iFX[i] == yx[1]) {
				// A rail meeting yx with its From end is returned with bit 0x4000 set; one meeting
				// it with its To end is returned as the plain index.
				na[j] = i | 0x4000;
				j++;
			}
			if(m_iTY[i] == yx[0] && m_iTX[i] == yx[1]) {
				na[j] = i;
				j++;
			}
		}

		return(TUJLib.arrayresize(na, j));
	}

	public static int[] searchMP(int y, int x, int w, int v) {
		int		i,j,k;
		int[]	na = null;
		int[]	na2 = null;
		int		l;

		na = searchMP(y, x);
		if(na == null) return(null);

		na2 = new int[size()];
		k = 0;
		for(i = 0; i<size(); i++) {
			if(isValid(i) == 0) continue;
			// Keeps only rails through the cell centre whose own vector is parallel to (w, v);
			// returns null when none are.
			l = isParallel(i, w, v);
			if(l == 0) continue;
			for(j = 0; j<na.Length; j++) {
				if(na[j] != i) continue;
				na2[k] = i;
				k++;
			}
		}
		if(k == 0) return(null);

		return(TUJLib.arrayresize(na2, k));
	}

	public static int[] searchMP(int y, int x) {
		return(getRailAll(y * 64 + 32, x * 64 + 32));
	}

	public static int searchNext(int nb) {
		int[]	na = null;

		na = searchRailEnd(getEndYX(nb));

		// Looks at the rails meeting at the end point of nb. If only nb itself ends there, the
		// result is -2, which isStop reads as a dead end. If exactly two meet, the other one is
		// returned with the flag searchRailEnd gave it. Any other count gives -1.
		if(na.Length == 1) return(-2);
		if(na.Length == 2) {
			if((na[0] & 0xFFF) == (nb & 0xFFF)) return(na[1]); else return(na[0]);
		}
		return(-1);
	}
}
