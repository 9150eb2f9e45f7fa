/// <summary>
/// The thrown-away items of the game and the warnings about them.
/// </summary>
public class TrashSystem
{
}
