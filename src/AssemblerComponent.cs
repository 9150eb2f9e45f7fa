/// <summary>
/// A recipe machine: takes its recipe's inputs into served slots, crafts over time while powered, and holds products until taken out.
/// </summary>
public struct AssemblerComponent
{
}
