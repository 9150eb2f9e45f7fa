/*
 * Represents one tab, with its button, title, close button and content panel, animated toward
 * targets shared with the owning UITabControl. The control writes xTar through RepositionTabs,
 * while this page derives wTar from the title width and hTar from selection and hover. Update
 * eases the button's position, size and colour toward these targets in play mode and snaps to them
 * in edit mode. In play mode it also handles dragging: it finds the slot under the dragged tab's
 * centre and reorders the control's list. The page registers with the control in Awake and
 * unregisters in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UITabPage : MonoBehaviour
{
    public UITabControl ParentTabControl;
    [SerializeField]
    public Text TitleText;
    [SerializeField]
    public Image TabButtonImage;
    [SerializeField]
    public RectTransform CloseButton;

    public RectTransform PageContent;
    public GameObject ContentObject;
    public Color SelectedColor;
    public Color NormalColor;

    public bool CanClose = true;
    public bool CanDrag = true;


    string title = "";
    /// <summary>
    /// Layout targets: xTar is written by UITabControl, wTar and hTar by this page; the button's
    /// real rect lags behind them while animating.
    /// </summary>
    public float xTar = 4;
    public float wTar = 25;
    public float hTar = 22;


    bool _selected;
    bool mouseOver;
    bool isPressing;
    bool isDragging;

    /// <summary>
    /// Mouse position and anchoredPosition at press time, so the dragged tab keeps the offset from
    /// where it was grabbed.
    /// </summary>
    Vector3 dragBeginPos = Vector3.zero;
    Vector2 dragBeginAp = Vector2.zero;

    public string Title
    {
        get
        {
            return title;
        }
        set
        {
            title = value;
            string str = title;
            // Titles over 36 characters keep the first 34 and add "..", so a 40-character title
            // shows as 36. wTar comes from the shortened text's width plus 25.
            if (str.Length > 36)
            {
                str = str.Substring(0, 34) + "..";
            }
            TitleText.text = str;
            wTar = TitleText.preferredWidth + 25;
        }
    }

    public float x
    {
        get { return this.TabButtonImage.rectTransform.anchoredPosition.x; }
    }

    public float w
    {
        get { return this.TabButtonImage.rectTransform.sizeDelta.x; }
    }

    public float h
    {
        get { return this.TabButtonImage.rectTransform.sizeDelta.y; }
    }

    void Awake()
    {
        if (ParentTabControl == null)
        {
            ParentTabControl = base.GetComponentInParent<UITabControl>();
        }

        // With no control found, the page deactivates and destroys itself without registering.
        if (ParentTabControl == null)
        {
            base.gameObject.SetActive(false);
            Close();
            return;
        }

        ParentTabControl.OnPageCreate(this);

        // Starts the tab button 50 units beyond the content width, so in play mode it slides in
        // toward its xTar.
        TabButtonImage.rectTransform.anchoredPosition = new Vector2(PageContent.rect.width + 50, TabButtonImage.rectTransform.anchoredPosition.y);
    }

    void OnDisable()
    {
        mouseOver = false;
    }

    void OnDestroy()
    {
        mouseOver = false;
        if (ParentTabControl != null)
        {
            ParentTabControl.OnPageDestroy(this);
        }
    }

    public void Close()
    {
        GameObject.Destroy(this.gameObject);
    }

    public void UpdateSelected(bool selected)
    {
        this._selected = selected;
        this.PageContent.gameObject.SetActive(selected);
        this.hTar = selected ? ParentTabControl.PageButtonHeightSelected : ParentTabControl.PageButtonHeightNormal;
        // Selected tabs are 10 units wider than normal ones (35 versus 25 added to the title
        // width).
        this.wTar = selected ? TitleText.preferredWidth + 35 : TitleText.preferredWidth + 25;
    }

    public void Select()
    {
        this.ParentTabControl.SelectedPage = this;
    }

    public void OnTabButtonClick()
    {
        Select();
    }

    public void OnCloseButtonClick()
    {

        Close();
    }

    public void OnTabButtonEnter()
    {
        mouseOver = true;
        // Hovering a normal tab raises it halfway between the two heights, e.g. 22 and 26 give 24;
        // a selected tab keeps the selected height.
        hTar = _selected ? ParentTabControl.PageButtonHeightSelected : Mathf.Round((ParentTabControl.PageButtonHeightSelected + ParentTabControl.PageButtonHeightNormal) * 0.5f);
    }

    public void OnTabButtonExit()
    {
        mouseOver = false;
        hTar = _selected ? ParentTabControl.PageButtonHeightSelected : ParentTabControl.PageButtonHeightNormal;
    }

    public void Update()
    {
        // y is fixed at -1; only x comes from the control's layout.
        Vector2 apTar = new Vector2(xTar, -1);
        Vector2 szTar = new Vector2(wTar, hTar);
        Color clrTar = _selected ? SelectedColor : NormalColor;
        if (Application.isPlaying)
        {
            // Each frame covers 25% of the remaining distance, so the animation speed depends on
            // frame rate.
            TabButtonImage.rectTransform.sizeDelta = Vector2.Lerp(TabButtonImage.rectTransform.sizeDelta, szTar, 0.25f);
            TabButtonImage.color = Color.Lerp(TabButtonImage.color, clrTar, 0.15f);

            if (CanDrag && Input.GetMouseButtonDown(0) && mouseOver)
            {
                this.dragBeginPos = Input.mousePosition;
                this.dragBeginAp = TabButtonImage.rectTransform.anchoredPosition;
                this.isPressing = true;
            }
            // A release anywhere ends both press and drag.
            if (Input.GetMouseButtonUp(0))
            {
                this.isPressing = false;
                this.isDragging = false;
            }
            if(CanDrag && isPressing && !isDragging)
            {
                // A drag starts only once the mouse has moved more than 4 pixels from the press;
                // the tab is then moved to the last sibling slot.
                if((Input.mousePosition - dragBeginPos).magnitude > 4){
                    this.isDragging = true;
                    this.transform.SetAsLastSibling();
                }
            }
            if (CanDrag && isDragging)
            {
                Vector3 delta = Input.mousePosition - dragBeginPos;
                TabButtonImage.rectTransform.anchoredPosition = this.dragBeginAp + new Vector2(delta.x, delta.y);
                // tx is the dragged button's position plus half its width.
                float tx = TabButtonImage.rectTransform.anchoredPosition.x + TabButtonImage.rectTransform.rect.width * 0.5f;
                // Slot search: the first page's slot has no left limit, the last page's has no
                // right limit, and middle slots run from xTar to xTar+wTar+4; later matches
                // override earlier ones. With one page idx stays 0.
                int idx = 0;
                for (int i = 0; i < ParentTabControl.PageCount; i++)
                {
                    var p = ParentTabControl.GetPage(i);
                    if (i == 0)
                    {
                        if (tx < p.wTar + p.xTar + 4f)
                        {
                            idx = i;
                        }
                        continue;
                    }

                    if (i == ParentTabControl.PageCount - 1)
                    {
                        if (tx >= p.xTar)
                        {
                            idx = i;
                        }
                        break;
                    }

                    if (tx >= p.xTar && tx < p.wTar + p.xTar + 4)
                    {
                        idx = i;
                    }
                }
                if (idx < 0)
                {
                    idx = 0;
                }
                if (idx > ParentTabControl.PageCount - 1)
                {
                    idx = ParentTabControl.PageCount - 1;
                }
                ParentTabControl.SetPageIndex(this, idx);
            }
            else
            {
                // When not dragging, the button eases toward the slot computed by RepositionTabs.
                TabButtonImage.rectTransform.anchoredPosition = Vector2.Lerp(TabButtonImage.rectTransform.anchoredPosition, apTar, 0.25f);
            }
        }
        else
        {
            // Edit mode snaps straight to the targets, with no animation.
            TabButtonImage.rectTransform.anchoredPosition = apTar;
            TabButtonImage.rectTransform.sizeDelta = szTar;
            TabButtonImage.color = clrTar;
        }

        this.CloseButton.gameObject.SetActive(CanClose);
    }
}
