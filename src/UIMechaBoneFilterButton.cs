/*
 * A filter button that shows a translated label, fits its width to the text, and sits at a rounded
 * x position; the anchored position is written only when that rounded value changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMechaBoneFilterButton : MonoBehaviour
{
	public RectTransform rectTrans;

	public Text nameText;

	public UIButton button;

	private float _pos;

	public float pos
	{
		get
		{
			return _pos;
		}
		set
		{
			_pos = value;
			int num = (int)(_pos + 0.5f);
			if (rectTrans.anchoredPosition.x != (float)num)
			{
				rectTrans.anchoredPosition = new Vector2(num, -5f);
			}
		}
	}

	/// <summary>
	/// Half the text width is truncated to an integer, doubled so the width stays even, and padded
	/// by 14: text width 51 gives 25*2+14 = 64.
	/// </summary>
	public int width => (int)(nameText.preferredWidth / 2f + 0.25f) * 2 + 14;

	public void SetNameText(string _name)
	{
		nameText.text = Localization.Translate(_name);
		rectTrans.sizeDelta = new Vector2(width, 22f);
	}
}
