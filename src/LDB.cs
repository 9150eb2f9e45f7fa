using UnityEngine;

/// <summary>
/// The prototype tables, loaded from Resources/Prototypes/&lt;TableType&gt; the first time any is
/// asked for, and answering by id.
/// </summary>
public static class LDB
{
	private static T Load<T>() where T : ProtoTable
	{
		T table = Resources.Load<T>("Prototypes/" + typeof(T).Name);
		if (table == null)
		{
			Debug.LogError("Prototype table not found: " + typeof(T).Name);
		}
		return table;
	}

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
	/// With every table loaded (the fields above, in their order), runs the prototypes' Preload and
	/// Init steps in the order they depend on each other (the same order the loading splash runs them in).
	/// </summary>
	static LDB()
	{
		ThemeProto[] themes = LDB.themes.dataArray;
		ThemeProto.themeIds = new int[themes.Length];
		for (int i = 0; i < themes.Length; i++)
		{
			ThemeProto.themeIds[i] = themes[i].ID;
		}
		foreach (ThemeProto theme in themes)
		{
			theme.Preload();
		}
		foreach (ModelProto model in LDB.models.dataArray)
		{
			model.Preload();
		}
		foreach (VegeProto vege in LDB.veges.dataArray)
		{
			vege.Preload();
		}
		foreach (VeinProto vein in LDB.veins.dataArray)
		{
			vein.Preload();
		}
		ItemProto.itemProtoById = new ItemProto[12000];
		ItemProto[] items = LDB.items.dataArray;
		for (int j = 0; j < items.Length; j++)
		{
			items[j].Preload(j);
		}
		foreach (EnemyProto enemy in LDB.enemies.dataArray)
		{
			enemy.Preload();
		}
		foreach (FleetProto fleet in LDB.fleets.dataArray)
		{
			fleet.Preload();
		}
		RecipeProto[] recipes = LDB.recipes.dataArray;
		for (int k = 0; k < recipes.Length; k++)
		{
			recipes[k].Preload(k);
		}
		foreach (TechProto tech in LDB.techs.dataArray)
		{
			tech.Preload();
		}
		ItemProto.InitFuelNeeds();
		ItemProto.InitTurretNeeds();
		ItemProto.InitFluids();
		ItemProto.InitTurrets();
		ItemProto.InitEnemyDropTables();
		ItemProto.InitItemIds();
		ItemProto.InitItemIndices();
		ItemProto.InitMechaMaterials();
		ItemProto.InitFighterIndices();
		ModelProto.InitMaxModelIndex();
		ModelProto.InitModelIndices();
		ModelProto.InitModelOrders();
		RecipeProto.InitFractionatorNeeds();
		foreach (TechProto tech2 in LDB.techs.dataArray)
		{
			tech2.Preload2();
		}
		foreach (SignalProto signal in LDB.signals.dataArray)
		{
			signal.Preload();
		}
		foreach (AudioProto audio in LDB.audios.dataArray)
		{
			audio.Preload();
		}
		foreach (MIDIProto midi in LDB.MIDIs.dataArray)
		{
			midi.Preload();
		}
		foreach (AdvisorTipProto tip in LDB.advisorTips.dataArray)
		{
			tip.Preload();
		}
		foreach (EffectEmitterProto emitter in LDB.effectEmitters.dataArray)
		{
			emitter.Preload();
		}
		foreach (PromptProto prompt in LDB.prompts.dataArray)
		{
			prompt.text = prompt.Text.Translate();
		}
		foreach (TutorialProto tutorial in LDB.tutorial.dataArray)
		{
			tutorial.Preload();
		}
		foreach (AchievementProto achievement in LDB.achievements.dataArray)
		{
			achievement.Preload();
		}
		foreach (MilestoneProto milestone in LDB.milestones.dataArray)
		{
			milestone.Preload();
		}
		foreach (JournalPatternProto pattern in LDB.journalPatterns.dataArray)
		{
			pattern.Preload();
		}
		foreach (DoodadProto doodad in LDB.doodads.dataArray)
		{
			doodad.Preload();
		}
		DoodadProto.InitMaxProtoId();
		CosmicMessageProto.InitMaxProtoId();
	}

	/// <summary>
	/// The item's display name, or "" for an unknown id.
	/// </summary>
	public static string ItemName(int itemId)
	{
		ItemProto proto = LDB.items.Select(itemId);
		return (proto != null) ? proto.name : "";
	}

	public static string RecipeName(int recipeId)
	{
		RecipeProto proto = LDB.recipes.Select(recipeId);
		return (proto != null) ? proto.name : "";
	}
}
