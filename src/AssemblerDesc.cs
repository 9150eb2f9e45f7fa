/*
 * Component that stores a recipe type and a speed factor, which defaults to 1.
 */
using UnityEngine;

public class AssemblerDesc : MonoBehaviour
{
	public ERecipeType recipeType;

	public float speedf = 1f;
}
