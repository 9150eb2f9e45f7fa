/*
 * One row of the mecha lab panel. It shows an item icon, the whole-item count, a fill bar for the
 * fractional part, and, when the current tech consumes the item, the total still needed. Update
 * refreshes the row every frame and eases it toward the yTarget set by the panel. The row destroys
 * its own game object when it is no longer needed, and the panel then prunes it. Double-clicking
 * the icon focuses replication of the item, or shows a tip if the item is locked.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIMechaLabItem : MonoBehaviour
{
	private void Awake()
	{
		this.iconTip.onClick += this.OnItemIconClick;
	}

	public void SetItem(int id)
	{
		// Id 0 clears and hides the row; the Refresh call that follows then destroys it, because
		// itemId is 0.
		if (id == 0)
		{
			this.itemId = id;
			this.iconImage.sprite = null;
			this.countText.text = "";
			this.iconTip.tips.itemId = 0;
			this.iconTip.tips.itemCount = 0;
			this.iconTip.tips.itemInc = 0;
			this.iconTip.tips.type = UIButton.ItemTipType.Item;
			this.iconTip.data = 0;
			base.gameObject.SetActive(false);
			this.Refresh();
			return;
		}
		// Icon and tip are rebuilt only when the id changes, so repeated calls with the same id
		// just refresh.
		if (this.itemId != id)
		{
			base.gameObject.SetActive(true);
			this.itemId = id;
			this.iconTip.tips.itemId = id;
			this.iconTip.tips.itemCount = 0;
			this.iconTip.tips.itemInc = 0;
			this.iconTip.tips.type = UIButton.ItemTipType.Item;
			this.iconTip.data = id;
			ItemProto itemProto = LDB.items.Select(id);
			this.iconImage.sprite = ((itemProto != null) ? itemProto.iconSprite : null);
			this.countText.text = "";
		}
		this.Refresh();
	}

	private void Refresh()
	{
		if (this.itemId != 0 && GameMain.mainPlayer != null)
		{
			int count = GameMain.mainPlayer.mecha.lab.itemPoints.GetCount(this.itemId);
			// Counts are held in 3600ths of an item. For example, count 9000 gives 2 whole items
			// and a fraction of 0.5, since 0.00027777778 is about 1/3600.
			int num = count / 3600;
			float num2 = 0.00027777778f * (float)count - (float)num;
			float fillAmount = this.percentImage.fillAmount;
			// The bar moves only on changes over 0.01, but it snaps to exactly 0 or 1 so it never
			// rests just short of empty or full.
			if (Mathf.Abs(fillAmount - num2) > 0.01)
			{
				this.percentImage.fillAmount = num2;
			}
			else if (fillAmount != 0f && num2 == 0f)
			{
				this.percentImage.fillAmount = 0f;
			}
			else if (fillAmount != 1f && num2 == 1f)
			{
				this.percentImage.fillAmount = 1f;
			}
			string text = num.ToString();
			Color color = this.countText.color;
			TechProto techProto = LDB.techs.Select(GameMain.history.currentTech);
			int num6 = -1;
			if (techProto != null)
			{
				TechState techState = GameMain.history.TechState(techProto.ID);
				int num3 = -1;
				for (int i = 0; i < techProto.Items.Length; i++)
				{
					if (techProto.Items[i] == this.itemId)
					{
						num3 = i;
						break;
					}
				}
				num6 = num3;
				if (num3 >= 0)
				{
					// Remaining need is this item's points per hash times the hashes not yet
					// uploaded. For example, 3600 × 10 = 36000 shows as "/ 10", and the warning
					// colour is used while that need exceeds the stored count.
					long num4 = techProto.ItemPoints[num3] * (long)(techState.hashNeeded - techState.hashUploaded);
					if (num4 > 0L)
					{
						long num5 = num4 / 3600L;
						text = num.ToString() + " / " + num5.ToString();
						if (num4 > (long)count)
						{
							color = this.warningColor;
						}
						else
						{
							color = this.normalColor;
						}
					}
				}
				else
				{
					color = this.normalColor;
				}
			}
			else
			{
				color = this.normalColor;
			}
			// Text and colour are written only when they change.
			if (!text.Equals(this.countText.text))
			{
				this.countText.text = text;
			}
			if (this.countText.color != color)
			{
				this.countText.color = color;
			}
			// Without auto-manage, being used by the current tech does not keep the row alive.
			if (!GameMain.history.autoManageLabItems)
			{
				num6 = -1;
			}
			// A row that holds nothing and is not needed by the tech removes itself.
			if (count <= 0 && num6 == -1)
			{
				UnityEngine.Object.Destroy(base.gameObject);
				return;
			}
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void Update()
	{
		this.Refresh();
		this.y = Lerp.Tween(this.y, this.yTarget, 15f);
		Vector2 vector = new Vector2(this.trans.anchoredPosition.x, Mathf.Round(this.y));
		// The row moves only when the change is over about 0.49 units (the square root of 0.24),
		// and y is rounded to whole units.
		if ((vector - this.trans.anchoredPosition).sqrMagnitude > 0.24)
		{
			this.trans.anchoredPosition = vector;
		}
	}

	private void OnItemIconClick(int obj)
	{
		// Clicks carrying a non-positive id are ignored.
		if (obj > 0)
		{
			// A second click on the same item within 0.33 s of game time counts as a double-click.
			if (obj == this.dblClickObj && GameMain.gameTime - this.dblClickTime < 0.33000001311302185)
			{
				this.dblClickObj = 0;
				this.dblClickTime = 0.0;
				if (GameMain.history.ItemUnlocked(obj))
				{
					UIRoot.instance.uiGame.FocusOnReplicate(obj);
				}
				else
				{
					ItemProto itemProto = LDB.items.Select(obj);
					if (itemProto != null)
					{
						UIRealtimeTip.Popup(itemProto.name + Localization.Translate("尚未解锁"), true, 0);
					}
				}
			}
			this.dblClickObj = obj;
			this.dblClickTime = GameMain.gameTime;
		}
	}

	[SerializeField]
	public RectTransform trans;

	[SerializeField]
	public Image iconImage;

	[SerializeField]
	public Text countText;

	[SerializeField]
	public UIButton iconTip;

	[SerializeField]
	public Image percentImage;

	[SerializeField]
	public Color warningColor;

	[SerializeField]
	public Color normalColor;

	/// <summary>
	/// Vertical target assigned by the panel; y eases toward it.
	/// </summary>
	[NonSerialized]
	public float yTarget;

	private float y;

	[NonSerialized]
	public int itemId;

	/// <summary>
	/// Game time of the previous click, used to detect a double-click.
	/// </summary>
	private double dblClickTime;

	private int dblClickObj;
}
