/// <summary>
/// The paint and reform state of a planet's foundation grid.
/// </summary>
public class PlatformSystem
{
}
