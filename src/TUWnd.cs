/// <summary>
/// Windows of text: a filled box whose texts fill m_iaRows rows, column by column. A negative x
/// counts from the right edge of the screen.
/// </summary>
class TUWnd {

	public static int[] m_iaX = null;
	public static int[] m_iaY = null;
	public static int[] m_iaW = null;
	public static int[] m_iaH = null;
	public static int[] m_iaRows = null;
	public static int[][] m_iaText = null;
	public static int[][] m_iaRect = null;
	public static TUGrph m_tug = null;

	/// <summary>
	/// w and h are the least width and height; texts may be added later by setString.
	/// </summary>
	public static int create(int y, int x, int w, int h, int rows, string[] sa) {
		int	i,n;

		n = m_iaX.Length;
		m_iaX = TUJLib.arrayresize(m_iaX, n + 1);
		m_iaY = TUJLib.arrayresize(m_iaY, n + 1);
		m_iaW = TUJLib.arrayresize(m_iaW, n + 1);
		m_iaH = TUJLib.arrayresize(m_iaH, n + 1);
		m_iaRows = TUJLib.arrayresize(m_iaRows, n + 1);
		System.Array.Resize(ref m_iaText, n + 1);
		System.Array.Resize(ref m_iaRect, n + 1);
		TUWnd2.m_ia2Pos = TUJLib.arrayresize(TUWnd2.m_ia2Pos, n + 1);
		m_iaX[n] = x;
		m_iaY[n] = y;
		m_iaW[n] = w;
		m_iaH[n] = h;
		m_iaRows[n] = rows;
		m_iaText[n] = new int[0];
		m_iaRect[n] = new int[0];
		for(i=0; i<sa.Length; i++) setString(n, i, new J_String(sa[i]));
		return(n);
	}

	public static int getText(int n, int i) {
		if(i < 0 || i >= m_iaText[n].Length) return(-1);
		return(m_iaText[n][i]);
	}

	public static void setSize(int n, int c) {
		int	i;

		i = m_iaText[n].Length;
		m_iaText[n] = TUJLib.arrayresize(m_iaText[n], c);
		for(; i<c; i++) m_iaText[n][i] = TUW_Text.create();
	}

	public static void setString(int n, int i, J_String s) {
		if(i >= m_iaText[n].Length) setSize(n, i + 1);
		TUW_Text.m_s[m_iaText[n][i]] = s;
	}

	public static void setTextFC(int n, int i, int c) {
		TUW_Text.m_iaFC[getText(n, i)] = c;
	}

	public static void setY(int n, int y) {
		m_iaY[n] = y;
	}

	public static void swapTextColor(int n, int i) {
		TUW_Text.swapColor(getText(n, i));
	}

	/// <summary>
	/// Draws window n and keeps where each text went (m_iaRect, 4 ints a text), for hit-testing.
	/// </summary>
	public static void put(int n) {
		int		i,c,r,h,x,y,w,k;
		int[]	cx = null;
		Graphics	g = m_tug.m_g;

		r = System.Math.Max(1, m_iaRows[n]);
		k = m_iaText[n].Length;
		c = (k + r - 1) / r;
		cx = new int[c + 1];
		h = g.m_font.Height + 2;
		for(i=0; i<k; i++) {
			cx[i / r + 1] = System.Math.Max(cx[i / r + 1], g.stringWidth(TUW_Text.m_s[m_iaText[n][i]]) + 8);
		}
		for(i=0; i<c; i++) cx[i + 1] += cx[i];
		w = System.Math.Max(cx[c] + 8, m_iaW[n]);
		x = m_iaX[n];
		if(x < 0) x = g.m_bmp.Width - w + x + 1;
		y = m_iaY[n];
		c = System.Math.Max(System.Math.Min(r, k) * h + 8, m_iaH[n]);
		g.setColor(TUW_Text.BC);
		g.fillRect(x, y, w, c);
		g.setColor(0xFFFFFF);
		g.drawRect(x, y, w - 1, c - 1);
		c = (k + r - 1) / r;
		m_iaRect[n] = new int[k * 4];
		for(i=0; i<k; i++) {
			m_iaRect[n][i * 4] = x + 4 + cx[i / r];
			m_iaRect[n][i * 4 + 1] = y + 4 + (i % r) * h;
			m_iaRect[n][i * 4 + 2] = (i / r == c - 1) ? x + w - 4 - m_iaRect[n][i * 4] : cx[i / r + 1] - cx[i / r];
			m_iaRect[n][i * 4 + 3] = h;
			TUW_Text.put(m_iaText[n][i], m_iaRect[n][i * 4 + 1], m_iaRect[n][i * 4], m_iaRect[n][i * 4 + 2]);
		}
	}

	/// <summary>
	/// The text under (y,x) of the window as last drawn, or -1.
	/// </summary>
	public static int getTextAt(int n, int y, int x) {
		int		i;
		int[]	a = m_iaRect[n];

		for(i=0; i<a.Length / 4 && i < m_iaText[n].Length; i++) {
			if(x >= a[i * 4] && y >= a[i * 4 + 1] && x < a[i * 4] + a[i * 4 + 2] && y < a[i * 4 + 1] + a[i * 4 + 3]) return(i);
		}
		return(-1);
	}
}

/// <summary>
/// The windows with a cursor line, m_ia2Pos, shown by swapped colours.
/// </summary>
class TUWnd2 {

	public static int[] m_ia2Pos = null;

	public static void init() {
		TUWnd.m_iaX = new int[0];
		TUWnd.m_iaText = null;
		m_ia2Pos = null;
		TUW_Text.m_s = new J_String[0];
		TUW_Text.m_iaFC = new int[0];
		TUW_Text.m_iaBC = new int[0];
	}

	public static void put(int n) {
		TUWnd.put(n);
	}

	public static void cmdUp(int n) {
		if(m_ia2Pos[n] > 0) move(n, m_ia2Pos[n] - 1);
	}

	public static void cmdDown(int n) {
		if(m_ia2Pos[n] + 1 < TUWnd.m_iaText[n].Length) move(n, m_ia2Pos[n] + 1);
	}

	public static int cmdSet(int n, int y, int x) {
		int	i;

		i = TUWnd.getTextAt(n, y, x);
		if(i == -1 || i == m_ia2Pos[n]) return(0);
		move(n, i);
		return(1);
	}

	public static void move(int n, int i) {
		TUWnd.swapTextColor(n, m_ia2Pos[n]);
		m_ia2Pos[n] = i;
		TUWnd.swapTextColor(n, i);
	}
}

/// <summary>
/// The texts of all windows, each with its fore and back colour.
/// </summary>
class TUW_Text {

	public const int BC = 0x203070;
	public static J_String[] m_s = null;
	public static int[] m_iaFC = null;
	public static int[] m_iaBC = null;
	public static TUGrph m_tug = null;

	public static int create() {
		int	n;

		n = m_s.Length;
		System.Array.Resize(ref m_s, n + 1);
		m_iaFC = TUJLib.arrayresize(m_iaFC, n + 1);
		m_iaBC = TUJLib.arrayresize(m_iaBC, n + 1);
		m_s[n] = new J_String();
		m_iaFC[n] = 0xFFFFFF;
		m_iaBC[n] = BC;
		return(n);
	}

	public static void put(int t, int y, int x, int w) {
		if(m_iaBC[t] != BC) {
			m_tug.setColor(m_iaBC[t]);
			m_tug.m_g.fillRect(x - 2, y, w, m_tug.m_g.m_font.Height + 2);
		}
		m_tug.setColor(m_iaFC[t]);
		m_tug.m_g.drawString(m_s[t], x, y + 1);
	}

	public static void swapColor(int t) {
		int	c;

		if(t < 0) return;
		c = m_iaFC[t];
		m_iaFC[t] = m_iaBC[t];
		m_iaBC[t] = c;
	}
}
