using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Draws one milestone icon, tinted by whether the milestone is unlocked. Hovering reports the id
/// to the statistics window's milestone panel. Highlight hides the icon and spawns an animation
/// object from aniPrefab. Update drives it along the curves until aniTimeLenth, and EndAnimation
/// then destroys it and restores the tint through Refresh.
/// </summary>
public class UIMilestoneItem : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	/// <summary>
	/// Looks up the proto to set position and sprite, then applies the unlock tint.
	/// </summary>
	public void SetMilestoneData(int _milestoneId)
	{
		this.milestoneId = _milestoneId;
		MilestoneProto milestoneProto = LDB.milestones.Select(this.milestoneId);
		this.selfRect.anchoredPosition = milestoneProto.Position;
		this.icon.sprite = milestoneProto.iconSprite;
		this.Refresh();
		base.gameObject.SetActive(true);
	}

	public void Refresh()
	{
		// An unlockTick above zero means unlocked and gives a blue tint. Otherwise the icon is dim
		// white at 20% alpha.
		if (GameMain.data.milestoneSystem.milestoneDatas[this.milestoneId].unlockTick > 0L)
		{
			this.icon.color = new Color(0.467f, 0.638f, 1f, 0.85f);
			return;
		}
		this.icon.color = new Color(1f, 1f, 1f, 0.2f);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		UIRoot.instance.uiGame.statWindow.milestonePanelUI.hoveringId = this.milestoneId;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		// -1 clears the panel's hovered milestone.
		UIRoot.instance.uiGame.statWindow.milestonePanelUI.hoveringId = -1;
	}

	public void Highlight()
	{
		this.isAniPlaying = true;
		// Alpha 0 hides the real icon so only the animated copy shows until Refresh runs.
		this.icon.color = new Color(0.467f, 0.638f, 1f, 0f);
		this.aniGo = UnityEngine.Object.Instantiate<GameObject>(this.aniPrefab, base.transform);
		this.PrepAnimation();
		this.aniGo.SetActive(true);
	}

	/// <summary>
	/// Expects aniGo to have a RectTransform, an Image and a first child with an Image, which is
	/// used as the frame.
	/// </summary>
	public void PrepAnimation()
	{
		this.aniRect = this.aniGo.GetComponent<RectTransform>();
		this.aniIcon = this.aniGo.GetComponent<Image>();
		this.aniFrame = this.aniGo.transform.GetChild(0).GetComponent<Image>();
		this.aniRect.anchoredPosition = new Vector3(0f, 0f);
		this.aniIcon.sprite = this.icon.sprite;
		Image image = this.aniIcon;
		Image image2 = this.aniFrame;
		Color color = new Color(0.467f, 0.638f, 1f, 0f);
		image2.color = color;
		image.color = color;
		// Corners 1 and 3 use the horizontal frame sprite and every other value uses the vertical
		// one.
		if (this.tipCorner == 1 || this.tipCorner == 3)
		{
			this.aniFrame.sprite = this.h_frame;
		}
		else
		{
			this.aniFrame.sprite = this.v_frame;
		}
		this.aniActualTime = 0f;
	}

	private void Update()
	{
		if (this.isAniPlaying)
		{
			this.UpdateAnimation();
		}
	}

	public void UpdateAnimation()
	{
		this.aniActualTime += Time.deltaTime;
		// All four curves are sampled at the same elapsed time. The frame curve drives fillAmount,
		// which draws the frame progressively.
		float num = this.scaleCurve.Evaluate(this.aniActualTime);
		float a = this.iconAlphaCurve.Evaluate(this.aniActualTime);
		float a2 = this.frameAlphaCurve.Evaluate(this.aniActualTime);
		this.aniIcon.color = new Color(0.467f, 0.638f, 1f, a);
		this.aniFrame.color = new Color(this.aniFrameColor.r, this.aniFrameColor.g, this.aniFrameColor.b, a2);
		this.aniRect.localScale = new Vector3(num, num, num);
		this.aniFrame.fillAmount = this.frameCurve.Evaluate(this.aniActualTime);
		if (this.aniActualTime >= this.aniTimeLenth)
		{
			this.EndAnimation();
		}
	}

	public void EndAnimation()
	{
		// Without an animation object, only the tint is refreshed.
		if (this.aniGo != null)
		{
			this.aniActualTime = 0f;
			UnityEngine.Object.Destroy(this.aniGo);
			this.aniGo = null;
			this.isAniPlaying = false;
		}
		this.Refresh();
	}

	[SerializeField]
	public RectTransform selfRect;

	[SerializeField]
	public Image icon;

	[SerializeField]
	public Button button;

	public int milestoneId;

	public int tipCorner;

	public Vector2 tipOffset;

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
	public Image aniIcon;

	[SerializeField]
	public Image aniFrame;

	[SerializeField]
	public Color aniFrameColor;

	[SerializeField]
	public float aniTimeLenth;

	[SerializeField]
	public AnimationCurve scaleCurve;

	[SerializeField]
	public AnimationCurve iconAlphaCurve;

	[SerializeField]
	public AnimationCurve frameAlphaCurve;

	[SerializeField]
	public AnimationCurve frameCurve;

	[SerializeField]
	public Sprite h_frame;

	[SerializeField]
	public Sprite v_frame;

	private float aniActualTime;
}
