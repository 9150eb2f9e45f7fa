// The start: plays Unity's part for the scene root and runs the frame loop.
public static class Program
{
	public static int Main(string[] args)
	{
		return 0;
	}
}
