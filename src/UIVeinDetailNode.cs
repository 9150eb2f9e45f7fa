using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Marker over one ore vein group of the inspected planet: the mined item's icon, the group's
/// total amount and its number of veins. The owner places it and sets the factory and group.
/// </summary>
public class UIVeinDetailNode : ManualBehaviour
{
	public RectTransform rectTrans;

	public Image iconImage;

	public Text amountText;

	public Text countText;

	public PlanetFactory inspectFactory;

	public int veinGroupIndex;

	private StringBuilder amountSB;

	protected override void _OnCreate()
	{
		this.amountSB = new StringBuilder("         ", 12);
	}

	protected override bool _OnInit()
	{
		this.Refresh();
		return true;
	}

	protected override void _OnUpdate()
	{
		this.Refresh();
	}

	/// <summary>
	/// Shows the current state of the vein group; a group that no longer exists shows nothing.
	/// </summary>
	public void Refresh()
	{
		if (this.inspectFactory == null || this.inspectFactory.veinGroups == null || this.veinGroupIndex <= 0 || this.veinGroupIndex >= this.inspectFactory.veinGroups.Length)
		{
			this.SetTexts("", "", null);
			return;
		}
		VeinGroup veinGroup = this.inspectFactory.veinGroups[this.veinGroupIndex];
		if (veinGroup.isNull)
		{
			this.SetTexts("", "", null);
			return;
		}
		VeinProto veinProto = LDB.veins.Select((int)veinGroup.type);
		ItemProto itemProto = (veinProto != null) ? LDB.items.Select(veinProto.MiningItem) : null;
		StringBuilderUtility.WriteKMG(this.amountSB, 8, veinGroup.amount, false);
		this.SetTexts(this.amountSB.ToString().Trim(), veinGroup.count.ToString(), (itemProto != null) ? itemProto.iconSprite : null);
	}

	private void SetTexts(string amount, string count, Sprite icon)
	{
		if (this.amountText != null)
		{
			this.amountText.text = amount;
		}
		if (this.countText != null)
		{
			this.countText.text = count;
		}
		if (this.iconImage != null)
		{
			this.iconImage.sprite = icon;
		}
	}
}
