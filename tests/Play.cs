using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game as its window does: keys held as keypad bits, one frame at a time.
/// </summary>
class Play
{
    public const int Up = 1 << 17, Down = 1 << 19, Left = 1 << 16, Right = 1 << 18, Select = 1 << 20, Cancel = 1 << 21;
    public MainCanvas mc = new MainCanvas();

    public Play()
    {
        System.IO.Directory.SetCurrentDirectory(System.IO.Path.GetTempPath());
        while (2 != mc.m_iState)
        {
            mc.frame();
        }
    }

    /// <summary>Presses each key for one frame and lets it go for the next.</summary>
    public void Keys(params int[] keys)
    {
        foreach (int k in keys)
        {
            mc.m_iKeypad = k;
            mc.frame();
            mc.m_iKeypad = 0;
            mc.frame();
        }
    }

    /// <summary>Title, Start, New game: a new map in state 11.</summary>
    public void NewGame()
    {
        Keys(Select, Select);
        while (11 != mc.m_iState)
        {
            mc.frame();
        }
    }
}
