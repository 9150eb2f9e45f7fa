/*
 * Shows one mecha part as a named, colour-tinted chip in UIMechaPartGroup's grid and forwards its
 * toggle and label clicks, tagged with partId, to that group. Its position comes from row and
 * posx, and its width from the translated name.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMechaPartEntry : ManualBehaviour
{
    public UIMechaPartGroup group;
    public Image[] images;
    public RectTransform rectTrans;
    public UIButton toggleButton;
    public UIButton labelButton;
    public Text nameText;
    public int partId;

    /// <summary>
    /// Each row sits 25 units lower than the one above, starting at -33; row 2 gives y = -83.
    /// </summary>
    public int row
    {
        get { return _row; }
        set
        {
            _row = value;
            rectTrans.anchoredPosition = new Vector2(rectTrans.anchoredPosition.x, value * -25 - 33);
        }
    }
    private int _row;

    /// <summary>
    /// The getter reads the live anchored x rounded to a whole unit. The setter also stores _posx
    /// so that RefreshLayout can restore it.
    /// </summary>
    public int posx
    {
        get { return (int)(rectTrans.anchoredPosition.x + 0.5f); }
        set
        {
            _posx = value;
            rectTrans.anchoredPosition = new Vector2(value, _row * -25 - 33);
        }
    }
    private int _posx;

    public int width
    {
        get { return (int)(rectTrans.sizeDelta.x + 0.5f); }
    }

    private string _name;

    public bool visible;

    public void SetNameText(string _namestr)
    {
        this._name = _namestr;
        this.nameText.text = _name.Translate();
        // The width is 28 plus the text's preferred width (the /2*2 cancels out), and the height
        // is fixed at 20.
        this.rectTrans.sizeDelta = new Vector2(28f + nameText.preferredWidth / 2f * 2f, 20f);
    }

    /// <summary>
    /// Turns a part colour into a muted UI tint. Saturation is boosted by a brightness curve,
    /// capped at 1, then raised to 0.8 and scaled by 0.9. Value is scaled by V over a weighted
    /// luminance, squeezed into 0.68–1, multiplied by 0.75 and capped at 0.85. Alpha is 0.5, or
    /// 0.75 with em. A hidden part makes image 0 fully transparent and fades the other images to 6%
    /// of that alpha.
    /// </summary>
    private Color ToUIColor(int idx, Color color, float em)
    {
        Color.RGBToHSV(color, out var H, out var S, out var V);
        S *= Mathf.Pow(Mathf.Lerp(V, (3f - V - V) * V * V, 0.7f), 0.6f) * 1.3f;
        if (S > 1f)
        {
            S = 1f;
        }
        S = Mathf.Pow(S, 0.8f) * 0.9f;
        float num = color.r * 0.32f + color.g * 0.43f + color.b * 0.25f;
        float num2 = 0.85f * V / (num + 0.001f);
        V *= num2;
        V = 0.32f * V + 0.68f;
        V *= 0.75f;
        if (V > 0.85f)
        {
            V = 0.85f;
        }
        Color color2 = Color.HSVToRGB(H, S, V);
        color2.a = 0.5f;
        color2.a += em * 0.25f;
        if (idx == 0)
        {
            color2.a *= visible ? 1f : 0f;
        }
        else
        {
            color2.a *= visible ? 1f : 0.06f;
        }
        return color2;
    }

    public void SetColor(Color color, bool em)
    {
        for (int i = 0; i < images.Length; i++)
        {
            images[i].color = ToUIColor(i, color, em ? 1 : 0);
        }
    }

    public void RefreshLayout()
    {
        this.SetNameText(_name);
        this.row = _row;
        this.posx = _posx;
    }

    protected override void _OnRegEvent()
    {
        // The buttons carry partId as data, so the click handlers receive it as their argument.
        toggleButton.data = partId;
        labelButton.data = partId;
        toggleButton.onClick += OnToggleButtonClick;
        labelButton.onClick += OnLabelButtonClick;
    }

    protected override void _OnUnregEvent()
    {
        toggleButton.onClick -= OnToggleButtonClick;
        labelButton.onClick -= OnLabelButtonClick;
        toggleButton.data = 0;
        labelButton.data = 0;
    }

    private void OnToggleButtonClick(int obj)
    {
        group.OnEntryToggleClick(obj);
    }

    private void OnLabelButtonClick(int obj)
    {
        group.OnEntryClick(obj);
    }
}
