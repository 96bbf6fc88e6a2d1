/// <summary>
/// One named record of the save: a name and one array of bytes, shorts, ints or longs.
/// </summary>
class MTP {

	public J_String m_sName = null;
	public sbyte[] sb = null;
	public short[] sw = null;
	public int[] sdw = null;
	public long[] sqw = null;

	public MTP(string s, sbyte[] a) { m_sName = new J_String(s); sb = a; }
	public MTP(string s, short[] a) { m_sName = new J_String(s); sw = a; }
	public MTP(string s, int[] a) { m_sName = new J_String(s); sdw = a; }
	public MTP(string s, long[] a) { m_sName = new J_String(s); sqw = a; }

	public int size() {
		int	n;

		n = 0;
		if(sb != null) n += sb.Length;
		if(sw != null) n += sw.Length * 2;
		if(sdw != null) n += sdw.Length * 4;
		if(sqw != null) n += sqw.Length * 8;
		return(n);
	}
}
