/// <summary>
/// After a mecha forge task completes, looks up the task's recipe and steps through four pairs of
/// arrays taken from the recipe proto and the task: ingredient counts, result counts, ingredient
/// ids and result ids, in that order.
/// </summary>
public class ABN_MechaForgeRecipeData : AbnormalityDeterminator
{
	public enum ERecipeDataAbnormality
	{
		DataLengthAbnormal,
		DataAbnormal
	}

	protected override void OnRegEvent()
	{
		abnormalLogic.onMechaForgeTaskComplete += CurRecipeDataCheck;
	}

	protected override void OnUnregEvent()
	{
		abnormalLogic.onMechaForgeTaskComplete -= CurRecipeDataCheck;
	}

	public void CurRecipeDataCheck(int recipeId, int[] items, int[] itemCounts, int[] products, int[] productCounts)
	{
		// Recipe ids below 0 or above 500 are ignored, as are ids with no proto.
		if (recipeId < 0 || recipeId > 500)
		{
			return;
		}
		RecipeProto recipeProto = LDB.recipes.Select(recipeId);
		if (recipeProto == null)
		{
			return;
		}
		int[] protoValues = null;
		int[] taskValues = null;
		for (int i = 0; i < 4; i++)
		{
			if (i == 0)
			{
				protoValues = recipeProto.ItemCounts;
				taskValues = itemCounts;
			}
			else if (i == 1)
			{
				protoValues = recipeProto.ResultCounts;
				taskValues = productCounts;
			}
			else if (i == 2)
			{
				protoValues = recipeProto.Items;
				taskValues = items;
			}
			else if (i == 3)
			{
				protoValues = recipeProto.Results;
				taskValues = products;
			}
			// The method returns at the first pair whose lengths differ, so no later pair is
			// examined.
			if (protoValues.Length != taskValues.Length)
			{
				return;
			}
			for (int j = 0; j < protoValues.Length && j < taskValues.Length; j++)
			{
				int protoValue = protoValues[j];
				int taskValue = taskValues[j];
			}
		}
	}
}
