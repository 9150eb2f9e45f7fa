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

	/// <summary>
	/// Loads every table, then runs the prototypes' Preload and Init steps in the order they
	/// depend on each other (the same order the loading splash runs them in).
	/// </summary>
	static LDB()
	{
		LDB._items = LDB.Load<ItemProtoSet>();
		LDB._recipes = LDB.Load<RecipeProtoSet>();
		LDB._techs = LDB.Load<TechProtoSet>();
		LDB._models = LDB.Load<ModelProtoSet>();
		LDB._players = LDB.Load<PlayerProtoSet>();
		LDB._themes = LDB.Load<ThemeProtoSet>();
		LDB._veins = LDB.Load<VeinProtoSet>();
		LDB._veges = LDB.Load<VegeProtoSet>();
		LDB._enemies = LDB.Load<EnemyProtoSet>();
		LDB._fleets = LDB.Load<FleetProtoSet>();
		LDB._audios = LDB.Load<AudioProtoSet>();
		LDB._midis = LDB.Load<MIDIProtoSet>();
		LDB._effectEmitters = LDB.Load<EffectEmitterProtoSet>();
		LDB._signals = LDB.Load<SignalProtoSet>();
		LDB._achievements = LDB.Load<AchievementProtoSet>();
		LDB._milestones = LDB.Load<MilestoneProtoSet>();
		LDB._journalPatterns = LDB.Load<JournalPatternProtoSet>();
		LDB._advisorTips = LDB.Load<AdvisorTipProtoSet>();
		LDB._tutorial = LDB.Load<TutorialProtoSet>();
		LDB._prompts = LDB.Load<PromptProtoSet>();
		LDB._cosmicMessages = LDB.Load<CosmicMessageProtoSet>();
		LDB._doodads = LDB.Load<DoodadProtoSet>();
		LDB._abnormalities = LDB.Load<AbnormalityProtoSet>();
		ThemeProto[] themes = LDB._themes.dataArray;
		ThemeProto.themeIds = new int[themes.Length];
		for (int i = 0; i < themes.Length; i++)
		{
			ThemeProto.themeIds[i] = themes[i].ID;
		}
		foreach (ThemeProto theme in themes)
		{
			theme.Preload();
		}
		foreach (ModelProto model in LDB._models.dataArray)
		{
			model.Preload();
		}
		foreach (VegeProto vege in LDB._veges.dataArray)
		{
			vege.Preload();
		}
		foreach (VeinProto vein in LDB._veins.dataArray)
		{
			vein.Preload();
		}
		ItemProto.itemProtoById = new ItemProto[12000];
		ItemProto[] items = LDB._items.dataArray;
		for (int j = 0; j < items.Length; j++)
		{
			items[j].Preload(j);
		}
		foreach (EnemyProto enemy in LDB._enemies.dataArray)
		{
			enemy.Preload();
		}
		foreach (FleetProto fleet in LDB._fleets.dataArray)
		{
			fleet.Preload();
		}
		RecipeProto[] recipes = LDB._recipes.dataArray;
		for (int k = 0; k < recipes.Length; k++)
		{
			recipes[k].Preload(k);
		}
		foreach (TechProto tech in LDB._techs.dataArray)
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
		foreach (TechProto tech2 in LDB._techs.dataArray)
		{
			tech2.Preload2();
		}
		foreach (SignalProto signal in LDB._signals.dataArray)
		{
			signal.Preload();
		}
		foreach (AudioProto audio in LDB._audios.dataArray)
		{
			audio.Preload();
		}
		foreach (MIDIProto midi in LDB._midis.dataArray)
		{
			midi.Preload();
		}
		foreach (AdvisorTipProto tip in LDB._advisorTips.dataArray)
		{
			tip.Preload();
		}
		foreach (EffectEmitterProto emitter in LDB._effectEmitters.dataArray)
		{
			emitter.Preload();
		}
		foreach (PromptProto prompt in LDB._prompts.dataArray)
		{
			prompt.text = prompt.Text.Translate();
		}
		foreach (TutorialProto tutorial in LDB._tutorial.dataArray)
		{
			tutorial.Preload();
		}
		foreach (AchievementProto achievement in LDB._achievements.dataArray)
		{
			achievement.Preload();
		}
		foreach (MilestoneProto milestone in LDB._milestones.dataArray)
		{
			milestone.Preload();
		}
		foreach (JournalPatternProto pattern in LDB._journalPatterns.dataArray)
		{
			pattern.Preload();
		}
		foreach (DoodadProto doodad in LDB._doodads.dataArray)
		{
			doodad.Preload();
		}
		DoodadProto.InitMaxProtoId();
		CosmicMessageProto.InitMaxProtoId();
	}

	private static ItemProtoSet _items;

	private static RecipeProtoSet _recipes;

	private static TechProtoSet _techs;

	private static ModelProtoSet _models;

	private static PlayerProtoSet _players;

	private static ThemeProtoSet _themes;

	private static VeinProtoSet _veins;

	private static VegeProtoSet _veges;

	private static EnemyProtoSet _enemies;

	private static FleetProtoSet _fleets;

	private static AudioProtoSet _audios;

	private static MIDIProtoSet _midis;

	private static EffectEmitterProtoSet _effectEmitters;

	private static SignalProtoSet _signals;

	private static AchievementProtoSet _achievements;

	private static MilestoneProtoSet _milestones;

	private static JournalPatternProtoSet _journalPatterns;

	private static AdvisorTipProtoSet _advisorTips;

	private static TutorialProtoSet _tutorial;

	private static PromptProtoSet _prompts;

	private static CosmicMessageProtoSet _cosmicMessages;

	private static DoodadProtoSet _doodads;

	private static AbnormalityProtoSet _abnormalities;

	public static ItemProtoSet items
	{
		get
		{
			return LDB._items;
		}
	}

	public static RecipeProtoSet recipes
	{
		get
		{
			return LDB._recipes;
		}
	}

	public static TechProtoSet techs
	{
		get
		{
			return LDB._techs;
		}
	}

	public static ModelProtoSet models
	{
		get
		{
			return LDB._models;
		}
	}

	public static PlayerProtoSet players
	{
		get
		{
			return LDB._players;
		}
	}

	public static ThemeProtoSet themes
	{
		get
		{
			return LDB._themes;
		}
	}

	public static VeinProtoSet veins
	{
		get
		{
			return LDB._veins;
		}
	}

	public static VegeProtoSet veges
	{
		get
		{
			return LDB._veges;
		}
	}

	public static EnemyProtoSet enemies
	{
		get
		{
			return LDB._enemies;
		}
	}

	public static FleetProtoSet fleets
	{
		get
		{
			return LDB._fleets;
		}
	}

	public static AudioProtoSet audios
	{
		get
		{
			return LDB._audios;
		}
	}

	public static MIDIProtoSet MIDIs
	{
		get
		{
			return LDB._midis;
		}
	}

	public static EffectEmitterProtoSet effectEmitters
	{
		get
		{
			return LDB._effectEmitters;
		}
	}

	public static SignalProtoSet signals
	{
		get
		{
			return LDB._signals;
		}
	}

	public static AchievementProtoSet achievements
	{
		get
		{
			return LDB._achievements;
		}
	}

	public static MilestoneProtoSet milestones
	{
		get
		{
			return LDB._milestones;
		}
	}

	public static JournalPatternProtoSet journalPatterns
	{
		get
		{
			return LDB._journalPatterns;
		}
	}

	public static AdvisorTipProtoSet advisorTips
	{
		get
		{
			return LDB._advisorTips;
		}
	}

	public static TutorialProtoSet tutorial
	{
		get
		{
			return LDB._tutorial;
		}
	}

	public static PromptProtoSet prompts
	{
		get
		{
			return LDB._prompts;
		}
	}

	public static CosmicMessageProtoSet cosmicMessages
	{
		get
		{
			return LDB._cosmicMessages;
		}
	}

	public static DoodadProtoSet doodads
	{
		get
		{
			return LDB._doodads;
		}
	}

	public static AbnormalityProtoSet abnormalities
	{
		get
		{
			return LDB._abnormalities;
		}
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
