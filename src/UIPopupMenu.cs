/*
 * Lays out a vertical popup menu from its button children and shows or hides it. SetState stacks
 * each active child that has a UIPopupMenuButton downward by that button's ButtonHeight, fits the
 * group inside Padding and sets this panel's height to match. Update runs SetState every frame,
 * but it only acts in the editor with EditorMode on unless a caller passes true. Collapse records
 * the time it hides the panel, and Expand ignores requests that come too soon after. AddMenuButton
 * clones the prefab into the group and lays the menu out again.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class UIPopupMenu : MonoBehaviour
{
    [SerializeField]
    public RectTransform m_ButtonGroup;

    [SerializeField]
    public UIPopupMenuButton m_MenuButtonPrefab;

    public bool FixedMenu; // show menu all time
    public RectOffset Padding;
    public bool EditorMode = true;
    public string AddMenuButtonName = "";
    public bool AddMenuButtonNow;


    /// <summary>
    /// Time of the last Collapse, read by Expand to refuse reopening within 0.01 seconds of it.
    /// </summary>
    private float CollapseTime;

    public void Collapse()
    {
        CollapseTime = Time.time;
        this.gameObject.SetActive(false);
    }

    public void Expand()
    {
        if (Time.time - CollapseTime > 0.01f)
        {
            this.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Returns, in sibling order, only children that are active themselves (activeSelf) and carry a
    /// UIPopupMenuButton; an empty group gives an empty array.
    /// </summary>
    public UIPopupMenuButton[] GetChildButtons()
    {
        List<UIPopupMenuButton> btns = new List<UIPopupMenuButton>();
        for (int i = 0; i < m_ButtonGroup.transform.childCount; i++)
        {
            Transform trans_child = m_ButtonGroup.transform.GetChild(i);
            if (trans_child.gameObject.activeSelf)
            {
                UIPopupMenuButton btn = trans_child.GetComponent<UIPopupMenuButton>();
                if (btn != null)
                {
                    btns.Add(btn);
                }
            }
        }
        return btns.ToArray();
    }
    void Start()
    {

    }

    void Update()
    {
        SetState(false);
        // Editor hook: ticking AddMenuButtonNow in the Inspector adds one button named
        // AddMenuButtonName, and clearing the flag first makes it fire only once.
        if (AddMenuButtonNow && !Application.isPlaying)
        {
            AddMenuButtonNow = false;
            AddMenuButton(AddMenuButtonName);
        }
    }

    public void SetState(bool runtime = false)
    {
        if (runtime || (!Application.isPlaying && EditorMode))
        {
            // Running total of stacked heights; e.g. two buttons of height 30 land at y 0 and -30,
            // leaving height 60.
            int height = 0;
            for (int i = 0; i < m_ButtonGroup.transform.childCount; i++)
            {
                Transform trans_child = m_ButtonGroup.transform.GetChild(i);
                if (trans_child.gameObject.activeSelf)
                {
                    UIPopupMenuButton btn = trans_child.GetComponent<UIPopupMenuButton>();
                    if (btn != null)
                    {
                        RectTransform trans_btn = btn.transform as RectTransform;
                        trans_btn.anchoredPosition = new Vector2(trans_btn.anchoredPosition.x, -height);
                        height += btn.ButtonHeight;
                    }
                }
            }

            m_ButtonGroup.offsetMin = new Vector2(Padding.left, Padding.bottom);
            m_ButtonGroup.offsetMax = new Vector2(-Padding.right, -Padding.top);

            RectTransform trans = this.transform as RectTransform;
            // The panel never gets shorter than 10 plus the vertical padding, even with no
            // buttons.
            trans.sizeDelta = new Vector2(trans.sizeDelta.x, Mathf.Max(10, height) + Padding.top + Padding.bottom);
        }
    }

    public UIPopupMenuButton AddMenuButton(string name)
    {
        UIPopupMenuButton btn = GameObject.Instantiate(m_MenuButtonPrefab);
        btn.transform.SetParent(m_ButtonGroup.transform, false);
        btn.gameObject.name = name;
        btn.ButtonText = name;
        btn.m_ParentMenu = this;
        RectTransform btn_trans = btn.transform as RectTransform;
        // Gives the new button a 30-unit-tall rect below the top anchor; SetState later places it
        // by ButtonHeight.
        btn_trans.offsetMin = new Vector2(0, -30);
        btn_trans.offsetMax = new Vector2(0, 0);
        btn.gameObject.SetActive(true);
        btn.SetState(false);
        // Relays out at once, but only in edit mode with EditorMode on, since Update calls
        // SetState(false).
        Update();
        return btn;
    }
}
