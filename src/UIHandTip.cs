/*
 * Shows a label and icon that follow the pointer for the item the main player holds. Each update
 * compares the held id, count and inc, and the held count plus the package count, with cached
 * copies, and rebuilds the text only when one of them changes. The icon hides during certain build
 * states or over the function panel. Up to three arrows show the average inc per held item.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHandTip : ManualBehaviour
{
    /// <summary>
    /// Zeroing the cache before SetHandTip hides the tip until an update finds a held item.
    /// </summary>
    protected override void _OnOpen()
    {
        this.itemId = 0;
        this.itemCount = 0;
        this.totalItemCount = 0;
        this.itemInc = 0;
        this.SetHandTip();
    }

    protected override void _OnClose()
    {
        this.SetTipActive(false);
        this.itemId = 0;
        this.itemCount = 0;
        this.totalItemCount = 0;
        this.itemInc = 0;
    }

    protected override void _OnUpdate()
    {
        bool flag = GameMain.mainPlayer == null;
        if (!flag)
        {
            // totalItemCount adds the held stack to the package count, so a change in either one
            // triggers a rebuild.
            int itemCount = this.itemCount + GameMain.mainPlayer.package.GetItemCount(this.itemId);
            bool flag2 = GameMain.mainPlayer.inhandItemId != this.itemId || GameMain.mainPlayer.inhandItemCount != this.itemCount || GameMain.mainPlayer.inhandItemInc != this.itemInc || itemCount != this.totalItemCount;
            if (flag2)
            {
                this.itemId = GameMain.mainPlayer.inhandItemId;
                this.itemCount = GameMain.mainPlayer.inhandItemCount;
                this.totalItemCount = itemCount;
                this.itemInc = GameMain.mainPlayer.inhandItemInc;
                this.SetHandTip();
            }
            int num = 0;
            // The tip follows the pointer whenever an id or a count is held, and its position is
            // rounded to whole units of the parent rect.
            bool flag3 = this.itemId > 0 || this.itemCount > 0;
            if (flag3)
            {
                Vector2 vector;
                bool flag4 = UIRoot.ScreenPointIntoRect(Input.mousePosition, this.rtrans.parent as RectTransform, out vector);
                if (flag4)
                {
                    vector.x = Mathf.Round(vector.x);
                    vector.y = Mathf.Round(vector.y);
                    this.rtrans.anchoredPosition = vector;
                    PlayerController controller = GameMain.mainPlayer.controller;
                    // Hides the icon while a build command has state above 0 or mode 3 and the
                    // pointer is not on GUI, or whenever the function panel reports the pointer
                    // inside it. num stays 0 then, which turns off every arrow.
                    if ((controller.cmd.type == ECommand.Build && (controller.cmd.state > 0 || controller.cmd.mode == 3) && !VFInput.onGUI) || UIRoot.instance.uiGame.functionPanel.isPointEnter)
                    {
                        this.icon.enabled = false;
                        this.iconbg.enabled = false;
                        this.iconBlack.enabled = false;
                        num = 0;
                    }
                    else
                    {
                        this.icon.enabled = true;
                        this.iconbg.enabled = true;
                        this.iconBlack.enabled = true;
                        // num is the average inc per item, by integer division, with a zero count
                        // guarded to 0. itemInc 30 over 10 items gives 3, which lights arrow1 and
                        // arrow2 but not arrow3, which needs 4.
                        num = ((this.itemCount == 0) ? 0 : (this.itemInc / this.itemCount));
                    }
                }
            }
            // When the pointer is outside the parent rect or nothing is held, num is still 0 here,
            // so all arrows are off.
            this.arrow1.enabled = (num >= 1);
            this.arrow2.enabled = (num >= 2);
            this.arrow3.enabled = (num >= 4);
        }
    }

    private void SetTipActive(bool active)
    {
        this.tipGroup.gameObject.SetActive(active);
    }

    /// <summary>
    /// Builds the text as the item name, then " x count" when a count is held, then the total in
    /// parentheses on a new line. An id with no prototype falls back to a fixed unknown-item text
    /// with no total.
    /// </summary>
    private void SetHandTip()
    {
        this.SetTipActive(this.itemId > 0);
        bool flag = this.itemId <= 0;
        if (flag)
        {
            this.tipText.text = "";
            this.icon.sprite = null;
        }
        else
        {
            ItemProto itemProto = LDB.items.Select(this.itemId);
            bool flag2 = itemProto != null;
            if (flag2)
            {
                this.icon.sprite = itemProto.iconSprite;
                bool flag3 = this.itemCount > 0;
                if (flag3)
                {
                    this.tipText.text = string.Concat(new object[]
                    {
                        itemProto.name,
                        " x ",
                        this.itemCount,
                        "\r\n( ",
                        this.totalItemCount,
                        " )"
                    });
                }
                else
                {
                    this.tipText.text = string.Concat(new object[]
                    {
                        itemProto.name,
                        "\r\n( ",
                        this.totalItemCount,
                        " )"
                    });
                }
            }
            else
            {
                this.icon.sprite = null;
                bool flag4 = this.itemCount > 0;
                if (flag4)
                {
                    this.tipText.text = "Unknown item x " + this.itemCount;
                }
                else
                {
                    this.tipText.text = "Unknown item";
                }
            }
        }
    }

    [SerializeField]
    public RectTransform rtrans;

    [SerializeField]
    public GameObject tipGroup;

    [SerializeField]
    public Image icon;

    [SerializeField]
    public Image iconBlack;

    [SerializeField]
    public Image iconbg;

    [SerializeField]
    public Text tipText;

    [SerializeField]
    public Image arrow1;

    [SerializeField]
    public Image arrow2;

    [SerializeField]
    public Image arrow3;

    private int itemId;

    private int itemCount;

    private int totalItemCount;

    private int itemInc;
}
