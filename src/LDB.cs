using UnityEngine;

/// <summary>
/// The prototype tables. Each table is loaded from Resources/Prototypes/&lt;TableType&gt; the first
/// time it is asked for and kept; the loading splash then runs the prototypes' Preload steps.
/// </summary>
public static class LDB
{
	private static T Load<T>(ref T table) where T : ProtoTable
	{
		if (table == null)
		{
			table = Resources.Load<T>("Prototypes/" + typeof(T).Name);
			if (table == null)
			{
				Debug.LogError("Prototype table not found: " + typeof(T).Name);
			}
		}
		return table;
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
			return LDB.Load<ItemProtoSet>(ref LDB._items);
		}
	}

	public static RecipeProtoSet recipes
	{
		get
		{
			return LDB.Load<RecipeProtoSet>(ref LDB._recipes);
		}
	}

	public static TechProtoSet techs
	{
		get
		{
			return LDB.Load<TechProtoSet>(ref LDB._techs);
		}
	}

	public static ModelProtoSet models
	{
		get
		{
			return LDB.Load<ModelProtoSet>(ref LDB._models);
		}
	}

	public static PlayerProtoSet players
	{
		get
		{
			return LDB.Load<PlayerProtoSet>(ref LDB._players);
		}
	}

	public static ThemeProtoSet themes
	{
		get
		{
			return LDB.Load<ThemeProtoSet>(ref LDB._themes);
		}
	}

	public static VeinProtoSet veins
	{
		get
		{
			return LDB.Load<VeinProtoSet>(ref LDB._veins);
		}
	}

	public static VegeProtoSet veges
	{
		get
		{
			return LDB.Load<VegeProtoSet>(ref LDB._veges);
		}
	}

	public static EnemyProtoSet enemies
	{
		get
		{
			return LDB.Load<EnemyProtoSet>(ref LDB._enemies);
		}
	}

	public static FleetProtoSet fleets
	{
		get
		{
			return LDB.Load<FleetProtoSet>(ref LDB._fleets);
		}
	}

	public static AudioProtoSet audios
	{
		get
		{
			return LDB.Load<AudioProtoSet>(ref LDB._audios);
		}
	}

	public static MIDIProtoSet MIDIs
	{
		get
		{
			return LDB.Load<MIDIProtoSet>(ref LDB._midis);
		}
	}

	public static EffectEmitterProtoSet effectEmitters
	{
		get
		{
			return LDB.Load<EffectEmitterProtoSet>(ref LDB._effectEmitters);
		}
	}

	public static SignalProtoSet signals
	{
		get
		{
			return LDB.Load<SignalProtoSet>(ref LDB._signals);
		}
	}

	public static AchievementProtoSet achievements
	{
		get
		{
			return LDB.Load<AchievementProtoSet>(ref LDB._achievements);
		}
	}

	public static MilestoneProtoSet milestones
	{
		get
		{
			return LDB.Load<MilestoneProtoSet>(ref LDB._milestones);
		}
	}

	public static JournalPatternProtoSet journalPatterns
	{
		get
		{
			return LDB.Load<JournalPatternProtoSet>(ref LDB._journalPatterns);
		}
	}

	public static AdvisorTipProtoSet advisorTips
	{
		get
		{
			return LDB.Load<AdvisorTipProtoSet>(ref LDB._advisorTips);
		}
	}

	public static TutorialProtoSet tutorial
	{
		get
		{
			return LDB.Load<TutorialProtoSet>(ref LDB._tutorial);
		}
	}

	public static PromptProtoSet prompts
	{
		get
		{
			return LDB.Load<PromptProtoSet>(ref LDB._prompts);
		}
	}

	public static CosmicMessageProtoSet cosmicMessages
	{
		get
		{
			return LDB.Load<CosmicMessageProtoSet>(ref LDB._cosmicMessages);
		}
	}

	public static DoodadProtoSet doodads
	{
		get
		{
			return LDB.Load<DoodadProtoSet>(ref LDB._doodads);
		}
	}

	public static AbnormalityProtoSet abnormalities
	{
		get
		{
			return LDB.Load<AbnormalityProtoSet>(ref LDB._abnormalities);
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
