/// <summary>
/// A date in UTC. get takes 1 year, 2 month (1-12), 3 day, 4 hour, 5 minute, 6 second.
/// </summary>
class Calendar {

	public System.DateTime m_dt = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

	public static Calendar getInstance() {
		return(new Calendar());
	}

	public void setTimeInMillis(long t) {
		m_dt = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddMilliseconds(t);
	}

	public int get(int f) {
		int	r;

		switch(f) {
		case 1: r = m_dt.Year; break;
		case 2: r = m_dt.Month; break;
		case 3: r = m_dt.Day; break;
		case 4: r = m_dt.Hour; break;
		case 5: r = m_dt.Minute; break;
		default: r = m_dt.Second; break;
		}
		return(r);
	}
}
