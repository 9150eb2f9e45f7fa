/*
 * Passes lifecycle, update and late-update calls from the sphere editor on to its child panels,
 * two add-dialogues and two error tips, and chooses each frame whether the toolbox or the painting
 * box is visible. Init needs GameData and gives it only to the top function, hierarchy and
 * inspector; the other children receive null. Opening shows only those same three. The toolbox and
 * painting box appear through the per-frame and selection logic, and the dialogues are opened
 * elsewhere. The color fields are shared settings read by the children; for example, the swarm
 * dialogue uses normalColor3 and redColor3 and positions orbitErrorTip.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDEControlPanel : ManualBehaviour
{
    protected override void _OnCreate()
    {
        this.topFunction._Create();
        this.hierarchy._Create();
        this.inspector._Create();
        this.toolbox._Create();
        this.paintingbox._Create();
        this.addSwarmOrbitDialogue._Create();
        this.addLayerDialogue._Create();
        this.brushCursorErrorTip._Create();
        this.orbitErrorTip._Create();
    }

    protected override void _OnDestroy()
    {
        this.topFunction._Destroy();
        this.hierarchy._Destroy();
        this.inspector._Destroy();
        this.toolbox._Destroy();
        this.paintingbox._Destroy();
        this.addSwarmOrbitDialogue._Destroy();
        this.addLayerDialogue._Destroy();
        this.brushCursorErrorTip._Destroy();
        this.orbitErrorTip._Destroy();
    }

    protected override bool _OnInit()
    {
        // If the supplied data is not GameData, init fails before any child is initialized.
        this.gameData = (this.data as GameData);
        if (this.gameData == null)
        {
            return false;
        }
        this.topFunction._Init(this.gameData);
        this.hierarchy._Init(this.gameData);
        this.inspector._Init(this.gameData);
        // These children do not use GameData and are initialized with null.
        this.toolbox._Init(null);
        this.paintingbox._Init(null);
        this.addSwarmOrbitDialogue._Init(null);
        this.addLayerDialogue._Init(null);
        this.brushCursorErrorTip._Init(null);
        this.orbitErrorTip._Init(null);
        return true;
    }

    protected override void _OnFree()
    {
        this.topFunction._Free();
        this.hierarchy._Free();
        this.inspector._Free();
        this.toolbox._Free();
        this.paintingbox._Free();
        this.addSwarmOrbitDialogue._Free();
        this.addLayerDialogue._Free();
        this.brushCursorErrorTip._Free();
        this.orbitErrorTip._Free();
    }

    protected override void _OnRegEvent()
    {
    }

    protected override void _OnUnregEvent()
    {
    }

    protected override void _OnOpen()
    {
        // Only the always-visible panels are opened here. The toolbox and painting box follow the
        // selection and brush mode.
        this.topFunction._Open();
        this.hierarchy._Open();
        this.inspector._Open();
    }

    protected override void _OnClose()
    {
        this.topFunction._Close();
        this.hierarchy._Close();
        this.inspector._Close();
        this.toolbox._Close();
        this.paintingbox._Close();
        // Closing the swarm dialogue also closes orbitErrorTip, through that dialogue's own
        // _OnClose.
        this.addSwarmOrbitDialogue._Close();
        this.addLayerDialogue._Close();
        this.modeText.gameObject.SetActive(false);
    }

    protected override void _OnUpdate()
    {
        // The toolbox or painting box is shown only when exactly one layer is selected and
        // IsRender accepts it. Paint brush mode picks the painting box and any other mode picks
        // the toolbox. In all other cases both are closed and both mode texts are hidden.
        if (this.editor.selection.singleSelectedLayer != null)
        {
            if (this.editor.IsRender(this.editor.selection.singleSelectedLayer.id, false, true))
            {
                this.modeText.gameObject.SetActive(true);
                if (this.editor.brushMode == UIDysonEditor.EBrushMode.Paint)
                {
                    this.toolbox._Close();
                    this.paintingbox._Open();
                    this.modeText.text = Localization.Translate("涂色模式");
                    // The second mode text appears only while painting-grid editing is on.
                    this.modeText2.gameObject.SetActive(this.editor.isPaintingGridEditing);
                }
                else
                {
                    this.toolbox._Open();
                    this.paintingbox._Close();
                    this.modeText.text = Localization.Translate("规划模式");
                }
            }
            else
            {
                this.toolbox._Close();
                this.paintingbox._Close();
                this.modeText.gameObject.SetActive(false);
                this.modeText2.gameObject.SetActive(false);
            }
        }
        else
        {
            this.toolbox._Close();
            this.paintingbox._Close();
            this.modeText.gameObject.SetActive(false);
            this.modeText2.gameObject.SetActive(false);
        }
        // The children are updated after this frame's visibility choices. The tips get no _Update
        // call, only _LateUpdate.
        this.topFunction._Update();
        this.hierarchy._Update();
        this.inspector._Update();
        this.addSwarmOrbitDialogue._Update();
        this.addLayerDialogue._Update();
        this.toolbox._Update();
        this.paintingbox._Update();
    }

    protected override void _OnLateUpdate()
    {
        // The swarm dialogue's late update sets the orbit tip's text and offset before the tip's
        // own late update runs further down this list.
        this.topFunction._LateUpdate();
        this.inspector._LateUpdate();
        this.hierarchy._LateUpdate();
        this.addSwarmOrbitDialogue._LateUpdate();
        this.addLayerDialogue._LateUpdate();
        this.brushCursorErrorTip._LateUpdate();
        this.orbitErrorTip._LateUpdate();
    }

    public void OnViewStarChange(DysonSphere dysonSphere)
    {
        // A rendered single layer opens the toolbox whatever the brush mode. With no layer
        // selected the toolbox is closed, and in other cases it is left as it was.
        if (this.editor.selection.singleSelectedLayer != null)
        {
            if (this.editor.IsRender(this.editor.selection.singleSelectedLayer.id, false, true))
            {
                this.toolbox._Open();
            }
        }
        else
        {
            this.toolbox._Close();
        }
        // The inspector and both dialogues receive the new sphere so they can reset their ranges
        // and default values.
        this.inspector.OnViewStarChange(dysonSphere);
        this.addSwarmOrbitDialogue.OnViewStarChange(dysonSphere);
        this.addLayerDialogue.OnViewStarChange(dysonSphere);
    }

    /// <summary>
    /// In paint mode, an already-active painting box is told about the change, and an inactive one
    /// is opened.
    /// </summary>
    public void OnSelectionChange()
    {
        if (this.editor.selection.singleSelectedLayer != null)
        {
            if (this.editor.IsRender(this.editor.selection.singleSelectedLayer.id, false, true))
            {
                if (this.editor.brushMode != UIDysonEditor.EBrushMode.Paint)
                {
                    this.toolbox._Open();
                    this.toolbox.OnSelectionChange();
                }
                else if (this.paintingbox.active)
                {
                    this.paintingbox.OnSelectionChange();
                }
                else
                {
                    this.paintingbox._Open();
                }
            }
            else
            {
                this.toolbox._Close();
                this.paintingbox._Close();
                this.modeText.gameObject.SetActive(false);
            }
        }
        else
        {
            this.toolbox._Close();
            this.paintingbox._Close();
            this.modeText.gameObject.SetActive(false);
        }
        // Any selection change dismisses both add-dialogues, whichever branch ran above.
        this.addSwarmOrbitDialogue._Close();
        this.addLayerDialogue._Close();
    }

    public const double kScaleFactor = 0.00025;

    public GameData gameData;

    [SerializeField]
    public UIDysonEditor editor;

    [SerializeField]
    public RectTransform selfRect;

    [Header("SubUIs")]
    [SerializeField]
    public UIDETopFunction topFunction;

    [SerializeField]
    public UIDEHierarchy hierarchy;

    [SerializeField]
    public UIDEInspector inspector;

    [SerializeField]
    public UIDEToolbox toolbox;

    [SerializeField]
    public UIDEPaintingbox paintingbox;

    [SerializeField]
    public UIDEAddSwarmDialogue addSwarmOrbitDialogue;

    [SerializeField]
    public UIDEAddLayerDialogue addLayerDialogue;

    [SerializeField]
    public UIScifiTip brushCursorErrorTip;

    [SerializeField]
    public UIScifiTip orbitErrorTip;

    [SerializeField]
    public UnityEngine.UI.Text modeText;

    [SerializeField]
    public UnityEngine.UI.Text modeText2;

    [Header("Settings")]
    [SerializeField]
    public Color normalColor1;

    [SerializeField]
    public Color normalColor2;

    [SerializeField]
    public Color normalColor3;

    [SerializeField]
    public Color redColor1;

    [SerializeField]
    public Color redColor2;

    [SerializeField]
    public Color redColor3;
}
