/*
 * Implements a Unity combo box that shows the current entry either in an editable input field or
 * in a read-only text label, above a drop-down list of button rows built from Items. The text and
 * itemIndex setters both call Translate first and then update _itemIndex and m_Input.text. They
 * copy that text into m_Text, raise onItemIndexChange only when the index changed, and can resize
 * m_AutoWidthTrans. Each frame Update calls SetState, which syncs visibility, resizes the pooled
 * row buttons through UpdateItems and lays out rows and the highlight while open. Row clicks reach
 * OnSelect with the row's UIData index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using EventSystem = UnityEngine.EventSystems.EventSystem;

public class UIComboBox : MonoBehaviour
{

    public int ItemPadding = 3;
    public int ItemHeight = 20;
    public int DropDownCount = 8;
    public bool DoubleClickChange = false;
    public bool CanInput = true;
    public bool InitItemIndexSelf = true;
    public int StartItemIndex = -1;
    public bool parentSibling = false;
    public bool mouseWheelScroll = false;

    /// <summary>
    /// Holds -1 when no entry is selected or the text matches no entry.
    /// </summary>
    int _itemIndex = -1;
    public string text
    {
        get
        {
            return m_Input.text;
        }
        set
        {
            // Translating first means value is compared against the already localized entries.
            Translate();
            int curIndex = _itemIndex;
            _itemIndex = -1;
            // Takes the first exact match, so duplicate entries resolve to the lowest index, and a
            // miss leaves -1.
            for (int i = 0; i < Items.Count; i++)
                if (Items[i] == value)
                {
                    _itemIndex = i;
                    break;
                }
            // With input allowed, unmatched free text is kept; otherwise an unmatched value clears
            // the field.
            if (CanInput)
                m_Input.text = value;
            else
            {
                if (_itemIndex == -1)
                    m_Input.text = "";
                else
                    m_Input.text = value;
            }
            // Fires only when the resolved index differs, so new text mapping to the same index
            // raises nothing.
            if (_itemIndex != curIndex)
                onItemIndexChange.Invoke();
            m_Text.text = m_Input.text;

            if (autoWidth && m_AutoWidthTrans != null)
            {
                // Rounds the width to an even number: a preferred width of 57 plus 22 gives 79,
                // halved to 39.5, rounded to 40, doubled to 80.
                m_AutoWidthTrans.sizeDelta = new Vector2(Mathf.Round((m_Text.preferredWidth + autoWidthAdd) / 2) * 2, m_AutoWidthTrans.sizeDelta.y);
            }
        }
    }
    public int itemIndex
    {
        get
        {
            return _itemIndex;
        }
        set
        {
            Translate();
            int curIndex = _itemIndex;
            // Negative or too-large values both become -1 and clear the text; with 3 items, 5
            // becomes -1.
            if (value < 0)
                _itemIndex = -1;
            else if (value < Items.Count)
            {
                _itemIndex = value;
            }
            else
                _itemIndex = -1;
            if (_itemIndex < 0)
                m_Input.text = "";
            else
                m_Input.text = Items[_itemIndex];

            if (_itemIndex != curIndex)
                onItemIndexChange.Invoke();
            m_Text.text = m_Input.text;

            if (autoWidth && m_AutoWidthTrans != null)
            {
                m_AutoWidthTrans.sizeDelta = new Vector2(Mathf.Round((m_Text.preferredWidth + autoWidthAdd) / 2) * 2, m_AutoWidthTrans.sizeDelta.y);
            }
        }
    }
    [SerializeField]
    public InputField m_Input = null;
    [SerializeField]
    public Text m_Text = null;
    [SerializeField]
    public RectTransform m_DropDownList = null;
    [SerializeField]
    public RectTransform m_DropDownContent = null;
    [SerializeField]
    public Text m_EmptyItemRes = null;
    [SerializeField]
    public Button m_ListItemRes = null;
    [SerializeField]
    public Image m_SelectionBG = null;
    [SerializeField]
    public Scrollbar m_Scrollbar = null;

    /// <summary>
    /// OnPopButtonClick flips this field directly, and SetState reads it every frame to show or
    /// hide the list.
    /// </summary>
    bool _isDroppedDown = false;
    public bool isDroppedDown
    {
        get
        {
            return _isDroppedDown;
        }
        set
        {
            _isDroppedDown = value;
        }
    }

    /// <summary>
    /// Pooled row buttons; UpdateItems keeps their count equal to Items.Count, and button i shows
    /// Items[i].
    /// </summary>
    List<Button> ItemButtons = new List<Button>();

    /// <summary>
    /// Time of the last pop-button click, reset to -1 after a double click so a third quick click
    /// starts a new pair.
    /// </summary>
    float lastClickTime = -1;

    public List<string> Items = new List<string>();
    public List<int> ItemsData = new List<int>();

    /// <summary>
    /// Makes Translate run only once; entries added later are left as given unless this flag is
    /// cleared.
    /// </summary>
    public bool translated = false;
    public bool autoWidth = false;
    [SerializeField]
    public RectTransform m_AutoWidthTrans = null;
    public int autoWidthAdd = 22;

    void Translate()
    {
        if (!translated)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i] = Localization.Translate(Items[i]);
            }
            translated = true;
        }
    }

    private void Awake()
    {
        Translate();
    }

    /// <summary>
    /// Runs after Awake, so StartItemIndex selects among translated entries; the default -1 selects
    /// nothing.
    /// </summary>
    void Start()
    {
        if (InitItemIndexSelf)
            itemIndex = StartItemIndex;

        SetState();
    }

    /// <summary>
    /// Closes the list so it is not shown open again when the object is re-enabled.
    /// </summary>
    private void OnDisable()
    {
        isDroppedDown = false;
        m_DropDownList.gameObject.SetActive(isDroppedDown);
    }

    void Update()
    {
        SetState();
        if (mouseWheelScroll && isDroppedDown)
        {
            // With 12 items, 8 visible rows and a row height of 20, content can scroll 80 units;
            // fewer items than rows gives 0.
            float maxScroll = (Items.Count - DropDownCount) * ItemHeight;
            if (maxScroll < 0)
                maxScroll = 0;
            // The wheel value is scaled by ten rows and negated, then clamped to 0..maxScroll.
            Vector2 pos = m_DropDownContent.anchoredPosition + new Vector2(0, VFInput.inScrollMouseWheel * ItemHeight * -10f);
            pos.y = Mathf.Clamp(pos.y, 0, maxScroll);
            m_DropDownContent.anchoredPosition = pos;
        }
    }

    public void UpdateItems()
    {
        if (Items.Count < ItemButtons.Count)
        {
            // Destroys surplus buttons before trimming the list so no removed button stays in the
            // scene.
            for (int i = Items.Count; i < ItemButtons.Count; i++)
                if (ItemButtons[i] != null)
                    Destroy(ItemButtons[i].gameObject);
            ItemButtons.RemoveRange(Items.Count, ItemButtons.Count - Items.Count);
        }
        else if (Items.Count > ItemButtons.Count)
        {
            for (int i = ItemButtons.Count; i < Items.Count; i++)
            {
                // Clones the row template, which must carry a UIData whose index OnSelect later
                // uses to pick the entry.
                Button itemTmp = GameObject.Instantiate(m_ListItemRes);
                itemTmp.GetComponent<UIData>().index = i;
                itemTmp.transform.SetParent(m_DropDownContent.transform, false);
                RectTransform newItem = itemTmp.transform as RectTransform;
                RectTransform rawItem = m_ListItemRes.transform as RectTransform;
                // Copies the template's rect values so every clone starts with the template's
                // layout.
                newItem.localPosition = rawItem.localPosition;
                newItem.offsetMax = rawItem.offsetMax;
                newItem.offsetMin = rawItem.offsetMin;
                newItem.sizeDelta = rawItem.sizeDelta;
                ItemButtons.Add(itemTmp);
                itemTmp.gameObject.SetActive(true);
            }
        }
    }

    void SetState()
    {
        // Mirrors the input text into the label every frame, then shows whichever of the two
        // CanInput selects.
        m_Text.text = m_Input.text;
        m_Input.gameObject.SetActive(CanInput);
        m_Text.gameObject.SetActive(!CanInput);

        UpdateItems();

        m_DropDownList.gameObject.SetActive(isDroppedDown);
        if (isDroppedDown)
        {
            // With 12 items, height 20 and padding 3, content is 246 tall and the list 166 (8
            // rows); an empty list still reserves one row for the placeholder.
            m_DropDownContent.sizeDelta = new Vector2(m_DropDownContent.sizeDelta.x, Mathf.Max(Items.Count, 1) * ItemHeight + 2 * ItemPadding);
            m_DropDownList.sizeDelta = new Vector2(m_DropDownList.sizeDelta.x, Mathf.Max(Mathf.Min(Items.Count, DropDownCount), 1) * ItemHeight + 2 * ItemPadding);
            m_EmptyItemRes.gameObject.SetActive(Items.Count == 0);
            m_Scrollbar.gameObject.SetActive(Items.Count > DropDownCount);
            for (int i = 0; i < Items.Count; i++)
            {
                // Row i sits i rows plus the top padding below the content top, e.g. row 2 at -43.
                int pos = (i * ItemHeight + ItemPadding);
                RectTransform curItemTrans = ItemButtons[i].transform as RectTransform;
                Vector2 cp = curItemTrans.anchoredPosition;
                cp.y = -pos;
                curItemTrans.anchoredPosition = cp;
                curItemTrans.sizeDelta = new Vector2(curItemTrans.sizeDelta.x, ItemHeight);
                ItemButtons[i].GetComponentInChildren<Text>().text = Items[i];
            }
            m_SelectionBG.gameObject.SetActive(itemIndex >= 0);
            // Places the highlight at the same offset as the selected row.
            m_SelectionBG.rectTransform.anchoredPosition = new Vector2(m_SelectionBG.rectTransform.anchoredPosition.x, -(itemIndex * ItemHeight + ItemPadding));
            m_SelectionBG.rectTransform.sizeDelta = new Vector2(m_SelectionBG.rectTransform.sizeDelta.x, ItemHeight);

            // A click whose selected object is not under this combo box closes the list; otherwise
            // the selection is cleared.
            if (Input.GetMouseButtonDown(0))
            {
                if (EventSystem.current.currentSelectedGameObject.FindInParents<UIComboBox>() != this)
                    isDroppedDown = false;
                else
                    EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }
    public void OnPopButtonClick()
    {
        // When opening, scrolling is deferred with a zero-delay Invoke, and this object or its
        // parent is moved last so it draws above its siblings.
        _isDroppedDown = !_isDroppedDown;
        if (_isDroppedDown)
        {
            Invoke("RepositionContent", 0);
            if (parentSibling && transform.parent != null)
                transform.parent.SetAsLastSibling();
            else
                transform.SetAsLastSibling();
        }
        // Two clicks within 0.25 seconds count as a double click; each click still toggles the
        // list.
        if (Mathf.Abs(Time.time - lastClickTime) < 0.25f)
        {
            OnPopButtonDoubleClick();
            lastClickTime = -1;
        }
        else
            lastClickTime = Time.time;
    }

    public void OnPopButtonDoubleClick()
    {
        // Steps forward and wraps: with 3 items, 2 becomes 0, and -1 becomes 0.
        if (DoubleClickChange && Items.Count > 0)
            itemIndex = (itemIndex + 1) % Items.Count;
    }

    [System.Serializable]
    public class SubmitEvent : UnityEvent<string>
    {
    }

    [SerializeField]
    public SubmitEvent onSubmit = new SubmitEvent();

    [System.Serializable]
    public class ChangeEvent : UnityEvent
    {
    }

    [SerializeField]
    public ChangeEvent onItemIndexChange = new ChangeEvent();

    public void OnSelect(UIData data)
    {
        itemIndex = data.index;
        onSubmit.Invoke(text);
    }

    public void OnInputSubmit(string input_text)
    {
        // The passed string is replaced by the field's current text before it is applied and
        // submitted.
        input_text = m_Input.text;
        text = input_text;
        onSubmit.Invoke(text);
    }

    private void RepositionContent()
    {
        // Scrolls the selected row to the top but clamps to the last full page: 12 items, 8
        // visible, index 10 gives 4, so y is 80; -1 gives 0.
        float scrollPos = Mathf.Clamp(itemIndex, 0, Mathf.Max(0, Items.Count - DropDownCount));
        m_DropDownContent.anchoredPosition = new Vector2(m_DropDownContent.anchoredPosition.x, scrollPos * ItemHeight);
    }
}
