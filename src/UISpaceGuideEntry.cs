/*
 * Positions and styles one screen-space marker for a tracked object in space (star, planet, ship,
 * rocket, hive, carrier, message or communicator) as seen from the game camera. Set stores the
 * target's relative position and radius, and rebuilds the label through OnObjectChange only when
 * the identity changes. Each late update projects the position into the viewport and clamps
 * off-limit or behind-camera targets onto an edge arrow. It then picks sprite, rotation and text
 * visibility by type and refreshes the distance text and fade on a frame counter. _OnOpen must run
 * before late updates, since it caches the parent's camera, player and rect that they read. The
 * mouse handlers publish the hovered id to the parent and show pin and indicator buttons, which
 * toggle pins in the parent's history and the player's navigation target.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UISpaceGuideEntry : ManualBehaviour
{
	/// <summary>
	/// Position and radius are taken on every call. The labels are rebuilt only when type, object
	/// or item changes. Resetting updateCounter to 0 makes the next late update pass the `% 30` and
	/// `% 15` checks, so distance text and colour refresh at once.
	/// </summary>
	public void Set(ESpaceGuideType _guideType, int _objId, int _itemId, Vector3 _rpos, float _radius)
	{
		this.rpos = _rpos;
		this.radius = _radius;
		if (this.guideType != _guideType || this.objId != _objId || this.itemId != _itemId)
		{
			this.guideType = _guideType;
			this.objId = _objId;
			this.itemId = _itemId;
			this.OnObjectChange();
			this.updateCounter = 0;
		}
	}

	/// <summary>
	/// When leftAlign is true, the name and distance rows hang off the entry's top-right corner and
	/// grow rightward (pivot x 0, left-aligned). Otherwise they hang off the top-left corner and
	/// grow leftward. The name sits at -16 and the distance at -32. leftAlignShown caches the
	/// current layout so the RectTransforms are touched only on a change; forceUpdate skips that
	/// cache.
	/// </summary>
	private void UpdateAlignment(bool leftAlign, bool forceUpdate = false)
	{
		bool flag = this.leftAlignShown != leftAlign;
		if (flag || forceUpdate)
		{
			this.leftAlignShown = leftAlign;
			if (leftAlign)
			{
				// Both locals are the same RectTransform; equal anchorMin and anchorMax pin the
				// text to a single corner point.
				RectTransform rectTransform = this.nameText.rectTransform;
				RectTransform rectTransform2 = this.nameText.rectTransform;
				Vector2 vector = new Vector2(1f, 1f);
				rectTransform2.anchorMin = vector;
				rectTransform.anchorMax = vector;
				this.nameText.rectTransform.pivot = new Vector2(0f, 0.5f);
				this.nameText.alignment = TextAnchor.MiddleLeft;
				this.nameText.rectTransform.anchoredPosition = new Vector2(0f, -16f);
				RectTransform rectTransform3 = this.distText.rectTransform;
				RectTransform rectTransform4 = this.distText.rectTransform;
				vector = new Vector2(1f, 1f);
				rectTransform4.anchorMin = vector;
				rectTransform3.anchorMax = vector;
				this.distText.rectTransform.pivot = new Vector2(0f, 0.5f);
				this.distText.alignment = TextAnchor.MiddleLeft;
				this.distText.rectTransform.anchoredPosition = new Vector2(0f, -32f);
			}
			else
			{
				RectTransform rectTransform5 = this.nameText.rectTransform;
				RectTransform rectTransform6 = this.nameText.rectTransform;
				Vector2 vector = new Vector2(0f, 1f);
				rectTransform6.anchorMin = vector;
				rectTransform5.anchorMax = vector;
				this.nameText.rectTransform.pivot = new Vector2(1f, 0.5f);
				this.nameText.alignment = TextAnchor.MiddleRight;
				this.nameText.rectTransform.anchoredPosition = new Vector2(0f, -16f);
				RectTransform rectTransform7 = this.distText.rectTransform;
				RectTransform rectTransform8 = this.distText.rectTransform;
				vector = new Vector2(0f, 1f);
				rectTransform8.anchorMin = vector;
				rectTransform7.anchorMax = vector;
				this.distText.rectTransform.pivot = new Vector2(1f, 0.5f);
				this.distText.alignment = TextAnchor.MiddleRight;
				this.distText.rectTransform.anchoredPosition = new Vector2(0f, -32f);
			}
		}
	}
	protected override void _OnOpen()
	{
		this.galaxy = this.parent.galaxy;
		this.gameCamera = this.parent.gameCamera;
		this.parentRectTrans = this.parent.rectTrans;
		this.player = this.parent.player;
		this.playerTrans = this.parent.player.transform;
		this.pinButton.onClick += this.OnPinButtonClick;
		this.indicatorButton.onClick += this.OnIndicatorButtonClick;
		// Forced because leftAlignShown starts true, which would otherwise skip the first layout
		// pass.
		this.UpdateAlignment(true, true);
	}
	protected override void _OnClose()
	{
		// Clears any hover ids this entry published to the parent and hides the buttons before the
		// cached references are dropped.
		this.OnMouseExitUI();
		this.galaxy = null;
		this.gameCamera = null;
		this.parentRectTrans = null;
		this.player = null;
		this.playerTrans = null;
		this.pinButton.onClick -= this.OnPinButtonClick;
		this.indicatorButton.onClick -= this.OnIndicatorButtonClick;
	}
	protected override void _OnLateUpdate()
	{
		// Lets outside code request a label rebuild that happens on the next frame.
		if (this.forceRefresh)
		{
			this.OnObjectChange();
			this.forceRefresh = false;
		}
		bool sailing = this.player.sailing;
		StarData localStar = GameMain.localStar;
		this.parentWidth = this.parentRectTrans.rect.width;
		this.parentHeight = this.parentRectTrans.rect.height;
		// Distance to the target's surface: centre distance minus radius. For example, a centre
		// 5000 away with radius 200 gives 4800.
		float num = (this.rpos - this.playerTrans.localPosition).magnitude - this.radius;
		// After the next two lines, x and y run from -0.5 to 0.5 around the screen centre; z is
		// the depth in front of the camera.
		Vector3 vector = this.gameCamera.WorldToViewportPoint(this.rpos);
		vector.x -= 0.5f;
		vector.y -= 0.5f;
		// Surface distance measured in target radii; it drives the planet offset, the planet fade
		// and the local-star hide check.
		float num2 = num / this.radius;
		// Half-extents of the area where markers may sit. While sailing the limit is the screen
		// edge less a 10 px margin (x) or 26 px margin (y); for a 1920 px width that is 0.5 -
		// 10/1920 ≈ 0.4948. Otherwise 0.7 lets markers run past the edge (0.5) before clamping.
		float num3 = (sailing ? (0.5f - 10f / this.parentRectTrans.rect.width) : 0.7f);
		float num4 = (sailing ? (0.5f - 26f / this.parentRectTrans.rect.height) : 0.7f);
		bool flag = this.guideType == ESpaceGuideType.Planet && vector.z > 0.001f;
		if (flag)
		{
			// Full horizontal view width at unit depth: tan of half the vertical FOV, times
			// aspect, times 2. At 60° and 16:9 this is 0.577 × 1.778 × 2 ≈ 2.05.
			float num5 = Mathf.Tan(this.gameCamera.fieldOfView * 0.5f * 0.017453292f) * (this.parentWidth / this.parentHeight) * 2f;
			bool flag2 = vector.x < num3;
			if (flag2)
			{
				// Shifts an on-screen planet marker right so it sits beside the planet's disc; the
				// shift shrinks as num2 grows. With num2 = 10, num5 = 2.05 and x = 0: 1.05/20.5 ≈
				// 0.0512, minus 0.005 gives ≈ 0.046.
				float num6 = (1.05f + Mathf.Abs(vector.x)) / (num2 * num5);
				num6 -= 0.005f;
				bool flag3 = num6 > 0.075f;
				if (flag3)
				{
					// Past 0.075 the offset folds back down, meeting 0.075 at that point; for
					// example 0.15 becomes 0.025. From 0.1875 upward it is clamped to 0 below.
					num6 = 0.125f - num6 * 0.6666667f;
				}
				bool flag4 = num6 < 0f;
				if (flag4)
				{
					num6 = 0f;
				}
				vector.x += num6;
				bool flag5 = vector.x > num3;
				if (flag5)
				{
					vector.x = num3;
				}
			}
		}
		// Set when the marker is forced onto the limit rectangle as an edge indicator.
		bool flag6 = false;
		bool flag7 = vector.z > 0.001f;
		if (flag7)
		{
			// The larger of |x|/num3 and |y|/num4 tells how far outside the limit rectangle the
			// point is. Dividing the whole vector by it keeps the direction and lands on the
			// border. With limits 0.7, (1.4, 0.35) gives ratios 2 and 0.5 and becomes (0.7,
			// 0.175).
			float num7 = vector.x / num3;
			float num8 = vector.y / num4;
			bool flag8 = num7 < 0f;
			if (flag8)
			{
				num7 = -num7;
			}
			if (num8 < 0f)
			{
				num8 = -num8;
			}
			bool flag10 = num7 > num8;
			float num9;
			if (flag10)
			{
				num9 = num7;
			}
			else
			{
				num9 = num8;
			}
			if (num9 > 1f)
			{
				vector /= num9;
				flag6 = true;
			}
		}
		else
		{
			// Behind the camera the projection is mirrored, so it is negated to point the right
			// way. It is then always scaled onto the border, even from inside; the > 0 test only
			// guards the division.
			if (vector.z < -0.001f)
			{
				vector = -vector;
				float num10 = vector.x / num3;
				float num11 = vector.y / num4;
				if (num10 < 0f)
				{
					num10 = -num10;
				}
				if (num11 < 0f)
				{
					num11 = -num11;
				}
				bool flag15 = num10 > num11;
				float num12;
				if (flag15)
				{
					num12 = num10;
				}
				else
				{
					num12 = num11;
				}
				if (num12 > 0f)
				{
					vector /= num12;
					flag6 = true;
				}
			}
			else
			{
				// Within ±0.001 of the camera plane the direction is undefined, so a fixed (1, 1)
				// offset is used.
				vector = new Vector3(1f, 1f, 0f);
				flag6 = true;
			}
		}
		// True when the target is the star of the current local system.
		bool flag17 = this.guideType == ESpaceGuideType.Star && localStar != null && localStar.id == this.objId;
		bool flag18 = this.guideType == ESpaceGuideType.DFHive || this.guideType == ESpaceGuideType.DFCarrier;
		// True when this entry is the player's navigation target; later it keeps the labels fully
		// opaque. It is set only in the on-screen branch.
		bool flag19 = false;
		if (flag6)
		{
			// Edge markers: the local star shows the sun sprite, a communicator its own sprite,
			// and the other listed types an arrow. Enemy types get an arrow in opaque enemy
			// colour. Every other type keeps its sprite with the colour reset to white.
			bool flag20 = this.guideType == ESpaceGuideType.Star || this.guideType == ESpaceGuideType.Planet || this.guideType == ESpaceGuideType.CosmicMessage || this.guideType == ESpaceGuideType.DFCommunicator;
			bool flag21 = this.guideType == ESpaceGuideType.DFCommunicator;
			if (flag20)
			{
				this.markIcon.sprite = (flag17 ? this.sunSprite : (flag21 ? this.dfcSprite : this.arrowSprite));
			}
			if (flag18)
			{
				this.markIcon.sprite = this.arrowSprite;
				this.markIcon.color = new Color(this.enemyColor.r, this.enemyColor.g, this.enemyColor.b, 1f);
			}
			else
			{
				this.markIcon.color = new Color(1f, 1f, 1f, 1f);
			}
			bool flag22 = flag20 || flag18;
			bool flag23 = flag17;
			if (flag22 && !flag23 && !flag21)
			{
				// Only arrows turn toward the target: atan2 of the clamped direction in degrees,
				// so (0.7, 0.7) gives 45°.
				this.markIcon.rectTransform.localEulerAngles = new Vector3(0f, 0f, Mathf.Atan2(vector.y, vector.x) * 57.29578f);
			}
			else
			{
				this.markIcon.rectTransform.localRotation = Quaternion.identity;
			}
			this.distText.enabled = false;
			this.nameText.enabled = this.mouseIn;
			// After the increment at the end of this method the counter is 0 again. The first
			// frame back on screen therefore refreshes text and colour immediately.
			this.updateCounter = -1;
			this.indicatorButton.highlighted = false;
		}
		else
		{
			bool flag25 = this.guideType == ESpaceGuideType.Star;
			if (flag25)
			{
				// The local star's icon and both texts vanish within 450 radii of it unless the
				// marker is hovered.
				bool flag27 = flag17 && (double)num2 <= 450.0 && !this.mouseIn;
				this.markIcon.sprite = (flag17 ? this.sunSprite : this.starSprite);
				this.markIcon.color = new Color(1f, 1f, 1f, flag27 ? 0f : 0.25f);
				this.markIcon.rectTransform.localRotation = Quaternion.identity;
				this.distText.enabled = !flag27;
				this.nameText.enabled = !flag27;
				// Stars are stored in indicatorAstroId as objId × 100 (star 3 is 300), matching
				// how OnIndicatorButtonClick writes them.
				this.indicatorButton.highlighted = (flag19 = (this.player.navigation.indicatorAstroId == this.objId * 100));
			}
			else
			{
				bool flag28 = this.guideType == ESpaceGuideType.Planet;
				if (flag28)
				{
					this.markIcon.sprite = this.circleSprite;
					// The planet circle is invisible up to 350 radii and reaches its full 0.5
					// alpha at 400; at 375 radii the alpha is 0.25.
					this.markIcon.color = new Color(1f, 1f, 1f, 0.5f * Mathf.Clamp01((num2 - 350f) * 0.02f));
					this.markIcon.rectTransform.localRotation = Quaternion.identity;
					this.distText.enabled = true;
					this.nameText.enabled = true;
					this.indicatorButton.highlighted = (flag19 = (this.player.navigation.indicatorAstroId == this.objId));
				}
				else
				{
					bool flag30 = this.guideType == ESpaceGuideType.Ship;
					if (flag30)
					{
						this.markIcon.sprite = this.shipSprite;
						this.markIcon.color = new Color(1f, 1f, 1f, 0.8f);
						this.markIcon.rectTransform.localRotation = Quaternion.identity;
						this.distText.enabled = true;
						this.nameText.enabled = true;
						this.indicatorButton.highlighted = false;
					}
					else
					{
						bool flag32 = this.guideType == ESpaceGuideType.DFHive;
						if (flag32)
						{
							this.markIcon.sprite = this.hiveSprite;
							this.markIcon.color = this.enemyColor;
							this.markIcon.rectTransform.localRotation = Quaternion.identity;
							this.distText.enabled = true;
							this.nameText.enabled = true;
							this.indicatorButton.highlighted = false;
						}
						else
						{
							bool flag34 = this.guideType == ESpaceGuideType.DFCarrier;
							if (flag34)
							{
								this.markIcon.sprite = this.shipSprite;
								this.markIcon.color = this.enemyColor;
								this.markIcon.rectTransform.localRotation = Quaternion.identity;
								this.distText.enabled = true;
								this.nameText.enabled = true;
								this.indicatorButton.highlighted = false;
							}
							else
							{
								bool flag36 = this.guideType == ESpaceGuideType.Rocket;
								if (flag36)
								{
									this.markIcon.sprite = this.rocketSprite;
									this.markIcon.color = new Color(1f, 1f, 1f, 0.8f);
									this.markIcon.rectTransform.localRotation = Quaternion.identity;
									this.distText.enabled = true;
									this.nameText.enabled = true;
									this.indicatorButton.highlighted = false;
								}
								else
								{
									bool flag38 = this.guideType == ESpaceGuideType.CosmicMessage || this.guideType == ESpaceGuideType.DFCommunicator;
									if (flag38)
									{
										this.markIcon.sprite = ((this.guideType == ESpaceGuideType.CosmicMessage) ? this.msgSpite : this.dfcSprite);
										this.markIcon.color = new Color(1f, 1f, 1f, 0.8f);
										this.markIcon.rectTransform.localRotation = Quaternion.identity;
										this.nameText.enabled = true;
										this.distText.enabled = true;
										this.indicatorButton.highlighted = (flag19 = (this.player.navigation.indicatorMsgId == this.objId));
									}
								}
							}
						}
					}
				}
			}
		}
		// Labels sit to the right, except for a hovered edge marker within 0.1 of the right limit,
		// where they flip left.
		bool flag40 = true;
		if (flag6 && this.mouseIn)
		{
			flag40 = (vector.x <= num3 - 0.1f);
		}
		this.UpdateAlignment(flag40, false);
		// Converts centred viewport units to parent pixels; x = 0.25 in a 1920 px parent gives
		// 480.
		this.rectTrans.anchoredPosition = new Vector2(vector.x * this.parentWidth, vector.y * this.parentHeight);
		// Distance text refreshes every 30 frames, or every 5 frames when the target is closer
		// than 10000 and the text is visible.
		if (this.updateCounter % 30 == 0 || ((double)num < 10000.0 && this.updateCounter % 5 == 0 && this.distText.enabled))
		{
			// Rounded metres below 1599.5; 80000 shows "2.00 AU", and 4,800,000 shows "2.00"
			// followed by a translated unit.
			if ((double)num < 1599.5)
			{
				this.distText.text = num.ToString("0") + " m";
			}
			else
			{
				if ((double)num < 2400000.0)
				{
					this.distText.text = (num / 40000.0).ToString("0.00") + " AU";
				}
				else
				{
					this.distText.text = (num / 2400000.0).ToString("0.00") + " " + Localization.Translate("\u5149\u5e74");
				}
			}
		}
		// Colour refreshes every 15 frames, and every frame while warping, hovered, or after mouse
		// exit sets updateColor.
		if (this.updateCounter % 15 == 0 || (double)this.player.warpState > 0.001 || this.mouseIn || this.updateColor)
		{
			Color color = flag18 ? this.enemyTextColor : this.normalTextColor;
			// Labels fade with distance unless hovered or the navigation target. InverseLerp runs
			// from num13 × 2.4e6 (far, 0) down to 9.6e6 (near, 1), and the result is squared. At
			// warpState 0 and a distance of 33.6e6 this gives 0.5, then 0.25, so alpha = 0.15 +
			// 0.25 × 0.85 = 0.3625. The 0.15 floor drops to 0 at warpState 1.
			float num13 = 24f - this.player.warpState * 9f;
			float num14 = 1f;
			if (!this.mouseIn && !flag19)
			{
				num14 = Mathf.InverseLerp(num13 * 2.4E+06f, 9.6E+06f, num);
				num14 = Mathf.Pow(num14, 2f);
			}
			float num15 = 0.15f - 0.15f * this.player.warpState;
			color.a = num15 + num14 * (1f - num15);
			this.nameText.color = color;
			this.distText.color = color;
			this.updateColor = false;
		}
		this.updateCounter++;
	}

	/// <summary>
	/// Re-reads the parent references, then sets the label text, default sprite and colour for the
	/// current type. For star, planet, message and communicator it sizes the name rect to the
	/// text's preferred width plus 42 and spaces the pin and indicator buttons by that width. A 100
	/// px name gives a 142×80 rect, the pin at 80 and the indicator at 100. raycastTarget is off
	/// for ships and rockets, so only the other types can be hovered.
	/// </summary>
	public void OnObjectChange()
	{
		this.galaxy = this.parent.galaxy;
		this.gameCamera = this.parent.gameCamera;
		this.parentRectTrans = this.parent.rectTrans;
		this.playerTrans = this.parent.player.transform;
		bool flag = this.guideType == ESpaceGuideType.Star;
		if (flag)
		{
			StarData starData = this.galaxy.StarById(this.objId);
			this.nameText.text = ((starData != null) ? starData.displayName : "Star");
			float preferredWidth = this.nameText.preferredWidth;
			this.nameText.rectTransform.sizeDelta = new Vector2(preferredWidth + 42f, 80f);
			this.pinRectTrans.anchoredPosition = new Vector2(preferredWidth * 0.4f + 40f, 0f);
			this.indicatorRectTrans.anchoredPosition = new Vector2(preferredWidth * 0.4f + 60f, 0f);
			this.markIcon.sprite = this.starSprite;
			this.markIcon.color = new Color(1f, 1f, 1f, 0.25f);
			this.collImage.raycastTarget = true;
		}
		else
		{
			bool flag2 = this.guideType == ESpaceGuideType.Planet;
			if (flag2)
			{
				PlanetData planetData = this.galaxy.PlanetById(this.objId);
				// A planet with radius above 0 shows its own name; otherwise the star's name is
				// appended after " - ".
				this.nameText.text = ((planetData != null) ? ((this.radius > 0f) ? planetData.displayName : (planetData.displayName + " - " + planetData.star.displayName)) : "Planet");
				float preferredWidth2 = this.nameText.preferredWidth;
				this.nameText.rectTransform.sizeDelta = new Vector2(preferredWidth2 + 42f, 80f);
				this.pinRectTrans.anchoredPosition = new Vector2(preferredWidth2 * 0.4f + 40f, 0f);
				this.indicatorRectTrans.anchoredPosition = new Vector2(preferredWidth2 * 0.4f + 60f, 0f);
				this.markIcon.sprite = this.circleSprite;
				this.markIcon.color = new Color(1f, 1f, 1f, 0.5f);
				this.collImage.raycastTarget = true;
			}
			else
			{
				bool flag3 = this.guideType == ESpaceGuideType.Ship;
				if (flag3)
				{
					ItemProto itemProto = LDB.items.Select(this.itemId);
					this.nameText.text = ((itemProto != null) ? itemProto.name : Localization.Translate("\u8fd0\u8f93\u8239"));
					this.markIcon.sprite = this.shipSprite;
					this.markIcon.color = new Color(1f, 1f, 1f, 0.8f);
					this.collImage.raycastTarget = false;
				}
				else
				{
					bool flag4 = this.guideType == ESpaceGuideType.DFHive;
					if (flag4)
					{
						this.nameText.text = Localization.Translate("\u9ed1\u96fe\u5de2\u7a74");
						this.markIcon.sprite = this.hiveSprite;
						this.markIcon.color = this.enemyColor;
						this.collImage.raycastTarget = true;
					}
					else
					{
						bool flag5 = this.guideType == ESpaceGuideType.DFCarrier;
						if (flag5)
						{
							this.nameText.text = Localization.Translate("\u9ed1\u96fe\u8fd0\u8f93\u8239");
							this.markIcon.sprite = this.shipSprite;
							this.markIcon.color = this.enemyColor;
							this.collImage.raycastTarget = true;
						}
						else
						{
							bool flag6 = this.guideType == ESpaceGuideType.Rocket;
							if (flag6)
							{
								this.nameText.text = Localization.Translate("\u706b\u7bad");
								this.markIcon.sprite = this.rocketSprite;
								this.markIcon.color = new Color(1f, 1f, 1f, 0.8f);
								this.collImage.raycastTarget = false;
							}
							else
							{
								bool flag7 = this.guideType == ESpaceGuideType.CosmicMessage || this.guideType == ESpaceGuideType.DFCommunicator;
								if (flag7)
								{
									this.nameText.text = ((this.guideType == ESpaceGuideType.CosmicMessage) ? Localization.Translate("\u5b87\u5b99\u8baf\u606f") : Localization.Translate("\u9ed1\u96fe\u901a\u8baf\u5668"));
									float preferredWidth3 = this.nameText.preferredWidth;
									this.nameText.rectTransform.sizeDelta = new Vector2(preferredWidth3 + 42f, 80f);
									this.pinRectTrans.anchoredPosition = new Vector2(preferredWidth3 * 0.4f + 40f, 0f);
									this.indicatorRectTrans.anchoredPosition = new Vector2(preferredWidth3 * 0.4f + 60f, 0f);
									this.markIcon.sprite = this.msgSpite;
									this.markIcon.color = new Color(1f, 1f, 1f, 0.8f);
									this.collImage.raycastTarget = true;
								}
							}
						}
					}
				}
			}
		}
		bool flag8 = this.guideType == ESpaceGuideType.DFHive || this.guideType == ESpaceGuideType.DFCarrier;
		Color color = flag8 ? this.enemyTextColor : this.normalTextColor;
		this.nameText.color = color;
		this.distText.color = color;
		this.UpdatePinButtonRotation();
	}

	/// <summary>
	/// Only stars, planets, messages and communicators have pins; the icon is turned afterwards to
	/// show the new state.
	/// </summary>
	private void OnPinButtonClick(int obj)
	{
		bool flag = this.guideType == ESpaceGuideType.Star;
		if (flag)
		{
			this.parent.history.ToggleStarPin(this.objId);
			this.UpdatePinButtonRotation();
		}
		else
		{
			bool flag2 = this.guideType == ESpaceGuideType.Planet;
			if (flag2)
			{
				this.parent.history.TogglePlanetPin(this.objId);
				this.UpdatePinButtonRotation();
			}
			else
			{
				bool flag3 = this.guideType == ESpaceGuideType.CosmicMessage || this.guideType == ESpaceGuideType.DFCommunicator;
				if (flag3)
				{
					this.parent.history.ToggleMessagePin(this.objId);
					this.UpdatePinButtonRotation();
				}
			}
		}
	}

	/// <summary>
	/// Clicking the current target clears it to 0; clicking another makes it the target. Planets
	/// and stars share indicatorAstroId, with stars encoded as objId × 100; messages and
	/// communicators use indicatorMsgId.
	/// </summary>
	private void OnIndicatorButtonClick(int obj)
	{
		bool flag = this.guideType == ESpaceGuideType.Planet;
		if (flag)
		{
			bool flag2 = this.player.navigation.indicatorAstroId != this.objId;
			if (flag2)
			{
				this.player.navigation.indicatorAstroId = this.objId;
			}
			else
			{
				this.player.navigation.indicatorAstroId = 0;
			}
		}
		else
		{
			bool flag3 = this.guideType == ESpaceGuideType.Star;
			if (flag3)
			{
				bool flag4 = this.player.navigation.indicatorAstroId != this.objId * 100;
				if (flag4)
				{
					this.player.navigation.indicatorAstroId = this.objId * 100;
				}
				else
				{
					this.player.navigation.indicatorAstroId = 0;
				}
			}
			else
			{
				bool flag5 = this.guideType == ESpaceGuideType.CosmicMessage || this.guideType == ESpaceGuideType.DFCommunicator;
				if (flag5)
				{
					bool flag6 = this.player.navigation.indicatorMsgId != this.objId;
					if (flag6)
					{
						this.player.navigation.indicatorMsgId = this.objId;
					}
					else
					{
						this.player.navigation.indicatorMsgId = 0;
					}
				}
			}
		}
	}

	/// <summary>
	/// The pin icon turns -90° for Show, 90° for Hide and 0° otherwise; types without pins are
	/// reset to 0°.
	/// </summary>
	private void UpdatePinButtonRotation()
	{
		bool flag = this.guideType == ESpaceGuideType.Star;
		if (flag)
		{
			this.pinRectTrans.localEulerAngles = new Vector3(0f, 0f, (float)((this.parent.history.GetStarPin(this.objId) == EPin.Show) ? (-90) : ((this.parent.history.GetStarPin(this.objId) == EPin.Hide) ? 90 : 0)));
		}
		else
		{
			bool flag2 = this.guideType == ESpaceGuideType.Planet;
			if (flag2)
			{
				this.pinRectTrans.localEulerAngles = new Vector3(0f, 0f, (float)((this.parent.history.GetPlanetPin(this.objId) == EPin.Show) ? (-90) : ((this.parent.history.GetPlanetPin(this.objId) == EPin.Hide) ? 90 : 0)));
			}
			else
			{
				bool flag3 = this.guideType == ESpaceGuideType.CosmicMessage || this.guideType == ESpaceGuideType.DFCommunicator;
				if (flag3)
				{
					this.pinRectTrans.localEulerAngles = new Vector3(0f, 0f, (float)((this.parent.history.GetMessagePin(this.objId) == EPin.Show) ? (-90) : ((this.parent.history.GetMessagePin(this.objId) == EPin.Hide) ? 90 : 0)));
				}
				else
				{
					this.pinRectTrans.localEulerAngles = new Vector3(0f, 0f, 0f);
				}
			}
		}
	}

	/// <summary>
	/// Publishes the hovered id to the parent and zeroes the other two ids. The pin button appears
	/// only when the parent's uiGame flag allows it, while the indicator always appears for these
	/// types. Moving the entry to the last sibling draws it above the other entries.
	/// </summary>
	public void OnMouseEnterUI()
	{
		bool flag = this.guideType == ESpaceGuideType.Planet;
		if (flag)
		{
			this.parent.mouseInStar = 0;
			this.parent.mouseInPlanet = this.objId;
			this.parent.mouseInMessage = 0;
			this.pinButton.gameObject.SetActive(this.parent.uiGame.dfSpaceGuideOnFinal);
			this.indicatorButton.gameObject.SetActive(true);
			this.UpdatePinButtonRotation();
		}
		else
		{
			bool flag2 = this.guideType == ESpaceGuideType.Star;
			if (flag2)
			{
				this.parent.mouseInStar = this.objId;
				this.parent.mouseInPlanet = 0;
				this.parent.mouseInMessage = 0;
				this.pinButton.gameObject.SetActive(this.parent.uiGame.dfSpaceGuideOnFinal);
				this.indicatorButton.gameObject.SetActive(true);
				this.UpdatePinButtonRotation();
			}
			else
			{
				bool flag3 = this.guideType == ESpaceGuideType.CosmicMessage || this.guideType == ESpaceGuideType.DFCommunicator;
				if (flag3)
				{
					this.parent.mouseInStar = 0;
					this.parent.mouseInPlanet = 0;
					this.parent.mouseInMessage = this.objId;
					this.pinButton.gameObject.SetActive(this.parent.uiGame.dfSpaceGuideOnFinal);
					this.indicatorButton.gameObject.SetActive(true);
					this.UpdatePinButtonRotation();
				}
				else
				{
					this.parent.mouseInStar = 0;
					this.parent.mouseInPlanet = 0;
					this.parent.mouseInMessage = 0;
					this.pinButton.gameObject.SetActive(false);
					this.indicatorButton.gameObject.SetActive(false);
				}
			}
		}
		this.mouseIn = true;
		base.transform.SetAsLastSibling();
	}

	public void OnMouseExitUI()
	{
		this.parent.mouseInStar = 0;
		this.parent.mouseInPlanet = 0;
		this.parent.mouseInMessage = 0;
		this.pinButton.gameObject.SetActive(false);
		this.indicatorButton.gameObject.SetActive(false);
		this.mouseIn = false;
		// Forces a colour pass next frame so the labels fade back from the full opacity they had
		// while hovered.
		this.updateColor = true;
	}

	[SerializeField]
	public UISpaceGuide parent;

	[SerializeField]
	public RectTransform rectTrans;

	[SerializeField]
	public Image markIcon;

	[SerializeField]
	public Image collImage;

	[SerializeField]
	public Text nameText;

	[SerializeField]
	public Text distText;

	[SerializeField]
	public UIButton pinButton;

	[SerializeField]
	public UIButton indicatorButton;

	[SerializeField]
	public RectTransform pinRectTrans;

	[SerializeField]
	public RectTransform indicatorRectTrans;

	[SerializeField]
	public Sprite sunSprite;

	[SerializeField]
	public Sprite starSprite;

	[SerializeField]
	public Sprite hiveSprite;

	[SerializeField]
	public Sprite circleSprite;

	[SerializeField]
	public Sprite shipSprite;

	[SerializeField]
	public Sprite rocketSprite;

	[SerializeField]
	public Sprite arrowSprite;

	[SerializeField]
	public Sprite msgSpite;

	[SerializeField]
	public Sprite dfcSprite;

	[SerializeField]
	public Color enemyColor;

	[SerializeField]
	public Color enemyTextColor;

	[SerializeField]
	public Color normalTextColor;

	[NonSerialized]
	public ESpaceGuideType guideType;

	[NonSerialized]
	public int objId;

	[NonSerialized]
	public int itemId;

	/// <summary>
	/// Target position, compared with the player's local position and projected by the camera each
	/// frame.
	/// </summary>
	[NonSerialized]
	public Vector3 rpos;

	/// <summary>
	/// Subtracted to get the surface distance and used as the divisor for num2.
	/// </summary>
	[NonSerialized]
	public float radius;

	public bool forceRefresh;

	/// <summary>
	/// Frame counter behind the throttled refreshes; Set resets it to 0 and edge markers to -1.
	/// </summary>
	private int updateCounter;

	/// <summary>
	/// Layout currently applied by UpdateAlignment.
	/// </summary>
	private bool leftAlignShown = true;

	private GalaxyData galaxy;

	private Camera gameCamera;

	private RectTransform parentRectTrans;

	/// <summary>
	/// Parent rect size, read every frame before use.
	/// </summary>
	private float parentWidth;

	private float parentHeight;

	private Transform playerTrans;

	private Player player;

	/// <summary>
	/// Set by OnMouseEnterUI and cleared by OnMouseExitUI; shows edge names and keeps labels
	/// opaque.
	/// </summary>
	private bool mouseIn;

	private bool updateColor;
}
