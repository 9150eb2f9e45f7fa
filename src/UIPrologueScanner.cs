/*
 * Drives a timed scan overlay over the close-up base taken from the guide mission. Each late
 * update places markers over the base, its turrets and its other builders by projecting their
 * world positions into this rect. It grows an outline box around all markers and sweeps a scan
 * line up and down inside it. Groups fade in and out on a timeline keyed to mission.closeupTime.
 * _OnOpen resolves factory, mission and base from the opened data and closes at once without a
 * base. _OnClose hides markers, zeroes alphas and stops the scan sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPrologueScanner : ManualBehaviour
{
	[SerializeField]
	public float scanSpeed = 2f;
	[SerializeField]
	public RectTransform rectTrans;
	[SerializeField]
	public RectTransform scanTrans;
	[SerializeField]
	public CanvasGroup scanCanvas;
	[SerializeField]
	public Image latticeBG;
	[SerializeField]
	public Text scanTitleDots;
	[SerializeField]
	public RectTransform scanLine;
	[SerializeField]
	public RectTransform scanTrail;
	[SerializeField]
	public RectTransform baseTrans;
	[SerializeField]
	public CanvasGroup baseCanvas;
	[SerializeField]
	public RectTransform baseBox;
	[SerializeField]
	public Text baseLabel0;
	[SerializeField]
	public RawImage baseSignal;
	[SerializeField]
	public CanvasGroup signsCanvas;
	[SerializeField]
	public RectTransform[] tinyTrans;
	[SerializeField]
	public RectTransform[] turretTrans;
	/// <summary>
	/// +1 moves the scan line up and -1 down; the direction flips at the box's inner limits.
	/// </summary>
	private float scandir = 1f;
	/// <summary>
	/// scanGroupSize eases toward this target, width first and height only once the width is within
	/// 10 units.
	/// </summary>
	private Vector2 scanGroupSizeTarget = Vector2.zero;
	private Vector2 scanGroupSize = Vector2.zero;
	private Camera canvasCamera;
	private GameData gameData;
	private PlanetFactory factory;
	private EnemyDFGroundSystem enemySystem;
	private GuideMissionStandardMode mission;
	private DFGBaseComponent closeupDFBase;
	private VFAudio scan_sfx;
	protected override void _OnCreate()
	{
	}
	protected override void _OnOpen()
	{
		Canvas componentInParent = GetComponentInParent<Canvas>();
		if (componentInParent != null)
		{
			canvasCamera = componentInParent.worldCamera;
		}
		// Markers start hidden; only markers matched to builders during updates get enabled.
		RectTransform[] array = tinyTrans;
		foreach (RectTransform rectTransform in array)
		{
			rectTransform.gameObject.SetActive(false);
		}
		array = turretTrans;
		foreach (RectTransform rectTransform2 in array)
		{
			rectTransform2.gameObject.SetActive(false);
		}
		gameData = data as GameData;
		factory = gameData.localLoadedPlanetFactory;
		if (factory != null)
		{
			enemySystem = factory.enemySystem;
			mission = gameData.guideMission as GuideMissionStandardMode;
		}
		if (mission != null)
		{
			closeupDFBase = mission.closeupDFBase;
		}
		if (closeupDFBase == null)
		{
			_Close();
		}
	}
	protected override void _OnClose()
	{
		factory = null;
		enemySystem = null;
		mission = null;
		closeupDFBase = null;
		RectTransform[] array = tinyTrans;
		foreach (RectTransform rectTransform in array)
		{
			rectTransform.gameObject.SetActive(false);
		}
		array = turretTrans;
		foreach (RectTransform rectTransform2 in array)
		{
			rectTransform2.gameObject.SetActive(false);
		}
		scanGroupSizeTarget = Vector2.zero;
		scanGroupSize = Vector2.zero;
		scanCanvas.alpha = 0f;
		signsCanvas.alpha = 0f;
		baseCanvas.alpha = 0f;
		if (scan_sfx != null)
		{
			scan_sfx.occupied = false;
			scan_sfx.fadeOutDuration = 1f;
			scan_sfx.Stop();
			scan_sfx = null;
		}
	}
	protected override void _OnLateUpdate()
	{
		// Closes when the base is gone, the mission has passed the close-up stage, or the guide is
		// complete.
		if (closeupDFBase == null)
		{
			_Close();
			return;
		}
		if (mission == null || mission.stage > GuideMissionStandardMode.Stage.DFCloseup)
		{
			_Close();
			return;
		}
		if (gameData.guideComplete)
		{
			_Close();
			return;
		}
		// Marker bounds start inverted (min 2000, max -2000) so the first marker's extents replace
		// them.
		float num = 2000f;
		float num2 = -2000f;
		float num3 = 2000f;
		float num4 = -2000f;
		// Shows 0 to 3 trailing dots, advancing every 10 frames.
		int num5 = Time.frameCount / 10 % 4;
		switch (num5)
		{
		case 0:
			scanTitleDots.text = "";
			break;
		case 1:
			scanTitleDots.text = ".";
			break;
		case 2:
			scanTitleDots.text = "..";
			break;
		case 3:
			scanTitleDots.text = "...";
			break;
		}
		// The scan sound starts once inside the 2.2–5 s window and stops after 13 s; the null
		// checks keep it from restarting or stopping twice.
		if (mission.closeupTime > 2.2f && mission.closeupTime < 5f && scan_sfx == null)
		{
			scan_sfx = VFAudio.Create("prologue-scan", null, Vector3.zero);
			scan_sfx.occupied = true;
			scan_sfx.fadeInDuration = 0.5f;
			scan_sfx.Play();
		}
		if (mission.closeupTime > 13f && scan_sfx != null)
		{
			scan_sfx.occupied = false;
			scan_sfx.fadeOutDuration = 1f;
			scan_sfx.Stop();
			scan_sfx = null;
		}
		// Timeline fades: value falls to 0 over 14.5–15 s, value2 rises over 1.7–2.2 s, value3
		// over 7–8 s, value4 and value5 ease the base box over a third of a second from 4.4 and
		// 4.7 s, value6 rises over 4.8–5.3 s; e.g. at 2.0 s value2 is 0.6.
		float value = Mathf.Clamp01((15f - mission.closeupTime) * 2f);
		float value2 = Mathf.Clamp01((mission.closeupTime - 1.7f) * 2f);
		float value3 = Mathf.Clamp01((mission.closeupTime - 7f) * 1f);
		float value4 = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((mission.closeupTime - 4.4f) * 3f));
		float value5 = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((mission.closeupTime - 4.7f) * 3f));
		float value6 = Mathf.Clamp01((mission.closeupTime - 4.8f) * 2f);
		if (scan_sfx != null)
		{
			scan_sfx.volumeMultiplier = 1f + value3 * 0.8f;
		}
		Color color = latticeBG.color;
		latticeBG.color = new Color(color.r, color.g, color.b, 0.1f * value3);
		Vector3 vector = factory.enemyPool[closeupDFBase.enemyId].pos;
		// The base marker is lifted 4 units along its position's direction before projection; its
		// ±100 by ±130 extents then widen the bounds.
		baseTrans.anchoredPosition = WorldPosToAnchoredPos(vector + vector.normalized * 4f);
		if (baseTrans.anchoredPosition.x - 100f < num)
		{
			num = baseTrans.anchoredPosition.x - 100f;
		}
		if (baseTrans.anchoredPosition.x + 100f > num2)
		{
			num2 = baseTrans.anchoredPosition.x + 100f;
		}
		if (baseTrans.anchoredPosition.y - 130f < num3)
		{
			num3 = baseTrans.anchoredPosition.y - 130f;
		}
		if (baseTrans.anchoredPosition.y + 130f > num4)
		{
			num4 = baseTrans.anchoredPosition.y + 130f;
		}
		int num6 = 0;
		int num7 = 0;
		GrowthPattern_DFGround.Builder[] pbuilders = closeupDFBase.pbuilders;
		// Builders from index 2 onward get markers; empty slots (instId 0 or less) and connector
		// pieces are skipped, as are builders beyond the available marker count.
		for (int i = 2; i < pbuilders.Length; i++)
		{
			if (pbuilders[i].instId <= 0)
			{
				continue;
			}
			EnemyData enemyData = factory.enemyPool[pbuilders[i].instId];
			if (pbuilders[i].isConn)
			{
				continue;
			}
			if (pbuilders[i].isTurret)
			{
				if (num7 >= turretTrans.Length)
				{
					continue;
				}
				turretTrans[num7].gameObject.SetActive(true);
				Vector2 vector2 = turretTrans[num7].anchoredPosition = WorldPosToAnchoredPos(enemyData.pos + enemyData.pos.normalized * 3.0);
				if (vector2.x - 30f < num)
				{
					num = vector2.x - 30f;
				}
				if (vector2.x + 30f > num2)
				{
					num2 = vector2.x + 30f;
				}
				if (vector2.y - 60f < num3)
				{
					num3 = vector2.y - 60f;
				}
				if (vector2.y + 60f > num4)
				{
					num4 = vector2.y + 60f;
				}
				// The first turret reserves 70 units on its right instead of 30, widening the box
				// on that side.
				if (num7 == 0 && vector2.x + 70f > num2)
				{
					num2 = vector2.x + 70f;
				}
				num7++;
			}
			else
			{
				if (num6 >= tinyTrans.Length)
				{
					continue;
				}
				tinyTrans[num6].gameObject.SetActive(true);
				Vector2 vector3 = tinyTrans[num6].anchoredPosition = WorldPosToAnchoredPos(enemyData.pos + enemyData.pos.normalized * 4.0);
				if (vector3.x - 24f < num)
				{
					num = vector3.x - 24f;
				}
				if (vector3.x + 24f > num2)
				{
					num2 = vector3.x + 24f;
				}
				if (vector3.y - 50f < num3)
				{
					num3 = vector3.y - 50f;
				}
				if (vector3.y + 50f > num4)
				{
					num4 = vector3.y + 50f;
				}
				num6++;
			}
		}
		// The +0.1 makes an exact half round up under Mathf.Round's round-half-to-even rule, e.g.
		// 12.5 becomes 13 instead of 12.
		scanTrans.anchoredPosition = new Vector2(Mathf.Round((num + num2) / 2f + 0.1f), Mathf.Round((num3 + num4) / 2f + 0.1f));
		if (value2 > 0.5f)
		{
			// Sizes are rounded to even numbers so the centred box has whole-unit halves; e.g. a
			// bounds width of 203 gives Round(101.5)*2 = 204. Until value2 passes 0.5 (about 1.95
			// s) the box is held at zero.
			scanGroupSizeTarget = new Vector2(Mathf.Round((num2 - num) / 2f) * 2f, Mathf.Round((num4 - num3) / 2f) * 2f);
			if (Mathf.Abs(scanGroupSize.x - scanGroupSizeTarget.x) < 10f)
			{
				scanGroupSize.y = Lerp.Tween(scanGroupSize.y, scanGroupSizeTarget.y, 12f);
			}
			scanGroupSize.x = Lerp.Tween(scanGroupSize.x, scanGroupSizeTarget.x, 15f);
		}
		else
		{
			scanGroupSizeTarget = Vector2.zero;
			scanGroupSize = Vector2.zero;
		}
		scanTrans.sizeDelta = new Vector2(Mathf.Round(scanGroupSize.x / 2f) * 2f, Mathf.Round(scanGroupSize.y / 2f) * 2f);
		// The line turns back 20 units inside the box's half height; a 200-high box gives limits
		// of ±80.
		float num8 = scanTrans.sizeDelta.y * 0.5f - 20f;
		scanLine.anchoredPosition += new Vector2(0f, scandir * scanSpeed);
		if (scanLine.anchoredPosition.y > num8)
		{
			scandir = -1f;
		}
		else if (scanLine.anchoredPosition.y < 0f - num8)
		{
			scandir = 1f;
		}
		// The trail shrinks to nothing within 32 units of a turning limit and points with the
		// direction; 16 units from the limit it is at half length.
		float num9 = Mathf.Clamp01((num8 - Mathf.Abs(scanLine.anchoredPosition.y)) / 32f);
		scanTrail.localScale = new Vector3(1f, scandir * num9, 1f);
		baseBox.sizeDelta = new Vector2(Mathf.Lerp(18f, 82f, value4), Mathf.Lerp(22f, 68f, value5));
		scanCanvas.alpha = Mathf.Min(value2, value);
		signsCanvas.alpha = value3;
		baseCanvas.alpha = value6;
		// Two-digit zero-padded relay id, e.g. 7 becomes DFR#07.
		baseLabel0.text = string.Format("DFR#{0:00}", closeupDFBase.relayId);
		// Offsetting the UV x by Time.time scrolls the signal texture continuously.
		baseSignal.uvRect = new Rect(Time.time, 0.1f, 0.15f, 0.8f);
	}
	private Vector2 WorldPosToAnchoredPos(Vector3 pos)
	{
		Vector2 localPoint = new Vector2(-2000f, -2000f);
		// The canvas camera taken from the parent canvas in _OnOpen maps screen points into this
		// rect; results are rounded to whole canvas units.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTrans, GameCamera.main.WorldToScreenPoint(pos), canvasCamera, out localPoint);
		return new Vector2(Mathf.Round(localPoint.x), Mathf.Round(localPoint.y));
	}
}
