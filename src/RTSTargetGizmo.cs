/*
 * Plays a brief marker animation at a world position, tilted so that its up axis points away from
 * the world origin, and keeps pooled instances for reuse. Each frame it turns three arrows about
 * their local y axis from -70 toward 180 degrees at speed degrees per second and fades them out
 * near the end. After 1.2 seconds it deactivates itself, which marks it as free in the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class RTSTargetGizmo : MonoBehaviour
{
    private static List<RTSTargetGizmo> pool;
    public Transform arrowTrans1;
    public Transform arrowTrans2;
    public Transform arrowTrans3;
    public Renderer arrowRenderer1;
    public Renderer arrowRenderer2;
    public Renderer arrowRenderer3;
    public Color color;
    public float speed;
    private float time = 0f;

    public static RTSTargetGizmo Create(Vector3 position)
    {
        if (RTSTargetGizmo.pool == null)
        {
            RTSTargetGizmo.pool = new List<RTSTargetGizmo>(20);
        }
        for (int i = 0; i < RTSTargetGizmo.pool.Count; i++)
        {
            if (RTSTargetGizmo.pool[i] != null && !RTSTargetGizmo.pool[i].gameObject.activeSelf)
            {
                RTSTargetGizmo.pool[i].transform.position = position;
                RTSTargetGizmo.pool[i].transform.up = position.normalized;
                // Unlike the other pools here, this Create activates the reused instance itself,
                // and OnEnable then restarts its timer.
                RTSTargetGizmo.pool[i].gameObject.SetActive(true);
                return RTSTargetGizmo.pool[i];
            }
        }
        RTSTargetGizmo tso = Instantiate(Configs.builtin.rtsTargetGizmoPrefab, GameGizmo.gizmoGroup);
        tso.transform.position = position;
        tso.transform.up = position.normalized;
        for (int i = 0; i < RTSTargetGizmo.pool.Count; i++)
        {
            if (RTSTargetGizmo.pool[i] == null)
            {
                RTSTargetGizmo.pool[i] = tso;
                return tso;
            }
        }
        RTSTargetGizmo.pool.Add(tso);
        return tso;
    }

    /// <summary>
    /// Resetting the timer makes a reused instance replay the animation from the start.
    /// </summary>
    private void OnEnable()
    {
        time = 0f;
    }

    private void Update()
    {
        // For example, with speed 200 the angle starts at -70 and reaches 170 at 1.2 s. The alpha
        // is (180 - angle) / 100 clamped to 0 to 1, so it stays 1 until the angle passes 80 and is
        // 0.1 at 170.
        Vector3 rot = new Vector3(0f, Mathf.Clamp(-70f + time * speed, -70f, 180f), 0f);
        this.arrowTrans1.transform.localEulerAngles = rot;
        this.arrowTrans2.transform.localEulerAngles = rot;
        this.arrowTrans3.transform.localEulerAngles = rot;
        Color col = color;
        col.a = Mathf.Clamp01((180f - rot.y) / 100f);
        // Reading material gives each renderer its own instance, so the tint does not spread to
        // other users of the shared material.
        this.arrowRenderer1.material.SetColor("_TintColor", col);
        this.arrowRenderer2.material.SetColor("_TintColor", col);
        this.arrowRenderer3.material.SetColor("_TintColor", col);
        time += Time.deltaTime;
        if (time > 1.2f)
        {
            gameObject.SetActive(false);
        }
    }
}
