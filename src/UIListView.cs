/*
 * A scrollable grid list that clones m_ItemRes for each item, keeps items and selections in order,
 * and sizes the content panel from the column, row, spacing and padding settings. Update mirrors
 * the scroll flags, reapplies the grid only when a layout setting changed, clears the selection
 * when MaxSelectionCount changes, and can switch off graphics of items scrolled out of view.
 * Clicks reach OnSelect, which goes through SelectNode and raises the click, double-click and
 * selection-change events. Every add, insert or clear, and every removal that finds an item,
 * clears the selection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class UIListView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	[SerializeField]
	public ScrollRect m_ScrollRect;
	[SerializeField]
	public GridLayoutGroup m_ContentPanel;
	[SerializeField]
	public GameObject m_Corner;
	[SerializeField]
	public UIData m_ItemRes;
	public RectOffset Padding;
	public bool HorzScroll = true;
	public bool VertScroll = true;
	public int ColumnCount = 1;
	public int ColumnWidth = 75;
	public int RowHeight = 75;
	public int ColumnSpacing = 3;
	public int RowSpacing = 3;
	public int MaxSelectionCount = 1;
	public bool ClickDeselect = true;
	public bool CtrlMultiSelect = true;
	[System.NonSerialized]
	List<UIData> Items = new List<UIData>();
	/// <summary>
	/// Ordered oldest first, so the last entry is the most recent pick returned by LastSelectedNode
	/// and GetLastSelected.
	/// </summary>
	[System.NonSerialized]
	List<UIData> Selections = new List<UIData>();
	public int ItemCount { get { return Items.Count; } }
	public int SelectionCount { get { return Selections.Count; } }

	public T GetItem<T>(int index) where T : Component
	{
		if (index < 0) { return null; }
		if (index >= Items.Count) { return null; }
		var a = Items[index].com_data;
		if (a == null) { return null; }
		return a as T;
	}
	public UIData GetItemNode(int index)
	{
		if (index < 0) { return null; }
		if (index >= Items.Count) { return null; }
		return Items[index];
	}
	/// <summary>
	/// Unlike GetItemNode there is no range check, so the index must be below SelectionCount or the
	/// list indexer throws.
	/// </summary>
	public UIData GetSelectedNodeAtIndex(int index)
	{
		return Selections[index];
	}
	public T GetSelectedAtIndex<T>(int index) where T : Component
	{
		var a = Selections[index].com_data;
		if (a == null) { return null; }
		return a as T;
	}
	public UIData LastSelectedNode { get { if (Selections.Count > 0) { return Selections[Selections.Count - 1]; } return null; } }
	public T GetLastSelected<T>() where T : Component { if (Selections.Count > 0) { var a = Selections[Selections.Count - 1].com_data; if (a != null) { return a as T; } } return null; }
	/// <summary>
	/// Matches items by component reference, so every item holding t is changed; a null t clears
	/// the whole selection.
	/// </summary>
	public void Select<T>(T t, bool select = true) where T : Component
	{
		if (t != null)
		{
			foreach (var i in Items)
			{
				if (i.com_data == t)
				{
					SelectNode(i, select);
				}
			}
		}
		else { ClearSelection(); }
	}


	/// <summary>
	/// ColumnCount is clamped to at least 1, so it never matches -1 and the first Update always
	/// calls SetGrid.
	/// </summary>
	int _lastColumnCount = -1;
	int _lastColumnWidth = -1;
	int _lastRowHeight = -1;
	int _lastColumnSpacing = -1;
	int _lastRowSpacing = -1;
	int _lastMaxSelectionCount = -100;
	void Start()
	{
		_lastPadding = new RectOffset(-1, -1, -1, -1);
		// Copied here so the first Update does not clear the selection.
		_lastMaxSelectionCount = MaxSelectionCount;
		// e.g. RowHeight 75 and top padding 0 give (75 + 0) * 0.5 - 2 = 35.5.
		m_ScrollRect.scrollSensitivity = ((RowHeight + Padding.top) * 0.5f - 2);
	}
	/// <summary>
	/// Shared by every list view: an enter sets it to 1 rather than adding, each exit or disable
	/// subtracts 1 and can take it below zero, and PointerInAnyListView only checks for a positive
	/// value.
	/// </summary>
	static int _pointerInCounter = 0;
	public static bool PointerInAnyListView
	{
		get { return _pointerInCounter > 0; }
	}
	public void OnPointerEnter(PointerEventData pointer) { _pointerInCounter = 1; }
	public void OnPointerExit(PointerEventData pointer) { _pointerInCounter--; }
	void OnDisable() { _pointerInCounter--; }

	RectOffset _lastPadding;
	void Update()
	{
		if (m_ScrollRect.horizontalScrollbar != null) { m_ScrollRect.horizontalScrollbar.gameObject.SetActive(HorzScroll); }
		if (m_ScrollRect.verticalScrollbar != null) { m_ScrollRect.verticalScrollbar.gameObject.SetActive(VertScroll); }
		m_ScrollRect.horizontal = HorzScroll; m_ScrollRect.vertical = VertScroll;
		if (m_Corner) { m_Corner.SetActive(HorzScroll && VertScroll); }

		ColumnCount = Mathf.Clamp(ColumnCount, 1, 32);

		if (
			_lastPadding.left != Padding.left || _lastPadding.right != Padding.right || _lastPadding.top != Padding.top || _lastPadding.bottom != Padding.bottom ||
			_lastColumnCount != ColumnCount || _lastColumnWidth != ColumnWidth || _lastRowHeight != RowHeight ||
			_lastColumnSpacing != ColumnSpacing || _lastRowSpacing != RowSpacing
			)
		{
			SetGrid();
			_lastPadding.left = Padding.left; _lastPadding.right = Padding.right; _lastPadding.top = Padding.top; _lastPadding.bottom = Padding.bottom;
			_lastColumnCount = ColumnCount; _lastColumnWidth = ColumnWidth; _lastRowHeight = RowHeight; _lastColumnSpacing = ColumnSpacing; _lastRowSpacing = RowSpacing;
		}
		if (MaxSelectionCount != _lastMaxSelectionCount)
		{
			ClearSelection();
			_lastMaxSelectionCount = MaxSelectionCount;
		}

		if (CullOutsideItems)
		{
			RectTransform parent = m_ContentPanel.transform.parent as RectTransform;
			RectTransform content = m_ContentPanel.transform as RectTransform;
			float parentWidth = parent.rect.width;
			float parentHeight = parent.rect.height;
			foreach (var i in Items)
			{
				RectTransform child = i.transform as RectTransform;
				// Item offsets are shifted by the content offset so each item is tested against
				// the viewport, x from 0 to its width and y from 0 down to minus its height; with
				// a 300-high viewport an item whose top lands at -310 is hidden.
				bool show = child.offsetMax.x + content.offsetMin.x > 0 && child.offsetMin.x + content.offsetMin.x < parentWidth &&
				child.offsetMin.y + content.offsetMax.y < 0 && child.offsetMax.y + content.offsetMax.y > -parentHeight;
				Graphic[] graphics = null;
				// Graphics, inactive children included, are gathered once per item and reused on
				// later frames.
				if (_fastCull.ContainsKey(i))
				{
					graphics = _fastCull[i];
				}
				else
				{

					graphics = i.GetComponentsInChildren<Graphic>(true);
					_fastCull.Add(i, graphics);
				}
				foreach (var j in graphics) { j.enabled = show; }
			}
		}
	}
	Dictionary<UIData, Graphic[]> _fastCull = new Dictionary<UIData, Graphic[]>();

	public T AddItem<T>() where T : Component
	{
		var t = AddItemDefault().com_data;
		if (t == null) { return null; }
		return t as T;
	}

	/// <summary>
	/// The index is clamped to 0..ItemCount, so -5 inserts at the front and a too-large index
	/// appends.
	/// </summary>
	public T InsertItem<T>(int index) where T : Component
	{
		if (index < 0) { index = 0; }
		if (index > Items.Count) { index = Items.Count; }
		var t = InsertItemDefault(index).com_data;
		if (t == null) { return null; }
		return t as T;
	}

	public bool RemoveAt(int index)
	{
		if (index >= 0 && index < Items.Count)
		{
			if (Items[index] != null) { Destroy(Items[index].gameObject); }
			Items.RemoveAt(index);
			ReorderItemIndex();
			ClearSelection();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Both ends are clamped to 0..ItemCount and end is exclusive: begin 2, end 5 removes items 2,
	/// 3 and 4; begin after end returns false, while begin equal to end removes nothing yet still
	/// clears the selection.
	/// </summary>
	public bool RemoveRange(int begin, int end)
	{
		if (begin < 0) { begin = 0; }
		if (begin > ItemCount) { begin = ItemCount; }
		if (end < 0) { end = 0; }
		if (end > ItemCount) { end = ItemCount; }
		int len = end - begin;
		if (len < 0) { return false; }
		for (int i = 0; i < len; i++)
		{
			if (Items[begin] != null) { Destroy(Items[begin].gameObject); }
			Items.RemoveAt(begin);
		}
		ReorderItemIndex();
		ClearSelection();
		return true;
	}

	public bool Remove(Component com)
	{
		if (com != null)
		{
			bool found = false;
			// i only advances when nothing was removed, since RemoveAt shifts the next item into
			// slot i.
			for (int i = 0; i < Items.Count;)
			{
				if (Items[i] != null && Items[i].com_data == com)
				{
					Destroy(Items[i].gameObject); Items.RemoveAt(i);
					found = true;
				}
				else { i++; }
			}
			if (found)
			{
				ReorderItemIndex();
				ClearSelection();
			}
			return found;
		}
		return false;
	}

	/// <summary>
	/// Destroy takes effect later in the frame, but Items is emptied at once, so ItemCount is 0
	/// right after Clear.
	/// </summary>
	public void Clear()
	{
		for (int i = 0; i < Items.Count; i++)
		{
			if (Items[i] != null) { Destroy(Items[i].gameObject); }
		}
		Items.Clear();
		ClearSelection();
		ReorderItemIndex();
	}

	/// <summary>
	/// Makes each item's index and sibling order match its list position, puts m_ItemRes right
	/// after the last item, then resizes the content panel.
	/// </summary>
	void ReorderItemIndex()
	{
		for (int i = 0; i < Items.Count; i++)
		{
			Items[i].index = i;
			Items[i].transform.SetSiblingIndex(i);
		}
		m_ItemRes.transform.SetSiblingIndex(Items.Count);
		ResizeContentPanel();
	}

	public UIData AddItemDefault()
	{
		var p = Instantiate(m_ItemRes);
		p.index = Items.Count;
		p.transform.SetParent(m_ContentPanel.transform, false);
		var newRect = p.transform as RectTransform;
		var tmpRect = m_ItemRes.transform as RectTransform;
		newRect.localPosition = tmpRect.localPosition;
		newRect.localScale = tmpRect.localScale;
		newRect.offsetMax = tmpRect.offsetMax;
		newRect.offsetMin = tmpRect.offsetMin;
		newRect.sizeDelta = tmpRect.sizeDelta;
		Items.Add(p);
		// Activated explicitly, so the clone shows even when m_ItemRes itself is inactive.
		p.gameObject.SetActive(true);
		p.transform.SetAsLastSibling();
		m_ContentPanel.CalculateLayoutInputHorizontal();
		m_ContentPanel.CalculateLayoutInputVertical();
		ResizeContentPanel();
		ClearSelection();
		return p;
	}

	public UIData InsertItemDefault(int index)
	{
		if (index < 0) { index = 0; }
		if (index > Items.Count) { index = Items.Count; }
		var p = Instantiate(m_ItemRes);
		// Temporary value; ReorderItemIndex below sets the real position after the insert.
		p.index = Items.Count;
		p.transform.SetParent(m_ContentPanel.transform, false);
		var newRect = p.transform as RectTransform;
		var tmpRect = m_ItemRes.transform as RectTransform;
		newRect.localPosition = tmpRect.localPosition;
		newRect.offsetMax = tmpRect.offsetMax;
		newRect.offsetMin = tmpRect.offsetMin;
		newRect.sizeDelta = tmpRect.sizeDelta;
		Items.Insert(index, p);
		p.gameObject.SetActive(true);
		ReorderItemIndex();
		m_ContentPanel.CalculateLayoutInputHorizontal();
		m_ContentPanel.CalculateLayoutInputVertical();
		ResizeContentPanel();
		ClearSelection();
		return p;
	}

	public void SetGrid()
	{
		ResizeContentPanel();
		m_ContentPanel.padding = new RectOffset(Padding.left, Padding.right, Padding.top, Padding.bottom);
		m_ContentPanel.cellSize = new Vector2(ColumnWidth, RowHeight);
		m_ContentPanel.spacing = new Vector2(ColumnSpacing, RowSpacing);
		m_ContentPanel.CalculateLayoutInputHorizontal();
		m_ContentPanel.CalculateLayoutInputVertical();
	}

	/// <summary>
	/// Rows round up: 7 items in 3 columns give (6 / 3) + 1 = 3 rows, and with default sizes and no
	/// padding a height of (75 + 3) * 3 - 3 = 231. Zero items still give one row, as -1 / 3 is 0 in
	/// integer division.
	/// </summary>
	void ResizeContentPanel()
	{
		ColumnCount = Mathf.Clamp(ColumnCount, 1, 32);
		int itemCount = Items.Count;
		itemCount = ((itemCount - 1) / ColumnCount) + 1;
		RectTransform rect = m_ContentPanel.transform as RectTransform;
		rect.sizeDelta = new Vector2(Padding.left + Padding.right + ((ColumnWidth + ColumnSpacing) * ColumnCount) - ColumnSpacing, Padding.top + Padding.bottom + ((RowHeight + RowSpacing) * itemCount) - RowSpacing);
		rect.anchoredPosition = new Vector2(0, 0);
	}

	public void RepositionContentPanel(float invoketime = 0.01f)
	{
		AvoidInertia();
		// Invoke finds ResizeContentPanel by its name string, so renaming it breaks this call
		// without a compile error; the same holds for ResumeInertia below.
		Invoke("ResizeContentPanel", invoketime);
	}

	public void AvoidInertia(float resume_time = 1f)
	{
		m_ScrollRect.inertia = false;
		Invoke("ResumeInertia", resume_time);
	}

	void ResumeInertia()
	{
		m_ScrollRect.inertia = true;
	}

	/// <summary>
	/// onSelectionChange fires only if something was selected; resetting _lastSelNode keeps the
	/// next click from counting as a double-click.
	/// </summary>
	public void ClearSelection()
	{
		foreach (var i in Selections)
		{
			i.selected = false;
		}
		_lastSelNode = null;
		if (Selections.Count > 0)
		{
			Selections.Clear();
			onSelectionChange.Invoke();
		}
	}

	/// <summary>
	/// Drops the oldest selection without raising onSelectionChange, which SelectNode raises
	/// afterwards.
	/// </summary>
	void DeselectFirstSelection()
	{
		if (Selections.Count > 0)
		{
			Selections[0].selected = false;
			Selections.RemoveAt(0);
		}
	}

	public void SelectNode(UIData node, bool select = true)
	{
		if (node == null) { return; }
		if (node.selected == select) { return; }
		// A limit of 0 turns selection off: any existing selection is cleared and nothing is
		// added.
		if (MaxSelectionCount == 0)
		{
			if (Selections.Count != 0) { ClearSelection(); }
			return;
		}
		if (select)
		{
			if (!Selections.Contains(node))
			{
				// Without the Ctrl requirement, or with Ctrl held, the node is added, dropping the
				// oldest at the limit: limit 2 with A and B selected plus C leaves B and C. A
				// negative limit never equals Count, so additions are unbounded; otherwise a plain
				// click replaces the selection.
				if (CtrlMultiSelect == false || VFInput.control)
				{
					if (Selections.Count == MaxSelectionCount) { DeselectFirstSelection(); }
					Selections.Add(node);
				}
				else
				{
					foreach (var i in Selections)
					{
						i.selected = false;
					}
					Selections.Clear();
					Selections.Add(node);
				}
			}
		}
		else
		{
			Selections.Remove(node);
		}
		node.selected = select;

		onSelectionChange.Invoke();
	}

	UIData _lastSelNode; float _lastSelTime;
	public void OnSelect(UIData node)
	{
		if (node != null)
		{
			//select or deselect the clicked node
			if (ClickDeselect) { SelectNode(node, !node.selected); }
			else
			{
				if (!node.selected) { SelectNode(node, true); }
				else
				{
					// Reached only when ClickDeselect is off: a second click on the same selected
					// node within 0.28 s, e.g. at 1.00 s and 1.20 s, raises onDoubleClick.
					if (_lastSelNode == node && (Time.time - _lastSelTime) < 0.28f)
					{
						//double click
						onDoubleClick.Invoke();
					}
				}
			}
			onClick.Invoke();
		}
		// Recorded even for a null node, which ends a pending double-click.
		_lastSelNode = node; _lastSelTime = Time.time;
	}


	[System.Serializable]
	public class SelectEvent : UnityEvent { }
	public SelectEvent onSelectionChange;
	public SelectEvent onClick;
	public SelectEvent onDoubleClick;
	public bool CullOutsideItems = false;
}
