/*
 * Shows one fighter slot from the main player's mecha as an icon and a health bar, reading the
 * space or the ground combat module depending on isSpace. The owner sets isSpace, fleetIndex,
 * fighterIndex and unlockedFighterCount, and _OnInit supplies the mecha from GameData. Each update
 * re-reads the fighter from its fleet and tints the icon by whether the fighter has a count and
 * its module and fleet are enabled. It then fills the bar from the craft's combat stat. SetTrans
 * places and sizes the entry from the fighter's grid row, column and size class.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIZS_FighterEntry : ManualBehaviour
{
	protected override void _OnCreate()
	{
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		this.gameData = (this.data as GameData);
		this.mecha = this.gameData.mainPlayer.mecha;
		this.player = this.gameData.mainPlayer;
		return true;
	}

	protected override void _OnFree()
	{
		this.gameData = null;
		this.mecha = null;
		this.player = null;
		this.isSpace = false;
		this.fleetIndex = 0;
		this.fighterIndex = 0;
		this.unlockedFighterCount = 0;
	}

	protected override void _OnRegEvent()
	{
	}

	protected override void _OnUnregEvent()
	{
	}

	protected override void _OnOpen()
	{
	}

	protected override void _OnClose()
	{
	}

	protected override void _OnUpdate()
	{
		// Re-read every update; fleetIndex and fighterIndex must be in range for the chosen
		// module.
		this.fighter = (this.isSpace ? this.mecha.spaceCombatModule.moduleFleets[this.fleetIndex].fighters[this.fighterIndex] : this.mecha.groundCombatModule.moduleFleets[this.fleetIndex].fighters[this.fighterIndex]);
		ItemProto itemProto = LDB.items.Select(this.fighter.itemId);
		// Slots at or beyond the unlocked count are locked: the icon is cleared and hidden.
		bool flag = this.fighterIndex >= this.unlockedFighterCount;
		if (itemProto != null && !flag)
		{
			this.fighterIconSprite.sprite = itemProto.iconSprite;
			// The icon uses the on colour only when the module and the fleet are enabled and the
			// fighter's count is above zero.
			bool flag2 = true;
			if (this.isSpace)
			{
				if (!this.mecha.spaceCombatModule.moduleEnabled)
				{
					flag2 = false;
				}
				else if (!this.mecha.spaceCombatModule.moduleFleets[this.fleetIndex].fleetEnabled)
				{
					flag2 = false;
				}
			}
			else if (!this.mecha.groundCombatModule.moduleEnabled)
			{
				flag2 = false;
			}
			else if (!this.mecha.groundCombatModule.moduleFleets[this.fleetIndex].fleetEnabled)
			{
				flag2 = false;
			}
			this.fighterIconSprite.color = ((this.fighter.count > 0 & flag2) ? this.fighterIconOnColor : this.fighterIconOffColor);
		}
		else
		{
			this.fighterIconSprite.sprite = null;
		}
		// Hidden when the slot is locked or the item has no prototype.
		this.fighterIconSprite.enabled = (!flag && this.fighterIconSprite.sprite != null);
		this.fighterHpFill.enabled = (this.fighter.count > 0);
		// Without a craft id the bar shows full in fullHpColor; with one, the craft's combat stat
		// drives it.
		if (this.fighter.craftId > 0)
		{
			if (this.isSpace)
			{
				int combatStatId = this.gameData.spaceSector.craftPool[this.fighter.craftId].combatStatId;
				// A craft with no combat stat is shown at full health in highHpColor.
				if (combatStatId == 0)
				{
					this.fighterHpFill.color = this.highHpColor;
					this.fighterHpFill.fillAmount = 1f;
					return;
				}
				CombatStat combatStat = this.gameData.spaceSector.skillSystem.combatStats.buffer[combatStatId];
				// Returns early to avoid dividing by zero, leaving the previous colour and fill.
				if (combatStat.hpMax == 0)
				{
					return;
				}
				// Above 2/3 is high, above 1/3 medium, else low; 50 of 120 hp gives 0.417, shown
				// as medium.
				float num = (float)combatStat.hp / (float)combatStat.hpMax;
				if (num > 0.6666667f)
				{
					this.fighterHpFill.color = this.highHpColor;
				}
				else if (num > 0.33333334f)
				{
					this.fighterHpFill.color = this.mediumHpColor;
				}
				else
				{
					this.fighterHpFill.color = this.lowHpColor;
				}
				this.fighterHpFill.fillAmount = num;
				return;
			}
			else
			{
				// Ground crafts live in the factory of the fleet's astro; without a loaded factory
				// the bar keeps its previous state.
				PlanetFactory planetFactory = this.gameData.galaxy.astrosFactory[(int)this.mecha.groundCombatModule.moduleFleets[this.fleetIndex].fleetAstroId];
				if (planetFactory == null)
				{
					return;
				}
				int combatStatId = planetFactory.craftPool[this.fighter.craftId].combatStatId;
				if (combatStatId == 0)
				{
					this.fighterHpFill.color = this.highHpColor;
					this.fighterHpFill.fillAmount = 1f;
					return;
				}
				// The stat buffer is read from the space sector's skill system even for ground
				// crafts.
				CombatStat combatStat = this.gameData.spaceSector.skillSystem.combatStats.buffer[combatStatId];
				if (combatStat.hpMax == 0)
				{
					return;
				}
				float num = (float)combatStat.hp / (float)combatStat.hpMax;
				if (num > 0.6666667f)
				{
					this.fighterHpFill.color = this.highHpColor;
				}
				else if (num > 0.33333334f)
				{
					this.fighterHpFill.color = this.mediumHpColor;
				}
				else
				{
					this.fighterHpFill.color = this.lowHpColor;
				}
				this.fighterHpFill.fillAmount = num;
			}
		}
		else
		{
			this.fighterHpFill.color = this.fullHpColor;
			this.fighterHpFill.fillAmount = 1f;
		}
	}

	/// <summary>
	/// Places the entry at (6 + col·30, -6 - row·24), so column 2, row 1 lands at (66, -30); size
	/// classes other than Small and Large keep their current sizes.
	/// </summary>
	public void SetTrans()
	{
		this.fighter = (this.isSpace ? this.mecha.spaceCombatModule.moduleFleets[this.fleetIndex].fighters[this.fighterIndex] : this.mecha.groundCombatModule.moduleFleets[this.fleetIndex].fighters[this.fighterIndex]);
		this.rectTrans.anchoredPosition = new Vector2((float)(6 + this.fighter.colInUI * 30), (float)(-6 - this.fighter.rowInUI * 24));
		RectTransform rectTransform = this.fighterIconSprite.transform as RectTransform;
		switch (this.fighter.size)
		{
		case ECraftSize.Small:
			this.rectTrans.sizeDelta = new Vector2(29f, 22f);
			rectTransform.anchoredPosition = new Vector2(2f, 0f);
			rectTransform.sizeDelta = new Vector2(20f, 20f);
			break;
		case ECraftSize.Large:
			this.rectTrans.sizeDelta = new Vector2(62f, 46f);
			rectTransform = (this.fighterIconSprite.transform as RectTransform);
			rectTransform.anchoredPosition = new Vector2(10f, 0f);
			rectTransform.sizeDelta = new Vector2(40f, 40f);
			break;
		}
	}

	public GameData gameData;

	public Mecha mecha;

	public Player player;

	[SerializeField]
	public RectTransform rectTrans;

	[SerializeField]
	public Image fighterIconSprite;

	[SerializeField]
	public Image fighterHpFill;

	[SerializeField]
	public Color fighterIconOnColor;

	[SerializeField]
	public Color fighterIconOffColor;

	[SerializeField]
	public Color fullHpColor;

	[SerializeField]
	public Color highHpColor;

	[SerializeField]
	public Color mediumHpColor;

	[SerializeField]
	public Color lowHpColor;

	public bool isSpace;

	public int fleetIndex;

	public int fighterIndex;

	/// <summary>
	/// Set by the owner; fighterIndex values at or above it are treated as locked.
	/// </summary>
	public int unlockedFighterCount;

	public ModuleFighter fighter;
}
