/*
 * Animates a main-menu button's hover and press feedback. The pointer handlers and
 * OnApplicationFocus only set two flags and play sounds. Update reads those flags every frame and
 * eases the select bar, the background strip and the label scale toward their targets with
 * Lerp.Tween. OnEnable snaps everything back to the idle values, so the button never reappears
 * half-highlighted. An optional warning icon and warning text follow the label's width, and the
 * text fades in on hover.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIMainMenuButton : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
	/// <summary>
	/// Resets the flags and writes the same idle targets that Update eases toward: bar alpha 0, bar
	/// x -20, bar height 30, background alpha 0 and width 0, label scale 0.6.
	/// </summary>
	private void OnEnable()
	{
		this.isPointerEnter = false;
		this.isPointerDown = false;
		Color color = this.selectBar.color;
		color.a = 0f;
		this.selectBar.color = color;
		Vector2 anchoredPosition = this.selectBar.rectTransform.anchoredPosition;
		Vector2 sizeDelta = this.selectBar.rectTransform.sizeDelta;
		anchoredPosition.x = -20f;
		sizeDelta.y = 30f;
		this.selectBar.rectTransform.anchoredPosition = anchoredPosition;
		this.selectBar.rectTransform.sizeDelta = sizeDelta;
		Color color2 = this.selectBg.color;
		color2.a = 0f;
		this.selectBg.color = color2;
		Vector2 sizeDelta2 = this.selectBg.rectTransform.sizeDelta;
		sizeDelta2.x = 0f;
		this.selectBg.rectTransform.sizeDelta = sizeDelta2;
		// The read value is overwritten, so the label scale always restarts at 0.6.
		float x = this.text.rectTransform.localScale.x;
		x = 0.6f;
		this.text.rectTransform.localScale = new Vector3(x, x, x);
	}

	private void Update()
	{
		// A non-interactable button drops both flags so it eases back to idle, and its label is
		// drawn at 5% alpha.
		if (!this.button.interactable)
		{
			this.isPointerEnter = false;
			this.isPointerDown = false;
			this.text.color = new Color(1f, 1f, 1f, 0.05f);
		}
		else
		{
			this.text.color = new Color(1f, 1f, 1f, 1f);
		}
		Color color = this.selectBar.color;
		// The bar, its position and its height ease at rate 15, and the background strip at the
		// slower rate 10.
		color.a = Lerp.Tween(color.a, this.isPointerEnter ? 1f : 0f, 15f);
		this.selectBar.color = color;
		Vector2 anchoredPosition = this.selectBar.rectTransform.anchoredPosition;
		Vector2 sizeDelta = this.selectBar.rectTransform.sizeDelta;
		anchoredPosition.x = Lerp.Tween(anchoredPosition.x, this.isPointerEnter ? -3f : -20f, 15f);
		sizeDelta.y = Lerp.Tween(sizeDelta.y, this.isPointerEnter ? 46f : 30f, 15f);
		this.selectBar.rectTransform.anchoredPosition = anchoredPosition;
		this.selectBar.rectTransform.sizeDelta = sizeDelta;
		Color color2 = this.selectBg.color;
		color2.a = Lerp.Tween(color2.a, this.isPointerEnter ? 0.08f : 0f, 10f);
		this.selectBg.color = color2;
		Vector2 sizeDelta2 = this.selectBg.rectTransform.sizeDelta;
		sizeDelta2.x = Lerp.Tween(sizeDelta2.x, this.isPointerEnter ? 250f : 0f, 10f);
		this.selectBg.rectTransform.sizeDelta = sizeDelta2;
		float x = this.text.rectTransform.localScale.x;
		// A pressed button shrinks from the 0.7 hover scale to 0.65, which gives a click dip, and
		// eases at rate 30 so it reacts fastest.
		x = Lerp.Tween(x, this.isPointerEnter ? (this.isPointerDown ? 0.65f : 0.7f) : 0.6f, 30f);
		this.text.rectTransform.localScale = new Vector3(x, x, x);
		if (this.warningText != null && this.warningImgRect != null)
		{
			// An empty warning string hides both the icon and the text.
			if (!string.IsNullOrEmpty(this.warningText.text))
			{
				this.warningImgRect.gameObject.SetActive(true);
				this.warningText.gameObject.SetActive(true);
				// The icon sits 30 units past the label's scaled width, truncated to an int. For
				// example, a preferred width of 200 at scale 0.7 gives 140 + 30 = 170.
				this.warningImgRect.anchoredPosition = new Vector2((float)((int)(this.text.preferredWidth * x) + 30), 0f);
				float newA = Lerp.Tween(this.warningText.color.a, (float)(this.isPointerEnter ? 1 : 0), 15f);
				this.warningText.color = new Color(this.warningText.color.r, this.warningText.color.g, this.warningText.color.b, newA);
				// Returning here skips the deactivation below.
				return;
			}
			this.warningImgRect.gameObject.SetActive(false);
			this.warningText.gameObject.SetActive(false);
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		this.isPointerEnter = true;
		// Hover only sets the flag and plays a sound; Update does all the visual work.
		VFAudio.Create("ui-hover-0", null, Vector3.zero, true, 0, -1, -1L);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.isPointerEnter = false;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		this.isPointerDown = true;
		VFAudio.Create("ui-click-0", null, Vector3.zero, true, 0, -1, -1L);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		this.isPointerDown = false;
	}

	/// <summary>
	/// Losing focus can swallow pointer-exit and pointer-up events, so both flags are cleared here
	/// so the button doesn't stay highlighted.
	/// </summary>
	private void OnApplicationFocus(bool focus)
	{
		if (!focus)
		{
			this.isPointerDown = false;
			this.isPointerEnter = false;
		}
	}

	[SerializeField]
	public Button button;

	[SerializeField]
	public Image selectBg;

	[SerializeField]
	public Image selectBar;

	[SerializeField]
	public Text text;

	[SerializeField]
	public RectTransform warningImgRect;

	/// <summary>
	/// Unlike the other references, this one may be left unassigned. Update checks it and
	/// warningImgRect for null before using either.
	/// </summary>
	public Text warningText;

	private bool isPointerEnter;

	private bool isPointerDown;
}
