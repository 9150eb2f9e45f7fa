/*
 * Shows the viewed sphere's layer and swarm panels, plus a mini toolbox placed under the layer
 * panel. The mini toolbox appears only for a single rendered layer in Select brush mode. Each
 * update, while a sphere is viewed, the three select-all buttons are enabled when the selected
 * layer has items of that kind and highlighted when all of them are selected. Clicking a button
 * then selects all items of that kind or clears them. The layer panel is shown once the history
 * flag is set, or once any layer of the viewed sphere has nodes.
 */
using System.Text;
using UnityEngine;

public class UIDEHierarchy : ManualBehaviour
{
    protected override void _OnCreate()
    {
        this.sbw = new StringBuilder("          W", 16);
        this.layerPanel._Create();
        this.swarmPanel._Create();
    }

    protected override void _OnDestroy()
    {
        this.layerPanel._Destroy();
        this.swarmPanel._Destroy();
    }

    protected override bool _OnInit()
    {
        this.gameData = (this.data as GameData);
        if (this.gameData == null)
        {
            return false;
        }
        // The child panels do not use GameData and are initialized with null.
        this.layerPanel._Init(null);
        this.swarmPanel._Init(null);
        return true;
    }

    protected override void _OnFree()
    {
        this.gameData = null;
        this.layerPanel._Free();
        this.swarmPanel._Free();
    }

    protected override void _OnOpen()
    {
        this.DisplayAccordingly();
        // This is the same visibility rule that _OnUpdate applies every frame, applied here so the
        // toolbox is right as soon as the panel opens.
        this.miniToolBox.gameObject.SetActive(this.editor.selection.singleSelectedLayer != null && this.editor.brushMode == UIDysonEditor.EBrushMode.Select && this.editor.IsRender(this.editor.selection.singleSelectedLayer.id, false, true));
        // The mini toolbox sits 16 units below the layer panel's bottom edge. A panel at y = -40
        // with height 300 puts it at -356.
        this.miniToolBox.anchoredPosition = new Vector2(this.miniToolBox.anchoredPosition.x, this.layerPanel.selfRect.anchoredPosition.y - this.layerPanel.selfRect.sizeDelta.y - 16f);
    }

    protected override void _OnClose()
    {
        this.layerPanel._Close();
        this.swarmPanel._Close();
    }

    protected override void _OnRegEvent()
    {
        // The subscribed handler is empty, so selection changes reach this panel only through the
        // per-frame update.
        this.editor.selection.onSelectionChange += this.OnSelectionChange;
        this.selectAllNodeButton.onClick += this.OnSelectAllNodeButtonClick;
        this.selectAllFrameButton.onClick += this.OnSelectAllFrameButtonClick;
        this.selectAllShellButton.onClick += this.OnSelectAllShellButtonClick;
    }

    protected override void _OnUnregEvent()
    {
        this.editor.selection.onSelectionChange -= this.OnSelectionChange;
        this.selectAllNodeButton.onClick -= this.OnSelectAllNodeButtonClick;
        this.selectAllFrameButton.onClick -= this.OnSelectAllFrameButtonClick;
        this.selectAllShellButton.onClick -= this.OnSelectAllShellButtonClick;
    }

    protected override void _OnUpdate()
    {
        // With no viewed sphere the whole update is skipped, so the buttons and mini toolbox keep
        // their last state.
        if (this.editor.selection.viewDysonSphere != null)
        {
            this.swarmPanel._Update();
            this.layerPanel._Update();
            DysonSphereLayer singleSelectedLayer = this.editor.selection.singleSelectedLayer;
            this.miniToolBox.gameObject.SetActive(singleSelectedLayer != null && this.editor.brushMode == UIDysonEditor.EBrushMode.Select && this.editor.IsRender(singleSelectedLayer.id, false, true));
            if (singleSelectedLayer != null)
            {
                this.selectAllNodeButton.button.interactable = (singleSelectedLayer.nodeCount > 0);
                this.selectAllFrameButton.button.interactable = (singleSelectedLayer.frameCount > 0);
                this.selectAllShellButton.button.interactable = (singleSelectedLayer.shellCount > 0);
                // A button is highlighted only when the selected count equals the layer's total.
                // For example, with 12 of 12 nodes selected it is highlighted, and the next click
                // clears the selection.
                this.selectAllNodeButton.highlighted = (singleSelectedLayer.nodeCount > 0 && this.editor.selection.selectedNodes.Count == singleSelectedLayer.nodeCount);
                this.selectAllFrameButton.highlighted = (singleSelectedLayer.frameCount > 0 && this.editor.selection.selectedFrames.Count == singleSelectedLayer.frameCount);
                this.selectAllShellButton.highlighted = (singleSelectedLayer.shellCount > 0 && this.editor.selection.selectedShells.Count == singleSelectedLayer.shellCount);
            }
            this.miniToolBox.anchoredPosition = new Vector2(this.miniToolBox.anchoredPosition.x, this.layerPanel.selfRect.anchoredPosition.y - this.layerPanel.selfRect.sizeDelta.y - 16f);
        }
    }

    public void DisplayAccordingly()
    {
        if (this.ShouldLayerPanelDisplay())
        {
            this.layerPanel._Open();
        }
        else
        {
            this.layerPanel._Close();
        }
        // The swarm panel is opened in every case; only the layer panel depends on the condition
        // above.
        this.swarmPanel._Open();
    }

    public void OnSelectionChange()
    {
    }

    public bool ShouldLayerPanelDisplay()
    {
        // Once the history flag is set, the panel always shows. Before that, it shows only when
        // some non-null layer in layersSorted has at least one node, and never when no sphere is
        // viewed.
        if (!GameMain.history.dysonSphereLayerPanelUnlocked)
        {
            if (this.editor.selection.viewDysonSphere == null)
            {
                return false;
            }
            foreach (DysonSphereLayer dysonSphereLayer in this.editor.selection.viewDysonSphere.layersSorted)
            {
                if (dysonSphereLayer != null && dysonSphereLayer.nodeCount > 0)
                {
                    return true;
                }
            }
            return false;
        }
        return true;
    }

    public void OnSelectAllNodeButtonClick(int obj)
    {
        // This needs a single selected layer, because its nodeCount is read without a null check.
        // If not everything is selected, the click selects all; otherwise it clears the selection.
        if (this.editor.selection.selectedNodes.Count != this.editor.selection.singleSelectedLayer.nodeCount)
        {
            this.editor.selection.SelectAllNode();
            return;
        }
        this.editor.selection.ClearNodeSelection(true);
    }

    public void OnSelectAllFrameButtonClick(int obj)
    {
        // This toggles in the same way as the node button, using frames.
        if (this.editor.selection.selectedFrames.Count != this.editor.selection.singleSelectedLayer.frameCount)
        {
            this.editor.selection.SelectAllFrame();
            return;
        }
        this.editor.selection.ClearFrameSelection(true);
    }

    public void OnSelectAllShellButtonClick(int obj)
    {
        // This toggles in the same way as the node button, using shells.
        if (this.editor.selection.selectedShells.Count != this.editor.selection.singleSelectedLayer.shellCount)
        {
            this.editor.selection.SelectAllShell();
            return;
        }
        this.editor.selection.ClearShellSelection(true);
    }

    public GameData gameData;

    [SerializeField]
    public UIDysonEditor editor;

    [SerializeField]
    public UIDEInspector inspector;

    [SerializeField]
    public UIDELayerPanel layerPanel;

    [SerializeField]
    public UIDESwarmPanel swarmPanel;

    [SerializeField]
    public RectTransform selfRect;

    [SerializeField]
    public RectTransform miniToolBox;

    [SerializeField]
    public UIButton selectAllNodeButton;

    [SerializeField]
    public UIButton selectAllFrameButton;

    [SerializeField]
    public UIButton selectAllShellButton;

    private StringBuilder sbw;
}
