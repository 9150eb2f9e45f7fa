/*
 * Draws a ring chart of sectors from a double, int or long array in data, one fan per element. Fan
 * 0 is the root (level -1, never drawn), and each other fan has a level (ring) and a parent set by
 * the caller before opening. _OnOpen makes a fan for each drawn entry under its level's group, and
 * Refresh turns the values into fills and angles. _OnUpdate refreshes every frame and, while the
 * pointer is inside, finds the fan under it by radius and angle to brighten it and place the hover
 * tip.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISectorGraph : ManualBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerDownHandler
{
	/// <summary>
	/// fill and offset are fractions of a full turn relative to the root; cursor is how much of a
	/// fan's span its children have taken so far.
	/// </summary>
	public struct FanData
	{
		public int index;

		public string name;

		public int level;

		public int parent;

		public double value;

		public double fill;

		public double offset;

		public double cursor;
	}

	[SerializeField]
	public RectTransform rectTrans;

	[SerializeField]
	public UISectorFan fanPrefab;

	[SerializeField]
	public RectTransform hoverTipTrans;

	[SerializeField]
	public Text hoverTipText;

	public RectTransform[] levelGroups;

	/// <summary>
	/// Ring bounds by radius: level L covers levelRanges[L+1] up to levelRanges[L], so it needs one
	/// more entry than the deepest level used.
	/// </summary>
	public float[] levelRanges;

	public Color[] colors;

	public Sprite[] levelSprites;

	public Text mainText;

	[NonSerialized]
	public UISectorGraph.FanData[] fanDatas;

	[NonSerialized]
	public UISectorFan[] fans;

	[NonSerialized]
	public int fanCount;

	public int hoveredFanIndex = -1;

	public float hoverMultiplier = 2.5f;

	/// <summary>
	/// The fan whose sector is centred; all offsets are moved back by half its fill. It is taken
	/// modulo fanCount.
	/// </summary>
	public int coreFanIndex;

	private double[] tmp_sum;

	private bool isPointerIn;

	protected override void _OnCreate()
	{
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		this.fanCount = 0;
		// Any other data type gives zero fans.
		if (base.data is double[])
		{
			double[] doubleValues = base.data as double[];
			this.fanCount = doubleValues.Length;
		}
		else if (base.data is int[])
		{
			int[] intValues = base.data as int[];
			this.fanCount = intValues.Length;
		}
		else if (base.data is long[])
		{
			long[] longValues = base.data as long[];
			this.fanCount = longValues.Length;
		}
		this.fanDatas = new UISectorGraph.FanData[this.fanCount];
		this.fans = new UISectorFan[this.fanCount];
		for (int i = 0; i < this.fanCount; i++)
		{
			this.fanDatas[i].index = i;
			this.fanDatas[i].name = "";
		}
		if (this.fanCount > 0)
		{
			// Every other fan defaults to level 0 with parent 0, i.e. a first ring under the root.
			this.fanDatas[0].level = -1;
		}
		this.tmp_sum = new double[this.fanCount];
		return true;
	}

	protected override void _OnFree()
	{
		for (int i = 0; i < this.fanCount; i++)
		{
			if (this.fans[i] != null)
			{
				UISectorFan fan = this.fans[i];
				UnityEngine.Object.Destroy(fan.gameObject);
				this.fans[i] = null;
			}
		}
		this.fans = null;
		this.fanDatas = null;
		this.tmp_sum = null;
		this.fanCount = 0;
	}

	protected override void _OnRegEvent()
	{
	}

	protected override void _OnUnregEvent()
	{
	}

	protected override void _OnOpen()
	{
		for (int i = 0; i < this.fanCount; i++)
		{
			if (this.fanDatas[i].level == -1)
			{
				if (this.fans[i] != null)
				{
					this.fans[i].gameObject.SetActive(false);
				}
			}
			else
			{
				UISectorFan fan = this.fans[i];
				if (fan == null)
				{
					// A fan is created only once and reused on later opens; its colour cycles
					// through colors by index.
					fan = UnityEngine.Object.Instantiate<UISectorFan>(this.fanPrefab, this.levelGroups[this.fanDatas[i].level]);
				}
				fan.fanImage.sprite = this.levelSprites[this.fanDatas[i].level];
				fan.fanImage.color = this.colors[i % this.colors.Length];
				fan.gameObject.SetActive(true);
				this.fans[i] = fan;
			}
		}
		this.Refresh();
	}

	protected override void _OnClose()
	{
		for (int i = 0; i < this.fanCount; i++)
		{
			if (this.fans[i] != null)
			{
				this.fans[i].gameObject.SetActive(false);
			}
		}
		this.isPointerIn = false;
	}

	protected override void _OnUpdate()
	{
		this.Refresh();
		this.hoveredFanIndex = -1;
		Vector2 localPoint = Vector2.zero;
		if (this.isPointerIn)
		{
			RectTransformUtility.ScreenPointToLocalPointInRectangle(this.rectTrans, Input.mousePosition, UIRoot.instance.overlayCanvas.worldCamera, out localPoint);
			// Converts the pointer direction to turns in [0,1) that match the fan images' fill: 0
			// points straight down, then fillOrigin adds quarter turns and the result is mirrored
			// for counter-clockwise fill.
			float angle = Mathf.Atan2(-localPoint.x, -localPoint.y);
			angle /= 6.2831855f;
			angle += this.fanPrefab.fanImage.fillOrigin * 0.25f;
			angle *= (this.fanPrefab.fanImage.fillClockwise ? 1f : -1f);
			angle = Mathf.Repeat(angle, 1f);
			float magnitude = localPoint.magnitude;
			for (int i = 0; i < this.fanCount; i++)
			{
				if (this.fanDatas[i].level >= 0 && this.fans[i] != null && this.fans[i].gameObject.activeInHierarchy && this.levelRanges[this.fanDatas[i].level + 1] <= magnitude && magnitude < this.levelRanges[this.fanDatas[i].level])
				{
					float start = (float)this.fanDatas[i].offset;
					start = Mathf.Repeat(start, 1f);
					float end = (float)((double)start + this.fanDatas[i].fill);
					// The second test catches sectors that wrap past 1: start 0.9 with fill 0.2
					// ends at 1.1, so angle 0.05 matches as 1.05.
					if ((start <= angle && angle < end) || (start <= angle + 1f && angle + 1f <= end))
					{
						this.hoveredFanIndex = i;
						break;
					}
				}
			}
		}
		if (this.hoveredFanIndex >= 0)
		{
			UISectorFan fan = this.fans[this.hoveredFanIndex];
			if (fan != null)
			{
				Color color = fan.fanImage.color;
				// Refresh resets each fan's colour at the start of every update, so this
				// brightening lasts one frame and does not compound.
				color.a *= this.hoverMultiplier;
				fan.fanImage.color = color;
				this.hoverTipTrans.gameObject.SetActive(true);
				// The tip sits at the outer radius along the pointer direction, pushed out by half
				// its width plus 2, with the y push scaled by its aspect; a 100x40 tip moves 52
				// along x but only 20.8 along y.
				Vector2 tipPosition = localPoint.normalized * this.levelRanges[0];
				Vector2 tipOffset = localPoint.normalized * (this.hoverTipTrans.sizeDelta.x * 0.5f + 2f);
				tipOffset.y *= this.hoverTipTrans.sizeDelta.y / this.hoverTipTrans.sizeDelta.x;
				tipPosition += tipOffset;
				tipPosition.x = Mathf.Round(tipPosition.x);
				tipPosition.y = Mathf.Round(tipPosition.y);
				this.hoverTipTrans.anchoredPosition = tipPosition;
				return;
			}
			this.hoverTipTrans.gameObject.SetActive(false);
			this.hoverTipText.text = "";
			return;
		}
		else
		{
			this.hoverTipTrans.gameObject.SetActive(false);
			this.hoverTipText.text = "";
		}
	}

	public void Refresh()
	{
		if (base.data is double[])
		{
			double[] doubleValues = base.data as double[];
			for (int i = 0; i < this.fanCount; i++)
			{
				this.fanDatas[i].value = doubleValues[i];
				if (this.fanDatas[i].level == 0)
				{
					// The root's value is its own data element plus all level-0 values: data [0,
					// 30, 70] with both at level 0 gives a root of 100 and fills 0.3 and 0.7.
					this.fanDatas[0].value += this.fanDatas[i].value;
				}
			}
		}
		else if (base.data is int[])
		{
			int[] intValues = base.data as int[];
			for (int i = 0; i < this.fanCount; i++)
			{
				this.fanDatas[i].value = (double)intValues[i];
				if (this.fanDatas[i].level == 0)
				{
					this.fanDatas[0].value += this.fanDatas[i].value;
				}
			}
		}
		else if (base.data is long[])
		{
			long[] longValues = base.data as long[];
			for (int i = 0; i < this.fanCount; i++)
			{
				this.fanDatas[i].value = (double)longValues[i];
				if (this.fanDatas[i].level == 0)
				{
					this.fanDatas[0].value += this.fanDatas[i].value;
				}
			}
		}
		for (int i = 0; i < this.fanCount; i++)
		{
			// When the root total is near zero, every fill becomes 0 and every fan is hidden;
			// otherwise the root's own fill is 1.
			this.fanDatas[i].fill = ((this.fanDatas[0].value > 1E-08) ? (this.fanDatas[i].value / this.fanDatas[0].value) : 0.0);
			this.fanDatas[i].offset = 0.0;
			this.fanDatas[i].cursor = 0.0;
		}
		int levelCount = this.levelGroups.Length;
		// Levels are laid out in ascending order so a parent's offset is final before its children
		// use it. Each child starts at parent offset plus the parent's cursor, e.g. a parent at
		// 0.2 with children of 0.1 and 0.05 puts them at 0.2 and 0.3.
		for (int level = 0; level < levelCount; level++)
		{
			for (int i = 1; i < this.fanCount; i++)
			{
				if (this.fanDatas[i].level == level)
				{
					int parent = this.fanDatas[i].parent;
					this.fanDatas[i].offset = this.fanDatas[parent].cursor + this.fanDatas[parent].offset;
					this.fanDatas[parent].cursor += this.fanDatas[i].fill;
				}
			}
		}
		for (int i = 0; i < this.fanCount; i++)
		{
			this.fanDatas[i].offset -= this.fanDatas[this.coreFanIndex % this.fanCount].fill * 0.5;
		}
		for (int i = 0; i < this.fanCount; i++)
		{
			if (this.fans[i] != null && this.fans[i].gameObject.activeSelf)
			{
				// Slivers under 0.05% of a turn are hidden. Shrinking the fill by 0.002 and
				// rotating by an extra 0.001 turn leaves a small gap on each side of every sector.
				this.fans[i].fanImage.enabled = (this.fanDatas[i].fill > 0.0005);
				this.fans[i].fanImage.fillAmount = (float)this.fanDatas[i].fill - 0.002f;
				this.fans[i].fanImage.color = this.colors[i % this.colors.Length];
				this.fans[i].transform.localEulerAngles = new Vector3(0f, 0f, -((float)(this.fanDatas[i].offset + 0.001) * 360f));
			}
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		this.isPointerIn = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.isPointerIn = false;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
	}
}
