/*
 * Shows a stack of item-gain rows, merging repeated gains of one item into its row while that row
 * is still visible. The static Up finds the shared instance on UIRoot and gets a row from
 * CreateNode. CreateNode reuses a live row for the item, then an inactive pooled row, and
 * otherwise makes a new copy of nodePrefab. New rows go to the top of itemups. _OnUpdate eases
 * each row into its slot and updates it, and closes the panel once itemups is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIItemup : ManualBehaviour
{
	public static void Up(int itemId, int upCount)
	{
		if (GameMain.mainPlayer == null)
		{
			return;
		}
		if (UIRoot.instance == null)
		{
			return;
		}
		if (upCount <= 0)
		{
			return;
		}
		if (itemId == 1099)
		{
			return;
		}
		UIItemup itemupTips = UIRoot.instance.uiGame.itemupTips;
		bool flag;
		// The count is read after the items have been added: with 30 held and 5 gained, the row
		// counts up from 25.
		int itemCount = GameMain.mainPlayer.package.GetItemCount(itemId);
		UIItemupNode uiitemupNode = itemupTips.CreateNode(itemId, out flag);
		uiitemupNode.SetData(itemId, upCount, itemCount - upCount, itemCount);
		// A reused row keeps its place in the stack; only a new row goes to the top.
		if (!flag)
		{
			itemupTips.itemups.Insert(0, uiitemupNode);
			UIRoot.instance.uiGame.itemupTips.transform.SetAsLastSibling();
		}
		if (!itemupTips.active)
		{
			itemupTips._Open();
		}
	}

	public static void ForceResetAllGets()
	{
		if (GameMain.mainPlayer == null)
		{
			return;
		}
		if (UIRoot.instance == null)
		{
			return;
		}
		UIItemup itemupTips = UIRoot.instance.uiGame.itemupTips;
		foreach (UIItemupNode uiitemupNode in itemupTips.itemups)
		{
			uiitemupNode.ForceResetGetCount();
		}
	}

	public void Remove(UIItemupNode node)
	{
		this.itemups.Remove(node);
	}

	protected override void _OnCreate()
	{
		this.pool = new List<UIItemupNode>(20);
		this.itemups = new List<UIItemupNode>(20);
	}

	protected override void _OnFree()
	{
		while (this.itemups.Count > 0)
		{
			UIItemupNode uiitemupNode = this.itemups[0];
			uiitemupNode._Free();
			this.Remove(uiitemupNode);
		}
	}

	protected override void _OnUpdate()
	{
		if (this.itemups.Count == 0)
		{
			this._Close();
			return;
		}
		for (int i = 0; i < this.itemups.Count; i++)
		{
			// Row i heads to y = i * 52, closing a quarter of the remaining gap each frame.
			this.itemups[i].trans.anchoredPosition = Vector2.Lerp(this.itemups[i].trans.anchoredPosition, new Vector2(0f, (float)(i * 52)), 0.25f);
			this.itemups[i]._Update();
		}
	}

	private UIItemupNode CreateNode(int itemId, out bool exist)
	{
		exist = false;
		for (int i = 0; i < this.itemups.Count; i++)
		{
			// Rows that have started fading are skipped, so a new gain starts a fresh row.
			if (!this.itemups[i].fadeOutCalled && this.itemups[i].itemId == itemId)
			{
				exist = true;
				return this.itemups[i];
			}
		}
		for (int j = 0; j < this.pool.Count; j++)
		{
			if (this.pool[j] != null && !this.pool[j].active)
			{
				this.pool[j]._Init(null);
				this.pool[j]._Open();
				return this.pool[j];
			}
		}
		UIItemupNode uiitemupNode = UnityEngine.Object.Instantiate<UIItemupNode>(this.nodePrefab, this.nodePrefab.transform.parent);
		uiitemupNode._Create();
		uiitemupNode._Init(null);
		uiitemupNode._Open();
		for (int k = 0; k < this.pool.Count; k++)
		{
			if (this.pool[k] == null)
			{
				this.pool[k] = uiitemupNode;
				return uiitemupNode;
			}
		}
		this.pool.Add(uiitemupNode);
		return uiitemupNode;
	}

	public UIItemupNode nodePrefab;

	private List<UIItemupNode> pool;

	private List<UIItemupNode> itemups;

	private const int kNodeHeight = 52;
}
