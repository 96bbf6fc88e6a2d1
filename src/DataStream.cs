/// <summary>
/// Big-endian reading of a stream, as the save and the server use it. Reading past the end throws.
/// </summary>
class DataInputStream {

	public System.IO.Stream m_st = null;

	public DataInputStream(System.IO.Stream s) {
		m_st = s;
	}

	public long read(int n) {
		int		i,b;
		long	v;

		v = 0;
		for(i=0; i<n; i++) {
			b = m_st.ReadByte();
			if(b == -1) throw new System.IO.EndOfStreamException();
			v = (v << 8) | (long)b;
		}
		return(v);
	}

	public sbyte readByte() {
		return((sbyte)read(1));
	}

	public short readShort() {
		return((short)read(2));
	}

	public int readInt() {
		return((int)read(4));
	}

	public long readLong() {
		return(read(8));
	}

	public void close() {
		m_st.Close();
	}
}

/// <summary>
/// Big-endian writing to a stream.
/// </summary>
class DataOutputStream {

	public System.IO.Stream m_st = null;

	public DataOutputStream(System.IO.Stream s) {
		m_st = s;
	}

	public void write(long v, int n) {
		int	i;

		for(i=n-1; i>=0; i--) m_st.WriteByte((byte)(v >> (i * 8)));
	}

	public void writeByte(int v) {
		write(v, 1);
	}

	public void writeShort(int v) {
		write(v, 2);
	}

	public void writeInt(int v) {
		write(v, 4);
	}

	public void writeLong(long v) {
		write(v, 8);
	}

	public void close() {
		m_st.Close();
	}
}
