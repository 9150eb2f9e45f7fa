using System.Collections.Generic;

/// <summary>
/// The replicator window: hand-crafting of items by the mecha. It keeps the per-recipe craft
/// multipliers the player chose (saved with the game preferences), the sandbox instant-item switch,
/// and the recipe it is focused on.
/// </summary>
public class UIReplicatorWindow : ManualBehaviour
{
	/// <summary>Craft multiplier chosen per recipe id.</summary>
	public Dictionary<int, int> multipliers;

	/// <summary>In sandbox mode, items are given at once instead of crafted.</summary>
	public bool isInstantItem;

	private RecipeProto selectedRecipe;

	protected override void _OnCreate()
	{
		this.multipliers = new Dictionary<int, int>();
	}

	protected override void _OnDestroy()
	{
		this.multipliers = null;
	}

	protected override void _OnFree()
	{
		this.selectedRecipe = null;
		this.isInstantItem = false;
	}

	/// <summary>
	/// Focuses the recipe that hand-crafts the item; an item with no unlocked hand-craft recipe
	/// leaves no recipe selected.
	/// </summary>
	public void SetSelectedItem(int itemId)
	{
		ItemProto itemProto = LDB.items.Select(itemId);
		RecipeProto recipe = (itemProto != null) ? itemProto.handcraft : null;
		if (recipe != null && GameMain.history != null && !GameMain.history.RecipeUnlocked(recipe.ID))
		{
			recipe = null;
		}
		this.selectedRecipe = recipe;
	}
}
