/*
 * One row of the item-gain stack, showing an item's icon, its name, the amount just gained and a
 * total that counts up from the previous total. SetData fills the row and replays its tweens.
 * _OnUpdate advances a timer that clears the gained amount after 0.35 s, eases the shown total
 * after 0.45 s, starts the fade after 5 s and frees the row after 5.8 s. SetData asserts that
 * fadeOutCalled is false, which holds only after _OnOpen has run and before the fade starts.
 * Closing resets the fields and removes the row from its UIItemup.
 */
using System;
using NGPT;
using UnityEngine;
using UnityEngine.UI;

public class UIItemupNode : ManualBehaviour
{
    public UIItemup itemup;

    public RectTransform trans;

    [SerializeField]
    public Image itemIconImage;

    [SerializeField]
    public Text itemNameText;

    [SerializeField]
    public Text getNumText;

    [SerializeField]
    public Text totalNumText;

    public Tweener[] tweeners;

    [SerializeField]
    public TweenSizeDelta sizeTween;

    [NonSerialized]
    public int itemId;

    [NonSerialized]
    public bool fadeOutCalled = true;

    private int getCount;

    private int prevCount;

    private int totalCount;

    private float displayCount;

    private float time;

    private void _Reset()
    {
        this.itemId = 0;
        this.getCount = 0;
        this.totalCount = 0;
        this.displayCount = 0f;
        this.time = 0f;
        this.itemIconImage.sprite = null;
        this.getNumText.text = "";
        this.totalNumText.text = "";
        this.itemNameText.text = "";
        this.fadeOutCalled = true;
    }

    protected override bool _OnInit()
    {
        this.trans.anchoredPosition = Vector2.zero;
        this._Reset();
        return true;
    }

    protected override void _OnFree()
    {
    }

    public void SetData(int _itemId, int _getCnt, int _prevCnt, int _totalCnt)
    {
        if (this.fadeOutCalled)
        {
            Assert.CannotBeReached();
            return;
        }
        bool newItem = _itemId != this.itemId;
        this.itemId = _itemId;
        // Gains add up across calls until the timer clears them: +3 then +2 shows "+ 5".
        this.getCount += _getCnt;
        this.prevCount = _prevCnt;
        this.totalCount = _totalCnt;
        this.displayCount = (float)this.prevCount;
        ItemProto proto = LDB.items.Select(_itemId);
        if (proto == null)
        {
            this._Close();
            return;
        }
        this.itemIconImage.sprite = proto.iconSprite;
        this.getNumText.text = "+ " + this.getCount.ToString();
        this.itemNameText.text = proto.name;
        if (this.displayCount > 0f)
        {
            this.totalNumText.text = this.displayCount.ToString("#,##0");
        }
        else
        {
            this.totalNumText.text = "0";
        }
        // The width is the name's preferred width plus 140, capped at 300: a width of 100 gives
        // 240, and 200 gives 300.
        this.sizeTween.to = new Vector2(Mathf.Min(300f, this.itemNameText.preferredWidth + 140f), this.sizeTween.to.y);
        if (newItem)
        {
            for (int i = 0; i < this.tweeners.Length; i++)
            {
                this.tweeners[i].Play0To1();
            }
        }
        else
        {
            // A repeat gain replays only tweeners 1 and 2, starting partway through. Time restarts
            // at 0.3, which pushes back the fade.
            this.tweeners[1].Play0To1();
            this.tweeners[1].normalizedTime = 0.3f;
            this.tweeners[2].Play0To1();
            this.tweeners[2].normalizedTime = 0.5f;
        }
        this.time = (newItem ? 0f : 0.3f);
    }

    public void ForceResetGetCount()
    {
        this.getCount = 0;
    }

    protected override void _OnOpen()
    {
        this.fadeOutCalled = false;
    }

    protected override void _OnClose()
    {
        this._Reset();
        this.itemup.Remove(this);
    }

    protected override void _OnUpdate()
    {
        this.time += Time.deltaTime;
        if (this.time > 0.35f)
        {
            this.getCount = 0;
        }
        if (this.time > 0.45f)
        {
            // Each frame closes 10% of the gap: 25 heading toward 30 becomes 25.5, then 25.95.
            this.displayCount = this.displayCount * 0.9f + (float)this.totalCount * 0.1f;
        }
        if (this.displayCount < 0f)
        {
            this.displayCount = 0f;
        }
        // The text updates only while the real total is still more than 0.01 above the shown
        // value.
        if ((float)this.totalCount - this.displayCount > 0.01f)
        {
            this.totalNumText.text = this.displayCount.ToString("#,##0");
        }
        if (this.time > 5f)
        {
            if (!this.fadeOutCalled)
            {
                for (int i = 0; i < this.tweeners.Length; i++)
                {
                    this.tweeners[i].Play1To0();
                }
            }
            this.fadeOutCalled = true;
        }
        if (this.time > 5.8f)
        {
            this._Free();
            return;
        }
    }
}
