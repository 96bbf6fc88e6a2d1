// Stand-in for the 3D renderer and its API (Graphics3D, Primitive, Group, Transform, Light, Vector3D): a renderer is not rebuilt.
/// <summary>
/// Takes the scene and draws nothing; it counts the objects it was given.
/// </summary>
class Graphics3D {

	public int m_iObjects = 0;

	public void setParallelView(int w, int h) {
	}

	public void setTransform(Transform t) {
	}

	public void addLight(Light l, Transform t) {
	}

	public void renderObject3D(object o, Transform t) {
		if(o != null) m_iObjects++;
	}

	public void flushBuffer() {
	}
}

/// <summary>
/// Faces of one kind (1 lines, 3 triangles, 4 quads) with a colour and a normal each.
/// </summary>
class Primitive {

	public int m_iType = 0;
	public int[] m_iaVertex = null;
	public int[] m_iaColor = null;
	public int[] m_iaNormal = null;

	public Primitive(int type, int attr, int n) {
		m_iType = type;
		m_iaVertex = new int[n * (type == 1 ? 2 : type) * 3];
		m_iaColor = new int[n];
		m_iaNormal = new int[n * 3];
	}

	public int[] getVertexArray() { return(m_iaVertex); }
	public int[] getColorArray() { return(m_iaColor); }
	public int[] getNormalArray() { return(m_iaNormal); }
	public int getPrimitiveType() { return(m_iType); }
	public int size() { return(m_iaColor.Length); }

	/// <summary>
	/// Scales the vector at a[i..i+2] to a length of 4096.
	/// </summary>
	public static void normalize(int[] a, int i) {
		double	d = System.Math.Sqrt((double)a[i] * a[i] + (double)a[i + 1] * a[i + 1] + (double)a[i + 2] * a[i + 2]);

		if(d == 0) return;
		a[i] = (int)(a[i] * 4096 / d);
		a[i + 1] = (int)(a[i + 1] * 4096 / d);
		a[i + 2] = (int)(a[i + 2] * 4096 / d);
	}
}

class Group {

	public System.Collections.Generic.List<Primitive> m_list = new System.Collections.Generic.List<Primitive>();

	public void addElement(Primitive p) {
		m_list.Add(p);
	}
}

class Light {

	public int m_iMode = 0;
	public int m_iColor = 0;
	public float m_fIntensity = 0;
	public Vector3D m_vec = null;

	public void setMode(int m) { m_iMode = m; }
	public void setColor(int c) { m_iColor = c; }
	public void setIntensity(float f) { m_fIntensity = f; }
	public void setVector(Vector3D v) { m_vec = v; }
}

class Vector3D {

	public float m_x, m_y, m_z;

	public Vector3D(float x, float y, float z) {
		m_x = x;
		m_y = y;
		m_z = z;
	}

	public float getX() { return(m_x); }
	public float getY() { return(m_y); }
	public float getZ() { return(m_z); }

	public void cross(Vector3D v) {
		float	x = m_y * v.m_z - m_z * v.m_y;
		float	y = m_z * v.m_x - m_x * v.m_z;

		m_z = m_x * v.m_y - m_y * v.m_x;
		m_x = x;
		m_y = y;
	}

	public void normalize() {
		float	d = (float)System.Math.Sqrt(m_x * m_x + m_y * m_y + m_z * m_z);

		if(d == 0) return;
		m_x /= d;
		m_y /= d;
		m_z /= d;
	}
}

/// <summary>
/// A 4 x 4 matrix, row by row; each call multiplies the current one by a new part.
/// </summary>
class Transform {

	public float[] m_m = new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

	public void mul(float[] b) {
		int		i,j,k;
		float[]	r = new float[16];

		for(i=0; i<4; i++) for(j=0; j<4; j++) for(k=0; k<4; k++) r[i * 4 + j] += m_m[i * 4 + k] * b[k * 4 + j];
		m_m = r;
	}

	public void translate(float x, float y, float z) {
		mul(new float[] { 1, 0, 0, x, 0, 1, 0, y, 0, 0, 1, z, 0, 0, 0, 1 });
	}

	public void scale(float x, float y, float z) {
		mul(new float[] { x, 0, 0, 0, 0, y, 0, 0, 0, 0, z, 0, 0, 0, 0, 1 });
	}

	/// <summary>
	/// Turns by a degrees about the axis (x, y, z).
	/// </summary>
	public void rotate(float x, float y, float z, float a) {
		Vector3D	v = new Vector3D(x, y, z);
		float	c = (float)System.Math.Cos(a * System.Math.PI / 180);
		float	s = (float)System.Math.Sin(a * System.Math.PI / 180);
		float	t = 1 - c;

		v.normalize();
		x = v.m_x; y = v.m_y; z = v.m_z;
		mul(new float[] { t*x*x + c, t*x*y - s*z, t*x*z + s*y, 0, t*x*y + s*z, t*y*y + c, t*y*z - s*x, 0,
			t*x*z - s*y, t*y*z + s*x, t*z*z + c, 0, 0, 0, 0, 1 });
	}

	public void lookAt(Vector3D eye, Vector3D target, Vector3D up) {
		Vector3D	f = new Vector3D(target.m_x - eye.m_x, target.m_y - eye.m_y, target.m_z - eye.m_z);
		Vector3D	s = new Vector3D(f.m_x, f.m_y, f.m_z);
		Vector3D	u = null;

		f.normalize();
		s = new Vector3D(f.m_x, f.m_y, f.m_z);
		s.cross(up);
		s.normalize();
		u = new Vector3D(s.m_x, s.m_y, s.m_z);
		u.cross(f);
		m_m = new float[] { s.m_x, s.m_y, s.m_z, 0, u.m_x, u.m_y, u.m_z, 0, -f.m_x, -f.m_y, -f.m_z, 0, 0, 0, 0, 1 };
		translate(-eye.m_x, -eye.m_y, -eye.m_z);
	}
}
