/*
 * Keeps one node position on the selected layer's orbit sphere in step with two sets of inputs:
 * x/y/z text fields, and longitude/latitude fields with hemisphere combo boxes. Coordinate edits
 * are normalized and scaled to the orbit radius. Angle edits go through
 * Maths.GetPosByLatitudeAndLongitude. Setting nodePos writes the result back into the angle
 * fields. Each frame eases the panel height and alpha, re-reads the coordinates when precise mode
 * switches on, and cycles Tab focus. Confirm sets the toolbox build flag and asks the camera to
 * find the node. The layer captured on open supplies the radius for every handler.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIDENodeBrushInputPanel : ManualBehaviour
{
    public UIDysonEditor editor;
    public UIDEToolbox toolbox;
    [SerializeField]
    public RectTransform rectTrans;
    [SerializeField]
    public CanvasGroup canvasGroup;
    [SerializeField]
    public CanvasGroup errorCanvasGroup;
    [SerializeField]
    public Text errorText;
    [SerializeField]
    public UIButton findNodeButton;
    [SerializeField]
    public UIButton inputConfirmButton;
    [SerializeField]
    public InputField longInput;
    [SerializeField]
    public InputField latInput;
    [SerializeField]
    public InputField xInput;
    [SerializeField]
    public InputField yInput;
    [SerializeField]
    public InputField zInput;
    [SerializeField]
    public UIComboBox longBox;
    [SerializeField]
    public UIComboBox latBox;

    /// <summary>
    /// The setter splits the position into degrees and minutes, then shows decimal degrees. For
    /// example, latD 30 and latM 30 give latitude 30.5, shown as "30.50". The stored longitude and
    /// latitude are unsigned here; hemisphere is kept only by the combo index, where 1 means west
    /// or north.
    /// </summary>
    public Vector3 nodePos
    {
        get => _nodePos;
        set
        {
            _nodePos = value;
            Maths.GetLatitudeLongitude(value, out var latD, out var latM, out var longD, out var longM, out var north, out var south, out var west, out var east);

            longBox.itemIndex = west ? 1 : 0;
            latBox.itemIndex = north ? 1 : 0;

            longitude = longD + longM / 60f;
            latitude = latD + latM / 60f;

            longInput.text = longitude.ToString("#0.00");
            latInput.text = latitude.ToString("#0.00");
        }
    }
    /// <summary>
    /// A non-empty message sets a target height of 134 and fades the error in; an empty one sets
    /// 100 and fades it out. _OnUpdate eases toward these targets.
    /// </summary>
    public string errorString
    {
        get => _errorString;
        set
        {
            _errorString = value;
            if (!string.IsNullOrEmpty(errorString))
            {
                targetHeight = 134f;
                targetErrorAlpha = 1f;

                errorText.text = errorString;
            }
            else
            {
                targetHeight = 100f;
                targetErrorAlpha = 0f;

                errorText.text = errorString;
            }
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

    protected override void _OnOpen()
    {
        // Every handler reads layer.orbitRadius, so they rely on this assignment having run.
        layer = editor.selection.singleSelectedLayer;
    }

    protected override void _OnClose()
    {

    }

    protected override void _OnRegEvent()
    {
        findNodeButton.onClick += OnFindNodeButtonClick;
        inputConfirmButton.onClick += OnConfirmButtonClick;
        longBox.onSubmit.AddListener(OnLongBoxSubmit);
        latBox.onSubmit.AddListener(OnLatBoxSubmit);
        longInput.onEndEdit.AddListener(OnLongInputValueEnd);
        latInput.onEndEdit.AddListener(OnLatInputValueEnd);
        xInput.onEndEdit.AddListener(OnXInputValueEnd);
        yInput.onEndEdit.AddListener(OnYInputValueEnd);
        zInput.onEndEdit.AddListener(OnZInputValueEnd);
    }

    protected override void _OnUnregEvent()
    {
        findNodeButton.onClick -= OnFindNodeButtonClick;
        inputConfirmButton.onClick -= OnConfirmButtonClick;
        longBox.onSubmit.RemoveAllListeners();
        latBox.onSubmit.RemoveAllListeners();

        longInput.onEndEdit.RemoveAllListeners();
        latInput.onEndEdit.RemoveAllListeners();
        xInput.onEndEdit.RemoveAllListeners();
        yInput.onEndEdit.RemoveAllListeners();
        zInput.onEndEdit.RemoveAllListeners();
    }

    protected override void _OnUpdate()
    {
        // Each frame closes 60% of the remaining gap. For example, height 100 toward 134 goes to
        // 120.4, then about 128.6.
        height = Mathf.Lerp(height, targetHeight, 0.6f);
        canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, targetAlpha, 0.6f);
        errorCanvasGroup.alpha = Mathf.Lerp(errorCanvasGroup.alpha, targetErrorAlpha, 0.6f);

        if (!toolbox.nodePreciseMode)
        {
            longBox.isDroppedDown = latBox.isDroppedDown = false;
        }

        // lastFrameActive makes this run only on the first frame that precise mode is on.
        if (toolbox.nodePreciseMode && !lastFrameActive)
        {
            InputsToNodePos();
        }

        // Tab order is x, y, z, longitude, latitude, then back to x from any other field. Leaving
        // z commits the coordinates.
        if (Input.GetKeyUp(KeyCode.Tab) && toolbox.nodePreciseMode)
        {
            var uguiES = EventSystem.current;
            if (uguiES.currentSelectedGameObject == xInput.gameObject)
                uguiES.SetSelectedGameObject(yInput.gameObject);
            else if (uguiES.currentSelectedGameObject == yInput.gameObject)
                uguiES.SetSelectedGameObject(zInput.gameObject);
            else if (uguiES.currentSelectedGameObject == zInput.gameObject)
            {
                uguiES.SetSelectedGameObject(longInput.gameObject);
                InputsToNodePos();
            }
            else if (uguiES.currentSelectedGameObject == longInput.gameObject)
                uguiES.SetSelectedGameObject(latInput.gameObject);
            else
                uguiES.SetSelectedGameObject(xInput.gameObject);
        }
        lastFrameActive = toolbox.nodePreciseMode;
    }

    /// <summary>
    /// A field that fails to parse becomes 0 and is rewritten as 0. The vector is normalized, so
    /// only direction matters: "3", "0", "4" gives (0.6, 0, 0.8) times the orbit radius. An
    /// all-zero vector normalizes to zero and returns early, keeping the previous position.
    /// </summary>
    public void InputsToNodePos()
    {
        float.TryParse(xInput.text, out var x);
        float.TryParse(yInput.text, out var y);
        float.TryParse(zInput.text, out var z);

        xInput.text = x.ToString();
        yInput.text = y.ToString();
        zInput.text = z.ToString();

        var pos = new Vector3(x, y, z).normalized;
        if (pos.magnitude < 0.1f) return;

        nodePos = pos * layer.orbitRadius;
    }

    /// <summary>
    /// The text is a translation key, not the message shown.
    /// </summary>
    public void SetError(string text)
    {
        errorString = text.Translate();
    }

    public void OnLongBoxSubmit(string val)
    {
        // Longitude index 1 (west) is negated and latitude index 0 (south) is negated, giving
        // signed degrees for the conversion.
        longitude *= longBox.itemIndex == 0 ? 1 : -1;
        latitude *= latBox.itemIndex == 0 ? -1 : 1;

        nodePos = Maths.GetPosByLatitudeAndLongitude(latitude, longitude, layer.orbitRadius);
    }

    public void OnLatBoxSubmit(string val)
    {
        longitude *= longBox.itemIndex == 0 ? 1 : -1;
        latitude *= latBox.itemIndex == 0 ? -1 : 1;

        nodePos = Maths.GetPosByLatitudeAndLongitude(latitude, longitude, layer.orbitRadius);
    }

    public void OnLongInputValueEnd(string val)
    {
        // A parsed value is clamped to 0..180. An unparseable entry leaves longitude at 0, because
        // TryParse writes 0 on failure.
        if (float.TryParse(val, out longitude))
        {
            longitude = Mathf.Clamp(longitude, 0f, 180f);
        }

        longitude *= longBox.itemIndex == 0 ? 1 : -1;
        latitude *= latBox.itemIndex == 0 ? -1 : 1;

        nodePos = Maths.GetPosByLatitudeAndLongitude(latitude, longitude, layer.orbitRadius);
    }

    public void OnLatInputValueEnd(string val)
    {
        // Latitude is clamped to 0..90; a failed parse sets it to 0.
        if (float.TryParse(val, out latitude))
        {
            latitude = Mathf.Clamp(latitude, 0f, 90f);
        }

        latitude *= latBox.itemIndex == 0 ? -1 : 1;
        longitude *= longBox.itemIndex == 0 ? 1 : -1;

        nodePos = Maths.GetPosByLatitudeAndLongitude(latitude, longitude, layer.orbitRadius);
    }

    /// <summary>
    /// All three coordinate fields re-read every coordinate together, not only the one edited.
    /// </summary>
    public void OnXInputValueEnd(string val)
    {
        InputsToNodePos();
    }

    public void OnYInputValueEnd(string val)
    {
        InputsToNodePos();
    }

    public void OnZInputValueEnd(string val)
    {
        InputsToNodePos();
    }

    /// <summary>
    /// The build flag is raised only when the node reaches at least 99% of the orbit radius. The
    /// camera jump follows either way.
    /// </summary>
    public void OnConfirmButtonClick(int val)
    {
        if (nodePos.magnitude >= 0.99f * layer.orbitRadius)
        {
            toolbox.nodeBuildFlag = true;
        }
        OnFindNodeButtonClick(default);
    }

    /// <summary>
    /// The layer-local position is rotated into world space. Its latitude and longitude are signed
    /// with east and north positive, then passed with the distance to the camera controller.
    /// </summary>
    public void OnFindNodeButtonClick(int obj)
    {
        if (nodePos.magnitude <= 0.99f * layer.orbitRadius) return;

        var worldPos = layer.currentRotation * nodePos;
        Maths.GetLatitudeLongitude(worldPos, out var latD, out var latM, out var longD, out var longM, out var north,
            out var south, out var west, out var east);

        var nodeLongitude = longD + longM / 60f;
        var nodeLatitude = latD + latM / 60f;

        nodeLongitude *= east ? 1 : -1;
        nodeLatitude *= north ? 1 : -1;

        editor.cameraController.FindNode(nodeLongitude, nodeLatitude, worldPos.magnitude);
    }

    private DysonSphereLayer layer;

    /// <summary>
    /// This is the fade target for the whole panel's canvas group.
    /// </summary>
    public float targetAlpha = 0.1f;
    private float targetHeight = 100f;
    private float targetErrorAlpha;

    private float longitude;
    private float latitude;
    private Vector3 _nodePos;
    private string _errorString;
    /// <summary>
    /// This holds the precise-mode state from the previous frame, used for edge detection.
    /// </summary>
    private bool lastFrameActive;

    private float _height = 100f;
    /// <summary>
    /// The setter changes only the rect height and keeps its width.
    /// </summary>
    public float height
    {
        get => _height;
        set
        {
            _height = value;
            rectTrans.sizeDelta = new Vector2(rectTrans.sizeDelta.x, height);
        }
    }
}
