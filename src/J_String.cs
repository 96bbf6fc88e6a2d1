/// <summary>
/// A byte string (UTF-8), as the game keeps its texts, IDs and save names.
/// </summary>
class J_String {

	public sbyte[] m_sba = new sbyte[0];

	public J_String() {
	}

	public unsafe J_String(sbyte* s) {
		op_Assign(s);
	}

	public J_String(J_String s) {
		m_sba = s.getBytes();
	}

	/// <summary>
	/// Takes the bytes up to the first 0, as the fixed-size fields (LoginID) hold them.
	/// </summary>
	public J_String(sbyte[] s) {
		int	n;

		for(n=0; n<s.Length && s[n] != 0; n++);
		m_sba = TUJLib.arrayresize(s, n);
	}

	public J_String(sbyte[] s, int off, int len) {
		m_sba = new sbyte[len];
		System.Array.Copy(s, off, m_sba, 0, len);
	}

	public J_String(string s) {
		byte[]	b = System.Text.Encoding.UTF8.GetBytes(s);

		m_sba = new sbyte[b.Length];
		System.Buffer.BlockCopy(b, 0, m_sba, 0, b.Length);
	}

	public unsafe void op_Assign(sbyte* s) {
		int	n;

		for(n=0; s[n] != 0; n++);
		m_sba = new sbyte[n];
		for(n=0; n<m_sba.Length; n++) m_sba[n] = s[n];
	}

	public sbyte[] getBytes() {
		return((sbyte[])m_sba.Clone());
	}

	public override string ToString() {
		byte[]	b = new byte[m_sba.Length];

		System.Buffer.BlockCopy(m_sba, 0, b, 0, b.Length);
		return(System.Text.Encoding.UTF8.GetString(b));
	}
}
