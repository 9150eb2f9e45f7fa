/// <summary>
/// Pool of the items the player has thrown away, drifting in space or lying on planets.
/// </summary>
public class TrashContainer
{
}
