/*
 * Applies an inspector-chosen sorting layer, sorting order and material render queue to the
 * Renderer on the same object, in edit and play mode. It rechecks every frame but writes only
 * values that changed since the last write.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RendererSorting : MonoBehaviour
{
    Renderer r;

    public LayerNames sortingLayer;
    public int sortingOrder = 0;
    [Tooltip("Background is 1000, Geometry is 2000, AlphaTest is 2450, Transparent is 3000 and Overlay is 4000")]
    public int renderQueue;

    /// <summary>
    /// These start at Default, 0 and 0, so matching inspector values are never written. A
    /// renderQueue of 0, for example, leaves the material's queue as it was.
    /// </summary>
    private LayerNames prevSortingLayer;
    private int prevSortingOrder = 0;
    private int prevRenderQueue;

    public bool oneShot = false;

    void Start()
    {
        Refresh();
    }

    void Update()
    {
        Refresh();
    }

    void Refresh()
    {
        if (r == null)
        {
            r = this.GetComponent<Renderer>();
        }

        if (r == null)
            return;

        if (prevSortingLayer != this.sortingLayer)
        {
            prevSortingLayer = this.sortingLayer;
            // Each entry is written as the sorting layer name with the same spelling.
            switch (this.sortingLayer)
            {
                case LayerNames.Background:
                    r.sortingLayerName = "Background";
                    break;
                case LayerNames.Environment:
                    r.sortingLayerName = "Environment";
                    break;
                case LayerNames.Default:
                    r.sortingLayerName = "Default";
                    break;
                case LayerNames.Transparent:
                    r.sortingLayerName = "Transparent";
                    break;
                case LayerNames.Overlay:
                    r.sortingLayerName = "Overlay";
                    break;
                default:
                    r.sortingLayerName = "Default";
                    break;
            }
        }

        if (prevSortingOrder != this.sortingOrder)
        {
            prevSortingOrder = this.sortingOrder;
            r.sortingOrder = this.sortingOrder;
        }

        if (prevRenderQueue != this.renderQueue)
        {
            prevRenderQueue = this.renderQueue;
            // In play mode, material gives this renderer its own material instance; in edit mode
            // the shared asset is changed for every renderer using it.
            if (Application.isPlaying)
            {
                r.material.renderQueue = this.renderQueue;
            }
            else
            {
                r.sharedMaterial.renderQueue = this.renderQueue;
            }
        }

        // After its first Refresh in play mode the component removes itself, and the applied
        // values remain.
        if (oneShot && Application.isPlaying)
        {
            Destroy(this);
        }
    }

    public enum LayerNames
    {
        Default,
        Background,
        Environment,
        Transparent,
        Overlay,
    }
}
