/*
 * One card in an achievement grid. It places itself from a grid index, four cards per row, and
 * fills its icon, title and description from the proto table. It then shows one of three states
 * from the achievement system: unlocked, in progress or locked. SetAchievementData stores the id
 * and calls Refresh, and ForceRefresh also repositions the card. Highlight instantiates an
 * animation object under the card and PrepAnimation caches its parts. _OnUpdate then drives
 * UpdateAnimation each frame until aniTimeLength has elapsed, when EndAnimation destroys the
 * object and leaves the belt fully shown. _OnFree resets the id and progress so the card can be
 * reused.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIAchievementEntry : ManualBehaviour
{
	public int index
	{
		get
		{
			return this._index;
		}
		set
		{
			// The early return skips repositioning when the index is unchanged; since _index
			// starts at zero, assigning 0 first places nothing, which is why ForceRefresh
			// repositions explicitly.
			if (value == this.index)
			{
				return;
			}
			this._index = value;
			// Cells are laid out four per row; for example index 6 gives column 2, x = 2*270+8 =
			// 548, and row 1, y = -(1*310+41) = -351.
			int x = this.index % 4 * this.width + this.leftPadding;
			int y = -(Mathf.FloorToInt((float)this.index / 4f) * this.height + this.topPadding);
			this.selfRect.anchoredPosition = new Vector2((float)x, (float)y);
		}
	}

	protected override bool _OnInit()
	{
		// These builders receive the progress and target numbers from WriteKMG in Refresh.
		this.sb1 = new StringBuilder("         ", 12);
		this.sb2 = new StringBuilder("         ", 12);
		return base._OnInit();
	}

	public void SetAchievementData(int id)
	{
		this.achievementId = id;
		this.Refresh();
	}

	protected override void _OnUpdate()
	{
		if (this.isAniPlaying)
		{
			this.UpdateAnimation();
		}
	}

	protected override void _OnFree()
	{
		this.achievementId = 0;
		this.progress = 0.0;
	}

	public void Refresh()
	{
		// The state array and the proto table are both indexed by achievementId: the state
		// supplies the unlocked flag and the progress values, and the proto supplies the icon, the
		// texts and the AllowUseProperty flag.
		AchievementState achievementState = DSPGame.achievementSystem.achievements[this.achievementId];
		AchievementProto achievementProto = LDB.achievements.Select(this.achievementId);
		this.icon.sprite = achievementProto.iconSprite;
		this.titleText.text = achievementProto.name;
		string text = achievementProto.description;
		this.descText.text = text;
		// The tip is shown only when the proto disallows properties, and its text depends on the
		// history flag hasUsedPropertyBanAchievement.
		this.propertyTip.gameObject.SetActive(!achievementProto.AllowUseProperty);
		this.propertyTip.text = (GameMain.data.history.hasUsedPropertyBanAchievement ? Localization.Translate("成就已使用元数据提示") : Localization.Translate("成就不允许使用元数据提示"));
		// In the unlocked state the tip, progress and lock are hidden, the belt is shown, and the
		// icon and texts are fully opaque, using this state's layout offsets.
		if (achievementState.unlocked)
		{
			this.propertyTip.gameObject.SetActive(false);
			this.iconRect.anchoredPosition = new Vector2(0f, -35f);
			this.titleRect.anchoredPosition = new Vector2(0f, -130f);
			this.descRect.anchoredPosition = new Vector2(0f, -165f);
			this.progressRect.gameObject.SetActive(false);
			this.lockedRect.gameObject.SetActive(false);
			this.unlockedBelt.gameObject.SetActive(true);
			this.unlockedBeltText.gameObject.SetActive(true);
			this.icon.color = new Color(this.icon.color.r, this.icon.color.g, this.icon.color.b, 1f);
			this.titleText.color = new Color(this.titleText.color.r, this.titleText.color.g, this.titleText.color.b, 1f);
			this.descText.color = new Color(this.descText.color.r, this.descText.color.g, this.descText.color.b, 1f);
			return;
		}
		// The progress layout needs a target above 1 and some progress; a target of 1 or a
		// progress of 0 falls through to the locked layout below.
		if (achievementState.targetValue > 1L && achievementState.progressValue > 0L)
		{
			this.iconRect.anchoredPosition = new Vector2(0f, -28f);
			this.titleRect.anchoredPosition = new Vector2(0f, -108f);
			this.descRect.anchoredPosition = new Vector2(0f, -130f);
			this.progressRect.gameObject.SetActive(true);
			this.lockedRect.gameObject.SetActive(false);
			this.unlockedBelt.gameObject.SetActive(false);
			this.unlockedBeltText.gameObject.SetActive(false);
			// For example 30 of 120 gives 0.25, so the bar fills a quarter and the marker sits at
			// a quarter of the bar's width.
			this.progress = (double)achievementState.progressValue / (double)achievementState.targetValue;
			this.progressBar.fillAmount = (float)this.progress;
			this.progressPointRect.anchoredPosition = new Vector2(this.progressBar.rectTransform.rect.width * (float)this.progress, 0f);
			// These ids show both numbers in WriteKMG form, trimmed; the next group adds a J unit,
			// and all other ids print the raw integers.
			if (achievementState.id == 24 || achievementState.id == 25 || achievementState.id == 68 || achievementState.id == 69 || achievementState.id == 71 || achievementState.id == 72 || achievementState.id == 73 || achievementState.id == 101 || achievementState.id == 102 || achievementState.id == 103)
			{
				StringBuilderUtility.WriteKMG(this.sb1, 8, achievementState.progressValue, false);
				StringBuilderUtility.WriteKMG(this.sb2, 8, achievementState.targetValue, false);
				this.progressText.text = string.Concat(new string[]
				{
					this.sb1.ToString().Trim(),
					" / ",
					this.sb2.ToString().Trim()
				});
			}
			else if (achievementState.id == 98 || achievementState.id == 99 || achievementState.id == 100)
			{
				StringBuilderUtility.WriteKMG(this.sb1, 8, achievementState.progressValue, false);
				StringBuilderUtility.WriteKMG(this.sb2, 8, achievementState.targetValue, false);
				this.progressText.text = string.Concat(new string[]
				{
					this.sb1.ToString().Trim(),
					"J / ",
					this.sb2.ToString().Trim(),
					"J"
				});
			}
			else
			{
				this.progressText.text = string.Concat(new object[]
				{
					achievementState.progressValue,
					" / ",
					achievementState.targetValue
				});
			}
			// Cards that are not unlocked keep their colors but lower the alpha, to about 0.035
			// for the icon and about 0.25 for the texts.
			this.icon.color = new Color(this.icon.color.r, this.icon.color.g, this.icon.color.b, 0.0352941192f);
			this.titleText.color = new Color(this.titleText.color.r, this.titleText.color.g, this.titleText.color.b, 0.250980407f);
			this.descText.color = new Color(this.descText.color.r, this.descText.color.g, this.descText.color.b, 0.250980407f);
			return;
		}
		// The locked layout shows the lock panel and hides progress and the belt.
		this.iconRect.anchoredPosition = new Vector2(0f, -35f);
		this.titleRect.anchoredPosition = new Vector2(0f, -116f);
		this.descRect.anchoredPosition = new Vector2(0f, -140f);
		this.progressRect.gameObject.SetActive(false);
		this.lockedRect.gameObject.SetActive(true);
		this.unlockedBelt.gameObject.SetActive(false);
		this.unlockedBeltText.gameObject.SetActive(false);
		this.icon.color = new Color(this.icon.color.r, this.icon.color.g, this.icon.color.b, 0.0352941192f);
		this.titleText.color = new Color(this.titleText.color.r, this.titleText.color.g, this.titleText.color.b, 0.250980407f);
		this.descText.color = new Color(this.descText.color.r, this.descText.color.g, this.descText.color.b, 0.250980407f);
	}

	/// <summary>
	/// Unlike the index setter, this always recomputes the position, so a card whose index did not
	/// change is still placed.
	/// </summary>
	public void ForceRefresh()
	{
		this.Refresh();
		int x = this.index % 4 * this.width + this.leftPadding;
		int y = -(Mathf.FloorToInt((float)this.index / 4f) * this.height + this.topPadding);
		this.selfRect.anchoredPosition = new Vector2((float)x, (float)y);
	}

	public void Highlight()
	{
		// The belt text starts transparent and the belt starts empty so the curves can bring them
		// in.
		this.unlockedBeltText.color = new Color(this.unlockedBeltText.color.r, this.unlockedBeltText.color.g, this.unlockedBeltText.color.b, 0f);
		this.unlockedBelt.fillAmount = 0f;
		this.isAniPlaying = true;
		// The animation object is parented to this card and is destroyed in EndAnimation.
		this.aniGo = UnityEngine.Object.Instantiate<GameObject>(this.aniPrefab, base.transform);
		this.PrepAnimation();
		// Making it the first sibling draws it behind the card's other children.
		this.aniGo.transform.SetAsFirstSibling();
		this.aniGo.gameObject.SetActive(true);
	}

	/// <summary>
	/// This relies on the prefab layout: the first child holds the background Image, and that
	/// child's first two children are the two TranslucentImage covers.
	/// </summary>
	public void PrepAnimation()
	{
		this.aniRect = this.aniGo.GetComponent<RectTransform>();
		this.cover1 = this.aniGo.transform.GetChild(0).transform.GetChild(0).GetComponent<TranslucentImage>();
		this.cover2 = this.aniGo.transform.GetChild(0).transform.GetChild(1).GetComponent<TranslucentImage>();
		this.bd = this.aniGo.transform.GetChild(0).GetComponent<Image>();
		this.aniRect.anchoredPosition = new Vector3(0f, 0f);
		this.cover1.fillAmount = (this.cover2.fillAmount = 1f);
		this.aniActualTime = 0f;
	}

	public void UpdateAnimation()
	{
		// Elapsed time is accumulated from Time.deltaTime and used as the input to every curve, so
		// each curve is evaluated in seconds from the start.
		if (this.aniActualTime < this.aniTimeLength)
		{
			this.aniActualTime += Time.deltaTime;
			// Both covers share the frame curve's value, and beltCurve drives both the belt fill
			// and the belt text alpha.
			this.cover1.fillAmount = (this.cover2.fillAmount = this.frameCurve.Evaluate(this.aniActualTime));
			float a = this.alphaCurve.Evaluate(this.aniActualTime);
			this.bd.color = new Color(this.bd.color.r, this.bd.color.g, this.bd.color.b, a);
			this.unlockedBelt.fillAmount = this.beltCurve.Evaluate(this.aniActualTime);
			this.unlockedBeltText.color = new Color(this.unlockedBeltText.color.r, this.unlockedBeltText.color.g, this.unlockedBeltText.color.b, this.beltCurve.Evaluate(this.aniActualTime));
			return;
		}
		// The first frame after the elapsed time reaches aniTimeLength ends the animation instead
		// of advancing the curves.
		this.EndAnimation();
	}

	public void EndAnimation()
	{
		this.isAniPlaying = false;
		// The null check lets this run when no animation object exists.
		if (this.aniGo != null)
		{
			UnityEngine.Object.Destroy(this.aniGo);
			this.aniGo = null;
		}
		// The belt is left fully filled and its text fully opaque whatever the curves last
		// produced.
		this.unlockedBeltText.color = new Color(this.unlockedBeltText.color.r, this.unlockedBeltText.color.g, this.unlockedBeltText.color.b, 1f);
		this.unlockedBelt.fillAmount = 1f;
		this.aniActualTime = 0f;
	}

	[SerializeField]
	public RectTransform selfRect;

	[SerializeField]
	public RectTransform iconRect;

	[SerializeField]
	public Image icon;

	[SerializeField]
	public RectTransform titleRect;

	[SerializeField]
	public Text titleText;

	[SerializeField]
	public RectTransform descRect;

	[SerializeField]
	public Text descText;

	[SerializeField]
	public Image unlockedBelt;

	[SerializeField]
	public Text unlockedBeltText;

	[SerializeField]
	public RectTransform progressRect;

	[SerializeField]
	public Image progressBar;

	[SerializeField]
	public RectTransform progressPointRect;

	[SerializeField]
	public Text progressText;

	[SerializeField]
	public RectTransform lockedRect;

	[SerializeField]
	public Text lockedText;

	[SerializeField]
	public Text propertyTip;

	[Header("Highlight Animation")]
	[SerializeField]
	public bool isAniPlaying;

	[SerializeField]
	public GameObject aniPrefab;

	[SerializeField]
	public GameObject aniGo;

	[SerializeField]
	public RectTransform aniRect;

	[SerializeField]
	public TranslucentImage cover1;

	[SerializeField]
	public TranslucentImage cover2;

	[SerializeField]
	public Image bd;

	[SerializeField]
	public AnimationCurve alphaCurve;

	[SerializeField]
	public AnimationCurve frameCurve;

	[SerializeField]
	public AnimationCurve beltCurve;

	/// <summary>
	/// This is the key into the achievement system and the proto table; it is reset to 0 on free.
	/// </summary>
	public int achievementId;

	public double progress;

	/// <summary>
	/// The highlight duration in seconds, compared against the accumulated Time.deltaTime.
	/// </summary>
	public float aniTimeLength = 3f;

	private float aniActualTime;

	private StringBuilder sb1;

	private StringBuilder sb2;

	/// <summary>
	/// The grid cell width and height, and the padding, in UI units, used by the index setter and
	/// ForceRefresh.
	/// </summary>
	private int width = 270;

	private int height = 310;

	private int leftPadding = 8;

	private int topPadding = 41;

	private int _index;
}
