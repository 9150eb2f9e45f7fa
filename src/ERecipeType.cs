/// <summary>
/// The kind of facility a recipe is made in.
/// </summary>
public enum ERecipeType
{
	None,
	Smelt,
	Chemical,
	Assemble,
	Exchange,
	PhotonStore,
	Fractionate,
	Research
}
