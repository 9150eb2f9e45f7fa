/*
 * Places one signal icon in the warning window's grid, using the same centred-row layout as the
 * item entries, and shows its count. Rows are ceil(signalCount / colMaxIcon). The last row holds
 * the remainder, and a remainder of 0 means a full row. Each row's x is offset by 23 per icon
 * beyond the first, so it stays centred.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIWarningSignalEntry : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	public void UpdateLayout()
	{
		int colMaxIcon = this.window.colMaxIcon;
		int num = (this.window.signalCount - 1) / colMaxIcon + 1;
		int num2 = this.index % colMaxIcon;
		int num3 = this.index / colMaxIcon;
		int num4 = (num3 == num - 1) ? (this.window.signalCount % colMaxIcon) : colMaxIcon;
		if (num4 == 0)
		{
			num4 = colMaxIcon;
		}
		this.rectTrans.anchoredPosition = new Vector2((float)(-2 + 46 * num2 - 23 * (num4 - 1)), (float)(-(float)(1 + 46 * num3)));
		this.iconImage.sprite = LDB.signals.IconSprite(this.signalId);
		// Signal 406 caps its count text at "99+" once the count goes above 99; every other signal
		// shows the exact count.
		if (this.signalId == 406 && this.count > 99)
		{
			this.countText.text = "99+";
			return;
		}
		this.countText.text = this.count.ToString();
	}

	private void OnDisable()
	{
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
	}

	public void OnPointerExit(PointerEventData eventData)
	{
	}

	public UIWarningWindow window;

	public RectTransform rectTrans;

	public Image iconImage;

	public Text countText;

	public int index;

	public int signalId;

	public int count;
}
