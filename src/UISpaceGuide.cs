/*
 * Rebuilds on-screen guide markers every late update for stars, planets of the local system,
 * pinned planets in other systems, local enemy hives, nearby logistics ships and cosmic messages.
 * A candidate qualifies through its pin in the history data, the dfSpaceGuideOnFinal flag, a
 * recorded mouse-over id, or the mouse ray pointing within a small angle of it. It must then pass
 * CheckVisible, which rejects objects hidden behind bodies of the local system. SetEntry fills a
 * pooled entry at a running count, growing the pool when needed. ClipEntryPool then closes entries
 * past that count, and the open ones are updated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UISpaceGuide : ManualBehaviour
{
	protected override bool _OnInit()
	{
		this.entryPool = new List<UISpaceGuideEntry>();
		this.uiGame = UIRoot.instance.uiGame;
		this.gameData = (this.data as GameData);
		this.history = this.gameData.history;
		this.player = this.gameData.mainPlayer;
		this.gameCamera = GameCamera.main;
		this.astroPoses = this.gameData.galaxy.astrosData;
		this.galaxy = this.gameData.galaxy;
		this.sector = this.gameData.spaceSector;
		this.shipRenderer = this.gameData.galacticTransport.shipRenderer;
		// The carrier renderer is only taken in combat mode and stays null otherwise.
		this.dfCarrierRenderer = (this.gameData.gameDesc.isCombatMode ? this.sector.model.carrierRenderer : null);
		this.relPos = VectorLF3.zero;
		this.relRot = Quaternion.identity;
		return true;
	}

	protected override void _OnFree()
	{
		this.DestroyAllEntries();
		this.entryPool.Clear();
		this.entryOpenedCount = 0;
		this.mouseInStar = 0;
		this.entryPool = null;
		this.uiGame = null;
		this.gameData = null;
		this.history = null;
		this.player = null;
		this.gameCamera = null;
		this.astroPoses = null;
		this.galaxy = null;
		this.sector = null;
		this.shipRenderer = null;
		this.dfCarrierRenderer = null;
		this.relPos = VectorLF3.zero;
		this.relRot = Quaternion.identity;
	}

	protected override void _OnRegEvent()
	{
		this.galaxy.onAstroNameChange += this.OnGalaxyAstroNameChange;
	}

	protected override void _OnUnregEvent()
	{
		this.galaxy.onAstroNameChange -= this.OnGalaxyAstroNameChange;
	}

	protected override void _OnLateUpdate()
	{
		bool sailing = this.player.sailing;
		// guideCount counts the markers placed so far this frame and picks the pool slot the next
		// SetEntry uses.
		int guideCount = 0;
		bool guideReady = false;
		if (this.gameData.guideComplete)
		{
			guideReady = true;
		}
		else
		{
			// Until the guide is complete, no markers are placed before the guide mission's
			// elapsed time passes 36.
			guideReady = (this.gameData.guideMission.elapseTime > 36f);
		}
		if (!VFInput.inFullscreenGUI && guideReady)
		{
			int localAstroId = (this.gameData.localStar == null) ? 0 : this.gameData.localStar.astroId;
			this.relPos = this.gameData.relativePos;
			this.relRot = this.gameData.relativeRot;
			Vector3 position = this.gameCamera.transform.position;
			// Camera position and mouse direction are rotated by relRot and offset by relPos into
			// universe space, so they can be compared with uPosition values.
			VectorLF3 camUPos = this.relPos + Maths.QRotateLF(this.relRot, position);
			VectorLF3 mouseDir = Maths.QRotateLF(this.relRot, this.gameCamera.ScreenPointToRay(Input.mousePosition).direction);
			bool mouseOnGUI = VFInput.onGUI || VFInput.onGUIOperate;
			int aimedStarId = 0;
			int i = 1;
			while (i <= this.galaxy.starCount)
			{
				StarData starData = this.galaxy.StarById(i);
				if (starData != null)
				{
					Vector3 starRPos = Vector3.zero;
					bool showStar = false;
					if (this.uiGame.dfSpaceGuideOnFinal)
					{
						if (this.gameData.localStar == starData)
						{
							showStar = true;
						}
						if (!showStar)
						{
							// A star is a candidate if it is pinned or its squared distance to the
							// player is below 9.216E+13 (about 9.6 million units). Even then it is
							// shown only when none of its planets is pinned.
							bool checkPlanets = this.history.GetStarPin(i) == EPin.Show;
							if (!checkPlanets)
							{
								VectorLF3 playerToStar = starData.uPosition - this.player.uPosition;
								checkPlanets = playerToStar.sqrMagnitude < 9.216E+13;
							}
							if (checkPlanets)
							{
								bool planetPinned = false;
								// Scans astro ids i*100 through i*100+10, stopping at the first
								// body with a radius below 1; star 3 checks ids 300 to 310.
								int j = i * 100;
								while (j <= i * 100 + 10)
								{
									if (this.astroPoses[j].uRadius < 1f)
									{
										break;
									}
									if (this.history.GetPlanetPin(j) == EPin.Show)
									{
										planetPinned = true;
										break;
									}
									j++;
								}
								showStar = !planetPinned;
							}
						}
						// An explicit Hide pin cancels the reasons above, but aiming and
						// mouseInStar are tested afterwards and can still show the star.
						if (showStar && this.history.GetStarPin(i) == EPin.Hide)
						{
							showStar = false;
						}
					}
					if (!showStar && !mouseOnGUI)
					{
						VectorLF3 camToStar = starData.uPosition - camUPos;
						// The dot product over the distance is the cosine of the angle between the
						// mouse ray and the star. Above 0.99994 the mouse points within roughly
						// 0.63 degrees. The positive test comes first, so stars behind the camera
						// skip the square root.
						double starCos = mouseDir.x * camToStar.x + mouseDir.y * camToStar.y + mouseDir.z * camToStar.z;
						if (starCos > 0.0)
						{
							starCos /= camToStar.magnitude;
							if (starCos > 0.99994)
							{
								showStar = true;
								// Remembered so the pinned-planet pass adds no marker for a planet
								// of the star already being aimed at.
								aimedStarId = i;
							}
						}
					}
					if (this.mouseInStar == i)
					{
						showStar = true;
					}
					if (showStar)
					{
						starRPos = Maths.QInvRotateLF(this.relRot, starData.uPosition - this.relPos);
					}
					if (showStar)
					{
						// The star passes its own astro id i*100, so CheckVisible does not treat
						// the star as blocking itself.
						showStar = this.CheckVisible(localAstroId, i * 100, starData.uPosition, camUPos);
					}
					if (showStar)
					{
						// The radius passed is the star's view radius less 120.
						this.SetEntry(ref guideCount, ESpaceGuideType.Star, i, 0, starRPos, starData.viewRadius - 120f);
					}
				}
				i++;
			}
			if (this.gameData.localStar != null)
			{
				// Local planets use astro ids localAstroId+1 up to localAstroId+10, ending at the
				// first radius below 1.
				for (int k = localAstroId + 1; k <= localAstroId + 10; k++)
				{
					if (this.astroPoses[k].uRadius < 1f)
					{
						break;
					}
					Vector3 planetRPos = Vector3.zero;
					bool showPlanet = this.uiGame.dfSpaceGuideOnFinal;
					if (this.uiGame.dfSpaceGuideOnFinal && !showPlanet && this.history.GetPlanetPin(k) == EPin.Show)
					{
						showPlanet = true;
					}
					if (showPlanet && this.history.GetPlanetPin(k) == EPin.Hide)
					{
						showPlanet = false;
					}
					if (!showPlanet && !mouseOnGUI)
					{
						VectorLF3 camToPlanet = this.astroPoses[k].uPos - camUPos;
						double planetCos = mouseDir.x * camToPlanet.x + mouseDir.y * camToPlanet.y + mouseDir.z * camToPlanet.z;
						if (planetCos > 0.0)
						{
							planetCos /= camToPlanet.magnitude;
							if (planetCos > 0.9999)
							{
								showPlanet = true;
							}
						}
					}
					if (this.mouseInPlanet == k)
					{
						showPlanet = true;
					}
					if (showPlanet)
					{
						planetRPos = Maths.QInvRotateLF(this.relRot, this.astroPoses[k].uPos - this.relPos);
						// A planet is dropped when it lies farther from the reference point than
						// six system radii times 40000. The planet the player is on is also
						// dropped unless the player is sailing.
						if ((double)planetRPos.magnitude > (double)(this.gameData.localStar.systemRadius * 6f) * 40000.0)
						{
							showPlanet = false;
						}
						if (!sailing && this.gameData.localPlanet != null && this.gameData.localPlanet.id == k)
						{
							showPlanet = false;
						}
					}
					if (showPlanet)
					{
						showPlanet = this.CheckVisible(localAstroId, k, this.astroPoses[k].uPos, camUPos);
					}
					if (showPlanet)
					{
						this.SetEntry(ref guideCount, ESpaceGuideType.Planet, k, 0, planetRPos, this.astroPoses[k].uRadius);
					}
				}
			}
			bool onPlanet = this.gameData.localPlanet != null;
			if (this.uiGame.dfSpaceGuideOnFinal)
			{
				int nextPlanetId = 0;
				// Adds at most one marker per other star system that has a pinned planet.
				foreach (KeyValuePair<int, int> keyValuePair in this.history.pinnedPlanets)
				{
					int planetId = keyValuePair.Key;
					if (planetId >= nextPlanetId)
					{
						PlanetData planetData = this.galaxy.PlanetById(planetId);
						if (planetData != null && !(planetData.star == this.gameData.localStar))
						{
							StarData star = planetData.star;
							if (!(this.gameData.localStar == star) && this.mouseInStar != star.id && aimedStarId != star.id)
							{
								// On a planet the marker must pass the occlusion test; in space it
								// is added without one.
								if (!onPlanet || this.CheckVisible(localAstroId, planetId, this.astroPoses[planetId].uPos, camUPos))
								{
									Vector3 pinnedRPos = Maths.QInvRotateLF(this.relRot, this.astroPoses[planetId].uPos - this.relPos);
									this.SetEntry(ref guideCount, ESpaceGuideType.Planet, planetId, 0, pinnedRPos, 0f);
								}
								// Once a planet is handled, nextPlanetId jumps to the next star's
								// block, so later keys from the same system fail the check above:
								// planet 305 gives (305+100)/100 = 4, then 400.
								int nextStarId = planetId + 100;
								nextStarId /= 100;
								nextPlanetId = nextStarId * 100;
							}
						}
					}
				}
			}
			if (this.gameData.localStar != null && this.gameData.gameDesc.isCombatMode && this.gameData.guideComplete)
			{
				// Walks the local star's hive chain through nextSibling and skips empty hives.
				EnemyDFHiveSystem hive = this.sector.dfHives[this.gameData.localStar.index];
				int hiveCount = 0;
				while (hive != null)
				{
					if (!hive.isEmpty)
					{
						// Hive astro ids are offset by 1000000 from their index in sector.astros.
						int hiveAstroIndex = hive.hiveAstroId - 1000000;
						Vector3 hiveRPos = Vector3.zero;
						bool showHive = this.uiGame.dfSpaceGuideOnFinal;
						if (!showHive && !mouseOnGUI)
						{
							VectorLF3 camToHive = this.sector.astros[hiveAstroIndex].uPos - camUPos;
							double hiveCos = mouseDir.x * camToHive.x + mouseDir.y * camToHive.y + mouseDir.z * camToHive.z;
							if (hiveCos > 0.0)
							{
								hiveCos /= camToHive.magnitude;
								if (hiveCos > 0.9999)
								{
									showHive = true;
								}
							}
						}
						// Hives without any structure or unit never get a marker, even when aimed
						// at.
						showHive = showHive && hive.hasAnyStructureOrUnit;
						if (showHive)
						{
							hiveRPos = Maths.QInvRotateLF(this.relRot, this.sector.astros[hiveAstroIndex].uPos - this.relPos);
							if ((double)hiveRPos.magnitude > (double)(this.gameData.localStar.systemRadius * 6f) * 40000.0)
							{
								showHive = false;
							}
						}
						if (showHive)
						{
							showHive = this.CheckVisible(localAstroId, hiveAstroIndex, this.sector.astros[hiveAstroIndex].uPos, camUPos);
						}
						if (showHive)
						{
							this.SetEntry(ref guideCount, ESpaceGuideType.DFHive, 0, 0, hiveRPos, 0f);
						}
						hiveCount++;
					}
					hive = hive.nextSibling;
				}
			}
			// Cleared so that slots beyond this frame's ship count hold 0, which the second pass
			// skips.
			Array.Clear(this.shipDistArray, 0, 1024);
			if (this.uiGame.dfSpaceGuideOnFinal && this.shipRenderer != null)
			{
				int shipScanCount = 0;
				int shipCount = this.shipRenderer.shipCount;
				// Capped to the 1024 slots of shipDistArray.
				if (shipCount > 1024)
				{
					shipCount = 1024;
				}
				ShipRenderingData[] shipsArr = this.shipRenderer.shipsArr;
				float minShipDist = float.MaxValue;
				for (int l = 0; l < shipCount; l++)
				{
					// Only ships whose anim.z exceeds 0.95 are kept; all others get 0.
					if (shipsArr[l].anim.z > 0.95f)
					{
						this.shipDistArray[l] = shipsArr[l].pos.sqrMagnitude;
						// Squared distances outside 400 to 200000 units (160000 and 4e+10 squared)
						// are zeroed. shipScanCount ends one past the last ship kept and bounds
						// the second loop.
						if (this.shipDistArray[l] < 160000f || this.shipDistArray[l] > 4e+10f)
						{
							this.shipDistArray[l] = 0f;
						}
						else
						{
							shipScanCount = l + 1;
							if (this.shipDistArray[l] < minShipDist)
							{
								minShipDist = this.shipDistArray[l];
							}
						}
					}
					else
					{
						this.shipDistArray[l] = 0f;
					}
				}
				int shipsLeft = 4;
				// 2.25 is 1.5 squared, so only ships within 1.5 times the nearest kept ship's
				// distance qualify, up to four markers. If no ship was kept, shipScanCount is 0
				// and the loop does not run.
				minShipDist *= 2.25f;
				for (int m = 0; m < shipScanCount; m++)
				{
					if (this.shipDistArray[m] >= 160000f && this.shipDistArray[m] < minShipDist)
					{
						// Ship positions are relative to the reference frame. They are moved into
						// universe space only for the occlusion test, and the entry gets the
						// relative position directly.
						VectorLF3 upos = this.relPos + Maths.QRotateLF(this.relRot, shipsArr[m].pos);
						if (this.CheckVisible(localAstroId, 0, upos, camUPos))
						{
							this.SetEntry(ref guideCount, ESpaceGuideType.Ship, 0, (int)shipsArr[m].itemId, shipsArr[m].pos, 3f);
							if (--shipsLeft == 0)
							{
								break;
							}
						}
					}
				}
			}
			if (GameMain.gameScenario != null)
			{
				CosmicMessageManager cosmicMessageManager = GameMain.gameScenario.cosmicMessageManager;
				CosmicMessageData[] messages = cosmicMessageManager.messages;
				// Message slot 0 is never read.
				for (int n = 1; n < messages.Length; n++)
				{
					CosmicMessageData cosmicMessageData = messages[n];
					if (cosmicMessageData != null && cosmicMessageData.protoId != 0)
					{
						bool result = false;
						int protoId = cosmicMessageData.protoId;
						LDB.cosmicMessages.Select(cosmicMessageData.protoId);
						if (this.uiGame.dfSpaceGuideOnFinal && !result && this.history.GetMessagePin(protoId) == EPin.Show)
						{
							result = true;
						}
						VectorLF3 camToMessage = cosmicMessageData.uPosition - camUPos;
						double messageCos = mouseDir.x * camToMessage.x + mouseDir.y * camToMessage.y + mouseDir.z * camToMessage.z;
						// A message the manager reports visible is shown unless it is within 500
						// units of the player or its pin is Hide. In either of those cases, aiming
						// within about 2.6 degrees (cosine 0.999) brings it back.
						if (!result && cosmicMessageManager.IsMessageVisible(protoId))
						{
							result = true;
							VectorLF3 playerToMessage = cosmicMessageData.uPosition - this.gameData.mainPlayer.uPosition;
							if (playerToMessage.magnitude < 500.0)
							{
								result = false;
							}
							if (result && this.history.GetMessagePin(protoId) == EPin.Hide)
							{
								result = false;
							}
							if (!result && messageCos > 0.0)
							{
								messageCos /= camToMessage.magnitude;
								if (messageCos > 0.999)
								{
									result = true;
								}
							}
							// For doodad prototype 5, the guide flag alone decides and overrides
							// every check above.
							if (cosmicMessageData.doodadProtoId == 5)
							{
								result = this.uiGame.dfSpaceGuideOnFinal;
							}
						}
						// The message targeted by the navigation indicator can also be shown by
						// aiming at it, even when it is not reported visible.
						if (!result && this.gameData.mainPlayer.navigation.indicatorMsgId == protoId && messageCos > 0.0)
						{
							messageCos /= camToMessage.magnitude;
							if (messageCos > 0.999)
							{
								result = true;
							}
						}
						if (this.mouseInMessage == protoId)
						{
							result = true;
						}
						if (result)
						{
							result = this.CheckVisible(localAstroId, 0, cosmicMessageData.uPosition, camUPos);
						}
						if (result)
						{
							VectorLF3 messageRPos = Maths.QInvRotateLF(this.relRot, cosmicMessageData.uPosition - this.relPos);
							// Doodad id 5 marks a scenario message; any other id is treated as
							// genesis.
							ESpaceGuideType entryType = (LDB.doodads.Select(cosmicMessageData.doodadProtoId).ID != 5) ? ESpaceGuideType.CosmicMessageGenesis : ESpaceGuideType.CosmicMessageScenario;
							this.SetEntry(ref guideCount, entryType, protoId, 0, messageRPos, 1f);
						}
					}
				}
			}
		}
		// Runs even when the block above is skipped, so a count of 0 closes every entry that was
		// open.
		this.ClipEntryPool(guideCount, false);
		for (int entryIndex = 0; entryIndex < this.entryOpenedCount; entryIndex++)
		{
			this.entryPool[entryIndex]._LateUpdate();
		}
	}

	/// <summary>
	/// Treats the line from the camera to upos as a segment and returns false if it passes inside a
	/// local body with id pId0 to pId0+9, other than astroId. A pId0 of 99 or less, as when there
	/// is no local star, skips the test. Each radius grows by 2.5, and the star's grows by a
	/// further 5 percent. along is the projection onto the segment, so only bodies between camera
	/// and target count.
	/// </summary>
	private bool CheckVisible(int pId0, int astroId, VectorLF3 upos, VectorLF3 camUPos)
	{
		if (pId0 <= 99)
		{
			return true;
		}
		VectorLF3 dir = upos - camUPos;
		double dist = dir.magnitude;
		dir /= dist;
		for (int i = pId0; i < pId0 + 10; i++)
		{
			if (i != astroId)
			{
				float radius = this.astroPoses[i].uRadius;
				if (radius < 1f)
				{
					break;
				}
				radius += 2.5f;
				if (i == pId0)
				{
					radius *= 1.05f;
				}
				VectorLF3 toAstro = this.astroPoses[i].uPos - camUPos;
				double along = toAstro.x * dir.x + toAstro.y * dir.y + toAstro.z * dir.z;
				if (along < dist && along >= 0.0)
				{
					double perpSqr = toAstro.x * toAstro.x + toAstro.y * toAstro.y + toAstro.z * toAstro.z - along * along;
					if (perpSqr < (double)(radius * radius))
					{
						return false;
					}
				}
			}
		}
		return true;
	}

	private void SetEntry(ref int _guidecnt, ESpaceGuideType _guideType, int _objId, int _itemId, Vector3 _rpos, float _radius)
	{
		UISpaceGuideEntry entry = null;
		// The pool grows by one clone of entryPrefab, under the same parent, when the count
		// reaches its size. The slot at the count is then opened and filled, and the caller's
		// count is advanced through the ref.
		if (this.entryPool.Count <= _guidecnt)
		{
			entry = UnityEngine.Object.Instantiate<UISpaceGuideEntry>(this.entryPrefab, this.entryPrefab.transform.parent);
			entry._Create();
			entry._Init(this.data);
			this.entryPool.Add(entry);
		}
		entry = this.entryPool[_guidecnt];
		entry._Open();
		entry.Set(_guideType, _objId, _itemId, _rpos, _radius);
		_guidecnt++;
	}

	private void ClipEntryPool(int _guidecnt, bool all = false)
	{
		// Normally closes only entries that were open beyond the new count; with all set, it
		// closes every pooled entry past it.
		int end = all ? this.entryPool.Count : this.entryOpenedCount;
		for (int i = _guidecnt; i < end; i++)
		{
			this.entryPool[i]._Close();
		}
		this.entryOpenedCount = _guidecnt;
	}

	private void CloseAllEntries()
	{
		for (int i = 0; i < this.entryPool.Count; i++)
		{
			this.entryPool[i]._Close();
		}
		this.entryOpenedCount = 0;
		// Also clears mouseInStar, so no star stays forced on.
		this.mouseInStar = 0;
	}

	private void DestroyAllEntries()
	{
		for (int i = 0; i < this.entryPool.Count; i++)
		{
			this.entryPool[i]._Destroy();
		}
		this.entryOpenedCount = 0;
		this.mouseInStar = 0;
	}

	private void OnGalaxyAstroNameChange()
	{
		// Any astro name change marks every pooled entry for a forced refresh.
		for (int i = 0; i < this.entryPool.Count; i++)
		{
			if (this.entryPool[i] != null)
			{
				this.entryPool[i].forceRefresh = true;
			}
		}
	}

	[SerializeField]
	public RectTransform rectTrans;

	[SerializeField]
	public UISpaceGuideEntry entryPrefab;

	private List<UISpaceGuideEntry> entryPool;

	private int entryOpenedCount;

	[NonSerialized]
	public UIGame uiGame;

	[NonSerialized]
	public GameData gameData;

	[NonSerialized]
	public GameHistoryData history;

	[NonSerialized]
	public Player player;

	[NonSerialized]
	public Camera gameCamera;

	[NonSerialized]
	public AstroData[] astroPoses;

	[NonSerialized]
	public GalaxyData galaxy;

	[NonSerialized]
	public SpaceSector sector;

	[NonSerialized]
	public LogisticShipRenderer shipRenderer;

	[NonSerialized]
	public DFCarrierRenderer dfCarrierRenderer;

	[NonSerialized]
	public int mouseInStar;

	[NonSerialized]
	public int mouseInPlanet;

	[NonSerialized]
	public int mouseInMessage;

	private const int kMaxObjectCnt = 1024;

	private VectorLF3 relPos = VectorLF3.zero;

	private Quaternion relRot = Quaternion.identity;

	/// <summary>
	/// Reused each frame; holds squared ship distances by ship index, with 0 for ships not kept.
	/// </summary>
	private float[] shipDistArray = new float[1024];

	private float[] dfCarrierDistArray = new float[1024];
}
