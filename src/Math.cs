/// <summary>
/// Integer maths in the game's own names.
/// </summary>
class Math {

	public static int sqrt(int a) {
		if(a <= 0) return(0);
		return((int)System.Math.Sqrt(a));
	}
}
