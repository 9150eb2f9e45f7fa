using UnityEngine;

/// <summary>
/// The prototype tables, loaded from Resources/Prototypes/&lt;TableType&gt; the first time any is
/// asked for, and answering by id. Their prototypes' Preload and Init steps are the launch splash's.
/// </summary>
public static class LDB
{
	/// <summary>
	/// Asks for the asset named after the table's type, so renaming a table class changes its
	/// lookup path. A missing asset logs an error and returns null, which leaves that field null.
	/// </summary>
	private static T Load<T>() where T : ProtoTable
	{
		T table = Resources.Load<T>("Prototypes/" + typeof(T).Name);
		if (table == null)
		{
			Debug.LogError("Prototype table not found: " + typeof(T).Name);
		}
		return table;
	}

	/// <summary>
	/// Static initializers run in declaration order and all together, so touching LDB once loads
	/// every table below.
	/// </summary>
	public static readonly ItemProtoSet items = LDB.Load<ItemProtoSet>();

	public static readonly RecipeProtoSet recipes = LDB.Load<RecipeProtoSet>();

	public static readonly TechProtoSet techs = LDB.Load<TechProtoSet>();

	public static readonly ModelProtoSet models = LDB.Load<ModelProtoSet>();

	public static readonly PlayerProtoSet players = LDB.Load<PlayerProtoSet>();

	public static readonly ThemeProtoSet themes = LDB.Load<ThemeProtoSet>();

	public static readonly VeinProtoSet veins = LDB.Load<VeinProtoSet>();

	public static readonly VegeProtoSet veges = LDB.Load<VegeProtoSet>();

	public static readonly EnemyProtoSet enemies = LDB.Load<EnemyProtoSet>();

	public static readonly FleetProtoSet fleets = LDB.Load<FleetProtoSet>();

	public static readonly AudioProtoSet audios = LDB.Load<AudioProtoSet>();

	public static readonly MIDIProtoSet MIDIs = LDB.Load<MIDIProtoSet>();

	public static readonly EffectEmitterProtoSet effectEmitters = LDB.Load<EffectEmitterProtoSet>();

	public static readonly SignalProtoSet signals = LDB.Load<SignalProtoSet>();

	public static readonly AchievementProtoSet achievements = LDB.Load<AchievementProtoSet>();

	public static readonly MilestoneProtoSet milestones = LDB.Load<MilestoneProtoSet>();

	public static readonly JournalPatternProtoSet journalPatterns = LDB.Load<JournalPatternProtoSet>();

	public static readonly AdvisorTipProtoSet advisorTips = LDB.Load<AdvisorTipProtoSet>();

	public static readonly TutorialProtoSet tutorial = LDB.Load<TutorialProtoSet>();

	public static readonly PromptProtoSet prompts = LDB.Load<PromptProtoSet>();

	public static readonly CosmicMessageProtoSet cosmicMessages = LDB.Load<CosmicMessageProtoSet>();

	public static readonly DoodadProtoSet doodads = LDB.Load<DoodadProtoSet>();

	public static readonly AbnormalityProtoSet abnormalities = LDB.Load<AbnormalityProtoSet>();

	/// <summary>
	/// The item's display name, or "" for an unknown id.
	/// </summary>
	public static string ItemName(int itemId)
	{
		ItemProto proto = LDB.items.Select(itemId);
		return (proto != null) ? proto.name : "";
	}

	/// <summary>
	/// Works like ItemName: an unknown recipe id gives "".
	/// </summary>
	public static string RecipeName(int recipeId)
	{
		RecipeProto proto = LDB.recipes.Select(recipeId);
		return (proto != null) ? proto.name : "";
	}
}
