/// <summary>
/// The window of the game. It keeps the keys held as keypad bits (arrows 16-19, select 20,
/// soft keys 21-22, digits 0-9, '*' 10), draws through an off-screen Graphics and runs frame()
/// on a timer.
/// </summary>
class Canvas : System.Windows.Forms.Form {

	/// <summary>
	/// Off-screen image that paint draws into; OnPaint copies it to the window unscaled, so the
	/// window and the game's drawing share one 800x600 bitmap.
	/// </summary>
	public Graphics m_gBuf = null;
	/// <summary>
	/// Keypad bits of the keys held down now. OnKeyDown sets a bit and OnKeyUp clears it.
	/// </summary>
	public int m_iKeypad = 0;
	/// <summary>
	/// Bits of keys pressed since the last getKeypadState. A tap that goes down and up between two
	/// frames still shows up once, because OnKeyUp does not clear this field.
	/// </summary>
	public int m_iKeyLatch = 0;
	/// <summary>
	/// Set by repaint and meant to be read and cleared by a frame() override, so several repaint
	/// calls in one tick give a single paint.
	/// </summary>
	public int m_bRepaintReq = 0;
	public System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer();

	public Canvas() {
		ClientSize = new System.Drawing.Size(800, 600);
		FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
		MaximizeBox = false;
		Text = "Railway Company";
		DoubleBuffered = true;
		// The form sees key events before any child control gets them.
		KeyPreview = true;
		m_gBuf = new Graphics(this, 800, 600);
		// A Windows Forms timer ticks on the UI thread, so frame() never runs at the same time as
		// the key and mouse handlers.
		m_timer.Interval = 16;
		m_timer.Tick += (s, e) => frame();
		m_timer.Start();
	}

	public virtual void frame() {
	}

	public int getWidth() {
		return(ClientSize.Width);
	}

	public int getHeight() {
		return(ClientSize.Height);
	}

	/// <summary>
	/// The keys held, and those pressed and let go since the last call.
	/// </summary>
	public int getKeypadState() {
		int	r;

		// Held keys are merged with latched ones, then the latch is cleared, so each press is
		// reported on at least one call.
		r = m_iKeypad | m_iKeyLatch;
		m_iKeyLatch = 0;
		return(r);
	}

	public void repaint() {
		m_bRepaintReq = 1;
	}

	public virtual unsafe void processIMEEvent(sbyte* s) {
	}

	/// <summary>
	/// Opens a small text box; Enter hands what was typed to processIMEEvent, Esc drops it.
	/// </summary>
	public void openIME(string title, J_String s) {
		System.Windows.Forms.Form	f = new System.Windows.Forms.Form();
		System.Windows.Forms.TextBox	t = new System.Windows.Forms.TextBox();

		f.Text = title;
		f.ClientSize = new System.Drawing.Size(240, 24);
		t.Dock = System.Windows.Forms.DockStyle.Fill;
		t.Text = s.ToString();
		t.KeyDown += (o, e) => {
			if(e.KeyCode == System.Windows.Forms.Keys.Enter) putIME(t.Text);
			if(e.KeyCode == System.Windows.Forms.Keys.Enter || e.KeyCode == System.Windows.Forms.Keys.Escape) {
				f.Close();
				// Key-up goes to the text box and not to this form, so held bits are dropped here;
				// otherwise a key would stay held after the box closes.
				m_iKeypad = 0;
				Activate();
				Focus();
			}
		};
		f.Controls.Add(t);
		f.Show(this);
	}

	public unsafe void putIME(string s) {
		// The trailing "\0" gives processIMEEvent a zero-terminated byte string. The fixed block
		// pins the array only for the length of that call.
		sbyte[]	b = new J_String(s + "\0").getBytes();

		fixed(sbyte* p = b) processIMEEvent(p);
	}

	public int getKeyBit(System.Windows.Forms.Keys k) {
		int	r;

		r = 0;
		// Top-row digits and keypad digits both map to bits 0-9, so either row works as the same
		// keypad key.
		if(k >= System.Windows.Forms.Keys.D0 && k <= System.Windows.Forms.Keys.D9) r = 1 << (k - System.Windows.Forms.Keys.D0);
		if(k >= System.Windows.Forms.Keys.NumPad0 && k <= System.Windows.Forms.Keys.NumPad9) r = 1 << (k - System.Windows.Forms.Keys.NumPad0);
		switch(k) {
		case System.Windows.Forms.Keys.Multiply: r = 1 << 10; break;
		case System.Windows.Forms.Keys.Left: r = 1 << 16; break;
		case System.Windows.Forms.Keys.Up: r = 1 << 17; break;
		case System.Windows.Forms.Keys.Right: r = 1 << 18; break;
		case System.Windows.Forms.Keys.Down: r = 1 << 19; break;
		case System.Windows.Forms.Keys.Enter: case System.Windows.Forms.Keys.Space: r = 1 << 20; break;
		case System.Windows.Forms.Keys.Escape: r = 1 << 21; break;
		case System.Windows.Forms.Keys.F2: r = 1 << 22; break;
		}
		return(r);
	}

	protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys k) {
		// Keys with no keypad bit keep normal form handling. Arrow, Enter and Escape would
		// otherwise be taken by dialog navigation before OnKeyDown runs.
		if(getKeyBit(k) == 0) return(base.ProcessCmdKey(ref msg, k));
		// 0x100 is the Win32 WM_KEYDOWN message, so only key presses are forwarded here. Returning
		// true marks the key as handled.
		if(msg.Msg == 0x100) OnKeyDown(new System.Windows.Forms.KeyEventArgs(k));
		return(true);
	}

	protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e) {
		m_iKeypad |= getKeyBit(e.KeyCode);
		m_iKeyLatch |= getKeyBit(e.KeyCode);
	}

	protected override void OnKeyUp(System.Windows.Forms.KeyEventArgs e) {
		m_iKeypad &= ~getKeyBit(e.KeyCode);
	}

	protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
		e.Graphics.DrawImageUnscaled(m_gBuf.m_bmp, 0, 0);
	}
}
