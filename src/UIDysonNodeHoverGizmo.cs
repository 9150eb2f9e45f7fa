/*
 * Hover marker for one node. It follows the node's position on the rotating layer, spins in place,
 * and fades through its tweeners; whether a fade restarts or continues depends on whether the
 * object is active.
 */
using NGPT;
using UnityEngine;

public class UIDysonNodeHoverGizmo : MonoBehaviour
{
    public MeshRenderer[] mrs;
    public DysonSphereLayer layer;
    public DysonNode node;

    public Tweener[] tweeners;
    private float time;
    // Fade out animation
    public void FadeOut()
    {
        if (gameObject.activeSelf)
        {
            foreach (var item in tweeners)
            {
                item.Play1To0Continuing();
            }
        }
    }

    // Fade in animation with $node and $layer
    public void FadeIn(DysonSphereLayer _layer, DysonNode _node)
    {
        layer = _layer;
        node = _node;

        // An inactive gizmo is only activated here, and OnEnable then plays the fade from the
        // start.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            return;
        }

        foreach (var item in tweeners)
        {
            item.enabled = true;
            item.Play0To1Continuing();
        }
    }

    /// <summary>
    /// Places the marker at once so it appears in the right spot before its first LateUpdate.
    /// </summary>
    private void OnEnable()
    {
        foreach (var item in tweeners)
        {
            item.Play0To1();
        }

        if (node != null && layer != null)
        {
            transform.localPosition = layer.currentRotation * node.pos * 0.00025f;
            transform.localRotation = Maths.SphericalRotation(transform.localPosition, 0);
        }
    }

    /// <summary>
    /// Rewinds the tweeners and drops node and layer, so the pool's search by node never matches an
    /// inactive gizmo.
    /// </summary>
    private void OnDisable()
    {
        foreach (var item in tweeners)
        {
            item.normalizedTime = 0;
            item.enabled = false;
        }
        node = null;
        layer = null;
    }

    public void SetColor(Color color)
    {
        foreach(var mr in mrs)
        {
            // Renderer.material gives each renderer its own material instance, so a tint does not
            // spread to other gizmos.
            mr.material.SetColor("_TintColor", color);
        }
    }

    private void LateUpdate()
    {
        // The spin angle passed below grows by 60 for each second of accumulated time.
        time += Time.deltaTime;
        if (node != null && layer != null)
        {
            transform.localPosition = layer.currentRotation * node.pos * 0.00025f;
            transform.localRotation = Maths.SphericalRotation(transform.localPosition, time * 60);
        }
    }
}
