/*
 * Drives one popup menu entry: its height, icon, label and expand marker, and how pointer and
 * click events open or close menus. SetState copies ButtonText, ButtonIcon and ButtonHeight onto
 * the UI parts and renames the GameObject, but only in the editor with EditorMode on or when
 * called with true. Hovering opens the child menu through UIPopupMenu.Expand, and leaving hides it
 * unless it is fixed. A click fires onMenuButtonClick and, for leaf entries or entries with
 * persistent listeners, collapses the non-fixed menus above and sends FunctionName to
 * EventReceiver.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UIPopupMenuButton : MonoBehaviour
{
    public Button m_Button;

    [SerializeField]
    public Text m_Text;

    [SerializeField]
    public Image m_Icon;

    [SerializeField]
    public Image m_ExpandSign;

    public UIPopupMenu m_ParentMenu;
    public UIPopupMenu m_ChildMenu;  // Child popup menu buttons.


    public bool EditorMode = true;
    public string ButtonText = "MenuButton";
    public int ButtonHeight = 30;
    public Sprite ButtonIcon;
    public string FunctionName = "";
    public MonoBehaviour EventReceiver;

    [System.Serializable]
    public class OnClickEvent : UnityEvent
    {

    }
    public OnClickEvent onMenuButtonClick;

    void Start()
    {
        // Non-fixed submenus start hidden and appear only on hover.
        if (m_ChildMenu != null && m_ChildMenu.FixedMenu == false)
        {
            m_ChildMenu.gameObject.SetActive(false);
        }

        m_ExpandSign.gameObject.SetActive(m_ChildMenu != null);
    }

    // Update is called once per frame
    void Update()
    {
        SetState(false);
    }

    public void SetState(bool runtime = false)
    {
        if (runtime || (!Application.isPlaying && EditorMode))
        {
            m_Button.image.rectTransform.sizeDelta = new Vector2(m_Button.image.rectTransform.sizeDelta.x, ButtonHeight);
            m_Icon.sprite = ButtonIcon;
            // With no sprite the icon is made transparent rather than deactivated.
            if (m_Icon.sprite == null)
            {
                m_Icon.color = Color.clear;
            }
            else
            {
                m_Icon.color = Color.white;
            }

            m_Text.text = ButtonText;
            gameObject.name = ButtonText;
            m_ExpandSign.gameObject.SetActive(m_ChildMenu != null);
        }
    }

    public void OnPointerIn()
    {
        if (m_ChildMenu != null)
        {
            m_ChildMenu.Expand();
        }
    }

    public void OnPointerOut()
    {
        if (m_ChildMenu != null && m_ChildMenu.FixedMenu == false)
        {
            m_ChildMenu.gameObject.SetActive(false);
        }
    }

    public void OnButtonClick()
    {
        onMenuButtonClick.Invoke();
        // An entry that opens a submenu and has no persistent listeners leaves the menus open;
        // listeners added at runtime with AddListener are not counted by GetPersistentEventCount.
        if (m_ChildMenu == null || onMenuButtonClick.GetPersistentEventCount() > 0)
        {
            CollapseMenu();
            // Function names of one character or less after trimming are ignored.
            if (EventReceiver != null && FunctionName.Trim().Length > 1)
            {
                EventReceiver.SendMessage(FunctionName.Trim());
            }
            UITools.Utils.SelectGameObject(null);
        }
    }

    void CollapseMenu()
    {
        UIPopupMenu ParentMenu = null;
        // Walks every ancestor, not only the nearest, so every non-fixed menu in a nested chain
        // collapses.
        for (Transform t = transform.parent; t != null; t = t.parent)
        {
            ParentMenu = t.gameObject.GetComponent<UIPopupMenu>();
            if (ParentMenu != null)
            {
                if (ParentMenu.FixedMenu == false)
                {
                    ParentMenu.Collapse();
                }
            }
        }
    }
}
