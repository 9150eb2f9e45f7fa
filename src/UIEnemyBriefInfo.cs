/*
 * Shows a hover panel with a short readout for an enemy unit, enemy structure or base pit, placed
 * beside the target's projection on screen. SetEnemyId picks the target and reopens the panel.
 * _OnOpen and each _OnUpdate refill the shared EnemyBriefInfo from the sector; _OnUpdate then
 * places the panel, decides whether it shows and rebuilds the text rows. A left-button release
 * pins the panel, which then stops following the target and gets a connecting line and pinned
 * border in _OnLateUpdate. A pinned panel closes on an outside click, on leaving the view, when
 * the local planet blocks the view, when its target is killed or on loss of application focus;
 * closing clears all ids and the pin state.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIEnemyBriefInfo : ManualBehaviour
{

	/// <summary>
	/// Outer panel rectangle; contentSize, contentWidth and contentHeight read and write its
	/// sizeDelta.
	/// </summary>
	[SerializeField]
	public RectTransform rectTrans;

	/// <summary>
	/// Inner content that is hit-tested for outside clicks while pinned and switched on or off by
	/// the display flag.
	/// </summary>
	[SerializeField]
	public RectTransform infoContentTrans;

	[SerializeField]
	public Image enemyIconImage;

	[SerializeField]
	public Image enemyIconTintImage;

	[SerializeField]
	public Image borderImage;

	[SerializeField]
	public Sprite baseIconSprite;

	[SerializeField]
	public Sprite baseIconTintSprite;

	[SerializeField]
	public Sprite hiveIconSprite;

	[SerializeField]
	public Sprite hiveIconTintSprite;

	[SerializeField]
	public Text enemyNameText;

	[SerializeField]
	public Text clusterIdText;

	[SerializeField]
	public Text propsText;

	[SerializeField]
	public Text valuesText;

	[SerializeField]
	public Text stateText;

	[SerializeField]
	public Text stateValueText;

	[SerializeField]
	public Text stateValue2Text;

	[SerializeField]
	public Text descText;

	[SerializeField]
	public RectTransform progressTrans;

	[SerializeField]
	public RectTransform progress2Trans;

	[SerializeField]
	public Image progressImage;

	[SerializeField]
	public Image progress2Image;

	[SerializeField]
	public Image sepLine;

	[SerializeField]
	public Color stateTextNormalColor;

	[SerializeField]
	public Color stateTextHighlightColor;

	[SerializeField]
	public Color stateTextColdDownColor;

	[SerializeField]
	public Color stateTextDisableColor;

	[SerializeField]
	public Color borderNormalColor;

	[SerializeField]
	public Color borderPinnedColor;

	/// <summary>
	/// Taken from the data passed to init; supplies enemy pools, astros and the skill system event
	/// source.
	/// </summary>
	[NonSerialized]
	public SpaceSector sector;

	/// <summary>
	/// Target ids last accepted by SetEnemyId; all are zeroed by _OnClose, and a panel with no
	/// enemy, cluster or ruin id stays closed.
	/// </summary>
	[NonSerialized]
	public int astroId;

	[NonSerialized]
	public int enemyId;

	[NonSerialized]
	public int enemyClusterId;

	[NonSerialized]
	public int enemyFormId;

	[NonSerialized]
	public int enemyPortId;

	[NonSerialized]
	public int ruinId;

	/// <summary>
	/// Created once in _OnCreate and kept for the panel's life; it is refilled through SetBriefInfo
	/// and cleared through Reset rather than reallocated.
	/// </summary>
	[NonSerialized]
	public EnemyBriefInfo enemyInfo;

	public LineGizmo connectLine;

	/// <summary>
	/// Set by any left-button release while open; it freezes the position and switches on the extra
	/// close checks.
	/// </summary>
	public bool pinned;

	/// <summary>
	/// True once the panel has been placed beside its target; a pinned panel keeps that position
	/// instead of following the target.
	/// </summary>
	public bool pinPosFixed;

	/// <summary>
	/// Frames since the panel opened; the panel is hidden for the first 15 unless pinned, and after
	/// frame 16 the text is rebuilt only every fourth frame.
	/// </summary>
	private int frame;

	private bool display;

	protected override void _OnCreate()
	{
		this.enemyInfo = new EnemyBriefInfo();
	}

	protected override void _OnDestroy()
	{
		this.enemyInfo.Free();
		this.enemyInfo = null;
	}

	protected override bool _OnInit()
	{
		// Later calls such as _OnRegEvent and _OnUpdate read the sector, so the data given to init
		// needs to be a SpaceSector.
		this.sector = (this.data as SpaceSector);
		return true;
	}

	protected override void _OnFree()
	{
		this.sector = null;
	}

	public Vector2 contentSize
	{
		get
		{
			return this.rectTrans.sizeDelta;
		}
		set
		{
			// Only writes when the size differs, so an unchanged size doesn't reassign sizeDelta
			// each refresh.
			if (value != this.rectTrans.sizeDelta)
			{
				this.rectTrans.sizeDelta = value;
			}
		}
	}

	public float contentWidth
	{
		get
		{
			return this.rectTrans.sizeDelta.x;
		}
		set
		{
			if (value != this.rectTrans.sizeDelta.x)
			{
				this.rectTrans.sizeDelta = new Vector2(value, this.rectTrans.sizeDelta.y);
			}
		}
	}

	public float contentHeight
	{
		get
		{
			return this.rectTrans.sizeDelta.y;
		}
		set
		{
			if (value != this.rectTrans.sizeDelta.y)
			{
				this.rectTrans.sizeDelta = new Vector2(this.rectTrans.sizeDelta.x, value);
			}
		}
	}

	/// <summary>
	/// Ignored while pinned or while the base pit button is hovered, so hovering elsewhere can't
	/// replace a pinned readout.
	/// </summary>
	public void SetEnemyId(int _astroId, int _enemyId, int _enemyClusterId, int _enemyFormId, int _enemyPortId, int _ruinId, bool _hoveringBasePitBtn)
	{
		// The change test is computed before the early returns but is used only by the ruin check
		// below.
		bool idChanged = _astroId != this.astroId || _enemyId != this.enemyId || _enemyClusterId != this.enemyClusterId || _enemyFormId != this.enemyFormId || _enemyPortId != this.enemyPortId;
		if (this.pinned || _hoveringBasePitBtn)
		{
			return;
		}
		// With the same nonzero ruin id nothing reopens even if other ids changed; with both ruin
		// ids zero it reopens only on an id change; any ruin change always reopens.
		if (_ruinId == this.ruinId && (_ruinId != 0 || !idChanged))
		{
			return;
		}
		// Closing first is needed because _OnClose zeroes the ids and the pin state; the new ids
		// are written afterwards so they survive.
		this._Close();
		this.astroId = _astroId;
		this.enemyId = _enemyId;
		this.enemyClusterId = _enemyClusterId;
		this.enemyFormId = _enemyFormId;
		this.enemyPortId = _enemyPortId;
		this.ruinId = _ruinId;
		// Form or port ids alone don't open the panel; at least one of enemy, cluster or ruin id
		// must be positive.
		if (this.enemyId <= 0 && this.enemyClusterId <= 0 && this.ruinId <= 0)
		{
			return;
		}
		this._Open();
	}

	protected override void _OnOpen()
	{
		this.enemyInfo.SetBriefInfo(this.sector, this.astroId, this.enemyId, this.enemyClusterId, this.enemyFormId, this.enemyPortId, this.ruinId);
		// Restarting the frame count restarts the hover delay before the panel shows.
		this.frame = 0;
	}

	protected override void _OnClose()
	{
		this.enemyInfo.Reset();
		this.infoContentTrans.anchoredPosition = Vector2.zero;
		this.astroId = 0;
		this.enemyId = 0;
		this.enemyClusterId = 0;
		this.enemyFormId = 0;
		this.enemyPortId = 0;
		this.ruinId = 0;
		this.frame = 0;
		this.pinned = false;
		this.pinPosFixed = false;
		this.CloseConnectLine();
	}

	protected override void _OnRegEvent()
	{
		// Lets a pinned panel close as soon as its target dies; the handler is removed again in
		// _OnUnregEvent.
		this.sector.skillSystem.onEnemyKilled += this.OnEnemyKilled;
	}

	protected override void _OnUnregEvent()
	{
		this.sector.skillSystem.onEnemyKilled -= this.OnEnemyKilled;
	}

	protected override void _OnUpdate()
	{
		this.frame++;
		bool onScreen = false;
		// While pinned, a left press outside the content rectangle closes the panel before any
		// other work this frame.
		if (this.pinned && Input.GetMouseButtonDown(0))
		{
			Camera worldCamera = UIRoot.instance.overlayCanvas.worldCamera;
			if (!RectTransformUtility.RectangleContainsScreenPoint(this.infoContentTrans, Input.mousePosition, worldCamera))
			{
				this._Close();
				return;
			}
		}
		// Any release of the left button pins an open panel, including the release that ends the
		// click which selected the target.
		if (Input.GetMouseButtonUp(0) && !this.pinned)
		{
			this.pinned = true;
		}
		// Position and visibility are only worked out after the hover delay or once pinned;
		// otherwise onScreen stays false and the panel is hidden.
		if (this.frame > 15 || this.pinned)
		{
			this.enemyInfo.SetBriefInfo(this.sector, this.astroId, this.enemyId, this.enemyClusterId, this.enemyFormId, this.enemyPortId, this.ruinId);
			// An unpinned panel closes when its target no longer resolves; a pinned one stays open
			// and relies on the other checks.
			if (this.enemyInfo.enemyId == 0 && this.enemyInfo.enemyClusterId == 0 && !this.enemyInfo.isBasePit && !this.pinned)
			{
				this._Close();
				return;
			}
			Vector3 worldPos = this.enemyInfo.pos;
			if (!this.enemyInfo.isBasePit)
			{
				// Lifts the anchor point by half the model's rough height so the panel points near
				// the middle of the model rather than its base.
				worldPos.y += (float)SkillSystem.RoughHeightByModelIndex[(int)this.enemyInfo.modelIndex] / 2f;
			}
			else
			{
				// A base pit is anchored on the sphere of radius 201 around the world origin, in
				// the direction of its stored position.
				worldPos = worldPos.normalized * 201f;
			}
			RectTransform parentTrans = base.transform as RectTransform;
			Rect parentRect = parentTrans.rect;
			Vector3 screenPos = GameCamera.main.WorldToScreenPoint(worldPos);
			Vector2 localPos = Vector2.zero;
			// A point behind the camera has z at or below zero and counts as off screen even if it
			// maps to local coordinates.
			onScreen = (screenPos.z > 0f && RectTransformUtility.ScreenPointToLocalPointInRectangle(parentTrans, screenPos, UIRoot.instance.overlayCanvas.worldCamera, out localPos));
			localPos.x = Mathf.Round(localPos.x);
			localPos.y = Mathf.Round(localPos.y);
			// A pinned panel keeps its frozen position and is instead checked against the view and
			// the local planet.
			if (this.pinned && this.pinPosFixed)
			{
				Vector3 viewportPos = GameCamera.main.WorldToViewportPoint(worldPos);
				// The viewport margin of 0.2 on every side lets a pinned target drift slightly off
				// screen before the panel closes.
				bool inView = viewportPos.x > -0.2f && viewportPos.x < 1.2f && viewportPos.y > -0.2f && viewportPos.y < 1.2f && viewportPos.z > 0.2f && viewportPos.z < 15000f;
				PlanetData localPlanet = GameMain.localPlanet;
				if (!inView)
				{
					this._Close();
					return;
				}
				if (localPlanet == null)
				{
					// With no local planet, targets whose astroId is below 1000000 close the
					// panel, as do enemies whose own astroId passes the range and remainder test
					// below.
					if (this.enemyInfo.astroId < 1000000)
					{
						this._Close();
						return;
					}
					if (this.enemyInfo.enemyId > 0)
					{
						EnemyData enemyData = this.sector.enemyPool[this.enemyInfo.enemyId];
						if (enemyData.id == this.enemyInfo.enemyId)
						{
							int astroId = enemyData.astroId;
							if (astroId > 100 && astroId <= 204899 && astroId % 100 > 0)
							{
								this._Close();
								return;
							}
						}
					}
				}
				// Treats the local planet as a sphere centred on the world origin, radius uRadius
				// minus 10, and closes when that sphere sits between the camera and the target.
				if (localPlanet != null)
				{
					Camera cam = GameCamera.main;
					float camX = cam.transform.position.x;
					float camY = cam.transform.position.y;
					float camZ = cam.transform.position.z;
					float planetRadius = this.sector.galaxyAstros[localPlanet.astroId].uRadius - 10f;
					float toCenterX = -camX;
					float toCenterY = -camY;
					float toCenterZ = -camZ;
					float centerDistSqr = toCenterX * toCenterX + toCenterY * toCenterY + toCenterZ * toCenterZ;
					float toTargetX = worldPos.x - camX;
					float toTargetY = worldPos.y - camY;
					float toTargetZ = worldPos.z - camZ;
					float targetDistSqr = toTargetX * toTargetX + toTargetY * toTargetY + toTargetZ * toTargetZ;
					float dot = toTargetX * toCenterX + toTargetY * toCenterY + toTargetZ * toCenterZ;
					// projSqr is the squared length of the centre vector projected onto the sight
					// line, so centerDistSqr minus projSqr is the squared distance from the centre
					// to that line. Example: camera at (0,0,300), target at (0,0,-200), radius 190
					// gives dot 150000, projSqr 90000, distance 0 below 36100 and target distance
					// 250000 above 90000, so the panel closes.
					float projSqr = dot * dot / targetDistSqr;
					if (dot > 0f && centerDistSqr - projSqr < planetRadius * planetRadius && targetDistSqr > projSqr)
					{
						this._Close();
						return;
					}
				}
			}
			else
			{
				// Default placement is to the lower right of the target using a top-left pivot, 45
				// across and 20 up, with 10 more height for a base pit.
				Vector2 pivot = new Vector2(0f, 1f);
				Vector2 offset = new Vector2(45f, 20f);
				if (this.enemyInfo.isBasePit)
				{
					offset.y += 10f;
				}
				// Beyond 30% of the parent width the pivot moves to the right edge and the panel
				// sits to the left of the target; below a quarter of the height it is lifted and
				// anchored by its bottom edge.
				if (localPos.x > parentRect.width * 0.3f)
				{
					pivot.x = 1f;
					offset.x = -45f;
				}
				if (localPos.y < -parentRect.height * 0.25f)
				{
					pivot.y = 0f;
					offset.y = 0f;
				}
				this.rectTrans.anchoredPosition = localPos + offset;
				this.rectTrans.pivot = pivot;
				// Marks the position as set, so once pinned the panel stops following the target
				// from this frame on.
				this.pinPosFixed = true;
			}
		}
		// Hidden frames return before any text work, so layout and strings are only built while
		// visible.
		this.display = (onScreen && (this.frame > 15 || this.pinned));
		this.infoContentTrans.gameObject.SetActive(this.display);
		if (!this.display)
		{
			return;
		}
		EnemyProto enemyProto = this.enemyInfo.enemyProto;
		PrefabDesc prefabDesc = this.enemyInfo.prefabDesc;
		string propsStr = string.Empty;
		string valuesStr = string.Empty;
		string stateStr = string.Empty;
		string stateValueStr = string.Empty;
		string stateValue2Str = string.Empty;
		string colorBlue = "<color=#61D8FFB8>";
		string colorOrange = "<color=#FD965EB8>";
		string colorGray = "<color=#6F6F6FB8>";
		string colorEnd = "</color>";
		string[] greekLetters = new string[]
		{
			"α",
			"β",
			"γ",
			"δ",
			"ε",
			"ζ",
			"η",
			"θ",
			"ι",
			"κ",
			"λ",
			"μ"
		};
		Color stateColor = this.stateTextNormalColor;
		float fillAmount = 1f;
		float fillAmount2 = 1f;
		float progressHeight = 40f;
		bool showProgress2 = false;
		// Frames up to 16 refresh every frame so the first shown frame is filled; after that only
		// every fourth frame rebuilds. The defaults above apply when a branch doesn't override
		// them.
		if (this.frame % 4 != 0 && this.frame > 16)
		{
			return;
		}
		// A base pit shows only a name and description; the stat rows are blanked and both
		// progress bars and the separator hidden.
		if (this.enemyInfo.isBasePit)
		{
			this.enemyIconImage.sprite = this.baseIconSprite;
			this.enemyIconImage.rectTransform.sizeDelta = new Vector2(24f, 21f);
			this.enemyIconTintImage.sprite = this.baseIconTintSprite;
			this.enemyIconTintImage.rectTransform.sizeDelta = this.enemyIconImage.rectTransform.sizeDelta;
			this.enemyNameText.text = "地核钻井".Translate();
			// Width follows the name plus 60, clamped to between 268 and 320.
			float width = this.enemyNameText.preferredWidth + 60f;
			if (width > 320f)
			{
				width = 320f;
			}
			if (width < 268f)
			{
				width = 268f;
			}
			this.propsText.text = propsStr;
			this.valuesText.text = valuesStr;
			this.stateText.text = stateStr;
			this.stateValueText.text = stateValueStr;
			this.stateValue2Text.text = stateValue2Str;
			this.progressTrans.gameObject.SetActive(false);
			this.progress2Trans.gameObject.SetActive(false);
			this.sepLine.gameObject.SetActive(false);
			this.descText.text = "E地核钻井".Translate();
			RectTransform descTrans = this.descText.rectTransform;
			descTrans.anchoredPosition = new Vector2(descTrans.anchoredPosition.x, -6f);
			Vector2 size = Vector2.zero;
			size.x = width;
			// Both sides are rounded to an even number; for example a width of 269 gives (269.1 /
			// 2) = 134.55, rounded to 135, so 270.
			size.y = (float)((int)this.descText.preferredHeight + 42);
			size.x = (float)(Mathf.RoundToInt((size.x + 0.1f) / 2f) * 2);
			size.y = (float)(Mathf.RoundToInt((size.y + 0.1f) / 2f) * 2);
			this.contentSize = size;
			return;
		}
		if (prefabDesc != null)
		{
			// Targets with astroId above 1000000 get the hive sprites at 21 by 21; the rest get
			// base sprites at 24 by 21.
			this.enemyIconImage.sprite = ((this.enemyInfo.astroId > 1000000) ? this.hiveIconSprite : this.baseIconSprite);
			this.enemyIconImage.rectTransform.sizeDelta = ((this.enemyInfo.astroId > 1000000) ? new Vector2(21f, 21f) : new Vector2(24f, 21f));
			this.enemyIconTintImage.sprite = ((this.enemyInfo.astroId > 1000000) ? this.hiveIconTintSprite : this.baseIconTintSprite);
			this.enemyIconTintImage.rectTransform.sizeDelta = this.enemyIconImage.rectTransform.sizeDelta;
			this.enemyNameText.text = this.enemyInfo.enemyProto.name;
			// Clusters below that astroId show their unit count after the name, for example " x6".
			if (this.enemyInfo.enemyClusterId > 0 && this.enemyInfo.astroId < 1000000)
			{
				this.enemyNameText.text += string.Format(" x{0}", this.enemyInfo.enemyFormUnitCount);
			}
			if (this.enemyInfo.baseId > 0)
			{
				this.clusterIdText.text = string.Format("#\u2006{0} {1}", this.enemyInfo.baseId, "基地简称".Translate());
			}
			// When both ids apply, the hive label replaces the base label; the index wraps over
			// the 12 letters, so index 13 shows the second one.
			if (this.enemyInfo.hiveIndex > -1)
			{
				this.clusterIdText.text = " " + greekLetters[this.enemyInfo.hiveIndex % greekLetters.Length] + " " + "巢穴简称".Translate();
			}
			float width = this.enemyNameText.preferredWidth + 60f;
			propsStr += "耐久".Translate();
			propsStr += "\r\n";
			// Hit points are divided by 100 for display, for example 12345 shows as 123; clusters
			// show only the maximum, single enemies show current over maximum.
			valuesStr += ((this.enemyInfo.enemyClusterId > 0) ? ((this.enemyInfo.hpMax / 100).ToString() + "\r\n") : (string.Concat(new object[]
			{
				this.enemyInfo.hp / 100,
				"\u2006/\u2006",
				this.enemyInfo.hpMax / 100
			}) + "\r\n"));
			bool isBuilding = false;
			// builderState picks the row: 0 or below is under construction with sp over spMax as
			// the bar, 1 or 2 is out of power, and above that the prefab kind decides.
			if (prefabDesc.isEnemyBuilder)
			{
				if (this.enemyInfo.builderState <= 0)
				{
					isBuilding = true;
					stateStr = "建造中".Translate();
					stateColor = this.stateTextDisableColor;
					// For example sp 250 of spMax 1000 fills a quarter of the bar and shows "25.0
					// %".
					fillAmount = (float)this.enemyInfo.sp / (float)this.enemyInfo.spMax;
					stateValueStr = (fillAmount * 100f).ToString("0.0") + "\u2006" + "%";
				}
				else if (this.enemyInfo.builderState <= 2)
				{
					stateStr = "能量不足".Translate();
					stateColor = this.stateTextDisableColor;
					progressHeight = 20f;
				}
				else if (prefabDesc.isDFGroundReplicator || prefabDesc.isDFSpaceReplicator)
				{
					if (this.enemyInfo.builderState <= 3)
					{
						stateStr = "待机中".Translate();
						progressHeight = 20f;
					}
					else
					{
						stateStr = "制造中".Translate();
						fillAmount = (float)this.enemyInfo.productSp / (float)this.enemyInfo.productSpMax;
						// Positive turboTicks show an orange boosted line and negative ones a blue
						// suppressed line with the absolute value; either adds a line, so the bar
						// grows to 60.
						if (this.enemyInfo.turboTicks > 0)
						{
							stateValueStr += string.Concat(new string[]
							{
								colorOrange,
								"超频中".Translate(),
								this.enemyInfo.turboTicks.ToString(),
								"s",
								colorEnd,
								"\r\n"
							});
							stateColor = this.stateTextHighlightColor;
							progressHeight = 60f;
						}
						else if (this.enemyInfo.turboTicks < 0)
						{
							stateValueStr += string.Concat(new string[]
							{
								colorBlue,
								"压制中".Translate(),
								(-this.enemyInfo.turboTicks).ToString(),
								"s",
								colorEnd,
								"\r\n"
							});
							stateColor = this.stateTextColdDownColor;
							progressHeight = 60f;
						}
						else
						{
							stateColor = this.stateTextNormalColor;
							progressHeight = 40f;
						}
						stateValueStr = stateValueStr + (fillAmount * 100f).ToString("0.0") + "\u2006" + "%";
					}
				}
				else if (prefabDesc.isDFGroundTurret || prefabDesc.isDFSpaceTurret)
				{
					if (this.enemyInfo.turretState <= 1)
					{
						stateStr = "警戒中".Translate();
						progressHeight = 20f;
					}
					else
					{
						stateStr = "交火中".Translate();
						stateColor = this.stateTextHighlightColor;
						progressHeight = 20f;
					}
				}
				else
				{
					stateStr = "运行中".Translate();
					progressHeight = 20f;
				}
			}
			// Structures under construction skip the level row, which shows experience over
			// next-level experience in grey before the level number.
			if (!isBuilding)
			{
				propsStr += "等级全称".Translate();
				propsStr += "\r\n";
				valuesStr = string.Concat(new string[]
				{
					valuesStr,
					colorGray,
					"(\u2006",
					UIEnemyBriefInfo.ExpString(this.enemyInfo.exp),
					"\u2006/\u2006",
					UIEnemyBriefInfo.ExpString(this.enemyInfo.expNext),
					"\u2006)",
					colorEnd,
					"\u2008",
					this.enemyInfo.level.ToString(),
					"\r\n"
				});
			}
			if (prefabDesc.isEnemyBuilder)
			{
				propsStr += "物质".Translate();
				propsStr += "\r\n";
				// A nonzero matter change is shown in brackets before the total, orange when
				// negative and blue with a plus sign when positive.
				if (this.enemyInfo.matterChange < 0)
				{
					valuesStr = string.Concat(new string[]
					{
						valuesStr,
						colorOrange,
						string.Format("(\u2006{0}\u2006)", this.enemyInfo.matterChange),
						colorEnd,
						"\u2008"
					});
				}
				else if (this.enemyInfo.matterChange > 0)
				{
					valuesStr = string.Concat(new string[]
					{
						valuesStr,
						colorBlue,
						string.Format("(\u2006+{0}\u2006)", this.enemyInfo.matterChange),
						colorEnd,
						"\u2008"
					});
				}
				valuesStr = valuesStr + this.enemyInfo.matter.ToString() + "\r\n";
				propsStr += "能量".Translate();
				propsStr += "\r\n";
				// Outside construction the energy change is formatted as power in W; during
				// construction it is formatted as energy in J, like the total.
				if (!isBuilding)
				{
					if (this.enemyInfo.energyChange < 0)
					{
						valuesStr = string.Concat(new string[]
						{
							valuesStr,
							colorOrange,
							"(\u2006",
							UIEnemyBriefInfo.PowerString(this.enemyInfo.energyChange),
							"\u2006)",
							colorEnd,
							"\u2008"
						});
					}
					else if (this.enemyInfo.energyChange > 0)
					{
						valuesStr = string.Concat(new string[]
						{
							valuesStr,
							colorBlue,
							"(\u2006+",
							UIEnemyBriefInfo.PowerString(this.enemyInfo.energyChange),
							"\u2006)",
							colorEnd,
							"\u2008"
						});
					}
				}
				else if (this.enemyInfo.energyChange < 0)
				{
					valuesStr = string.Concat(new string[]
					{
						valuesStr,
						colorOrange,
						"(\u2006",
						UIEnemyBriefInfo.EnergyString(this.enemyInfo.energyChange),
						"\u2006)",
						colorEnd,
						"\u2008"
					});
				}
				else if (this.enemyInfo.energyChange > 0)
				{
					valuesStr = string.Concat(new string[]
					{
						valuesStr,
						colorBlue,
						"(\u2006+",
						UIEnemyBriefInfo.EnergyString(this.enemyInfo.energyChange),
						"\u2006)",
						colorEnd,
						"\u2008"
					});
				}
				valuesStr = valuesStr + UIEnemyBriefInfo.EnergyString(this.enemyInfo.energy) + "\r\n";
			}
			if (prefabDesc.isEnemyUnit)
			{
				propsStr += "伤害".Translate();
				propsStr += "\r\n";
				if (prefabDesc.unitAttackDamage1 > 0)
				{
					valuesStr = valuesStr + colorGray + "(\u2006" + "技能前缀".Translate() + "1\u2006)" + colorEnd + "\u2008";
					// Damage at the current level is base plus increment times level, divided by
					// 100 with integer division; for example base 500, increment 20, level 5 shows
					// 6 hp.
					valuesStr = valuesStr + (prefabDesc.unitAttackDamage0 + prefabDesc.unitAttackDamageInc0 * this.enemyInfo.level) / 100 + " hp\r\n";
				}
				else
				{
					valuesStr = valuesStr + (prefabDesc.unitAttackDamage0 + prefabDesc.unitAttackDamageInc0 * this.enemyInfo.level) / 100 + " hp\r\n";
				}
				// Each further attack with positive base damage adds one numbered row and a blank
				// line to the props column so both columns stay aligned.
				if (prefabDesc.unitAttackDamage1 > 0)
				{
					propsStr += "\r\n";
					valuesStr = valuesStr + colorGray + "(\u2006" + "技能前缀".Translate() + "2\u2006)" + colorEnd + "\u2008";
					valuesStr = valuesStr + (prefabDesc.unitAttackDamage1 + prefabDesc.unitAttackDamageInc1 * this.enemyInfo.level) / 100 + " hp\r\n";
				}
				if (prefabDesc.unitAttackDamage2 > 0)
				{
					propsStr += "\r\n";
					valuesStr = valuesStr + colorGray + "(\u2006" + "技能前缀".Translate() + "3\u2006)" + colorEnd + "\u2008";
					valuesStr = valuesStr + (prefabDesc.unitAttackDamage2 + prefabDesc.unitAttackDamageInc2 * this.enemyInfo.level) / 100 + " hp\r\n";
				}
				propsStr += "护甲".Translate();
				propsStr += "\r\n";
				// Armour is 0.2 per level to one decimal, for example level 7 shows 1.4.
				valuesStr = valuesStr + ((float)this.enemyInfo.level * 0.2f).ToString("0.#") + " hp\r\n";
				// Unit states not listed fall to the default patrol text; states 4 to 9 that are
				// listed use the highlight colour.
				switch (this.enemyInfo.unitState)
				{
				case 2:
					stateStr = ((this.enemyInfo.astroId > 1000000) ? "警戒中".Translate() : "巡逻中".Translate());
					break;
				case 3:
					stateStr = "回归中".Translate();
					break;
				case 4:
				case 5:
					stateStr = "侵略中".Translate();
					stateColor = this.stateTextHighlightColor;
					break;
				case 6:
					stateStr = "环绕中".Translate();
					stateColor = this.stateTextHighlightColor;
					break;
				case 9:
					stateStr = "攻击中".Translate();
					stateColor = this.stateTextHighlightColor;
					break;
				default:
					stateStr = "巡逻中".Translate();
					break;
				}
				progressHeight = 20f;
			}
			// A relay with state 1 names its target planet when it resolves; state -1 shows the
			// return text; other states keep the earlier state text.
			if (prefabDesc.isDFRelay)
			{
				if (this.enemyInfo.relayState == 1)
				{
					stateStr = "前往星球".Translate();
					if (this.enemyInfo.targetAstroId > 0)
					{
						PlanetData planetData = this.sector.galaxy.PlanetById(this.enemyInfo.targetAstroId);
						if (planetData != null)
						{
							stateValueStr = planetData.displayName;
							progressHeight = 40f;
						}
					}
				}
				else if (this.enemyInfo.relayState == -1)
				{
					stateStr = "返回巢穴".Translate();
				}
			}
			if (prefabDesc.isDFTinder && this.enemyInfo.tinderState == 1)
			{
				stateStr = "前往星系".Translate();
				if (this.enemyInfo.targetAstroId > 1000000)
				{
					// Target astroIds above 1000000 index the hive table after subtracting
					// 1000000; an empty slot leaves the state value blank.
					EnemyDFHiveSystem enemyDFHiveSystem = this.sector.dfHivesByAstro[this.enemyInfo.targetAstroId - 1000000];
					if (enemyDFHiveSystem != null)
					{
						stateValueStr = enemyDFHiveSystem.starData.displayName;
						progressHeight = 40f;
					}
				}
			}
			if (prefabDesc.isDFSpaceCore)
			{
				propsStr += "中继站数量".Translate();
				propsStr += "\r\n";
				valuesStr = valuesStr + this.enemyInfo.relayCount.ToString() + "\r\n";
				propsStr += "火种数量".Translate();
				propsStr += "\r\n";
				valuesStr = valuesStr + this.enemyInfo.tinderCount.ToString() + "\r\n";
				// When both relay and tinder builds are in progress, the second bar and line show
				// the tinder build; with only one, the first bar shows it.
				if (this.enemyInfo.buildRelaySp > 0 || this.enemyInfo.buildTinderSp > 0)
				{
					stateStr = "制造中".Translate();
					progressHeight = 40f;
					if (this.enemyInfo.buildRelaySp > 0 && this.enemyInfo.buildTinderSp > 0)
					{
						showProgress2 = true;
						fillAmount = (float)this.enemyInfo.buildRelaySp / (float)this.enemyInfo.buildRelaySpMax;
						stateValueStr = stateValueStr + "(" + "中继站".Translate() + ") " + (fillAmount * 100f).ToString("0.0") + "\u2006" + "%";
						fillAmount2 = (float)this.enemyInfo.buildTinderSp / (float)this.enemyInfo.buildTinderSpMax;
						stateValue2Str = stateValue2Str + "(" + "火种".Translate() + ") " + (fillAmount2 * 100f).ToString("0.0") + "\u2006" + "%";
					}
					else if (this.enemyInfo.buildRelaySp > 0)
					{
						fillAmount = (float)this.enemyInfo.buildRelaySp / (float)this.enemyInfo.buildRelaySpMax;
						stateValueStr = stateValueStr + "(" + "中继站".Translate() + ") " + (fillAmount * 100f).ToString("0.0") + "\u2006" + "%";
					}
					else if (this.enemyInfo.buildTinderSp > 0)
					{
						fillAmount = (float)this.enemyInfo.buildTinderSp / (float)this.enemyInfo.buildTinderSpMax;
						stateValueStr = stateValueStr + "(" + "火种".Translate() + ") " + (fillAmount * 100f).ToString("0.0") + "\u2006" + "%";
					}
				}
			}
			this.propsText.text = propsStr;
			this.valuesText.text = valuesStr;
			this.stateText.text = stateStr;
			this.stateText.color = stateColor;
			this.stateValueText.text = stateValueStr;
			this.stateValue2Text.text = stateValue2Str;
			this.progressTrans.gameObject.SetActive(true);
			this.progress2Trans.gameObject.SetActive(showProgress2);
			this.progressImage.color = stateColor;
			this.progress2Image.color = stateColor;
			this.progressImage.fillAmount = fillAmount;
			this.progress2Image.fillAmount = fillAmount2;
			this.progressTrans.sizeDelta = new Vector2(2f, progressHeight);
			this.sepLine.gameObject.SetActive(true);
			this.descText.text = ((enemyProto != null) ? enemyProto.description : "");
			// The description is pushed down by the height of the props column so it starts under
			// the stat rows.
			int propsHeight = (int)this.propsText.preferredHeight;
			RectTransform descTrans = this.descText.rectTransform;
			descTrans.anchoredPosition = new Vector2(descTrans.anchoredPosition.x, (float)(-(float)propsHeight));
			Vector2 size = Vector2.zero;
			if (width < 268f)
			{
				width = 268f;
			}
			// State text wider than 70 widens the panel in steps of 26; for example a width of 100
			// gives 30, so (30 / 26 + 1) * 26 = 52 more.
			int extraWidth = ((this.stateValueText.preferredWidth > this.stateText.preferredWidth) ? ((int)this.stateValueText.preferredWidth) : ((int)this.stateText.preferredWidth)) - 70;
			if (extraWidth > 0)
			{
				width += (float)((extraWidth / 26 + 1) * 26);
			}
			size.x = width;
			// Height covers the props and description heights plus 36, then both sides are rounded
			// to even numbers as for the base pit.
			size.y = (float)((int)this.propsText.preferredHeight + (int)this.descText.preferredHeight + 36);
			size.x = (float)(Mathf.RoundToInt((size.x + 0.1f) / 2f) * 2);
			size.y = (float)(Mathf.RoundToInt((size.y + 0.1f) / 2f) * 2);
			this.contentSize = size;
			return;
		}
		else
		{
			// A target with no prefab description has nothing to show, so the panel closes.
			this._Close();
		}
	}

	protected override void _OnLateUpdate()
	{
		// Runs after the update so the line and border match the pin state set this frame,
		// including a pin made on this frame.
		if (this.pinned)
		{
			this.OpenConnectLine();
			this.borderImage.color = this.borderPinnedColor;
			return;
		}
		this.CloseConnectLine();
		this.borderImage.color = this.borderNormalColor;
	}

	private void OnEnemyKilled(SkillTarget killer, ref EnemyData enemyData)
	{
		// Matches on the origin astro as well as the enemy id, since an enemy id alone is checked
		// only within one astro here; unpinned panels close through the lookup check instead.
		if (this.pinned && this.enemyInfo.astroId == enemyData.originAstroId && this.enemyInfo.enemyId == enemyData.id)
		{
			this._Close();
		}
	}

	public void OpenConnectLine()
	{
		// The start point is the icon's screen position cast as a ray from the game camera and
		// taken 4.5 units out, so the line seems to leave the panel's icon.
		Vector3 position = this.enemyIconImage.transform.position;
		Vector3 position2 = UIRoot.instance.overlayCanvas.worldCamera.WorldToScreenPoint(position);
		Vector3 startPoint = GameCamera.main.ScreenPointToRay(position2).GetPoint(4.5f);
		Vector3 pos = this.enemyInfo.pos;
		if (this.connectLine == null)
		{
			// The line is built once with auto refresh off, so later calls must move its ends and
			// call ManualRefresh themselves.
			this.connectLine = LineGizmo.Create(2, startPoint, pos);
			this.connectLine.autoRefresh = false;
			this.connectLine.multiplier = 1.5f;
			this.connectLine.alphaMultiplier = 0.4f;
			this.connectLine.width = 0.05f;
			this.connectLine.color = Configs.builtin.gizmoColors[3];
			this.connectLine.spherical = false;
			this.connectLine.Open();
			return;
		}
		this.connectLine.startPoint = startPoint;
		this.connectLine.endPoint = pos;
		this.connectLine.ManualRefresh();
	}

	public void CloseConnectLine()
	{
		if (this.connectLine != null)
		{
			this.connectLine.Close();
			// Clearing the reference makes the next OpenConnectLine build a fresh line.
			this.connectLine = null;
		}
	}

	public static string EnergyString(int energy)
	{
		// The builder starts as padding followed by the unit letter; the value is multiplied by
		// 1000 as a long, so large inputs can't overflow an int, and any padding left in front is
		// trimmed.
		StringBuilder sb = new StringBuilder("         J");
		StringBuilderUtility.WriteKMG1000(sb, 8, 1000L * (long)energy, true);
		return sb.ToString().TrimStart();
	}

	public static string PowerString(int energy)
	{
		// Same as EnergyString but with the unit W, used for rates of change rather than stored
		// amounts.
		StringBuilder sb = new StringBuilder("         W");
		StringBuilderUtility.WriteKMG1000(sb, 8, 1000L * (long)energy, true);
		return sb.ToString().TrimStart();
	}

	public static string ExpString(int exp)
	{
		string result;
		// Plain digits below one million, then millions to three decimals and billions to two; for
		// example 1234567 gives "1.235M" and 1500000000 gives "1.5G".
		if (exp < 1000000)
		{
			result = exp.ToString();
		}
		else if (exp < 1000000000)
		{
			result = string.Format("{0:0.###}M", (float)exp / 1E+06f);
		}
		else
		{
			result = string.Format("{0:0.##}G", (float)exp / 1E+09f);
		}
		return result;
	}

	private void OnApplicationFocus(bool focus)
	{
		// Losing focus closes the panel, which also drops any pin because _OnClose clears it.
		if (!focus)
		{
			this._Close();
		}
	}
}
