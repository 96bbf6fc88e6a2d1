/// <summary>
/// Drawing into the window's off-screen bitmap, which lives as long as the window; unlock(1)
/// shows it.
/// </summary>
class Graphics {

	public System.Drawing.Bitmap m_bmp = null;
	public System.Drawing.Graphics m_g = null;
	public System.Drawing.Color m_clr = System.Drawing.Color.White;
	public System.Drawing.Font m_font = null;
	public System.Windows.Forms.Control m_ctl = null;

	public Graphics(System.Windows.Forms.Control c, int w, int h) {
		m_ctl = c;
		m_bmp = new System.Drawing.Bitmap(w, h);
		m_g = System.Drawing.Graphics.FromImage(m_bmp);
	}

	public void @lock() {
	}

	public void unlock(int b) {
		if(b != 0) m_ctl.Invalidate();
	}

	public void setColor(int c) {
		m_clr = System.Drawing.Color.FromArgb(255, (c >> 16) & 255, (c >> 8) & 255, c & 255);
	}

	public void fillRect(int x, int y, int w, int h) {
		using(System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(m_clr)) m_g.FillRectangle(b, x, y, w, h);
	}

	public void drawRect(int x, int y, int w, int h) {
		using(System.Drawing.Pen p = new System.Drawing.Pen(m_clr)) m_g.DrawRectangle(p, x, y, w, h);
	}

	public void drawLine(int x1, int y1, int x2, int y2) {
		drawLine(x1, y1, x2, y2, 1);
	}

	public void drawLine(int x1, int y1, int x2, int y2, int w) {
		using(System.Drawing.Pen p = new System.Drawing.Pen(m_clr, w)) m_g.DrawLine(p, x1, y1, x2, y2);
	}

	public void fillPolygon(int[] xs, int[] ys, int n) {
		int	i;
		System.Drawing.Point[]	pa = new System.Drawing.Point[n];

		for(i=0; i<n; i++) pa[i] = new System.Drawing.Point(xs[i], ys[i]);
		using(System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(m_clr)) m_g.FillPolygon(b, pa);
	}

	public void drawString(J_String s, int x, int y) {
		using(System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(m_clr)) m_g.DrawString(s.ToString(), m_font, b, x, y);
	}

	public int stringWidth(J_String s) {
		return((int)m_g.MeasureString(s.ToString(), m_font).Width);
	}
}

/// <summary>
/// A font of the window, sized from m_iScr, the shorter side of the window: 1 tiny, 2 small, 3 medium.
/// </summary>
class DJFont {

	public static int m_iScr = 0;
	public System.Drawing.Font m_font = null;

	public static DJFont getFont(int n) {
		DJFont	f = new DJFont();

		f.m_font = new System.Drawing.Font("DejaVu Sans", m_iScr * (n + 2) / 120, System.Drawing.GraphicsUnit.Pixel);
		return(f);
	}

	public int getHeight() {
		return(m_font.Height);
	}
}

/// <summary>
/// The pen of the game: the 2D and 3D graphics and the colour and font they draw with.
/// </summary>
class TUGrph {

	public Graphics m_g = null;
	public Graphics3D m_g3 = new Graphics3D();

	public void setColor(int c) {
		m_g.setColor(c);
	}

	public void setFont(DJFont f) {
		m_g.m_font = f.m_font;
	}

	public void drawLineD(int x1, int y1, int x2, int y2, int w) {
		m_g.drawLine(x1, y1, x2, y2, w);
	}
}
