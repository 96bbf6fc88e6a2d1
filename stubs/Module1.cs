// Stand-in for the Win32 and OpenGL calls of the Windows build (winmm timeGetTime, wgl, gl): no such host here.
/// <summary>
/// timeGetTime is real (milliseconds); the GL calls take their arguments and do nothing.
/// </summary>
class Module1 {

	public static int g_hRC = 1;

	public static uint timeGetTime() {
		return((uint)System.Environment.TickCount);
	}

	public static int wglMakeCurrent(int hdc, int hrc) {
		return(1);
	}

	public static void glClear(uint mask) {
	}

	public static void glLoadIdentity() {
	}
}

/// <summary>
/// The OpenGL device context holder of the window.
/// </summary>
class GLContext {

	public int m_hDC = 1;
}
