/*
 * Info panel for a selection of Dyson shells. _OnCreate builds a column of seven option buttons.
 * _OnInit takes the shell list from data and sets a title counting distinct layers and shells.
 * Each update sums cell points across the shells to drive the progress graph and the generation
 * readout, and tints the main button by the shells' shared color. Picking an option applies that
 * index as the prototype of every selected shell. The embedded graph is driven through the same
 * create, init, open, update, close, free and destroy steps as the panel.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIDEShellInfo : ManualBehaviour
{
    protected override void _OnCreate()
    {
        this.sbw = new StringBuilder("          W", 16);
        this.graph._Create();
        // Seven buttons get their index as data, are placed 60 units apart starting at y −10, and
        // load an icon by index + 1. For example, i = 2 gives y −130 and icon suffix 3.
        int num = 7;
        this.shellProtoButtons = new UIButton[num];
        for (int i = 0; i < num; i++)
        {
            UIButton uibutton = UnityEngine.Object.Instantiate<UIButton>(this.optionButtonPrefab, this.shellOptionGroup);
            uibutton.data = i;
            uibutton.GetComponent<RectTransform>().anchoredPosition = new Vector2(10f, (float)(-i * 60 - 10));
            uibutton.transform.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>(UIDEShellInfo.shellIconPre + (i + 1).ToString());
            this.shellProtoButtons[i] = uibutton;
            uibutton.gameObject.SetActive(true);
        }
        // 7 × 50 + 8 × 10 = 430 units tall, which is room for 50-unit buttons with 10-unit
        // margins.
        this.shellOptionGroup.sizeDelta = new Vector2(70f, (float)(num * 50 + (num + 1) * 10));
    }

    protected override void _OnDestroy()
    {
        this.graph._Destroy();
    }

    protected override bool _OnInit()
    {
        // Init fails when data is not a List<DysonShell>.
        this.shells = (this.data as List<DysonShell>);
        this.graph._Init(null);
        this.graph.uiCamera = this.editor.uiCamera;
        this.SetTitleText();
        return this.shells != null;
    }

    protected override void _OnFree()
    {
        this.graph._Free();
        this.shells = null;
    }

    protected override void _OnRegEvent()
    {
        UIButton uibutton = this.protoButton;
        uibutton.onClick = (Action<int>)Delegate.Combine(uibutton.onClick, new Action<int>(this.OnShellProtoButtonClick));
        for (int i = 0; i < this.shellProtoButtons.Length; i++)
        {
            // Resets data to the index so the click's int argument is the option index, which
            // OnShellOptionButtonClick uses as the prototype id.
            this.shellProtoButtons[i].data = i;
            UIButton uibutton2 = this.shellProtoButtons[i];
            uibutton2.onClick = (Action<int>)Delegate.Combine(uibutton2.onClick, new Action<int>(this.OnShellOptionButtonClick));
        }
    }

    protected override void _OnUnregEvent()
    {
        UIButton uibutton = this.protoButton;
        uibutton.onClick = (Action<int>)Delegate.Remove(uibutton.onClick, new Action<int>(this.OnShellProtoButtonClick));
        for (int i = 0; i < this.shellProtoButtons.Length; i++)
        {
            UIButton uibutton2 = this.shellProtoButtons[i];
            uibutton2.onClick = (Action<int>)Delegate.Remove(uibutton2.onClick, new Action<int>(this.OnShellOptionButtonClick));
        }
    }

    protected override void _OnOpen()
    {
        this.graph._Open();
        // The option list starts closed on every open and is closed again on close.
        this.showShellOption = false;
        this.shellOptionGroup.gameObject.SetActive(false);
        if (this.shells != null)
        {
            this.UpdateSelfInfo();
        }
    }

    protected override void _OnClose()
    {
        this.showShellOption = false;
        this.shellOptionGroup.gameObject.SetActive(false);
        this.graph._Close();
        base._Free();
    }

    protected override void _OnUpdate()
    {
        this.UpdateSelfInfo();
        this.graph._Update();
    }

    protected override void _OnLateUpdate()
    {
    }

    public void SetTitleText()
    {
        // Counts distinct layer ids with a linear Contains. For example, shells on layers 1, 1 and
        // 2 give 2 layers and 3 shells.
        List<int> list = new List<int>();
        foreach (DysonShell dysonShell in this.shells)
        {
            if (!list.Contains(dysonShell.layerId))
            {
                list.Add(dysonShell.layerId);
            }
        }
        this.titleText.text = string.Format(Localization.Translate("选中壳面描述"), list.Count, this.shells.Count);
    }

    public void UpdateSelfInfo()
    {
        if (this.shells == null)
        {
            return;
        }
        DysonSphere viewDysonSphere = this.editor.selection.viewDysonSphere;
        long num = 0L;
        int num2 = 0;
        int num3 = 0;
        // Reads shells[0], so the list must hold at least one shell.
        Color32 c = this.shells[0].color;
        bool flag = true;
        foreach (DysonShell dysonShell in this.shells)
        {
            num2 += dysonShell.cellPoint;
            num3 += dysonShell.cellPointMax;
            int protoId = this.shells[0].protoId;
            int num5 = dysonShell.protoId;
            // flag stays true only if every shell has the first shell's prototype id.
            flag = (flag && num5 == protoId);
            // Once any shell's color differs, c becomes all-zero and stays that way. Alpha 0 then
            // marks a mixed selection.
            c = (this.ColorEuqal(c, dysonShell.color) ? dysonShell.color : new Color32(0, 0, 0, 0));
        }
        // Total cell points × per-tick shell energy × star luminosity, rounded by adding 0.5
        // before the cast. The readout multiplies this by 60.
        num = (long)(num2 * Configs.freeMode.dysonShellEnergyPerTick * viewDysonSphere.starData.dysonLumino + 0.5);
        int num6 = flag ? this.shells[0].protoId : -1;
        // The fill is built points over maximum points. With no maximum, the graph is disabled.
        if (num3 > 0)
        {
            float num7 = (float)num2 / (float)num3;
            this.graph.SetCPGraph(num7, num7, true);
        }
        else
        {
            this.graph.SetCPGraph(0f, 0f, false);
        }
        this.graph.SetCPText(num3, 0f, num2);
        StringBuilderUtility.WriteKMG(this.sbw, 9, num * 60L, true);
        this.shellGenText.text = this.sbw.ToString();
        if (this.showShellOption)
        {
            for (int i = 0; i < this.shellProtoButtons.Length; i++)
            {
                // Highlighting runs only while the option list is open. With mixed prototypes
                // (-1), no option is highlighted.
                this.shellProtoButtons[i].highlighted = ((num6 >= 0) ? (num6 == i) : false);
            }
        }
        // Tints the button with the shared color at alpha 70/140/70, or with white when the colors
        // are mixed.
        this.protoButton.transitions[0].normalColor = ((c.a > 0) ? new Color32(c.r, c.g, c.b, 70) : new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, 70));
        this.protoButton.transitions[0].mouseoverColor = ((c.a > 0) ? new Color32(c.r, c.g, c.b, 140) : new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, 140));
        this.protoButton.transitions[0].pressedColor = ((c.a > 0) ? new Color32(c.r, c.g, c.b, 70) : new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, 70));
    }

    /// <summary>
    /// Compares all four channels, alpha included.
    /// </summary>
    public bool ColorEuqal(Color32 c1, Color32 c2)
    {
        return c1.r == c2.r && c1.g == c2.g && c1.b == c2.b && c1.a == c2.a;
    }

    public void OnShellProtoButtonClick(int obj)
    {
        this.showShellOption = !this.showShellOption;
        this.shellOptionGroup.gameObject.SetActive(this.showShellOption);
    }

    /// <summary>
    /// protoId is the option index, 0 to 6. Each selected shell gets its prototype first and then
    /// its material variables refreshed.
    /// </summary>
    public void OnShellOptionButtonClick(int protoId)
    {
        using (List<DysonShell>.Enumerator enumerator = this.shells.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                DysonShell dysonShell = enumerator.Current;
                dysonShell.SetProtoId(protoId);
                dysonShell.SetMaterialStaticVars();
            }
        }
    }

    [SerializeField]
    public UIDysonEditor editor;

    [SerializeField]
    public UIDEControlPanel controlPanel;

    [SerializeField]
    public RectTransform selfRect;

    [SerializeField]
    public UIDEPointDescGraph graph;

    [SerializeField]
    public Text titleText;

    [SerializeField]
    public Text shellGenText;

    [SerializeField]
    public RectTransform shellOptionGroup;

    [SerializeField]
    public UIButton optionButtonPrefab;

    [SerializeField]
    public UIButton protoButton;

    /// <summary>
    /// Replaced in _OnCreate by the seven buttons built there.
    /// </summary>
    [SerializeField]
    public UIButton[] shellProtoButtons;

    private bool showShellOption;

    private List<DysonShell> shells;

    private StringBuilder sbw;

    /// <summary>
    /// Icon paths end in 1 to 7, one per option button.
    /// </summary>
    private static string shellIconPre = "Dyson Sphere/Icons/shell-proto-icon-";
}
