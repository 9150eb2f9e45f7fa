/*
 * Shows a popup grid of palette colours and reports the picked index through a callback. The
 * static Popup call opens and positions the shared picker instance, and a material drawn on the
 * icon image reads the colours from a GPU buffer. Each frame the mouse is mapped to a cell index,
 * which moves the highlight image and feeds the hover value to the material. Clicking a hovered
 * cell stores it as the selection and closes the window. Closing passes the selection, or -1 if
 * nothing was picked, to the callback and then clears it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIColor256Picker : ManualBehaviour
{
    private const int colCount = 16;
    private const int rowCount = 16;

    /// <summary>
    /// Cell size in the icon rect's local units: the cell at column i and row j starts at (i*20,
    /// -j*20).
    /// </summary>
    private const int kGridSize = 20;
    private const int kPadding = 2;

    [SerializeField]
    public RectTransform pickerTrans;

    [SerializeField]
    public Image selImage;

    [SerializeField]
    public RawImage iconImage;

    private Material colorPanelMat;
    private ComputeBuffer colorBuffer;
    private EventTrigger eventTrigger;
    private int selectedIndex;
    private int hoveredIndex;
    public System.Action<int> onReturn;

    private bool mouseInBox;

    /// <summary>
    /// Each early exit calls the callback with -1 at once, so a caller is still answered when the
    /// picker cannot open.
    /// </summary>
    public static void Popup(Vector2 pos, System.Action<int> _onReturn)
    {
        if (UIRoot.instance == null)
        {
            if (_onReturn != null) _onReturn(-1);
            return;
        }
        var wnd = UIRoot.instance.uiGame.color256Picker;
        if (!wnd.inited || wnd.active)
        {
            if (_onReturn != null) _onReturn(-1);
            return;
        }
        // The callback must be set before opening, because closing the window is the only other
        // place that invokes it.
        wnd.onReturn = _onReturn;
        wnd._Open();
        wnd.pickerTrans.anchoredPosition = pos;
    }

    public static void Close()
    {
        if (UIRoot.instance == null)
        {
            return;
        }
        var wnd = UIRoot.instance.uiGame.color256Picker;
        if (!wnd.active)
        {
            return;
        }
        wnd._Close();
    }

    public static bool isOpened
    {
        get
        {
            if (UIRoot.instance == null) return false;
            return UIRoot.instance.uiGame.color256Picker.active;
        }
    }

    protected override void _OnCreate()
    {
        // A private copy of the material is made so that setting properties on it does not change
        // the material that other images share.
        colorPanelMat = GameObject.Instantiate<Material>(iconImage.material);
        iconImage.material = colorPanelMat;

        eventTrigger = this.iconImage.gameObject.AddComponent<EventTrigger>();
        EventTrigger.Entry entry = null;

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener(OnBoxMouseDown);
        eventTrigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerEnter;
        entry.callback.AddListener(OnBoxMouseEnter);
        eventTrigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerExit;
        entry.callback.AddListener(OnBoxMouseExit);
        eventTrigger.triggers.Add(entry);

        // Each palette entry is stored as four floats, which matches the buffer stride given
        // below.
        var colors = new Vector4[Configs.builtin.colorPalette256.Length];
        for (int i = 0; i < Configs.builtin.colorPalette256.Length; i++)
        {
            colors[i] = Configs.builtin.colorPalette256[i];
        }
        colorBuffer = new ComputeBuffer(Configs.builtin.colorPalette256.Length, sizeof(float) * 4);
        colorBuffer.SetData(colors);
        colors = null;
        SetMaterialProps();//init
    }

    protected override void _OnDestroy()
    {
        // A ComputeBuffer holds GPU memory that must be released explicitly.
        colorBuffer.Release();
        colorBuffer = null;
        Destroy(colorPanelMat);
        colorPanelMat = null;
    }

    protected override bool _OnInit()
    {
        return true;
    }

    protected override void _OnFree()
    {
    }

    protected override void _OnOpen()
    {
        SetMaterialProps();

        mouseInBox = false;
        hoveredIndex = -1;
        selectedIndex = -1;
    }

    protected override void _OnClose()
    {
        // The callback is cleared after it runs, so one open produces one answer.
        if (onReturn != null)
        {
            onReturn(selectedIndex);
            onReturn = null;
        }

        mouseInBox = false;
        hoveredIndex = -1;
        selectedIndex = -1;
        onReturn = null;
    }

    protected override void _OnUpdate()
    {
        // The hover index is computed before the material is updated, so the highlight image and
        // the shader agree in the same frame.
        TestMouseIndex();
        RefreshMatrial();
    }

    private void SetMaterialProps()
    {
        var rectSize = 0.5f;
        // Gives 2 / 20 = 0.1 of a cell.
        var rectPadding = kPadding * 1.0f / kGridSize;

        var gridSize = new Vector4(colCount, rowCount, 1.0f / colCount, 1.0f / rowCount);
        var gridRect = new Vector4(rectPadding, rectPadding, rectSize, rectSize);

        this.colorPanelMat.SetBuffer("_Color256Buffer", colorBuffer);
        this.colorPanelMat.SetFloat("_HoveredIndex", hoveredIndex);
        this.colorPanelMat.SetVector("_Grid", gridSize);
        this.colorPanelMat.SetVector("_Rect", gridRect);
    }

    private void RefreshMatrial()
    {
        this.colorPanelMat.SetFloat("_HoveredIndex", hoveredIndex);
    }

    private void TestMouseIndex()
    {
        int index = -1;

        if (mouseInBox)
        {
            Vector2 point;
            if (UIRoot.ScreenPointIntoRect(Input.mousePosition, this.iconImage.rectTransform, out point))
            {
                // Local y is negated so that rows count downward from the origin; for example, the
                // point (45, -63) gives i = 2 and j = 3, so the index is 2 + 3*16 = 50.
                int i = Mathf.FloorToInt(point.x / kGridSize);
                int j = Mathf.FloorToInt(-point.y / kGridSize);
                if (0 <= i && 0 <= j && i < colCount && j < rowCount)
                {
                    index = i + j * colCount;
                }
            }

            // If the palette has fewer entries than 256 cells, the cells beyond its end count as
            // no hover.
            if (index < 0 || index >= Configs.builtin.colorPalette256.Length)
            {
                index = -1;
            }
        }
        hoveredIndex = index;

        if (hoveredIndex >= 0)
        {
            // For index 50, the highlight is placed at (2*20, -3*20) = (40, -60), the top-left
            // corner of that cell.
            selImage.rectTransform.anchoredPosition = new Vector2((hoveredIndex % colCount) * kGridSize, -((hoveredIndex / colCount) * kGridSize));
            selImage.gameObject.SetActive(true);
        }
        else
        {
            selImage.rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
            selImage.gameObject.SetActive(false);
        }
    }

    private void OnBoxMouseDown(BaseEventData evtData)
    {
        // A click that lands on no valid cell is ignored, and the picker stays open.
        if (hoveredIndex >= 0)
        {
            selectedIndex = hoveredIndex;//mark
            // Consumes the left click so that the same press is not also handled as game input.
            VFInput.UseMouseLeft();
            _Close();
        }
    }

    private void OnBoxMouseEnter(BaseEventData evtData)
    {
        this.mouseInBox = true;
    }

    private void OnBoxMouseExit(BaseEventData evtData)
    {
        this.mouseInBox = false;
        this.hoveredIndex = -1;
    }
}
