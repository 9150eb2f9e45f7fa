/*
 * One entry in a bone list UI: it shows a translated bone name, fits its width to the text, places
 * itself by row and x position, and tints its images from a given colour. Both buttons carry
 * boneId and pass clicks to the owning group, as a toggle or as a select.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMechaBoneEntry : ManualBehaviour
{
	public UIMechaBoneGroup group;

	public Image[] images;

	public RectTransform rectTrans;

	public UIButton toggleButton;

	public UIButton labelButton;

	public Text nameText;

	public int boneId;

	private int _row;

	private int _posx;

	private string _name;

	private int _name_idx;

	private string _override_name;

	public bool visible;

	/// <summary>
	/// An override name wins; otherwise the translated name is used, with a non-zero index
	/// appended, so index 2 gives the translated name followed by " 2".
	/// </summary>
	public string display_name
	{
		get
		{
			if (!string.IsNullOrEmpty(_override_name))
			{
				return _override_name;
			}
			if (_name_idx == 0)
			{
				return Localization.Translate(_name);
			}
			return Localization.Translate(_name) + " " + _name_idx;
		}
	}

	public int row
	{
		get
		{
			return _row;
		}
		set
		{
			_row = value;
			// Rows are 25 units apart and start 33 below the top, so row 0 sits at y -33 and row 2
			// at -83.
			rectTrans.anchoredPosition = new Vector2(rectTrans.anchoredPosition.x, value * -25 - 33);
		}
	}

	public int posx
	{
		get
		{
			// Reads back the actual anchored x, rounded, and not the stored _posx.
			return (int)(rectTrans.anchoredPosition.x + 0.5f);
		}
		set
		{
			_posx = value;
			rectTrans.anchoredPosition = new Vector2(value, _row * -25 - 33);
		}
	}

	public int width => (int)(rectTrans.sizeDelta.x + 0.5f);

	public void SetNameText(string _namestr, int _index, string _override_namestr)
	{
		_name = _namestr;
		_name_idx = _index;
		_override_name = _override_namestr;
		nameText.text = display_name;
		// The width is 28 plus the text's preferred width, and the height is fixed at 20.
		rectTrans.sizeDelta = new Vector2(28f + nameText.preferredWidth / 2f * 2f, 20f);
	}

	public void SetNameText()
	{
		nameText.text = display_name;
		rectTrans.sizeDelta = new Vector2(28f + nameText.preferredWidth / 2f * 2f, 20f);
	}

	/// <summary>
	/// Saturation is boosted most for mid-bright colours and capped at 1. Brightness is rescaled by
	/// weighted luminance into a band capped at 0.85. Alpha is 0.5, or 0.75 with emphasis; when the
	/// entry is not visible, image 0 vanishes and the rest fade to 6%.
	/// </summary>
	private Color ToUIColor(int idx, Color color, float em)
	{
		Color.RGBToHSV(color, out var H, out var S, out var V);
		S *= Mathf.Pow(Mathf.Lerp(V, (3f - V - V) * V * V, 0.7f), 0.6f) * 1.3f;
		if (S > 1f)
		{
			S = 1f;
		}
		S = Mathf.Pow(S, 0.8f) * 0.9f;
		float num = color.r * 0.32f + color.g * 0.43f + color.b * 0.25f;
		float num2 = 0.85f * V / (num + 0.001f);
		V *= num2;
		V = 0.32f * V + 0.68f;
		V *= 0.75f;
		if (V > 0.85f)
		{
			V = 0.85f;
		}
		Color result = Color.HSVToRGB(H, S, V);
		result.a = 0.5f;
		result.a += em * 0.25f;
		result.a *= ((idx == 0) ? (visible ? 1f : 0f) : (visible ? 1f : 0.06f));
		return result;
	}

	public void SetColor(Color color, bool em)
	{
		for (int i = 0; i < images.Length; i++)
		{
			images[i].color = ToUIColor(i, color, em ? 1 : 0);
		}
	}

	/// <summary>
	/// Reassigning row and posx after the text is re-sized reapplies the anchored position.
	/// </summary>
	public void RefreshLayout()
	{
		SetNameText();
		row = _row;
		posx = _posx;
	}

	protected override void _OnRegEvent()
	{
		toggleButton.data = boneId;
		labelButton.data = boneId;
		toggleButton.onClick += OnToggleButtonClick;
		labelButton.onClick += OnLabelButtonClick;
	}

	protected override void _OnUnregEvent()
	{
		toggleButton.onClick -= OnToggleButtonClick;
		labelButton.onClick -= OnLabelButtonClick;
		toggleButton.data = 0;
		labelButton.data = 0;
	}

	private void OnToggleButtonClick(int obj)
	{
		group.OnEntryToggleClick(obj);
	}

	private void OnLabelButtonClick(int obj)
	{
		group.OnEntryClick(obj);
	}
}
