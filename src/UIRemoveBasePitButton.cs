/*
 * Shows a remove button above the nearest qualifying ruin when the player is in combat mode and
 * not placing buildings or blueprints. Each frame it looks for a ruin with modelIndex 406 within
 * 13 units of the cursor's test point, and drops it if a geothermal generator or geothermal
 * prebuild is tied to it. It then projects a point above the ruin onto the screen and rebuilds the
 * tooltip from the base-removal state, the foundation count and the sand count. The button is only
 * interactable when every check passes. A click hands the remembered basePitRuinId to
 * reformTool.RemoveBasePit. SetLocalFactory must supply a factory first, because the button stays
 * hidden while factory is null.
 */
using XGamingRuntime;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;


public class UIRemoveBasePitButton : ManualBehaviour
{
	[SerializeField]
	public RectTransform rt;

	[SerializeField]
	public RectTransform btnRt;

	[SerializeField]
	public UIButton btn;

	private GameData gameData;

	private PlanetFactory factory;

	private Player player;

	/// <summary>
	/// Id of the ruin the button currently targets, or 0 for none. Pool scans start at index 1, so
	/// 0 is never a real ruin.
	/// </summary>
	private int basePitRuinId;

	/// <summary>
	/// Reform point count for the current target. It is recomputed only when the target changes
	/// (tipDirty) and then reused as the foundation requirement each frame.
	/// </summary>
	private int pointCount;

	private int reformCircleNeedSand;

	/// <summary>
	/// The four bool fields hold last frame's check results, so the tooltip is refreshed only when
	/// one of them flips.
	/// </summary>
	private bool buildKillCompleted;

	private bool unitKillCompleted;

	private bool foundationEnough;

	private bool sandEnough;

	protected override void _OnCreate()
	{
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		gameData = data as GameData;
		player = gameData.mainPlayer;
		basePitRuinId = 0;
		pointCount = 0;
		reformCircleNeedSand = 0;
		return true;
	}

	protected override void _OnFree()
	{
		gameData = null;
	}

	protected override void _OnOpen()
	{
	}

	protected override void _OnClose()
	{
	}

	protected override void _OnRegEvent()
	{
		btn.onClick += OnRemoveButtonClick;
	}

	protected override void _OnUnregEvent()
	{
		btn.onClick -= OnRemoveButtonClick;
	}

	protected override void _OnUpdate()
	{
		PlayerController master = player.controller;
		CommandState cmd = master.cmd;
		// Hidden outside combat mode, without a factory, during build command modes above 0, or in
		// any blueprint mode.
		if (gameData == null || !gameData.gameDesc.isCombatMode || factory == null || (cmd.type == ECommand.Build && cmd.mode > 0) || master.actionBuild.blueprintMode != EBlueprintMode.None)
		{
			btn.gameObject.SetActive(false);
			return;
		}
		if (VFInput.inScreen)
		{
			EnemyDFGroundSystem enemySystem = factory.enemySystem;
			if (enemySystem == null)
			{
				btn.gameObject.SetActive(false);
				return;
			}
			RuinData[] ruinPool = factory.ruinPool;
			Vector3 test = cmd.test;
			// A near-zero test vector (squared length 0.01 or less) is read as no cursor point on
			// the ground.
			bool hasTestPoint = test.sqrMagnitude > 0.01f;
			bool isPointerEnter = btn._isPointerEnter;
			if (hasTestPoint || isPointerEnter)
			{
				bool tipDirty = false;
				// The target is re-picked only while the pointer is off the button, so moving onto
				// the button keeps its ruin.
				if (hasTestPoint && !isPointerEnter)
				{
					int ruinCursor = factory.ruinCursor;
					float minDistSqr = float.MaxValue;
					int nearestRuinId = 0;
					// 169 is 13 squared, so only ruins within 13 units of the test point are
					// candidates.
					float maxDistSqr = 169f;
					for (int i = 1; i < ruinCursor; i++)
					{
						// A slot is live only when its stored id equals its index. Freed or
						// recycled slots are skipped.
						if (ruinPool[i].id != i || ruinPool[i].modelIndex != 406)
						{
							continue;
						}
						float sqrMagnitude = (test - ruinPool[i].pos).sqrMagnitude;
						if (sqrMagnitude < maxDistSqr && sqrMagnitude < minDistSqr)
						{
							minDistSqr = sqrMagnitude;
							nearestRuinId = i;
						}
					}
					// A new target marks tipDirty, which forces the reform cost to be recomputed
					// further down.
					if (nearestRuinId != basePitRuinId)
					{
						basePitRuinId = nearestRuinId;
						tipDirty = true;
					}
					// The ruin is rejected if a built geothermal generator uses it as baseRuinId,
					// or if a pending geothermal prebuild stores it in parameters[0].
					if (basePitRuinId != 0)
					{
						PowerGeneratorComponent[] genPool = factory.powerSystem.genPool;
						int genCursor = factory.powerSystem.genCursor;
						for (int j = 1; j < genCursor; j++)
						{
							ref PowerGeneratorComponent powerGeneratorComponent = ref genPool[j];
							if (powerGeneratorComponent.id == j && powerGeneratorComponent.geothermal && powerGeneratorComponent.baseRuinId == basePitRuinId)
							{
								basePitRuinId = 0;
								break;
							}
						}
						PrebuildData[] prebuildPool = factory.prebuildPool;
						int prebuildCursor = factory.prebuildCursor;
						for (int l = 1; l < prebuildCursor; l++)
						{
							ref PrebuildData prebuildData = ref prebuildPool[l];
							if (prebuildData.id == l && PlanetFactory.PrefabDescByModelIndex[prebuildData.modelIndex].geothermal && prebuildData.parameters[0] == basePitRuinId)
							{
								basePitRuinId = 0;
								break;
							}
						}
					}
				}
				if (basePitRuinId != 0)
				{
					Vector3 pos = ruinPool[basePitRuinId].pos;
					Vector3 normalized = pos.normalized;
					// The anchor sits one unit above the planet's radius along the ruin's
					// direction, whatever the ruin's own height.
					float relHeightLimit = factory.planet.realRadius + 1f;
					Vector3 topPos = normalized * relHeightLimit;
					Vector2 localPoint;
					bool inRect = UIRoot.ScreenPointIntoRect(GameCamera.main.WorldToScreenPoint(topPos), rt, out localPoint);
					// Projected offsets beyond 8000 UI units on either axis count as outside the
					// rect.
					if (Mathf.Abs(localPoint.x) > 8000f)
					{
						inRect = false;
					}
					if (Mathf.Abs(localPoint.y) > 8000f)
					{
						inRect = false;
					}
					// Rounding keeps the button on whole UI units.
					localPoint.x = Mathf.Round(localPoint.x);
					localPoint.y = Mathf.Round(localPoint.y);
					if (inRect)
					{
						btnRt.anchoredPosition = localPoint;
						// The tip text is rebuilt from empty every frame by appending one line per
						// check.
						btn.tips.tipText = "";
						int baseId = 0;
						DFGBaseComponent[] buffer = enemySystem.bases.buffer;
						int cursor = enemySystem.bases.cursor;
						for (int k = 1; k < cursor; k++)
						{
							DFGBaseComponent baseComponent = buffer[k];
							if (baseComponent != null && baseComponent.id == k && baseComponent.ruinId == basePitRuinId)
							{
								baseId = k;
								break;
							}
						}
						// removeState is 0 when no base owns this ruin. Otherwise bit 1 hides the
						// button, bit 2 means buildings remain, and bit 4 means units remain.
						int removeState = ((baseId > 0) ? enemySystem.CheckBaseCanRemoved(baseId) : 0);
						if ((removeState & 1) > 0)
						{
							btn.gameObject.SetActive(false);
							return;
						}
						bool tipChanged = false;
						bool lastBuildKillCompleted = buildKillCompleted;
						buildKillCompleted = (removeState & 2) == 0;
						if (!buildKillCompleted)
						{
							btn.tips.tipText += Localization.Translate("建筑完全消灭否");
						}
						else
						{
							btn.tips.tipText += Localization.Translate("建筑完全消灭是");
						}
						if (lastBuildKillCompleted != buildKillCompleted)
						{
							tipChanged = true;
						}
						bool lastUnitKillCompleted = unitKillCompleted;
						unitKillCompleted = (removeState & 4) == 0;
						if (!unitKillCompleted)
						{
							btn.tips.tipText += Localization.Translate("单位完全消灭否");
						}
						else
						{
							btn.tips.tipText += Localization.Translate("单位完全消灭是");
						}
						if (lastUnitKillCompleted != unitKillCompleted)
						{
							tipChanged = true;
						}
						BuildTool_Reform reformTool = master.actionBuild.reformTool;
						if (tipDirty)
						{
							// Only on a target change: ReformSnapCircle fills extraCirclePoints
							// and returns their count, with 126.5625 being 11.25 squared.
							// ComputeFlattenTerrainReform then prices flattening over the same
							// 11.25 radius.
							factory.platformSystem.EnsureReformData();
							pointCount = factory.planet.aux.ReformSnapCircle(31, reformTool.brushType, reformTool.brushColor, pos, 126.5625f, reformTool.extraCirclePoints, reformTool.extraCircleIndices, null, factory.platformSystem);
							reformCircleNeedSand = factory.ComputeFlattenTerrainReform(reformTool.extraCirclePoints, pos, 11.25f, pointCount, 3f, 1f);
						}
						int foundationItemId = 1131;
						// Enough when the package count covers pointCount. For example, 200
						// foundations against 180 points passes, and 150 fails.
						bool hasFoundation = player.package.GetItemCount(foundationItemId) - pointCount >= 0;
						bool lastFoundationEnough = foundationEnough;
						foundationEnough = hasFoundation;
						if (!foundationEnough)
						{
							btn.tips.tipText += string.Format(Localization.Translate("地基需求否"), pointCount);
						}
						else
						{
							btn.tips.tipText += string.Format(Localization.Translate("地基需求是"), pointCount);
						}
						if (lastFoundationEnough != foundationEnough)
						{
							tipChanged = true;
						}
						// The cost starts at 100000 sand plus the flatten cost, then
						// GetNeedSandCountByInc adjusts it for the foundation and point count.
						int needSand = 100000;
						needSand += reformCircleNeedSand;
						needSand = reformTool.GetNeedSandCountByInc(foundationItemId, pointCount, needSand);
						// Feature key 1100001 with sandbox tools enabled makes the cost zero.
						// UISandPanel shows this same condition as ∞.
						if (GameMain.data.history.HasFeatureKey(1100001) && GameMain.sandboxToolsEnabled)
						{
							needSand = 0;
						}
						long sandLeft = player.sandCount - needSand;
						bool lastSandEnough = sandEnough;
						sandEnough = sandLeft >= 0;
						if (!sandEnough)
						{
							btn.tips.tipText += string.Format(Localization.Translate("沙土需求否"), needSand);
						}
						else
						{
							btn.tips.tipText += string.Format(Localization.Translate("沙土需求是"), needSand);
						}
						if (lastSandEnough != sandEnough)
						{
							tipChanged = true;
						}
						// Drops the final character of the assembled text, which is the tail of
						// the last appended line.
						btn.tips.tipText = btn.tips.tipText.Remove(btn.tips.tipText.Length - 1);
						// Removal requires removeState of 0, non-negative sand left and enough
						// foundation. The non-short-circuit & gives the same result as &&.
						bool canRemove = (removeState == 0 && !(sandLeft < 0)) & hasFoundation;
						btn.tips.tipTitle = (canRemove ? Localization.Translate("移除深洞") : Localization.Translate("无法移除深洞"));
						if (tipChanged)
						{
							btn.UpdateTip();
						}
						((Selectable)btn.button).interactable = canRemove;
						btn.gameObject.SetActive(true);
						return;
					}
				}
			}
			else
			{
				// With neither a test point nor a hover, the target is forgotten. Any ruin found
				// later then differs from 0 and sets tipDirty.
				basePitRuinId = 0;
			}
		}
		btn.gameObject.SetActive(false);
	}

	public void SetLocalFactory(PlanetFactory localFactory)
	{
		// Compares references, so passing the same factory again keeps the current target.
		if ((object)factory != (object)localFactory)
		{
			factory = localFactory;
			basePitRuinId = 0;
		}
	}

	private void OnRemoveButtonClick(int obj)
	{
		if (factory == null || basePitRuinId == 0)
		{
			UIRealtimeTip.Popup(Localization.Translate("移除深洞失败"), sound: true);
			return;
		}
		// The click checks sand only against the flat 100000 amount, or 0 under the free-sand
		// condition. Other failures come back as a false result from RemoveBasePit.
		int num = 100000;
		if (GameMain.data.history.HasFeatureKey(1100001) && GameMain.sandboxToolsEnabled)
		{
			num = 0;
		}
		if (player.sandCount - num >= 0)
		{
			if (!player.controller.actionBuild.reformTool.RemoveBasePit(basePitRuinId))
			{
				UIRealtimeTip.Popup(Localization.Translate("移除深洞失败"), sound: true);
				return;
			}
			// After a successful removal the target is cleared, so the next frame searches again.
			basePitRuinId = 0;
		}
		else
		{
			UIRealtimeTip.Popup(Localization.Translate("沙土不足"), sound: true);
		}
	}
}
