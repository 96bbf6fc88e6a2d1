/// <summary>
/// Array and vector helpers. Vectors are int[2] in (y, x) order and angles count degrees
/// anticlockwise from +x.
/// </summary>
class TUJLib {

	public static sbyte[] arrayresize(sbyte[] a, int n) {
		sbyte[]	b = new sbyte[n];

		// Copies at most n items, so shrinking cuts the tail and growing leaves the new items at
		// 0. A null a gives a fresh zeroed array of length n.
		if(a != null) System.Array.Copy(a, b, System.Math.Min(a.Length, n));
		return(b);
	}

	public static short[] arrayresize(short[] a, int n) {
		return(arrayresize(a, n, 0));
	}

	public static short[] arrayresize(short[] a, int n, int v) {
		int		i;
		short[]	b = new short[n];

		// Fills every slot with v before the copy, so slots past a's length keep v. For example,
		// arrayresize({1,2}, 4, -1) gives {1,2,-1,-1}.
		for(i=0; i<n; i++) b[i] = (short)v;
		if(a != null) System.Array.Copy(a, b, System.Math.Min(a.Length, n));
		return(b);
	}

	public static int[] arrayresize(int[] a, int n) {
		int[]	b = new int[n];

		if(a != null) System.Array.Copy(a, b, System.Math.Min(a.Length, n));
		return(b);
	}

	public static long[] arrayresize(long[] a, int n) {
		long[]	b = new long[n];

		if(a != null) System.Array.Copy(a, b, System.Math.Min(a.Length, n));
		return(b);
	}

	public static int getAngle360(int[] yx) {
		return(getAngle360(yx[0], yx[1]));
	}

	public static int getAngle360(int y, int x) {
		int		a;

		// Atan2 gives -180 to 180 degrees, and adding 360 then taking mod 360 maps that to 0..359.
		// For example, (y=-1, x=0) rounds to -90 and becomes 270.
		a = (int)System.Math.Round(System.Math.Atan2(y, x) * 180.0 / System.Math.PI);
		return((a + 360) % 360);
	}

	public static int getAngle8(int dy, int dx) {
		// Adding 22 before dividing by 45 snaps to the nearest of eight directions, and %8 wraps
		// the top back to 0. For example, 350 gives 372/45 = 8, which becomes 0.
		return((getAngle360(dy, dx) + 22) / 45 % 8);
	}

	public static int getAngle(int fy, int fx, int ty, int tx) {
		return(getAngle360(ty - fy, tx - fx));
	}

	public static int getLength(int y0, int x0, int y1, int x1) {
		long	dy = y1 - y0;
		long	dx = x1 - x0;

		// Squares are taken in long, and adding 0.5 rounds the root to the nearest whole number.
		return((int)(System.Math.Sqrt(dy * dy + dx * dx) + 0.5));
	}

	/// <summary>
	/// 1 when (y,x) lies on the segment from (fy,fx) to (ty,tx), both ends included.
	/// </summary>
	public static byte isPointOnLine(int y, int x, int fy, int fx, int ty, int tx) {
		// A zero cross product means the three points are collinear; the long products keep large
		// coordinates from overflowing. The two box checks then drop points past either end.
		if((long)(ty - fy) * (x - fx) != (long)(tx - fx) * (y - fy)) return(0);
		if(y < System.Math.Min(fy, ty) || y > System.Math.Max(fy, ty)) return(0);
		if(x < System.Math.Min(fx, tx) || x > System.Math.Max(fx, tx)) return(0);
		return(1);
	}

	public static int[] addVector(int[] yx, int[] v, int l) {
		int		d;
		int[]	na = new int[2];

		d = getLength(0, 0, v[0], v[1]);
		na[0] = yx[0];
		na[1] = yx[1];
		if(d != 0) {
			// Adds v scaled to length l, truncated toward zero. For example, v=(3,4) with l=10
			// gives d=5 and adds (6,8). A zero-length v returns an unchanged copy of yx.
			na[0] += (int)((long)v[0] * l / d);
			na[1] += (int)((long)v[1] * l / d);
		}
		return(na);
	}

	public static int[] subVector(int[] a, int[] b) {
		int[]	na = new int[2];

		na[0] = a[0] - b[0];
		na[1] = a[1] - b[1];
		return(na);
	}

	public static int[] getCenter(int[] a, int[] b) {
		int[]	na = new int[2];

		// Integer halving truncates toward zero, so the centre of 1 and 2 is 1.
		na[0] = (a[0] + b[0]) / 2;
		na[1] = (a[1] + b[1]) / 2;
		return(na);
	}

	/// <summary>
	/// 1 when both vectors lie on one line, whichever way each points.
	/// </summary>
	public static byte isParallel(int[] a, int[] b) {
		// A null or zero vector a counts as not parallel. A zero b passes the cross test, so it
		// returns 1 for any other a.
		if(a == null || (a[0] == 0 && a[1] == 0)) return(0);
		if((long)a[0] * b[1] != (long)a[1] * b[0]) return(0);
		return(1);
	}

	/// <summary>
	/// The difference of two angles, 0 to 180 whichever way round.
	/// </summary>
	public static int diffAngle360(int a, int b) {
		int		d;

		// The second mod keeps the result in 0..359 even when a - b is negative.
		d = ((a - b) % 360 + 360) % 360;
		if(d > 180) d = 360 - d;
		return(d);
	}

	public static int getSign(int a) {
		if(a > 0) return(1);
		if(a < 0) return(-1);
		return(0);
	}

	public static float sqrt_f(long a) {
		return((float)System.Math.Sqrt(a));
	}

	public static int toBitFromASB(sbyte[] a, int i) {
		// Reads bit i of the packed bytes, lowest bit first within each byte. For example, i=10
		// reads bit 2 of a[1].
		return((a[i / 8] >> (i % 8)) & 1);
	}
}
