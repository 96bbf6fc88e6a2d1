/// <summary>
/// Simulates trains as parallel static arrays indexed by slot n. Each train has two ends stored at
/// n*2 (front) and n*2+1 (rear), each holding a rail reference in m_aRN and a position in m_aRP.
/// The train moves by lowering m_aRP toward 0, which is the start point of the referenced rail.
/// m_aRN at the front also marks the slot state, and most methods check it with isValid or
/// isArrange. Rail supplies geometry, next-rail and Form lookups; m_NF and m_NP hold the next Form
/// and the distance left to it or to a stop. Cached segment and cell positions drive collision
/// checks.
/// </summary>
class Train {

	public static short[] m_n = null;
	public static short[] m_aRN = null;// -1:未配置 -2:非使用
	public static long[] m_aRP = null;
	public static short[] m_NF = null;// -1:次form無
	public static long[] m_NP = null;
	/// <summary>
	/// m_aPaH and m_aPaO hold 16 slots per train, at n*16+i.
	/// </summary>
	public static short[] m_aPaH = null;
	public static short[] m_aPaO = null;
	public static int[] m_SP = null;
	public static sbyte[] m_Typ = null;
	public static int[] m_Clr = null;
	public static long[] m_IncomeD = null;
	public static long[] m_IncomeM = null;
	public static long[] m_IncomeY = null;
	public static int[] m_aMY = null;
	public static int[] m_aMX = null;

	public static int[] m_aRY = null;
	public static int[] m_aRX = null;

	/// <summary>
	/// Lowers both end positions and the distance to the next stop by l. For RP 500, NP 300 and l
	/// 400, NP reaches -100, so both ends are pushed back 100 (RP 200) and NP is held at 0. The
	/// rear end only follows onto the front's rail here, by adding that rail's length to its
	/// position.
	/// </summary>
	public static byte advance(int n, long l) {
		int i;
		byte r;

		i = n * 2;
		m_aRP[i] -= l;
		m_aRP[i+1] -= l;
		m_NP[n] -= l;
		if(m_NP[n] < 0) {
			m_aRP[i] -= m_NP[n];
			m_aRP[i+1] -= m_NP[n];
			m_NP[n] = 0;
		}
		if(m_aRP[i+1] <= 0) {
			m_aRN[i+1] = m_aRN[i];
			m_aRP[i+1] += Rail.length_um(m_aRN[i] & 0xFFF);
		}

		// Returns 1 when the front has passed the end of its rail or the stop is reached, so the
		// caller must move it onto the next rail or stop it.
		if(m_aRP[i] > 0 && m_NP[n] != 0) r = 0; else r = 1;
		return(r);
	}

	public static int getAcceleration(int n) {
		int		r;

		r = 4;
		return(r);
	}

	public static int getAngle360(int n) {
		return(TUJLib.getAngle360(getVector(n)));
	}

	public static int getAngle8(int n) {
		return(getAngle360(n) / 45);
	}

	public static int getMaxSP_km(int n) {
		int		r;

		// m_Typ 0 gives 400, and each step of the type adds 50.
		r = (m_Typ[n] + 8) * 50;
		return(r);
	}

	public static int getMaxSP_um(int n) {
		int		r;

		// m_Typ 0 gives 256,000.
		r = getMaxSP_km(n) * 640;
		return(r);
	}

	public static int[] getMYX(int n, int p) {
		int[]	na = null;

		na = getRYX(n, p);
		na[0] /= 64;
		na[1] /= 64;
		return(na);
	}

	public static int getMY(int n, int p) {
		int		r;

		r = m_aMY[n * 2 + p];
		return(r);
	}

	public static int getMX(int n, int p) {
		int		r;

		r = m_aMX[n * 2 + p];
		return(r);
	}

	public static int[] getRYX(int n, int p) {
		int[]	na = null;
		int		i;

		i = n * 2 + p;

		// Converts the long position back to rail units with the scale Rail.length_um uses;
		// integer division truncates.
		na = Rail.getPos(m_aRN[i], (int)(m_aRP[i] / 1152 / 1000 / 250));
		return(na);
	}

	public static int[] getRCYX(int n) {
		return(TUJLib.getCenter(getRYX(n,0), getRYX(n,1)));		
	}

	public static int getRCY(int n) {
		int		r;

		// Uses the cached m_aRY values from renewRYX, not a fresh rail lookup.
		r = (m_aRY[n * 2] + m_aRY[n * 2 + 1]) / 2;
		return(r);
	}

	public static int getRCX(int n) {
		int		r;

		r = (m_aRX[n * 2] + m_aRX[n * 2 + 1]) / 2;
		return(r);
	}

	public static int getTakeP(int n) {
		int		i,r;

		r = 0;
		for(i=0; i<16; i++) {
			r += m_aPaH[n * 16 + i];
			r += m_aPaO[n * 16 + i];
		}
		return(r);
	}

	public static int getTakeRate(int n) {
		int		r;

		r = getTakeP(n);
		// Currently the same count as getTakeP.
		return(r);
	}

	public static int[] getVector(int n) {
		int[]	na = null;

		na = TUJLib.subVector(getRYX(n, 0), getRYX(n, 1));
		return(na);
	}

	public static int getVY(int n) {
		return(getVector(n)[0]);
	}

	public static int getVX(int n) {
		return(getVector(n)[1]);
	}

	public static byte isArrange(int n) {
		byte	b;

		if(isValid(n) == 0) {
			b = 0;
		} else {
			// A front reference of 0 or more means placed; -1 (unplaced) gives 0.
			if(m_aRN[n * 2] >= 0) b = 1; else b = 0;
		}
		return(b);
	}

	public static byte isValid(int n) {
		byte	b;

		if(n < 0 || n >= size()) {
			b = 0;
		} else if(m_aRN[n * 2] == -2) {
			b = 0;
		} else {
			b = 1;
		}
		return(b);
	}

	public static void moveRail(int n, int rb) {
		int		i;

		i = n * 2;
		m_aRN[i] = (short)rb;
		// Adding the new rail's length carries any overshoot: a position of -100 on entry becomes
		// length-100.
		m_aRP[i] += Rail.length_um(rb & 0xFFF);
		
		// Searches for the next Form only when there is none or its distance is used up. checkStop
		// must run after this step because it reads m_NF.
		if(m_NF[n] < 0 || m_NP[n] <= 0) {
			searchForm(n);
		}
		checkStop(n);
	}

	public static int checkCollision(int n) {
		int		i;

		for(i=0; i<size(); i++) {
			if(isCollision(n, i) != 0) {
				return(i);
			}
		}

		return(-1);
	}

	public static byte isCollision(int a, int b) {
		int		i,j;

		// Two trains collide when any end of one shares a cell with any end of the other; a train
		// never collides with itself or with an unplaced train.
		if(a == b || isArrange(a) == 0 || isArrange(b) == 0) return(0);

		for(i=0; i<2; i++) {
			for(j=0; j<2; j++) {
				if(m_aMY[a * 2 + i] == m_aMY[b * 2 + j] && m_aMX[a * 2 + i] == m_aMX[b * 2 + j]) {
					return(1);
				}
			}
		}
		return(0);
	}

	public static byte isMYX(int n, int y, int x) {
		int i = n * 2;
		if(m_aMY[i] == y && m_aMX[i] == x) return(1);
		if(m_aMY[i+1] == y && m_aMX[i+1] == x) return(1);
		return(0);
	}

	public static byte isNonPlacement(int n) {
		byte	b;

		// Out of range counts as placed here (0), but isNonPurchase counts it as unused (1); so a
		// train number that toIndex cannot find (-1) reads as unused.
		if(size() <= n || n<0) {
			b = 0;
		} else {
			if(m_aRN[n * 2] == -1) b = 1; else b = 0;
		}
		return(b);
	}

	public static byte isNonPlacementFromNo(int n) {
		return(isNonPlacement(toIndex(n)));
	}

	public static byte isNonPurchase(int n) {
		byte	b;

		if(size() <= n || n<0) {
			b = 1;
		} else {
			if(m_aRN[n * 2] == -2) b = 1; else b = 0;
		}
		return(b);
	}

	public static byte isNonPurchaseFromNo(int n) {
		return(isNonPurchase(toIndex(n)));
	}

	public static byte renewMYX(int n) {
		int			i, x,y;
		byte		r = 0;

		renewRYX(n);

		for(i = 0; i < 2; i++) {
			y = m_aRY[n * 2 + i] / 4 / 16;
			x = m_aRX[n * 2 + i] / 4 / 16;
			// An end lying exactly on a cell boundary in y or x keeps its previous cell, so a
			// train on a boundary line does not flip between cells.
			if(y * 64 == m_aRY[n * 2 + i] || x * 64 == m_aRX[n * 2 + i]) continue;
	
			int y2 = m_aMY[n * 2 + i];
			int x2 = m_aMX[n * 2 + i];
			m_aMY[n * 2 + i] = y;
			m_aMX[n * 2 + i] = x;
	
			// Reports 1 when either end changed cell; renewMYX() collects such trains.
			if(y2 != m_aMY[n * 2 + i] || x2 != m_aMX[n * 2 + i]) r = 1;

		}
		return(r);
	}

	public static int[] renewMYX() {
		int		i,j;
		int[]	na = null;

		na = new int[size()];
		j = 0;
		for(i = 0; i < size(); i++) {
			// Returns only placed trains whose cell changed, trimmed to that count.
			if(isArrange(i) == 0) continue;
			if(renewMYX(i) == 0) continue;
			na[j] = i;
			j++;
		}

		return(TUJLib.arrayresize(na, j));
	}

	public static byte renewRYX(int n) {
		int			i,j;
		int[]		na = null;

		if(isArrange(n) == 0) return(0);

		for(i = 0; i < 2; i++) {
			j = n * 2 + i;
			na = Rail.getPos(m_aRN[j], (int)(m_aRP[j] / 1152 / 1000 / 250));
			m_aRY[j] = na[0];
			m_aRX[j] = na[1];
		}
		return(1);
	}

	public static void resize(int i) {
		m_n = TUJLib.arrayresize(m_n, i, -1);
		// The -2 given for m_aRN matches the value isValid treats as an unused slot.
		m_aRN = TUJLib.arrayresize(m_aRN, i*2, -2);
		m_aRP = TUJLib.arrayresize(m_aRP, i*2);
		m_NF = TUJLib.arrayresize(m_NF, i);
		m_NP = TUJLib.arrayresize(m_NP, i);
		m_aPaH = TUJLib.arrayresize(m_aPaH, i*16);
		m_aPaO = TUJLib.arrayresize(m_aPaO, i*16);
		m_SP = TUJLib.arrayresize(m_SP, i);
		m_Typ = TUJLib.arrayresize(m_Typ, i);
		m_Clr = TUJLib.arrayresize(m_Clr, i);
		m_IncomeD = TUJLib.arrayresize(m_IncomeD, i);
		m_IncomeM = TUJLib.arrayresize(m_IncomeM, i);
		m_IncomeY = TUJLib.arrayresize(m_IncomeY, i);
		m_aMY = TUJLib.arrayresize(m_aMY, i*2);
		m_aMX = TUJLib.arrayresize(m_aMX, i*2);
		m_aRY = TUJLib.arrayresize(m_aRY, i*2);
		m_aRX = TUJLib.arrayresize(m_aRX, i*2);
	}

	public static void resizeAuto(int i) {
		if(m_n.Length < i) resize(i);
	}

	/// <summary>
	/// Lowers ms to the number of steps that every placed train can take before something changes
	/// for it. A negative speed counts as a wait of -speed steps. A speed above the maximum is
	/// clamped. If any train has no distance left to its rail end or stop, the result is 0.
	/// </summary>
	public static int researchNextCount(int ms) {
		int		i,j,k,l;
		long	m;
		long	d;
		long	h;
		long	q;

		for(i=0; i<size(); i++) {
			if(isArrange(i) == 0) continue;

			j = m_SP[i];
			if(j < 0) {
				if(-j < ms) ms = -j;
				continue;
			}

			k = getAcceleration(i);
			l = getMaxSP_um(i) - j;
			if(l < 0) {
				l = 0;
				m_SP[i] = getMaxSP_um(i);
				j = m_SP[i];
			}

			if(m_aRP[i * 2] < m_NP[i]) m = m_aRP[i * 2]; else m = m_NP[i];
			if(m <= 0) {
				return(0);
			}

			if(l == 0) {// 最高速度で走行中
				// At top speed the step count is rounded up: m 1000 with speed 300 gives 1000/600
				// = 1, then 2.
				d = m / (j * 2);
				if(d * (j * 2) != m) ++d;
				if(ms > d) ms = (int)d;
				continue;
			}

			// ms is first capped at the steps left until top speed. By v² = u² + 2·k·m, q is the
			// squared speed reached when accelerating over the whole distance m. h is the squared
			// speed after ms steps.
			if(l / k < ms) ms = l / k;
			q = m * 2L * k + (long)j * j;
			h = ms * k + j;
			h *= h;

			if(h <= q) {
				// 減速する必要ない
				continue;
			}

			// Otherwise ms becomes the steps to reach the speed sqrt(q), at least 1: k 4, speed 0
			// and m 50 give q 400, so (20-0)/4 = 5.
			float f = TUJLib.sqrt_f(q) - j;
			int s = (int)((double)f / k);
			if(1 > s) ms = 1; else ms = s;
		}
		return(ms);
	}

	public static void reverse(int n) {
		int		j;

		j = n * 2;

		// An overshoot past the rail end moves onto the rear before the ends swap, so the new
		// front starts at 0.
		if(m_aRP[j] < 0) {
			m_aRP[j+1] -= m_aRP[j];
			m_aRP[j] = 0;
		}
		swap_aRN(j, j+1);
		swap_aRP(j, j+1);
		reverse_main(j);
		reverse_main(j+1);
		searchForm(n);
		checkStop(n);

		m_SP[n] = 0;
	}

	public static void checkStop(int n) {
		if(m_NF[n] != -1) return;

		// The flag is flipped so that Rail.isStop checks the rail end at position 0, the one the
		// front is approaching. At a dead end, the stop distance is measured back from that end.
		if(Rail.isStop(m_aRN[n * 2] ^ 0x4000) != 0) {
			m_NP[n] = m_aRP[n * 2] - 9331200000L;
		}

	}

	public static void remove(int n) {
		m_aRN[n * 2] = -2;
	}

	public static void reverse_main(int n) {

		m_aRN[n] = (short)(m_aRN[n] ^ 0x4000);
		// Mirrors the position within the rail: with length_um 2,880,000,000, position 800,000,000
		// becomes 2,080,000,000.
		m_aRP[n] = Rail.length_um(m_aRN[n] & 0xFFF) - m_aRP[n];

	}

	public static int searchMYX(int y, int x) {
		int		i;

		for(i=0; i<size(); i++) {
			if(isArrange(i) != 0 && isMYX(i, y, x) != 0) return(i);
		}

		return(-1);
	}

	public static void searchForm(int n) {
		long[]	yx = null;

		yx = Rail.searchForm(m_aRN[n*2], m_aRP[n*2]);
		m_NF[n] = (short)yx[0];
		m_NP[n] = yx[1];
	}

	public static int searchTakeIndex(int n) {
		int		i;

		for(i=0; i<16; i++) {
			if(m_aPaH[n * 16 + i] == 0 && m_aPaO[n * 16 + i] == 0) return(i);
		}

		return(-1);
	}

	public static void setNonPlacement(int n) {
		m_aRN[n*2] = -1;
	}

	public static void setNonPlacement_Rail(int[] rn) {
		int		i;

		for(i=0; i<rn.Length; i++) {
			setNonPlacement_Rail(rn[i]);
		}
	}

	public static void setNonPlacement_Rail(int rn) {
		int		j;

		for(j=0; j<size(); j++) {
			if(isValid(j) == 0) continue;
			// Unplaces every live train whose front rail index (low 12 bits) is rn.
			if((m_aRN[j*2] & 0xFFF) != rn) continue;
			setNonPlacement(j);
		}
	}

	public static void setRail(int n, int y, int x, int w, int v) {
		setArrow_main(n, Rail.searchArrow(y, x, w, v), y, x);
	}

	public static void setArrow(int n, int w, int v) {
		int		y,x;
		int		rn;

		y = getRCY(n);
		x = getRCX(n);
		rn = Rail.searchArrow(y, x, w, v);
		if(rn == -1) return;
		// Nothing happens when no rail matches the direction, or when the train already has that
		// reference.
		if(rn == m_aRN[n * 2]) return;
		setArrow_main(n, rn, y, x);
	}

	public static void setArrow_main(int n, int rb, int y, int x) {
		int		i;
		int		j;

		i = n * 2;
		m_aRN[i+1] = (short)rb;
		m_aRN[i] = m_aRN[i + 1];

		// Both ends go onto rail rb, 9100800000 before and after the point, because the offset
		// between them is twice that. Speed and all 16 passenger slots are cleared. searchForm
		// must run before checkStop, which reads m_NF; renewMYX runs last, on the new positions.
		m_aRP[i] = Rail.getPos(rb, y, x) * 1152L * 1000L * 250L - 9100800000L;
		m_aRP[i+1] = m_aRP[i] + 18201600000L;
		m_SP[n] = 0;
		for(j=0; j<16; j++) {
			m_aPaH[n * 16 + j] = 0;
			m_aPaO[n * 16 + j] = 0;
		}

		searchForm(n);
		checkStop(n);
		renewMYX(n);
	}

	public static void setRP(int n, int rb, int y, int x) {
		int i;
		i = n * 2;
		// The position is measured from the opposite start point of rb, because the flag is
		// flipped.
		m_aRP[i] = Rail.getPos(rb ^ 0x4000, y, x) * 1152L * 1000L * 250L;
		Rail.searchNext(rb);
	}

	public static int size() {
		return(m_n.Length);
	}

	public static void swap_aRN(int a, int b) {
		short c;
		c = m_aRN[a];
		m_aRN[a] = m_aRN[b];
		m_aRN[b] = c;
	}

	public static void swap_aRP(int a, int b) {
		long c;
		c = m_aRP[a];
		m_aRP[a] = m_aRP[b];
		m_aRP[b] = c;
	}

	public static int toIndex(int a) {
		int		i;

		for(i=0; i<size(); i++) {
			// m_n maps train numbers to slots; -1 when no slot holds that number.
			if(m_n[i] == a) return(i);
		}

		return(-1);
	}
}
