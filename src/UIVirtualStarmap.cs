/*
 * Draws a preview of a galaxy: a point for each star, a line for each star-graph link, and name
 * labels projected over the stars, with the star nearest the mouse ray highlighted. Assigning
 * galaxyData keeps the value only while the panel is active and then calls OnGalaxyDataReset. That
 * method hides every pooled node and refills the pools from the data, growing them as needed but
 * never shrinking them. _OnLateUpdate places labels, picks the hovered star and moves the
 * selection marker each frame. Closing the panel hides the map and clears the data. The same
 * type-based colour and size rules are repeated for each star, for each link's far star, and for
 * the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NGPT;
using UnityEngine;
using UnityEngine.UI;

public class UIVirtualStarmap : ManualBehaviour
{
	/// <summary>
	/// When non-empty, the hovered star's label is resized each frame. While confirm is held, the
	/// safety factor and this localized text are appended to it.
	/// </summary>
	public string clickText = "";

	public GalaxyData galaxyData
	{
		get
		{
			return this._galaxyData;
		}
		set
		{
			if (this.active)
			{
				this._galaxyData = value;
			}
			else
			{
				this._galaxyData = null;
			}
			this.OnGalaxyDataReset();
		}
	}

	public void OnGalaxyDataReset()
	{
		// Every pooled node is hidden first, so nodes left over from a larger galaxy do not stay
		// visible.
		using (List<UIVirtualStarmap.StarNode>.Enumerator enumerator = this.starPool.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				UIVirtualStarmap.StarNode starNode = enumerator.Current;
				starNode.active = false;
				starNode.starData = null;
				starNode.pointRenderer.gameObject.SetActive(false);
				starNode.nameText.gameObject.SetActive(false);
			}
		}
		using (List<UIVirtualStarmap.ConnNode>.Enumerator enumerator2 = this.connPool.GetEnumerator())
		{
			while (enumerator2.MoveNext())
			{
				UIVirtualStarmap.ConnNode connNode = enumerator2.Current;
				connNode.active = false;
				connNode.starA = null;
				connNode.starB = null;
				connNode.lineRenderer.gameObject.SetActive(false);
			}
		}
		if (this._galaxyData != null)
		{
			// num counts the link nodes used so far; num2 is the star index, which is also that
			// star's pool index.
			int num = 0;
			int num2 = 0;
			while (num2 < this._galaxyData.stars.Length)
			{
				while (this.starPool.Count <= num2)
				{
					this.starPool.Add(new UIVirtualStarmap.StarNode
					{
						active = false,
						starData = null,
						pointRenderer = UnityEngine.Object.Instantiate<MeshRenderer>(this.starPointPrefab, this.starPointPrefab.transform.parent),
						nameText = UnityEngine.Object.Instantiate<Text>(this.nameTextPrefab, this.nameTextPrefab.transform.parent)
					});
				}
				StarData starData = this._galaxyData.stars[num2];
				// The colour comes from the gradient at the star's colour value. Neutron stars,
				// white dwarfs and black holes use fixed colours instead.
				Color c = this.starColors.Evaluate(starData.color);
				if (starData.type == EStarType.NeutronStar)
				{
					c = this.neutronStarColor;
				}
				else if (starData.type == EStarType.WhiteDwarf)
				{
					c = this.whiteDwarfColor;
				}
				else if (starData.type == EStarType.BlackHole)
				{
					c = this.blackholeColor;
				}
				// Point scale is 1.2 by default, 3 for giants, 0.6 for white dwarfs and neutron
				// stars, and 0.8 for black holes.
				float num3 = 1.2f;
				if (starData.type == EStarType.GiantStar)
				{
					num3 = 3f;
				}
				else if (starData.type == EStarType.WhiteDwarf)
				{
					num3 = 0.6f;
				}
				else if (starData.type == EStarType.NeutronStar)
				{
					num3 = 0.6f;
				}
				else if (starData.type == EStarType.BlackHole)
				{
					num3 = 0.8f;
				}
				string text = starData.displayName + "  ";
				if (starData.type == EStarType.GiantStar)
				{
					// The giant label is chosen by comparisons on ESpectrType's enum order:
					// classes up to K, then up to F, then exactly A, then the rest.
					if (starData.spectr <= ESpectrType.K)
					{
						text += Localization.Translate("红巨星");
					}
					else if (starData.spectr <= ESpectrType.F)
					{
						text += Localization.Translate("黄巨星");
					}
					else if (starData.spectr == ESpectrType.A)
					{
						text += Localization.Translate("白巨星");
					}
					else
					{
						text += Localization.Translate("蓝巨星");
					}
				}
				else if (starData.type == EStarType.WhiteDwarf)
				{
					text += Localization.Translate("白矮星");
				}
				else if (starData.type == EStarType.NeutronStar)
				{
					text += Localization.Translate("中子星");
				}
				else if (starData.type == EStarType.BlackHole)
				{
					text += Localization.Translate("黑洞");
				}
				else if (starData.type == EStarType.MainSeqStar)
				{
					text = text + starData.spectr.ToString() + Localization.Translate("型恒星");
				}
				// Star index 0 gets an extra localized first line, and its label is the only one
				// shown after a reset.
				if (starData.index == 0)
				{
					text = Localization.Translate("即将登陆") + "\r\n" + text;
				}
				this.starPool[num2].active = true;
				this.starPool[num2].starData = starData;
				this.starPool[num2].pointRenderer.material.SetColor("_TintColor", c);
				this.starPool[num2].pointRenderer.transform.localPosition = starData.position;
				this.starPool[num2].pointRenderer.transform.localScale = Vector3.one * num3;
				this.starPool[num2].pointRenderer.gameObject.SetActive(true);
				this.starPool[num2].nameText.text = text;
				this.starPool[num2].nameText.color = Color.Lerp(c, Color.white, 0.5f);
				this.starPool[num2].nameText.rectTransform.sizeDelta = new Vector2(this.starPool[num2].nameText.preferredWidth, this.starPool[num2].nameText.preferredHeight);
				// The label is parked far off-screen until _OnLateUpdate positions it.
				this.starPool[num2].nameText.rectTransform.anchoredPosition = new Vector2(-2000f, -2000f);
				// Keeps the base label so text added while hovering can be replaced later.
				this.starPool[num2].textContent = text;
				if (starData.index == 0)
				{
					this.starPool[num2].nameText.gameObject.SetActive(true);
				}
				else
				{
					this.starPool[num2].nameText.gameObject.SetActive(false);
				}
				StarGraphNode starGraphNode = this._galaxyData.graphNodes[num2];
				for (int i = 0; i < starGraphNode.lines.Count; i++)
				{
					StarGraphNode starGraphNode2 = starGraphNode.lines[i];
					// Taking only neighbours with a higher index means a pair listed from both
					// ends produces one line.
					if (starGraphNode2.index > starGraphNode.index)
					{
						while (this.connPool.Count <= num)
						{
							this.connPool.Add(new UIVirtualStarmap.ConnNode
							{
								active = false,
								starA = null,
								starB = null,
								lineRenderer = UnityEngine.Object.Instantiate<LineRenderer>(this.connLinePrefab, this.connLinePrefab.transform.parent)
							});
						}
						StarData starData2 = this._galaxyData.stars[starGraphNode2.index];
						Color c2 = this.starColors.Evaluate(starData2.color);
						if (starData2.type == EStarType.NeutronStar)
						{
							c2 = this.neutronStarColor;
						}
						else if (starData2.type == EStarType.WhiteDwarf)
						{
							c2 = this.whiteDwarfColor;
						}
						else if (starData2.type == EStarType.BlackHole)
						{
							c2 = this.blackholeColor;
						}
						float num4 = 1.2f;
						if (starData2.type == EStarType.GiantStar)
						{
							num4 = 3f;
						}
						else if (starData2.type == EStarType.WhiteDwarf)
						{
							num4 = 0.6f;
						}
						else if (starData2.type == EStarType.NeutronStar)
						{
							num4 = 0.6f;
						}
						else if (starData2.type == EStarType.BlackHole)
						{
							num4 = 0.8f;
						}
						this.connPool[num].active = true;
						this.connPool[num].starA = starData;
						this.connPool[num].starB = starData2;
						// Each end of the line takes its star's colour, moved 65% toward white.
						this.connPool[num].lineRenderer.material.SetColor("_LineColorA", Color.Lerp(c, Color.white, 0.65f));
						this.connPool[num].lineRenderer.material.SetColor("_LineColorB", Color.Lerp(c2, Color.white, 0.65f));
						float num5 = Vector3.Distance(starData.position, starData2.position);
						// Each end is pulled in by scale*0.25+0.35 units so the line starts
						// outside the point. For two default stars 10 apart, the gap is 0.65,
						// giving fractions of 0.065 and 0.935.
						float num6 = (num3 * 0.25f + 0.35f) / num5;
						float num7 = 1f - (num4 * 0.25f + 0.35f) / num5;
						this.connPool[num].lineRenderer.SetPosition(0, Vector3.Lerp(starData.position, starData2.position, num6));
						this.connPool[num].lineRenderer.SetPosition(1, Vector3.Lerp(starData.position, starData2.position, num7));
						this.connPool[num].lineRenderer.gameObject.SetActive(true);
						num++;
					}
				}
				num2++;
			}
		}
	}

	protected override void _OnCreate()
	{
		this.starPool = new List<UIVirtualStarmap.StarNode>();
		this.connPool = new List<UIVirtualStarmap.ConnNode>();
	}

	protected override void _OnDestroy()
	{
		this.starPool = null;
		this.connPool = null;
	}

	protected override bool _OnInit()
	{
		return true;
	}

	protected override void _OnFree()
	{
	}

	protected override void _OnOpen()
	{
		this.mapGroup.gameObject.SetActive(true);
	}

	protected override void _OnClose()
	{
		this.mapGroup.gameObject.SetActive(false);
		// Going through the property sets the data to null and so hides all pooled nodes.
		this.galaxyData = null;
	}

	protected override void _OnLateUpdate()
	{
		// num is the hovered star index, -1 for none; num2 is the largest distance from the mouse
		// ray that still counts, starting at 1.7.
		int num = -1;
		float num2 = 1.7f;
		for (int i = 0; i < this.starPool.Count; i++)
		{
			if (this.starPool[i].active)
			{
				StarData starData = this.starPool[i].starData;
				RectTransform parent = this.textGroup;
				Vector2 vector2 = Vector2.zero;
				// Each label sits 18 units right and 6 up from its star's projected screen point.
				UIRoot.ScreenPointIntoRect(Camera.main.WorldToScreenPoint(starData.position), parent, out vector2);
				vector2.x += +18f;
				vector2.y += 6f;
				this.starPool[i].nameText.rectTransform.anchoredPosition = vector2;
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				// num3 is used as a fraction of a 300-unit ray, so num4 is the distance from the
				// star to that point on the ray.
				float num3 = Kit.ClosestPoint2Straight(ray.origin, ray.GetPoint(300f), starData.position);
				float num4 = Vector3.Distance(ray.GetPoint(300f * num3), starData.position);
				if (num4 < num2)
				{
					// Once the ray passes inside a point (within a quarter of its scale, 0.3 for a
					// default star), num2 becomes 0 and no later star can take over. Otherwise the
					// closer star wins.
					if (num4 < this.starPool[i].pointRenderer.transform.localScale.x * 0.25f)
					{
						num2 = 0f;
					}
					else
					{
						num2 = num4;
					}
					num = i;
				}
				// Pool entry 0 also drives the birth marker, which uses the gradient colour
				// without the type overrides.
				if (i == 0)
				{
					Color c = this.starColors.Evaluate(starData.color);
					this.starPointBirth.gameObject.SetActive(true);
					this.starPointBirth.material.SetColor("_TintColor", c);
					this.starPointBirth.transform.localPosition = starData.position;
				}
			}
		}
		bool flag = VFInput.rtsConfirm.pressing;
		bool flag2 = !string.IsNullOrEmpty(this.clickText);
		// The loop starts at 1, so the label for star 0 is left as the reset set it.
		for (int j = 1; j < this.starPool.Count; j++)
		{
			bool flag3 = this.starPool[j].active && j == num;
			this.starPool[j].nameText.gameObject.SetActive(flag3);
			if (flag3 && flag2)
			{
				// Extra lines are added only while confirm is held; the base text is restored only
				// after the star stops being hovered.
				if (flag)
				{
					this.starPool[j].nameText.text = this.starPool[j].textContent + "\r\n" + Localization.Translate("安全系数") + " = " + this.starPool[j].starData.safetyFactor.ToString("0.0%") + "\r\n" + Localization.Translate(this.clickText);
				}
				this.starPool[j].nameText.rectTransform.sizeDelta = new Vector2(this.starPool[j].nameText.preferredWidth, this.starPool[j].nameText.preferredHeight);
			}
			else if (!flag3 && flag2)
			{
				this.starPool[j].nameText.text = this.starPool[j].textContent;
				this.starPool[j].nameText.rectTransform.sizeDelta = new Vector2(this.starPool[j].nameText.preferredWidth, this.starPool[j].nameText.preferredHeight);
			}
		}
		// The selection marker's scale is the point scale times 0.6 plus 0.6, so 1.32 for a
		// default star and 2.4 for a giant.
		bool flag4 = num >= 0 && this.starPool[num].active;
		this.starPointSelection.gameObject.SetActive(flag4);
		if (flag4)
		{
			StarData starData2 = this.starPool[num].starData;
			Color c2 = this.starColors.Evaluate(starData2.color);
			if (starData2.type == EStarType.NeutronStar)
			{
				c2 = this.neutronStarColor;
			}
			else if (starData2.type == EStarType.WhiteDwarf)
			{
				c2 = this.whiteDwarfColor;
			}
			else if (starData2.type == EStarType.BlackHole)
			{
				c2 = this.blackholeColor;
			}
			float num5 = 1.2f;
			if (starData2.type == EStarType.GiantStar)
			{
				num5 = 3f;
			}
			else if (starData2.type == EStarType.WhiteDwarf)
			{
				num5 = 0.6f;
			}
			else if (starData2.type == EStarType.NeutronStar)
			{
				num5 = 0.6f;
			}
			else if (starData2.type == EStarType.BlackHole)
			{
				num5 = 0.8f;
			}
			this.starPointSelection.material.SetColor("_TintColor", c2);
			this.starPointSelection.transform.localPosition = starData2.position;
			this.starPointSelection.transform.localScale = Vector3.one * (num5 * 0.6f + 0.6f);
		}
	}

	[SerializeField]
	public Transform mapGroup;

	[SerializeField]
	public RectTransform textGroup;

	[SerializeField]
	public MeshRenderer starPointPrefab;

	[SerializeField]
	public MeshRenderer starPointSelection;

	[SerializeField]
	public MeshRenderer starPointBirth;

	[SerializeField]
	public Text nameTextPrefab;

	[SerializeField]
	public LineRenderer connLinePrefab;

	public Gradient starColors;

	public Color neutronStarColor;

	public Color whiteDwarfColor;

	public Color blackholeColor;

	private GalaxyData _galaxyData;

	private List<UIVirtualStarmap.StarNode> starPool;

	private List<UIVirtualStarmap.ConnNode> connPool;

	/// <summary>
	/// A pooled point and label for one star; active marks whether the entry is in use.
	/// </summary>
	public class StarNode
	{
		public bool active;

		public StarData starData;

		public MeshRenderer pointRenderer;

		public Text nameText;

		public string textContent;
	}

	/// <summary>
	/// A pooled link line between two stars; active marks whether the entry is in use.
	/// </summary>
	public class ConnNode
	{
		public bool active;

		public StarData starA;

		public StarData starB;

		public LineRenderer lineRenderer;
	}
}
