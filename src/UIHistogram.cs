/*
 * Draws a bar histogram through a copy of the raw image's material, which reads normalized bar
 * heights from a compute buffer. SetData takes a mean from the data, scales each bar by it while
 * compressing tall bars with a logarithm, and uploads the result. Each update then passes the
 * maximum, the bar geometry and the buffer to the material. When interactable, hovering picks the
 * bar under the pointer, highlights it through _MouseHoverIndex, and shows its value, its x
 * position and the running total up to it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHistogram : ManualBehaviour
{
    /// <summary>
    /// The material is copied so that the per-instance properties set below do not change other
    /// images that share the original.
    /// </summary>
    protected override void _OnCreate()
    {
        Material material = this.rawImg.material;
        this.mat = UnityEngine.Object.Instantiate<Material>(material);
        this.rawImg.material = this.mat;
    }

    /// <summary>
    /// Releasing and then nulling lets both this and _OnFree run without releasing the buffer
    /// twice.
    /// </summary>
    protected override void _OnDestroy()
    {
        bool flag = this.dataBuffer != null;
        if (flag)
        {
            this.dataBuffer.Release();
            this.dataBuffer = null;
        }
    }

    /// <summary>
    /// Graph size is read from the rect here, and division depends on it. A 300 wide rect with
    /// bar_width 4 and bar_spacing 2 fits 300 / 6 = 50 bars, so the buffer holds 50 floats of 4
    /// bytes.
    /// </summary>
    protected override bool _OnInit()
    {
        this.graph_width = (int)this.graphRect.rect.width;
        this.graph_height = (int)this.graphRect.rect.height;
        this.dataBuffer = new ComputeBuffer(this.division, 4);
        this.mat.SetInt("_TotalWidth", this.graph_width);
        this.mat.SetInt("_TotalHeight", this.graph_height);
        this.mat.SetInt("_BarWidth", this.bar_width);
        this.mat.SetInt("_BarSpacing", this.bar_spacing);
        this.mat.SetInt("_Division", this.division);
        return true;
    }

    protected override void _OnFree()
    {
        bool flag = this.dataBuffer != null;
        if (flag)
        {
            this.dataBuffer.Release();
            this.dataBuffer = null;
        }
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

    /// <summary>
    /// A null buffer, before init or after _OnFree, skips all drawing and hover work.
    /// </summary>
    protected override void _OnUpdate()
    {
        bool flag = this.dataBuffer == null;
        if (!flag)
        {
            // Geometry is sent every frame, so changes to bar_width or bar_spacing after init
            // reach the material; graph_width is not read from the rect again.
            this.mat.SetFloat("_DataMaxValue", this.normalizedYMax);
            this.mat.SetBuffer("_Buffer1", this.dataBuffer);
            this.mat.SetInt("_BarWidth", this.bar_width);
            this.mat.SetInt("_BarSpacing", this.bar_spacing);
            this.mat.SetInt("_Division", this.division);
            this.xMaxText.gameObject.SetActive(true);
            bool flag2 = !this.interactable;
            if (!flag2)
            {
                Vector2 vector;
                // uiCamera maps the pointer into graphRect's local space. The bar index is that x
                // divided by the bar pitch and truncated, so x 25 with pitch 6 gives bar 4.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(this.graphRect, Input.mousePosition, this.uiCamera, out vector);
                bool flag3 = this.graphRect.rect.Contains(vector);
                if (flag3)
                {
                    this.xMaxText.gameObject.SetActive(false);
                    int num = (int)(vector.x / (float)(this.bar_width + this.bar_spacing));
                    this.mat.SetInt("_MouseHoverIndex", num);
                    // An index outside the data array hides the hover labels, but the shader still
                    // receives that index.
                    bool flag4 = num < this.dataArr.Length && num >= 0;
                    if (flag4)
                    {
                        float num2 = this.dataArr[num];
                        // The y label sits at the bar's normalized height over the maximum, scaled
                        // to graph height, and shows the raw value. The x label sits at the bar's
                        // right edge, at (index + 1) / length of the width, and shows xMaxVal
                        // times that fraction; bar 4 of 50 with xMaxVal 100 reads 10.
                        float num3 = this.normalizedDataArr[num] / this.normalizedYMax;
                        float num4 = (float)(num + 1) / (float)this.dataArr.Length;
                        float num5 = num3 * (float)this.graph_height;
                        float num6 = num4 * (float)this.graph_width;
                        this.yHoverText.rectTransform.anchoredPosition = new Vector2
                        {
                            x = (float)((int)this.yHoverText.rectTransform.anchoredPosition.x),
                            y = (float)((int)num5)
                        };
                        this.xHoverText.rectTransform.anchoredPosition = new Vector2
                        {
                            x = (float)((int)num6),
                            y = (float)((int)this.xHoverText.rectTransform.anchoredPosition.y)
                        };
                        this.yHoverText.text = num2.ToString("#0");
                        this.xHoverText.text = ((int)(this.xMaxVal * num4)).ToString() + Localization.Translate(this.xUnitString);
                        // The running total is recomputed each frame over the raw values from bar
                        // 0 through the hovered bar, and is placed 15 units below the x label.
                        this.sumVal = 0f;
                        for (int i = 0; i <= num; i++)
                        {
                            this.sumVal += this.dataArr[i];
                        }
                        this.sumText.text = Localization.Translate("总计冒号") + this.sumVal.ToString("#0");
                        this.sumText.rectTransform.anchoredPosition = new Vector2
                        {
                            x = (float)((int)num6),
                            y = (float)((int)this.xHoverText.rectTransform.anchoredPosition.y - 15)
                        };
                        this.yHoverText.gameObject.SetActive(true);
                        this.xHoverText.gameObject.SetActive(true);
                        this.sumText.gameObject.SetActive(true);
                    }
                    else
                    {
                        this.yHoverText.gameObject.SetActive(false);
                        this.xHoverText.gameObject.SetActive(false);
                        this.sumText.gameObject.SetActive(false);
                    }
                }
                else
                {
                    this.mat.SetInt("_MouseHoverIndex", -1);
                    this.yHoverText.gameObject.SetActive(false);
                    this.xHoverText.gameObject.SetActive(false);
                    this.sumText.gameObject.SetActive(false);
                }
            }
        }
    }

    protected override void _OnLateUpdate()
    {
    }

    /// <summary>
    /// The units are only stored here. The max labels read them in SetData, so call this first for
    /// those labels to show units.
    /// </summary>
    public void SetHistogram(Texture2D texture, string xUnit = null, string yUnit = null)
    {
        this.SetTexture(texture);
        this.xUnitString = xUnit;
        this.yUnitString = yUnit;
    }

    /// <summary>
    /// The mean adds only values strictly between 0 and yMax but divides by the full length, so {0,
    /// 10, 20, 500} with yMax 100 gives 30 / 4 = 7.5.
    /// </summary>
    public void SetData(float[] data, float xMax, float yMax)
    {
        float num = 0f;
        for (int i = 0; i < data.Length; i++)
        {
            bool flag2 = data[i] < yMax && data[i] > 0f;
            if (flag2)
            {
                num += data[i];
            }
        }
        float num2 = num / (float)data.Length;
        // When the length differs from division the buffer is recreated with room for at least
        // division elements and for the whole data array.
        bool flag3 = data.Length != this.division;
        if (flag3)
        {
            if (this.dataBuffer != null)
            {
                this.dataBuffer.Release();
            }
            // Bars beyond division get buffer room but not necessarily screen room.
            this.dataBuffer = new ComputeBuffer(Mathf.Max(data.Length, this.division), 4);
        }
        this.dataArr = data;
        this.xMaxVal = xMax;
        this.yMaxVal = yMax;
        this.normalizedDataArr = new float[data.Length];
        this.normalizedYMax = 0f;
        for (int j = 0; j < this.dataArr.Length; j++)
        {
            // Values above mean times fac become ln(value / mean) + 1; the rest become value /
            // mean. With fac 1, both forms give 1 at the mean. With mean 7.5, 500 becomes about
            // 5.2 and 20 about 1.98. A mean of 0 uses the raw values in place of the ratio.
            bool flag4 = this.dataArr[j] > num2 * this.fac;
            this.normalizedDataArr[j] = (flag4 ? (Mathf.Log((num2 > 0f) ? (this.dataArr[j] / num2) : this.dataArr[j]) + 1f) : ((float)((num2 > 0f) ? (this.dataArr[j] / num2) : this.dataArr[j])));
            // The tallest normalized bar is sent as _DataMaxValue each update, and the hover
            // height divides by it too.
            this.normalizedYMax = ((this.normalizedDataArr[j] > this.normalizedYMax) ? this.normalizedDataArr[j] : this.normalizedYMax);
        }
        // data.Length elements are uploaded, and after the resize above the buffer holds at least
        // that many.
        this.dataBuffer.SetData(this.normalizedDataArr);
        this.yMaxText.text = this.yMaxVal.ToString("#0") + Localization.Translate(this.yUnitString);
        this.xMaxText.text = this.xMaxVal.ToString() + Localization.Translate(this.xUnitString);
    }

    public void SetTexture(Texture2D tex)
    {
        this.mat.SetTexture("_MainTex", tex);
    }

    [SerializeField]
    public string xUnitString = "";

    [SerializeField]
    public string yUnitString = "";

    [SerializeField]
    public bool interactable = true;

    public RectTransform graphRect;

    public RawImage rawImg;

    public Camera uiCamera;

    private Material mat;

    [Header("Graph Settings")]
    [SerializeField]
    public Texture2D tex;

    [SerializeField]
    public int bar_width;

    [SerializeField]
    public int bar_spacing;

    public int graph_width;

    public int graph_height;

    public int unit_width
    {
        get
        {
            return this.bar_width + this.bar_spacing;
        }
    }

    public int division
    {
        get
        {
            // Truncated, so a partial bar at the right edge is dropped; the result is 0 while
            // graph_width is 0.
            return (int)((float)this.graph_width / (float)this.unit_width);
        }
    }

    [Header("UIElements")]
    [SerializeField]
    public Text titleText;

    [SerializeField]
    public Text xMaxText;

    [SerializeField]
    public Text yMaxText;

    [SerializeField]
    public Text xHoverText;

    [SerializeField]
    public Text yHoverText;

    [SerializeField]
    public Text sumText;

    private float xMaxVal;

    private float yMaxVal;

    private float sumVal;

    /// <summary>
    /// Multiple of the mean above which bars are compressed with a logarithm.
    /// </summary>
    public float fac = 1f;

    private float normalizedYMax;

    private float[] dataArr;

    private float[] normalizedDataArr;

    private ComputeBuffer dataBuffer;
}
