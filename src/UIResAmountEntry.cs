/*
 * Drives one row of a resource-amount list. SetInfo places the row by index, fills its label,
 * icon, tooltip and colours, optionally creates a StringBuilder, and shows the row; SetEmpty
 * clears the same state and hides it. Callers write into the StringBuilder and copy it to the
 * value text with DisplayStringBuilder. SetObserved swaps the icon between the sprite given to
 * SetInfo and a placeholder sprite.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIResAmountEntry : MonoBehaviour
{
	/// <summary>
	/// Null until SetInfo gets a non-empty format, and set back to null by SetEmpty, so callers
	/// must check it before writing.
	/// </summary>
	public StringBuilder sb { get; private set; }

	public string valueString
	{
		get
		{
			return this.valueText.text;
		}
		set
		{
			this.valueText.text = value;
		}
	}

	public string overrideLabel
	{
		get
		{
			return this._overrideLabel;
		}
		set
		{
			this._overrideLabel = value;
			// A null or empty override restores the label last passed to SetInfo.
			if (string.IsNullOrEmpty(this._overrideLabel))
			{
				this.labelText.text = this._label;
				return;
			}
			this.labelText.text = this._overrideLabel;
		}
	}

	public void SetIndex(int index)
	{
		// Rows sit 20 units apart going down; index 3 gives y = -60, with x left unchanged.
		this.rectTrans.anchoredPosition = new Vector2(this.rectTrans.anchoredPosition.x, (float)(-20 * index));
	}

	public void SetInfo(int index, string label, Sprite icon, string tip, bool highlightLabel, bool highlightValue, string strBuilderFormat)
	{
		this.SetIndex(index);
		this.labelText.text = label;
		this._label = label;
		this._overrideLabel = "";
		this.iconImage.sprite = icon;
		this.iconImage.enabled = (icon != null);
		// Kept so SetObserved can restore the real icon after showing iconHide.
		this.iconVein = icon;
		this.labelText.color = (highlightLabel ? this.highlightColor : this.normalColor);
		this.valueText.color = (highlightValue ? this.highlightColor : this.normalColor);
		if (!string.IsNullOrEmpty(tip))
		{
			this.iconButton.tips.tipTitle = label;
			this.iconButton.tips.tipText = tip;
			// The tooltip is only enabled when there is an icon to hover.
			this.iconButton.enabled = (icon != null);
		}
		else
		{
			this.iconButton.enabled = false;
		}
		this.valueText.text = "";
		if (!string.IsNullOrEmpty(strBuilderFormat))
		{
			// The builder starts out holding the format text, with capacity two characters beyond
			// its length.
			this.sb = new StringBuilder(strBuilderFormat, strBuilderFormat.Length + 2);
		}
		base.gameObject.SetActive(true);
	}

	public void SetObserved(bool _observed)
	{
		this.observed = _observed;
		// iconImage.enabled is left as SetInfo set it, so a row created without an icon stays
		// hidden even when it is marked unobserved.
		this.iconImage.sprite = (this.observed ? this.iconVein : this.iconHide);
		this.iconButton.enabled = (this.observed && this.iconVein != null);
	}

	public void SetEmpty()
	{
		this.refId = 0;
		this._label = "";
		this._overrideLabel = "";
		this.labelText.text = "";
		this.iconImage.sprite = null;
		this.iconImage.enabled = false;
		this.iconButton.tips.tipTitle = "";
		this.iconButton.tips.tipText = "";
		this.iconButton.enabled = false;
		this.valueText.text = "";
		this.sb = null;
		base.gameObject.SetActive(false);
	}

	public void DisplayStringBuilder()
	{
		// Does nothing while sb is null, so the value text keeps whatever was last written.
		if (this.sb != null)
		{
			this.valueText.text = this.sb.ToString();
		}
	}

	[SerializeField]
	public RectTransform rectTrans;

	[SerializeField]
	public Text labelText;

	[SerializeField]
	public Image iconImage;

	[SerializeField]
	public UIButton iconButton;

	[SerializeField]
	public Text valueText;

	[SerializeField]
	public Color normalColor;

	[SerializeField]
	public Color highlightColor;

	[SerializeField]
	public bool observed = true;

	public int refId;

	private string _label;

	private string _overrideLabel;

	private Sprite iconVein;

	[SerializeField]
	public Sprite iconHide;
}
