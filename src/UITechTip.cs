/*
 * Fills and sizes a hover tooltip for one technology: its title, level, icon, description,
 * unlocked recipes, research cost items and hash progress. SetTechProto or opening the panel runs
 * UpdateInfoDynamic, UpdateInfoComplete and then UpdateLayoutDynamic, so the layout is measured
 * after the texts and descHeight are set. While open, _OnUpdate re-runs the layout and eases the
 * panel toward positionTarget, and _OnLateUpdate refreshes the progress bar and speed text each
 * frame. techProto is the shared state: closing clears it, and every update path closes the panel
 * once it is null.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#pragma warning disable CS0108 // “x”隐藏继承的成员“x”;若要使当前成员重写该实现，请添加 override 关键字。否则请添加 new 关键字。

// ReSharper disable once CheckNamespace
public class UITechTip : ManualBehaviour
{
    public RectTransform panelRect;

    [SerializeField] public CanvasGroup panelCanvas;

    [SerializeField] public CanvasGroup unlockCanvas;

    [SerializeField] public CanvasGroup costCanvas;

    [SerializeField] public CanvasGroup progressCanvas;

    [SerializeField] public Text titleText;

    [SerializeField] public Text titleText2;

    [SerializeField] public Text levelText;
    [SerializeField] public Image techIcon;

    [SerializeField] public Text techDescText;

    [SerializeField] public RectTransform unlockGroup;

    [SerializeField] public RectTransform unlockIconBox;

    [SerializeField] public Image[] unlockIcons;

    [SerializeField] public UIButton[] unlockButtons;

    [SerializeField] public Text unlockText;

    [SerializeField] public RectTransform unlockTextTrans;

    [SerializeField] public RectTransform costGroup;

    [SerializeField] public Image[] costIcons;

    [SerializeField] public UIButton[] costButtons;

    [SerializeField] public Text[] costCountTexts;

    [SerializeField] public RectTransform progressGroup;

    [SerializeField] public Image progressBar;

    [SerializeField] public Image progressDot;

    [SerializeField] public Text progressText;

    [SerializeField] public Text progressErrorText;

    [SerializeField] public Text progressSpeedText;

    [Header("Settings")] [SerializeField] public Color speedColor0;

    [SerializeField] public Color speedColor1;

    [SerializeField] public int minWidth;

    [SerializeField] public int baseWidth;

    [SerializeField] public int maxWidth;

    [SerializeField] public int minHeight;

    [SerializeField] public int midHeight;

    [SerializeField] public int maxHeight;

    [SerializeField] public int maxUnlockHeight;

    [SerializeField] public Sprite defaultIcon;

    [SerializeField] public Sprite unpublishedIcon;

    /// <summary>
    /// Pixel pitch of one unlock-recipe icon slot, used for both the icon box width and the minimum
    /// panel width.
    /// </summary>
    private const int kGridSize = 46;

    /// <summary>
    /// Preferred height of the description text, set by UpdateInfoComplete (0 when there is no
    /// description) and added with 16 pixels of spacing to the panel heights in
    /// UpdateLayoutDynamic.
    /// </summary>
    public int descHeight;

    [NonSerialized] public TechProto techProto;

    [NonSerialized] public Vector2 position;

    /// <summary>
    /// Where the panel should end up; position eases toward it each frame when managePosition is
    /// set, and is copied straight from it otherwise.
    /// </summary>
    [NonSerialized] public Vector2 positionTarget;

    /// <summary>
    /// How many levels beyond the current one are shown; above 0, progress counts as zero uploaded
    /// hashes, the rate is zeroed and the progress dot is hidden.
    /// </summary>
    [NonSerialized] public int levelIncreasement;

    public bool managePosition;
    private static bool ignorePublish;


    /// <summary>
    /// Scratch buffers reused by the number formatting, so each text built from them must be read
    /// before the buffer is written again.
    /// </summary>
    private System.Text.StringBuilder tmpsb;
    private System.Text.StringBuilder tmpsb2;
    private System.Text.StringBuilder tmpsb3;
    private Color titleText2Color;
    private Color techIconColor;

    protected override void _OnCreate()
    {
        // Keeps the inspector colors so they can be restored after an unpublished tech has faded
        // them.
        this.titleText2Color = this.titleText2.color;
        this.techIconColor = this.techIcon.color;
        this.tmpsb = new System.Text.StringBuilder("         ", 12);
        this.tmpsb2 = new System.Text.StringBuilder("         ", 12);
        this.tmpsb3 = new System.Text.StringBuilder("         ", 12);
    }

    protected override void _OnDestroy()
    {
    }

    protected override bool _OnInit()
    {
        return true;
    }

    protected override void _OnFree()
    {
    }

    protected override void _OnRegEvent()
    {
    }

    protected override void _OnUnregEvent()
    {
    }

    /// <summary>
    /// Info must be filled before the forced layout pass, because the layout reads unlockText and
    /// descHeight that UpdateInfoComplete sets.
    /// </summary>
    public void SetTechProto(TechProto proto, int lvinc)
    {
        this.techProto = proto;
        this.levelIncreasement = lvinc;
        this.UpdateInfoDynamic();
        this.UpdateInfoComplete();
        this.UpdateLayoutDynamic(true, true);
    }

    public void UpdateLayoutDynamic(bool forceUpdate = false, bool forceReset = false)
    {
        if (this.techProto == null)
        {
            this._Close();
            return;
        }

        // techState.curLevel decides the title width further down (65 pixels are reserved for the
        // level text once a level exists, 25 otherwise).
        TechState techState = GameMain.history.TechState(this.techProto.ID);
        float num = 0f;
        float num2 = 0f;
        // num3 is the expansion amount: below 1 the panel grows from minimum toward base size,
        // from 1 it grows toward full size. At 2.4 the else branch runs with t = 1.4, which
        // Mathf.Lerp clamps to 1, so the size is exactly (maxWidth, num15).
        float num3 = 2.4f;
        float num4 = num3;
        // With num = 0 and num4 = 2.4 the clamped lerps give an icon position of (18, -40) and a
        // size of 60x60.
        this.techIcon.rectTransform.anchoredPosition =
            Vector2.Lerp(
                new Vector2((float)Mathf.Lerp(70f, 18f, num4), -40f),
                new Vector2(Mathf.Lerp(54f, 12f, num4), Mathf.Lerp(-14f, -15f, num2)), num);
        this.techIcon.rectTransform.sizeDelta =
            Vector2.Lerp(new Vector2(60f, 60f), new Vector2(90f, 90f), num);
        this.titleText.enabled = true;
        this.titleText2.enabled = false;
        this.levelText.enabled = true;
        this.titleText2.rectTransform.anchoredPosition =
            Vector2.Lerp(new Vector2(0f, 0f), new Vector2(0f, -6f), num2);
        this.titleText2.rectTransform.localScale =
            Vector3.Lerp(new Vector3(0.9f, 0.9f, 0.9f), new Vector3(1.2f, 1.2f, 1.2f), num2);

        // While keypad divide is held, the secondary title shows the tech ID.
        if (Input.GetKey(KeyCode.KeypadDivide))
        {
            titleText2.text = "id: " + techProto.ID;
        }

        // Everything below measures text and resizes the panel, so it only runs on forced calls
        // (open or a new proto), not on the per-frame update.
        if (!forceUpdate && !forceReset) return;

        float num7 = (float)minWidth;

        // Width fits either the unlock text, offset by its anchor, or the row of recipe icons,
        // whichever is wider, plus baseWidth; e.g. 4 recipes with short text give 184 + baseWidth,
        // raised to minWidth if smaller.
        float num8 = Mathf.Max((unlockText.preferredWidth - 40 + unlockTextTrans.anchoredPosition.x),
            (techProto.unlockRecipeArray.Length * kGridSize)) + baseWidth;
        float num9 = maxWidth;
        if (num8 < num7) num8 = num7;

        // Extra height is how far the unlock text runs past maxUnlockHeight; e.g. a preferred
        // height of 80 at y = -54 with maxUnlockHeight 100 gives 34, and negative results become
        // 0.
        float num10 = (string.IsNullOrEmpty(unlockText.text)
            ? 0f
            : unlockText.preferredHeight + -unlockTextTrans.anchoredPosition.y -
              (float)maxUnlockHeight);
        if (num10 < 0f) num10 = 0f;
        float num11 = (float)maxHeight;

        float num12 = (float)midHeight;
        // The description adds its height plus 16 pixels of spacing to both the mid and full
        // heights.
        if (this.descHeight > 0)
        {
            num12 += this.descHeight + 16;
            num11 += this.descHeight + 16;
        }

        float num13 = (float)minHeight;
        float num14 = (float)minHeight + num10;
        float num15 = num11 + num10;
        if (num3 < 1f)
        {
            this.panelRect.sizeDelta =
                new Vector2(Mathf.Lerp(num7, num8, num3), Mathf.Lerp(num13, num14, num3));
        }
        else
        {
            this.panelRect.sizeDelta = new Vector2(Mathf.Lerp(num8, num9, num3 - 1f),
                Mathf.Lerp(num14, num15, num3 - 1f));
        }

        this.titleText.rectTransform.sizeDelta =
            new Vector2(panelRect.sizeDelta.x - (techState.curLevel > 0 ? 65 : 25), 24f);
        // Each section fades in at its own threshold; at num3 = 2.4 all three alphas clamp to 1
        // ((1.65*5), (0.6*3), (0.4*3)), so every group is shown and the description is active.
        this.unlockCanvas.alpha = Mathf.Clamp01((num3 - 0.75f) * 5f);
        this.costCanvas.alpha = Mathf.Clamp01((num3 - 1.8f) * 3f);
        this.progressCanvas.alpha = Mathf.Clamp01((num3 - 2f) * 3f);
        this.unlockGroup.gameObject.SetActive(this.unlockCanvas.alpha > 0.01f);
        this.techDescText.gameObject.SetActive(num3 >= 2f);
        this.costGroup.gameObject.SetActive(this.costCanvas.alpha > 0.01f);
        this.progressCanvas.interactable = this.progressCanvas.alpha > 0.1f;
        this.progressGroup.gameObject.SetActive(true);
    }

    public void UpdateInfoDynamic()
    {
        if (this.techProto != null)
        {
            GameHistoryData history = GameMain.history;
            GameStatData statistics = GameMain.statistics;
            TechState techState = history.TechState(this.techProto.ID);
            this.progressGroup.gameObject.SetActive(true);
            // A previewed higher level has uploaded nothing yet, so progress starts at zero rather
            // than showing the current level's hashes.
            long hashUploaded = levelIncreasement > 0 ? 0 : techState.hashUploaded;
            long hashNeeded = this.techProto.GetHashNeeded(techState.curLevel + levelIncreasement);
            // The division is done in double and clamped to [0,1] so the bar fill and dot position
            // stay inside the bar.
            float num =
                Mathf.Clamp01((float)((double)hashUploaded / (double)hashNeeded));
            this.progressBar.fillAmount = num;
            this.progressDot.rectTransform.anchoredPosition =
                new Vector2(num * this.progressBar.rectTransform.rect.width, 0f);
            StringBuilderUtility.WriteKMG(this.tmpsb, 8, hashUploaded, false);
            StringBuilderUtility.WriteKMG(this.tmpsb2, 8, hashNeeded, false);
            // techHashedThisFrame is scaled by 60 to give the instant rate; it also gates the
            // whole speed and dot block below.
            int num2 = statistics.techHashedThisFrame * 60;
            int num3 = 0;
            // Once at least 60 history samples exist, the rate is the sum of the first 60 entries
            // of techHashedHistory; before that the scaled instant value stands in.
            int num4 = (statistics.techHashedRecorded < 60) ? 0 : 60;
            if (num4 > 0)
            {
                for (int i = 0; i < num4; i++)
                {
                    num3 += statistics.techHashedHistory[i];
                }
            }
            else
            {
                num3 = num2;
            }

            // Only the tech currently being researched has a rate; any other tech, or a previewed
            // future level, shows zero.
            if (history.currentTech != this.techProto.ID)
            {
                num3 = 0;
            }

            if (levelIncreasement > 0)
            {
                num3 = 0;
            }


            this.progressText.text = this.tmpsb + " / " +
                                     this.tmpsb2.ToString().TrimStart(Array.Empty<char>()) +
                                     Localization.Translate("空格哈希");
            if (num2 > 0)
            {
                StringBuilderUtility.WriteKMG1000(this.tmpsb, 8, (long)num3, false);
                if (num3 > 0)
                {
                    // Remaining time in seconds is the remaining hashes divided by the rate; e.g.
                    // 36000 needed, 0 uploaded and a rate of 100 give 360 s, shown as 6 minutes 0
                    // seconds, while under a minute shows seconds only.
                    int num5 = (int)((hashNeeded - hashUploaded) / num3);
                    int num6 = num5 % 60;
                    int num7 = num5 / 60;
                    if (num7 < 1)
                    {
                        this.progressSpeedText.text = Localization.Translate("算力") +
                                                      this.tmpsb.ToString().TrimStart(Array.Empty<char>()) +
                                                      Localization.Translate("剩余哈希数") + num5 +
                                                      Localization.Translate("空格秒");
                    }
                    else
                    {
                        this.progressSpeedText.text = Localization.Translate("算力") +
                                                      this.tmpsb.ToString().TrimStart(Array.Empty<char>()) +
                                                      Localization.Translate("剩余哈希数") + num7 +
                                                      Localization.Translate("双空格分") + num6 +
                                                      Localization.Translate("空格秒");
                    }
                }
                else
                {
                    this.progressSpeedText.text = "";
                }

                this.progressSpeedText.color = this.speedColor0;
                Color color = this.progressDot.color;
                // The dot pulses with alpha between 0.5 and 0.9, except when this is not the
                // current tech or a future level is previewed, where it is hidden.
                color.a = Mathf.Sin(Time.time * 2.5f) * 0.2f + 0.7f;
                if (history.currentTech != this.techProto.ID)
                {
                    this.progressSpeedText.text = Localization.Translate("不是当前科技");
                    color.a = 0f;
                }

                if (levelIncreasement > 0)
                {
                    color.a = 0f;
                }

                this.progressDot.color = color;
                this.progressErrorText.text = "";
                return;
            }

            // With no hashing this frame, the speed text is cleared, takes the second color and
            // the dot is hidden.
            this.progressSpeedText.text = "";
            this.progressSpeedText.color = this.speedColor1;
            Color color2 = this.progressDot.color;
            color2.a = 0f;
            this.progressDot.color = color2;
            return;
        }

        // A null proto closes the panel instead of showing stale data.
        this._Close();
    }

    public void UpdateInfoComplete()
    {
        if (this.techProto != null)
        {
            TechState techState = GameMain.history.TechState(this.techProto.ID);
            this.panelCanvas.alpha = 1f;
            this.titleText.text = this.techProto.name;
            // The level label and the bracketed level in the secondary title appear only once the
            // tech has at least one level; both include levelIncreasement.
            if (techState.curLevel > 0)
            {
                this.levelText.text = Localization.Translate("等级") +
                                      (techState.curLevel + levelIncreasement).ToString();
                this.titleText2.text = this.techProto.name + " ( " +
                                       (techState.curLevel + levelIncreasement).ToString() +
                                       " )";
            }
            else
            {
                this.levelText.text = "";
                this.titleText2.text = this.techProto.name;
            }

            this.techIcon.sprite = this.techProto.iconSprite;
            if (this.techIcon.sprite == null)
            {
                this.techIcon.sprite = this.defaultIcon;
            }

            // descHeight is taken from the text component right after assigning it, so the layout
            // pass sees the new description's height.
            if (!string.IsNullOrEmpty(this.techProto.description))
            {
                this.techDescText.text = this.techProto.description;
                // descHeight is refreshed when a description exists. Otherwise it is cleared
                // below.
                this.descHeight = (int)techDescText.preferredHeight;
            }
            else
            {
                this.techDescText.text = "";
                this.descHeight = 0;
            }

            // Unpublished techs, unless ignorePublish is set, get the placeholder icon, an
            // appended notice and nearly transparent title and icon; otherwise the colors saved in
            // _OnCreate are restored.
            if (!this.techProto.Published && !ignorePublish)
            {
                this.techIcon.sprite = this.unpublishedIcon;
                this.titleText2.text += Localization.Translate("努力制作");
                this.titleText2.color = new Color(1f, 1f, 1f, 0.04f);
                this.techIcon.color = new Color(1f, 1f, 1f, 0.02f);
            }
            else
            {
                this.titleText2.color = this.titleText2Color;
                this.techIcon.color = this.techIconColor;
            }

            // The icon box holds at most three slots in width: 2 + 46 * min(3, n), e.g. 5 recipes
            // give 140 pixels.
            this.unlockIconBox.sizeDelta = new Vector2(
                (float)(2 + UITechTip.kGridSize *
                        Mathf.Min(3, this.techProto.unlockRecipeArray.Length)),
                this.unlockIconBox.sizeDelta.y);
            if (this.techProto.unlockRecipeArray.Length != 0)
            {
                this.unlockIconBox.gameObject.SetActive(true);
                for (int i = 0;
                     i < this.techProto.unlockRecipeArray.Length && i < this.unlockButtons.Length;
                     i++)
                {
                    RecipeProto recipeProto = this.techProto.unlockRecipeArray[i];
                    this.unlockIcons[i].sprite = recipeProto.iconSprite;
                    // Explicit recipes are tipped by their negated recipe ID, others by their
                    // first result item ID.
                    this.unlockButtons[i].tips.itemId =
                        recipeProto.Explicit ? -recipeProto.ID : recipeProto.Results[0];
                    this.unlockButtons[i].tips.itemInc = 0;
                    this.unlockButtons[i].tips.itemCount = 0;
                    this.unlockButtons[i].tips.type = UIButton.ItemTipType.Other;
                    this.unlockIcons[i].gameObject.SetActive(true);
                }

                // Slots beyond the recipe count are hidden so icons from a previously shown tech
                // do not linger.
                for (int j = this.techProto.unlockRecipeArray.Length;
                     j < this.unlockButtons.Length;
                     j++)
                {
                    this.unlockIcons[j].gameObject.SetActive(false);
                }

                // With icons present, the unlock text sits beside them (x 40) and lower (y -54);
                // without icons it moves to (0, -24), which changes the overflow height computed
                // below.
                this.unlockTextTrans.anchoredPosition = new Vector2(40, -54f);
            }
            else
            {
                this.unlockIconBox.gameObject.SetActive(false);
                this.unlockTextTrans.anchoredPosition = new Vector2(0f, -24f);
            }

            this.unlockText.text = this.techProto.UnlockFunctionText(this.tmpsb3);
            // Same overflow rule as in UpdateLayoutDynamic; the cost and progress groups are
            // pushed down by it so they stay below long unlock text.
            float num = string.IsNullOrEmpty(this.unlockText.text)
                ? 0f
                : this.unlockText.preferredHeight + -this.unlockTextTrans.anchoredPosition.y -
                  (float)this.maxUnlockHeight;
            if (num < 0f)
            {
                num = 0f;
            }

            this.costGroup.anchoredPosition = new Vector2(14f, -138f - num);
            this.progressGroup.anchoredPosition = new Vector2(14f, -202f - num);
            for (int k = 0; k < this.techProto.itemArray.Length; k++)
            {
                ItemProto itemProto = this.techProto.itemArray[k];
                this.costIcons[k].sprite = ((itemProto != null) ? itemProto.iconSprite : null);
                this.costButtons[k].tips.itemId = ((itemProto != null) ? itemProto.ID : 0);
                this.costButtons[k].tips.itemInc = 0;
                this.costButtons[k].tips.itemCount = 0;
                this.costButtons[k].tips.type = UIButton.ItemTipType.Other;
                this.costButtons[k].data = ((itemProto != null) ? itemProto.ID : 0);
                // Per-item cost is the level's hash count times the item's points divided by 3600;
                // e.g. 36000 hashes with 100 points give 1000.
                long num2 = techProto.GetHashNeeded(techState.curLevel +
                                                    this.levelIncreasement) *
                            this.techProto.ItemPoints[k] / 3600L;
                StringBuilderUtility.WriteKMG(tmpsb, 8, num2, false);
                this.costCountTexts[k].text = tmpsb.ToString();
                this.costIcons[k].gameObject.SetActive(true);
                this.costCountTexts[k].gameObject.SetActive(true);
            }

            // Unused cost slots are hidden, mirroring the unlock icon handling.
            for (int l = this.techProto.itemArray.Length; l < this.costIcons.Length; l++)
            {
                this.costIcons[l].gameObject.SetActive(false);
                this.costCountTexts[l].gameObject.SetActive(false);
            }

            this.progressGroup.gameObject.SetActive(true);
            long hashUploaded =
                this.levelIncreasement > 0 ? 0 : techState.hashUploaded;
            long hashNeeded =
                this.techProto.GetHashNeeded(techState.curLevel + this.levelIncreasement);
            float num3 =
                Mathf.Clamp01((float)((double)hashUploaded / (double)hashNeeded));
            // A previewed future level forces an empty bar even if a hash count is present.
            if (this.levelIncreasement > 0)
            {
                num3 = 0;
            }

            this.progressBar.fillAmount = num3;
            this.progressDot.rectTransform.anchoredPosition =
                new Vector2(num3 * this.progressBar.rectTransform.rect.width, 0f);
            // tmpsb is overwritten here after the cost loop used it, so the cost texts must
            // already have been copied out with ToString.
            StringBuilderUtility.WriteKMG(this.tmpsb, 8, hashUploaded, false);
            StringBuilderUtility.WriteKMG(this.tmpsb2, 8, hashNeeded, false);
            this.progressText.text = this.tmpsb + " / " +
                                     this.tmpsb2.ToString().TrimStart(Array.Empty<char>()) +
                                     Localization.Translate("空格哈希");
            return;
        }

        this._Close();
    }

    protected override void _OnOpen()
    {
        // Snapping position to the target stops the panel from sliding in from where it was last
        // shown.
        this.position = this.positionTarget;
        this.UpdateInfoDynamic();
        this.UpdateInfoComplete();
        this.UpdateLayoutDynamic(true, true);
    }

    protected override void _OnClose()
    {
        // Clearing the proto makes the update hooks close the panel again if they run before a new
        // proto is set.
        this.techProto = null;
        this.levelIncreasement = 0;
    }

    protected override void _OnUpdate()
    {
        if (this.techProto == null)
        {
            this._Close();
            return;
        }

        // Called without force, so this per-frame pass only places the icon and title and does not
        // resize the panel.
        this.UpdateLayoutDynamic();
        if (this.managePosition)
        {
            // Moves 23% of the remaining distance each frame, rounded to whole pixels so the panel
            // stays on the pixel grid.
            this.position = Vector2.Lerp(this.position, this.positionTarget, 0.23f);
            this.panelRect.anchoredPosition =
                new Vector2((float)((int)Mathf.Round(this.position.x)),
                    (float)((int)Mathf.Round(this.position.y)));
        }
        else
        {
            this.position = this.positionTarget;
        }
    }

    protected override void _OnLateUpdate()
    {
        if (this.techProto == null)
        {
            this._Close();
            return;
        }

        // Progress and rate change every frame, so only the dynamic info is refreshed here and the
        // full rebuild happens on open or a new proto.
        this.UpdateInfoDynamic();
    }
}
