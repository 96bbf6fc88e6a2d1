/// <summary>
/// One POST to the game's server (appSettings ServerUrl): getPostHed's header, then the data.
/// connect sends it and throws when the server can't be reached or refuses.
/// </summary>
class HttpConnection {

	public static string m_sUrl = System.Configuration.ConfigurationManager.AppSettings["ServerUrl"] ?? "http://localhost:8080/";
	public System.Net.HttpWebRequest m_req = null;
	public System.Net.WebResponse m_res = null;
	public byte[] m_ba = null;

	public HttpConnection(J_String header, sbyte[] data) {
		sbyte[]	h = header.getBytes();

		m_ba = new byte[h.Length + data.Length];
		System.Buffer.BlockCopy(h, 0, m_ba, 0, h.Length);
		System.Buffer.BlockCopy(data, 0, m_ba, h.Length, data.Length);
	}

	public void connect() {
		System.IO.Stream	s;

		if(m_res != null) return;
		m_req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(m_sUrl);
		m_req.Method = "POST";
		m_req.Proxy = null;
		m_req.ContentLength = m_ba.Length;
		s = m_req.GetRequestStream();
		s.Write(m_ba, 0, m_ba.Length);
		s.Close();
		m_res = m_req.GetResponse();
	}

	public InputStream openInputStream() {
		connect();
		return(new InputStream(m_res.GetResponseStream()));
	}

	public void close() {
		if(m_res != null) m_res.Close();
	}
}

/// <summary>
/// The body of a server's answer.
/// </summary>
class InputStream : DataInputStream {

	public InputStream(System.IO.Stream s) : base(s) {
	}

	/// <summary>
	/// Fills b as far as the answer goes and returns how many bytes came.
	/// </summary>
	public int read(sbyte[] b) {
		int		n,k;
		byte[]	a = new byte[b.Length];

		n = 0;
		while(n < b.Length) {
			k = m_st.Read(a, n, b.Length - n);
			if(k <= 0) break;
			n += k;
		}
		System.Buffer.BlockCopy(a, 0, b, 0, n);
		return(n);
	}
}
