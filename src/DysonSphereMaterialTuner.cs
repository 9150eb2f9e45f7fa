/*
 * Every frame, sets five floats from the Inspector on the painting overlay material of each layer
 * of the Dyson sphere chosen in the editor, so they can be changed while the game runs.
 */
using UnityEngine;

public class DysonSphereMaterialTuner : MonoBehaviour
{
    UIDysonEditor editor;
    DysonSphere ds;

    /// <summary>
    /// The sphere is captured only when the component is enabled; a later change of selection takes
    /// effect only after it is disabled and enabled again.
    /// </summary>
    void OnEnable() { editor = UIRoot.instance.uiGame.dysonEditor; ds = editor.selection.viewDysonSphere; }

    // Tweak these in Inspector while running to calibrate
    public float finalMultiplier = 1.0f;
    public float editorMultiplier = 2.2f;
    public float inGameMultiplier = 2.5f;
    public float starmapMultiplier = 1.8f;
    public float superBrightness = 3.0f;

    void Update()
    {
        if (ds == null) { return; }
        for (int i = 0; i < ds.layersSorted.Length; i++)
        {
            DysonSphereLayer layer = ds.layersSorted[i];
            if (layer == null) continue;
            Material m = layer.paintingOverlayMat;
            m.SetFloat("_FinalMultiplier", finalMultiplier);
            m.SetFloat("_EditorMultiplier", editorMultiplier);
            m.SetFloat("_InGameMultiplier", inGameMultiplier);
            m.SetFloat("_StarmapMultiplier", starmapMultiplier);
            m.SetFloat("_SuperBrightness", superBrightness);
        }
    }
}
