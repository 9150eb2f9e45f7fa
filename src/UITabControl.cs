/*
 * Manages a strip of tab pages: which one is selected, their order, and where each tab button
 * should sit. Pages register and unregister themselves through OnPageCreate and OnPageDestroy, and
 * the list order is the left-to-right order of the tabs. RepositionTabs writes a target x for each
 * page from the pages' target widths, and each UITabPage then animates toward it. Update reruns it
 * every frame, so width and order changes show up on the next frame. Selection goes through
 * SelectPage, which notifies the old and new pages through UpdateSelected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UITabControl : MonoBehaviour
{
    public Image ContentImage;

    [SerializeField]
    public UITabPage TabPagePrefab;

    public int PageButtonHeightSelected = 26;
    public int PageButtonHeightNormal = 22;

    public RectOffset PageButtonPadding;
    public bool SyncButtonColors = true;
    /// <summary>
    /// Registered pages in display order; filled only through OnPageCreate.
    /// </summary>
    List<UITabPage> Pages = new List<UITabPage>();
    UITabPage selectedPage;

    /// <summary>
    /// Total strip width from the previous RepositionTabs call, used on the next call to detect
    /// overflow.
    /// </summary>
    float pagebtnsumw;


    public UITabPage GetPage(int i)
    {
        return Pages[i];
    }

    public int PageCount
    {
        get { return Pages.Count; }
    }

    public string AddPageName = "New Page";
    public bool AddPageNow;

    public UITabPage AddPage(string pagetitle)
    {
        UITabPage tabPage = GameObject.Instantiate(TabPagePrefab);
        tabPage.gameObject.name = pagetitle;
        // The page joins Pages and becomes selected from its own Awake through OnPageCreate, not
        // here.
        tabPage.transform.SetParent(TabPagePrefab.transform.parent, false);
        tabPage.Title = pagetitle;
        tabPage.gameObject.SetActive(true);
        return tabPage;
    }

    public void CloseAllPages()
    {
        // Only active pages are found; Destroy takes effect at frame end, and each page
        // unregisters itself in OnDestroy.
        UITabPage[] pages = this.GetComponentsInChildren<UITabPage>(false);
        foreach (var page in pages)
        {
            GameObject.Destroy(page.gameObject);
        }
    }

    public void OnPageCreate(UITabPage page)
    {
        if (page == null) return;
        // Pages bound to another control are ignored; a new page is appended and selected.
        if (page.ParentTabControl == this)
        {
            Pages.Add(page);
            SelectPage(page);
            RepositionTabs();
        }
    }

    public void OnPageDestroy(UITabPage page)
    {
        if (page == null) return;
        if (page.ParentTabControl == this)
        {
            Pages.Remove(page);
            if (this.selectedPage == page)
            {
                if (Pages.Count == 0)
                {
                    SelectPage(null);
                }
                else
                {
                    // Closing the selected tab selects the last remaining tab, or none when the
                    // list is empty.
                    SelectPage(Pages[Pages.Count - 1]);
                }
            }
            RepositionTabs();
        }
    }

    public UITabPage SelectedPage
    {
        get
        {
            return this.selectedPage;
        }
        set
        {
            this.SelectPage(value);
        }
    }

    public void SetSelectedIndex(int index)
    {
        this.SelectPage(Pages[index]);
    }

    private void SelectPage(UITabPage page)
    {
        if (page == this.selectedPage)
        {
            return;
        }
        // A page owned by another control clears the selection instead of being selected.
        if (page != null && page.ParentTabControl != this)
        {
            page = null;
        }
        if (this.selectedPage != null)
        {
            this.selectedPage.UpdateSelected(false);
        }
        this.selectedPage = page;
        if (this.selectedPage != null)
        {
            this.selectedPage.UpdateSelected(true);
        }
        RepositionTabs();
    }

    private void RepositionTabs()
    {
        float x = PageButtonPadding.left;
        // When the tabs overflow the content width, the strip shifts left by part of the
        // shortfall, chosen by the mouse x in the content rect's local space: the ratio goes from
        // 0 at 1/12 of the width to 1 at 11/12. E.g. width 400 and total 500 give lack -100; mp.x
        // 200 gives 0.5*1.2-0.1 = 0.5, so x moves by -50.
        if (this.ContentImage.rectTransform.rect.width < pagebtnsumw)
        {
            // not enough width
            float lack = this.ContentImage.rectTransform.rect.width - pagebtnsumw;
            Vector2 mp = this.ContentImage.rectTransform.InverseTransformPoint(Input.mousePosition);
            x += lack * Mathf.Clamp01(mp.x / this.ContentImage.rectTransform.rect.width * 1.2f - 0.1f);
            x = Mathf.Round(x);
        }

        // Restarts the total for the next call; each tab adds its target width plus half the left
        // padding as spacing.
        pagebtnsumw = PageButtonPadding.left;
        foreach (var page in Pages)
        {
            page.xTar = Mathf.Round(x + 0f);
            float btnw = Mathf.Round(page.wTar + PageButtonPadding.left * 0.5f + 0f);
            x += btnw;
            pagebtnsumw += btnw;
        }
        pagebtnsumw += PageButtonPadding.right;
    }

    /// <summary>
    /// Moves a page within the list; unknown pages and unchanged indices are left as they are, and
    /// the index is not range-checked here.
    /// </summary>
    public void SetPageIndex(UITabPage page, int index)
    {
        int oridx = -1;
        for (int i = 0; i < Pages.Count; i++)
        {
            if (page == Pages[i])
            {
                oridx = i;
            }
        }

        if (oridx == -1)
        {
            // not found
            return;
        }

        if (index == oridx)
        {
            return;
        }

        Pages.RemoveAt(oridx);
        Pages.Insert(index, page);
    }

    // Update is called once per frame
    void Update()
    {
        if (AddPageNow)
        {
            AddPageNow = false;
            AddPage(AddPageName).Update();
        }
        // Keeps the content area's top edge below the selected tab height plus the top padding.
        ContentImage.rectTransform.offsetMax = new Vector2(ContentImage.rectTransform.offsetMax.x, -(PageButtonHeightSelected + PageButtonPadding.top));

        if (SyncButtonColors)
        {
            Color clr = Color.white;
            if (selectedPage != null)
            {
                clr = selectedPage.SelectedColor;
            }

            if (Application.isPlaying)
            {
                ContentImage.color = Color.Lerp(ContentImage.color, clr, 0.15f);
            }
            else
            {
                // In edit mode the colour stays unchanged; play mode fades it 15% per frame toward
                // the selected page's colour.
                ContentImage.color = ContentImage.color;
            }
        }

        RepositionTabs();
    }
}
