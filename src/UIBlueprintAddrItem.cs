/*
 * Acts as one clickable segment of the blueprint browser's path bar. SetText places the segment at
 * a given x, sets its label, hides the separator on the last segment, sizes its width and returns
 * the x for the next segment. A click plays a sound and makes the browser switch to the stored
 * full path.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIBlueprintAddrItem : ManualBehaviour
{
    /// <summary>
    /// Position is the anchored x in whole units; the setter always puts y at 0.
    /// </summary>
    public int position
    {
        get
        {
            return Mathf.RoundToInt(this.rectTrans.anchoredPosition.x);
        }
        set
        {
            this.rectTrans.anchoredPosition = new Vector2((float)value, 0f);
        }
    }

    protected override void _OnCreate()
    {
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
        this.button.onClick.AddListener(new UnityAction(this.OnThisClick));
    }

    protected override void _OnUnregEvent()
    {
        this.button.onClick.RemoveAllListeners();
    }

    protected override void _OnOpen()
    {
    }

    protected override void _OnClose()
    {
    }

    protected override void _OnUpdate()
    {
    }

    public int SetText(int pos, string path, string fullpath, bool last)
    {
        this.position = pos;
        this.slashText.enabled = !last;
        this.fullPath = fullpath;
        if (string.IsNullOrEmpty(path))
        {
            this.nameText.text = "Blueprint";
        }
        else
        {
            this.nameText.text = path;
        }
        // Width is the label's preferred width plus 17, rounded to an even number; e.g. 52.4 gives
        // 69.4 / 2 = 34.7, rounded to 35, so the width is 70.
        int num = Mathf.RoundToInt((this.nameText.preferredWidth + 17f) / 2f) * 2;
        this.rectTrans.sizeDelta = new Vector2((float)num, this.rectTrans.sizeDelta.y);
        // The next segment starts 10 units after this one ends; at pos 0 and width 70 it starts at
        // 80.
        return pos + 10 + num;
    }

    private void OnThisClick()
    {
        VFAudio.Create("ui-click-0", null, Vector3.zero, true, 1, -1, -1L);
        this.browser.SetCurrentDirectory(this.fullPath);
    }

    [SerializeField]
    public UIBlueprintBrowser browser;

    [SerializeField]
    public RectTransform rectTrans;

    [SerializeField]
    public Button button;

    [SerializeField]
    public Text nameText;

    [SerializeField]
    public Text slashText;

    public string fullPath;

    private static string[] splitter = new string[]
    {
        "/",
        "\\"
    };
}
