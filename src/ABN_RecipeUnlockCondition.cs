/*
 * Checks recipe use three ways: a scan every 3600 ticks, staggered by protoId, of unlocked recipes
 * whose prerequisite tech is not unlocked; and checks when the mecha forge completes a task or an
 * assembler picks a recipe, verifying that the recipe is unlocked and then that its prerequisite
 * tech is. The first evidence value is 1 for a recipe that is not unlocked and 2 for a
 * prerequisite tech that is not unlocked.
 */
using System;

public class ABN_RecipeUnlockCondition : AbnormalityDeterminator
{
	public enum ERecipeUnlockAbnormality
	{
		RecipeNotExist,
		RecipeNotUnlock,
		PreTechNotUnlock
	}

	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		// Replaces the base interval, so with protoId 7 the scan runs on ticks 7, 3607, 7207 and
		// so on.
		checkInterval = 3600;
		return true;
	}

	protected override void OnGameTick(long time)
	{
		if (time % checkInterval != protoId % checkInterval)
		{
			return;
		}
		GameHistoryData history = gameData.history;
		foreach (int item in history.recipeUnlocked)
		{
			RecipeProto recipeProto = LDB.recipes.Select(item);
			if (recipeProto != null && recipeProto.preTech != null && !history.TechUnlocked(recipeProto.preTech.ID))
			{
				abnormalData.TriggerAbnormality(protoId, 0, new long[]
				{
					2L,
					item,
					recipeProto.preTech.ID
				});
			}
		}
	}

	protected override void OnRegEvent()
	{
		abnormalLogic.onMechaForgeTaskComplete += OnMechaForgeUseRecipe;
		abnormalLogic.onAssemblerRecipePick += OnFactorySelectRecipe;
	}

	protected override void OnUnregEvent()
	{
		abnormalLogic.onMechaForgeTaskComplete -= OnMechaForgeUseRecipe;
		abnormalLogic.onAssemblerRecipePick -= OnFactorySelectRecipe;
	}

	public void OnMechaForgeUseRecipe(int recipeId, int[] items, int[] itemCounts, int[] products, int[] productCounts)
	{
		RecipeProto recipeProto = LDB.recipes.Select(recipeId);
		if (recipeProto != null)
		{
			// The prerequisite is checked only for unlocked recipes, so each call raises at most
			// one record.
			if (!gameData.history.recipeUnlocked.Contains(recipeId))
			{
				abnormalData.TriggerAbnormality(protoId, 0, new long[]
				{
					1L,
					recipeId
				});
			}
			else if (recipeProto.preTech != null && !gameData.history.TechUnlocked(recipeProto.preTech.ID))
			{
				abnormalData.TriggerAbnormality(protoId, 0, new long[]
				{
					2L,
					recipeId,
					recipeProto.preTech.ID
				});
			}
		}
	}

	/// <summary>
	/// Same two checks as the forge handler; the factory and assembler ids are not included in the
	/// evidence.
	/// </summary>
	public void OnFactorySelectRecipe(int factory, int assemblerId, int recipeId, int[] items, int[] itemCounts, int[] products, int[] productCounts)
	{
		RecipeProto recipeProto = LDB.recipes.Select(recipeId);
		if (recipeProto != null)
		{
			if (!gameData.history.recipeUnlocked.Contains(recipeId))
			{
				abnormalData.TriggerAbnormality(protoId, 0, new long[]
				{
					1L,
					recipeId
				});
			}
			else if (recipeProto.preTech != null && !gameData.history.TechUnlocked(recipeProto.preTech.ID))
			{
				abnormalData.TriggerAbnormality(protoId, 0, new long[]
				{
					2L,
					recipeId,
					recipeProto.preTech.ID
				});
			}
		}
	}
}
