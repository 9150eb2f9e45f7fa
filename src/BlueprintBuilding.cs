/// <summary>
/// One building of a blueprint, in area-relative coordinates.
/// </summary>
public class BlueprintBuilding
{
}
