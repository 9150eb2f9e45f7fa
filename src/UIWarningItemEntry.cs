/*
 * Places one item icon in the warning window's grid and centres each row, including a shorter last
 * row. For example, with 4 columns and 6 items, index 5 gets x = -2 + 46 - 23 = 21 and y = -47.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWarningItemEntry : MonoBehaviour
{
	public void UpdateLayout()
	{
		int colMaxIcon = this.window.colMaxIcon;
		int num = (this.window.itemCount - 1) / colMaxIcon + 1;
		int num2 = this.index % colMaxIcon;
		int num3 = this.index / colMaxIcon;
		// A full last row would give 0 here, so it is reset to colMaxIcon.
		int num4 = (num3 == num - 1) ? (this.window.itemCount % colMaxIcon) : colMaxIcon;
		if (num4 == 0)
		{
			num4 = colMaxIcon;
		}
		this.rectTrans.anchoredPosition = new Vector2((float)(-2 + 46 * num2 - 23 * (num4 - 1)), (float)(-(float)(1 + 46 * num3)));
		this.iconImage.sprite = LDB.signals.IconSprite(this.signalId);
		this.countText.text = this.count.ToString();
	}

	public UIWarningWindow window;

	public RectTransform rectTrans;

	public Image iconImage;

	public Text countText;

	public int index;

	public int signalId;

	public int count;
}
