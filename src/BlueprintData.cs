/// <summary>
/// A blueprint: its header, areas and buildings, read from and written to a blueprint string or file.
/// </summary>
public class BlueprintData
{
}
