/*
 * Builds and drives the advisor tip determinators and acts as the event hub they subscribe to.
 * InitDeterminators creates one AdvisorDeterminator per tip proto from its DeterminatorName, keyed
 * by tip ID, and GameTick forwards every tick to each one. Whether a tip is finished or used is
 * stored as history feature keys, and the Notify methods raise the matching events. Free releases
 * each determinator and drops the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Init must run before GameTick, because GameTick iterates the dictionary that InitDeterminators
/// creates.
/// </summary>
public class AdvisorLogic
{
	public void Init(GameData _gameData)
	{
		this.gameData = _gameData;
		this.InitDeterminators();
	}

	public void InitDeterminators()
	{
		this.determinators = new Dictionary<int, AdvisorDeterminator>();
		// Types are looked up by name in the assembly that defines AdvisorDeterminator. A name
		// that does not resolve there, or a type that is not an AdvisorDeterminator, yields null
		// and the tip is skipped.
		Assembly assembly = Assembly.GetAssembly(typeof(AdvisorDeterminator));
		AdvisorTipProto[] dataArray = LDB.advisorTips.dataArray;
		for (int i = 0; i < dataArray.Length; i++)
		{
			if (!string.IsNullOrEmpty(dataArray[i].DeterminatorName))
			{
				AdvisorDeterminator advisorDeterminator = assembly.CreateInstance(dataArray[i].DeterminatorName) as AdvisorDeterminator;
				// AdvisorCombatDeterminator and AdvisorCombatWaitDeterminator instances are kept
				// only in combat-mode games.
				if (advisorDeterminator != null && (this.gameData.gameDesc.isCombatMode || !(advisorDeterminator is AdvisorCombatDeterminator || advisorDeterminator is AdvisorCombatWaitDeterminator)))
				{
					// Tips that are already finished are still added to the dictionary but are
					// never given Init.
					if (this.AdvisorTipNotFinished(dataArray[i].ID))
					{
						advisorDeterminator.Init(this.gameData, dataArray[i].ID, dataArray[i].DeterminatorParams);
					}
					// Dictionary.Add throws on a repeated key, so each tip ID in advisorTips must
					// be unique.
					this.determinators.Add(dataArray[i].ID, advisorDeterminator);
				}
			}
		}
	}

	public void Free()
	{
		this.gameData = null;
		if (this.determinators != null)
		{
			foreach (KeyValuePair<int, AdvisorDeterminator> keyValuePair in this.determinators)
			{
				if (keyValuePair.Value != null)
				{
					keyValuePair.Value.Free();
				}
			}
			this.determinators = null;
		}
		// Setting these events to null drops the handlers still attached, so they are not invoked
		// after Free.
		this.onGameStart = null;
		this.onBuild = null;
		this.onVegetableMined = null;
		this.onRandomTip = null;
		this.onWarningTip = null;
		this.onTechResult = null;
		this.onUnlockRecipe = null;
		this.onPlanDysonShell = null;
		this.onSailModeEnter = null;
		this.onDeleteDysonNode = null;
		this.onDeleteDysonFrame = null;
		this.onDeleteDysonShell = null;
		this.onPlayerKilled = null;
	}

	public void GameTick(long time)
	{
		foreach (KeyValuePair<int, AdvisorDeterminator> keyValuePair in this.determinators)
		{
			if (keyValuePair.Value != null)
			{
				keyValuePair.Value.GameTick(time);
			}
		}
	}

	public bool AdvisorTipNotFinished(int tipId)
	{
		// Finished state is the feature key 2000000 + tipId; for example, tip 35 checks key
		// 2000035.
		return !this.gameData.history.HasFeatureKey(2000000 + tipId);
	}

	public void SetAdvisorTipFinished(int tipId)
	{
		this.gameData.history.RegFeatureKey(2000000 + tipId);
	}

	public bool AdvisorTipUsed(int tipId)
	{
		// Used state lives 1000 keys higher: tip 35 maps to 2001035. The finished and used ranges
		// therefore stay apart only for tip IDs below 1000.
		return this.gameData.history.HasFeatureKey(2001000 + tipId);
	}

	public void SetAdvisorTipUsed(int tipId)
	{
		this.gameData.history.RegFeatureKey(2001000 + tipId);
	}

	public event Action onGameStart;

	public event Action<int, int, int> onBuild;

	public event Action<int> onVegetableMined;

	public event Action<int> onRandomTip;

	public event Action<int> onWarningTip;

	public event Action<int> onTechResult;

	public event Action<int> onUnlockSpecialItem;

	public event Action<int> onUnlockRecipe;

	public event Action onPlanDysonShell;

	public event Action onSailModeEnter;

	public event Action onDeleteDysonNode;

	public event Action onDeleteDysonFrame;

	public event Action onDeleteDysonShell;

	public event Action<int> onUnlockTech;

	public event Action onPlayerKilled;

	/// <summary>
	/// Each Notify method checks for subscribers first, because invoking a null event delegate
	/// throws.
	/// </summary>
	public void NotifyOnGameStart()
	{
		if (this.onGameStart != null)
		{
			this.onGameStart();
		}
	}

	public void NotifyOnBuild(int planetId, int itemId, int entityId)
	{
		if (this.onBuild != null)
		{
			this.onBuild(planetId, itemId, entityId);
		}
	}

	public void NotifyOnVegetableMined(int protoId)
	{
		if (this.onVegetableMined != null)
		{
			this.onVegetableMined(protoId);
		}
	}

	public void NotifyOnRandomTip(int tipId)
	{
		if (this.onRandomTip != null)
		{
			this.onRandomTip(tipId);
		}
	}

	public void NotifyOnWarningTip(int tipId)
	{
		if (this.onWarningTip != null)
		{
			this.onWarningTip(tipId);
		}
	}

	public void NotifyTechResult(int techId)
	{
		if (this.onTechResult != null)
		{
			this.onTechResult(techId);
		}
	}

	public void NotifyUnlockSpecialItem(int itemId)
	{
		if (this.onUnlockSpecialItem != null)
		{
			this.onUnlockSpecialItem(itemId);
		}
	}

	public void NotifyUnlockRecipe(int recipeId)
	{
		if (this.onUnlockRecipe != null)
		{
			this.onUnlockRecipe(recipeId);
		}
	}

	public void NotifyOnPlanDysonShell()
	{
		if (this.onPlanDysonShell != null)
		{
			this.onPlanDysonShell();
		}
	}

	public void NotifyOnSailModeEnter()
	{
		if (this.onSailModeEnter != null)
		{
			this.onSailModeEnter();
		}
	}

	public void NotifyOnDeleteDysonNode()
	{
		if (this.onDeleteDysonNode != null)
		{
			this.onDeleteDysonNode();
		}
	}

	public void NotifyOnDeleteDysonFrame()
	{
		if (this.onDeleteDysonFrame != null)
		{
			this.onDeleteDysonFrame();
		}
	}

	public void NotifyOnDeleteDysonShell()
	{
		if (this.onDeleteDysonShell != null)
		{
			this.onDeleteDysonShell();
		}
	}

	public void NotifyOnUnlockTech(int techId)
	{
		if (this.onUnlockTech != null)
		{
			this.onUnlockTech(techId);
		}
	}

	public void NotifyOnPlayerKilled()
	{
		if (this.onPlayerKilled != null)
		{
			this.onPlayerKilled();
		}
	}

	private GameData gameData;

	/// <summary>
	/// Keyed by tip ID; it is null before InitDeterminators runs and after Free.
	/// </summary>
	private Dictionary<int, AdvisorDeterminator> determinators;
}
