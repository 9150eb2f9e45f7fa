/*
 * Draws two vertical bar graphs (sp and cp) through shader properties on per-graph material
 * copies, and highlights the text row that matches the part of a bar under the mouse. _OnCreate
 * makes the material copies, so it must run before any other method, which all write to those
 * copies. _OnInit pushes the fixed colours and textures. SetSPGraph and SetCPGraph store the low
 * and high bounds, and _OnUpdate reads them each frame for the shader and the hover test.
 * SetSPText and SetCPText fill in the numbers shown beside each graph.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDEPointDescGraph : ManualBehaviour
{
    protected override void _OnCreate()
    {
        // Both copies come from spImg's material, so cpImg ends up with a copy of the sp material
        // rather than its own. Separate copies let each graph hold its own bounds and hover value
        // without changing the shared asset.
        Material material = spImg.material;
        mat1 = Instantiate<Material>(material);
        mat2 = Instantiate<Material>(material);
        spImg.material = mat1;
        cpImg.material = mat2;
    }

    protected override void _OnDestroy()
    {
    }

    protected override bool _OnInit()
    {
        mat1.SetColor("_NoneColor", noneColor);
        mat1.SetColor("_PlannedColor", plannedColor);
        mat1.SetColor("_InProgressColor", inProgressColor);
        mat1.SetColor("_BuiltColor", builtColor);
        mat1.SetTexture("_MainTex", spTex);
        mat2.SetColor("_NoneColor", noneColor);
        mat2.SetColor("_PlannedColor", plannedColor);
        mat2.SetColor("_InProgressColor", inProgressColor);
        mat2.SetColor("_BuiltColor", builtColor);
        mat2.SetTexture("_MainTex", cpTex);
        // The flags only switch a graph on here; a graph whose flag is false keeps whatever active
        // state its object already had.
        if (spGraph)
        {
            spRect.gameObject.SetActive(true);
            spRect.anchoredPosition = new Vector2(0f, (float)spGraphPosY);
        }
        if (cpGraph)
        {
            cpRect.gameObject.SetActive(true);
            cpRect.anchoredPosition = new Vector2(0f, (float)cpGraphPosY);
        }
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

    protected override void _OnOpen()
    {
    }

    protected override void _OnClose()
    {
    }

    protected override void _OnUpdate()
    {
        // Every frame all labels fade back to alpha 0.35, so only the row hovered in this frame
        // stays at 0.6.
        spBuiltText.color = (spInProgressText.color = (spPlannedText.color = new Color(1f, 1f, 1f, 0.35f)));
        spBuiltLabelText.color = (spInProgressLabelText.color = (spPlannedLabelText.color = new Color(1f, 1f, 1f, 0.35f)));
        cpBuiltText.color = (cpInProgressText.color = (cpPlannedText.color = new Color(1f, 1f, 1f, 0.35f)));
        cpBuiltLabelText.color = (cpInProgressLabelText.color = (cpPlannedLabelText.color = new Color(1f, 1f, 1f, 0.35f)));
        mat1.SetFloat("_LowBound", spLow);
        mat1.SetFloat("_HighBound", spHigh);
        mat2.SetFloat("_LowBound", cpLow);
        mat2.SetFloat("_HighBound", cpHigh);
        Vector2 v;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(spImgRect, Input.mousePosition, uiCamera, out v);
        Vector2 v2;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(cpImgRect, Input.mousePosition, uiCamera, out v2);
        // The hover fraction is the local y divided by the rect height. For example, y 50 in a
        // 200-high rect gives 0.25; with spLow 0.3 that is below the low bound, so the built row
        // lights up. A fraction of exactly 0 matches no branch.
        if (spImgRect.rect.Contains(v))
        {
            float num = v.y / spImgRect.rect.height;
            mat1.SetFloat("_MouseHoverYPos", num);
            if (num > 0f && num < spLow)
            {
                spBuiltText.color = (spBuiltLabelText.color = new Color(1f, 1f, 1f, 0.6f));
            }
            else if (num >= spLow && num <= spHigh)
            {
                spInProgressText.color = (spInProgressLabelText.color = new Color(1f, 1f, 1f, 0.6f));
            }
            else if (num > spHigh)
            {
                spPlannedText.color = (spPlannedLabelText.color = new Color(1f, 1f, 1f, 0.6f));
            }
        }
        else
        {
            // Outside the rect, -1 is written in place of a fraction so the shader does not keep
            // the last hover position.
            mat1.SetFloat("_MouseHoverYPos", -1f);
        }
        if (cpImgRect.rect.Contains(v2))
        {
            float num = v2.y / cpImgRect.rect.height;
            mat2.SetFloat("_MouseHoverYPos", num);
            if (num > 0f && num < cpLow)
            {
                cpBuiltText.color = (cpBuiltLabelText.color = new Color(1f, 1f, 1f, 0.6f));
                // These returns only skip the rest of the cp checks, since nothing follows in the
                // method.
                return;
            }
            if (num >= cpLow && num <= cpHigh)
            {
                cpInProgressText.color = (cpInProgressLabelText.color = new Color(1f, 1f, 1f, 0.6f));
                return;
            }
            if (num > cpHigh)
            {
                cpPlannedText.color = (cpPlannedLabelText.color = new Color(1f, 1f, 1f, 0.6f));
                return;
            }
        }
        else
        {
            mat2.SetFloat("_MouseHoverYPos", -1f);
        }
    }

    protected override void _OnLateUpdate()
    {
    }

    /// <summary>
    /// The bounds take effect at the next _OnUpdate, which copies them into the material. The
    /// enable flag goes to the shader as 1 or 0 straight away.
    /// </summary>
    public void SetSPGraph(float lowBound, float highBound, bool enable = true)
    {
        spLow = lowBound;
        spHigh = highBound;
        mat1.SetInt("_Enable", enable ? 1 : 0);
    }

    public void SetCPGraph(float lowBound, float highBound, bool enable = true)
    {
        cpLow = lowBound;
        cpHigh = highBound;
        mat2.SetInt("_Enable", enable ? 1 : 0);
    }

    /// <summary>
    /// When hasCpProgress is false the in-progress text is left as it was; the other two values are
    /// rounded to whole numbers.
    /// </summary>
    public void SetCPText(float totalCpMax, float cpOrder, float totalCp)
    {
        cpPlannedText.text = totalCpMax.ToString("F0");
        if (hasCpProgress)
        {
            cpInProgressText.text = cpOrder.ToString("F0");
        }
        cpBuiltText.text = totalCp.ToString("F0");
    }

    public void SetSPText(float totalSpMax, float spOrder, float totalSp)
    {
        spPlannedText.text = totalSpMax.ToString("F0");
        if (hasSpProgress)
        {
            spInProgressText.text = spOrder.ToString("F0");
        }
        spBuiltText.text = totalSp.ToString("F0");
    }

    private Sprite CutSprite(Texture2D tex, float lowBound, float heightDelta)
    {
        // The height is clamped so the cut stays inside the texture. For example, lowBound 0.8 and
        // heightDelta 0.3 become 0.199, so on a 100-pixel-high texture the rect starts at y 80 and
        // is 19.9 pixels high.
        if (lowBound + heightDelta > 1f)
        {
            heightDelta = 1f - lowBound - 0.001f;
        }
        return Sprite.Create(tex, new Rect(0f, lowBound * (float)tex.height, (float)tex.width, heightDelta * (float)tex.height), new Vector2(0.5f, 0.5f));
    }

    [SerializeField]
    public Camera uiCamera;

    [SerializeField]
    public Color noneColor;

    [SerializeField]
    public Color plannedColor;

    [SerializeField]
    public Color inProgressColor;

    [SerializeField]
    public Color builtColor;

    [SerializeField]
    public bool spGraph;

    [SerializeField]
    public bool cpGraph;

    [SerializeField]
    public int spGraphPosY;

    [SerializeField]
    public int cpGraphPosY;

    [SerializeField]
    public RectTransform spRect;

    [SerializeField]
    public RectTransform spImgRect;

    [SerializeField]
    public Texture2D spTex;

    [SerializeField]
    public Image spImg;

    [SerializeField]
    public Text spPlannedText;

    [SerializeField]
    public Text spPlannedLabelText;

    [SerializeField]
    public Text spInProgressText;

    [SerializeField]
    public Text spInProgressLabelText;

    [SerializeField]
    public Text spBuiltText;

    [SerializeField]
    public Text spBuiltLabelText;

    [SerializeField]
    public RectTransform cpRect;

    [SerializeField]
    public RectTransform cpImgRect;

    [SerializeField]
    public Texture2D cpTex;

    [SerializeField]
    public Image cpImg;

    [SerializeField]
    public Text cpPlannedText;

    [SerializeField]
    public Text cpPlannedLabelText;

    [SerializeField]
    public Text cpInProgressText;

    [SerializeField]
    public Text cpInProgressLabelText;

    [SerializeField]
    public Text cpBuiltText;

    [SerializeField]
    public Text cpBuiltLabelText;

    /// <summary>
    /// Bounds are fractions of the bar height, set by SetSPGraph and SetCPGraph. Each frame they
    /// are compared with the hover fraction and sent to the shader.
    /// </summary>
    private float spHigh;

    private float spLow;

    private float cpHigh;

    private float cpLow;

    /// <summary>
    /// These are the copies made in _OnCreate: mat1 serves the sp graph and mat2 the cp graph.
    /// </summary>
    private Material mat1;

    private Material mat2;

    /// <summary>
    /// When true, SetSPText also writes the in-progress value; this defaults to true.
    /// </summary>
    [SerializeField]
    public bool hasSpProgress = true;

    [SerializeField]
    public bool hasCpProgress = true;
}
