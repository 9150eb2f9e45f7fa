/*
 * Shows translated tip text near the mouse. SetText opens the tip for non-empty text and clears
 * and closes it for null or empty text. _OnOpen takes the camera of the enclosing canvas. Each
 * late update uses that camera to place the tip at the cursor plus offset, in whole units.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScifiTip : ManualBehaviour
{
	[SerializeField]
	public RectTransform rectTrans;

	[SerializeField]
	public Image iconImage;

	[SerializeField]
	public Text tipText;

	[SerializeField]
	public Image arrowImage;

	public Vector2 offset;

	/// <summary>
	/// Taken from the parent canvas on each open; stays null if there is none, and that null is
	/// passed on to the point conversion.
	/// </summary>
	private Camera canvasCamera;

	public bool followCursor = true;

	public void SetText(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			this.tipText.text = "";
			this._Close();
			return;
		}
		this.tipText.text = Localization.Translate(text);
		this._Open();
	}

	protected override void _OnCreate()
	{
	}

	protected override void _OnOpen()
	{
		Canvas componentInParent = base.GetComponentInParent<Canvas>();
		if (componentInParent != null)
		{
			this.canvasCamera = componentInParent.worldCamera;
		}
	}

	protected override void _OnClose()
	{
		this.tipText.text = "";
	}

	protected override void _OnLateUpdate()
	{
		Vector2 localPoint;
		if (this.followCursor && RectTransformUtility.ScreenPointToLocalPointInRectangle(this.rectTrans.parent as RectTransform, Input.mousePosition, this.canvasCamera, out localPoint))
		{
			this.rectTrans.anchoredPosition = new Vector2(Mathf.Round(localPoint.x + this.offset.x), Mathf.Round(localPoint.y + this.offset.y));
			return;
		}
		// Used when not following the cursor or when the screen point cannot be mapped into the
		// parent rect.
		this.rectTrans.anchoredPosition = new Vector2(Mathf.Round(this.offset.x), Mathf.Round(this.offset.y));
	}
}
