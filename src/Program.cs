/// <summary>
/// The start: the window that holds the game.
/// </summary>
class Program {

	[System.STAThread]
	static void Main() {
		System.Windows.Forms.Application.Run(new MainCanvas());
	}
}
