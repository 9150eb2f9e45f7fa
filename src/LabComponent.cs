/// <summary>
/// A lab: either crafts matrices by recipe or researches the current tech by consuming matrices.
/// </summary>
public struct LabComponent
{
}
