/// <summary>
/// A fractionator: turns a share of the fluid passing over it into product, held in its own buffers.
/// </summary>
public struct FractionatorComponent
{
}
