/*
 * Debug.DrawRay helpers that mark a point or an orientation, plus a component that destroys its
 * own GameObject after a countdown or when disabled.
 */
using UnityEngine;
using System;

public static class DebugUtils
{
    /// <summary>
    /// Six rays of length size, a cross spanning 2 × size on each axis. With no duration it lasts
    /// one frame.
    /// </summary>
    public static void DebugDrawPoint(Vector3 point, float size, Color color)
    {
        Debug.DrawRay(point, Vector3.up * size, color);
        Debug.DrawRay(point, Vector3.down * size, color);
        Debug.DrawRay(point, Vector3.left * size, color);
        Debug.DrawRay(point, Vector3.right * size, color);
        Debug.DrawRay(point, Vector3.forward * size, color);
        Debug.DrawRay(point, Vector3.back * size, color);
    }
    public static void DebugDrawPoint(Vector3 point, float size, Color color, float duration)
    {
        // Depth testing is on, so the lines are hidden behind geometry.
        DebugDrawPoint(point, size, color, duration, true);
    }

    /// <summary>
    /// 画出一个点的坐标轴六向线
    /// </summary>
    public static void DebugDrawPoint(Vector3 point, float size, Color color, float duration, bool depthTest)
    {
        Debug.DrawRay(point, Vector3.up * size, color, duration, depthTest);
        Debug.DrawRay(point, Vector3.down * size, color, duration, depthTest);
        Debug.DrawRay(point, Vector3.left * size, color, duration, depthTest);
        Debug.DrawRay(point, Vector3.right * size, color, duration, depthTest);
        Debug.DrawRay(point, Vector3.forward * size, color, duration, depthTest);
        Debug.DrawRay(point, Vector3.back * size, color, duration, depthTest);
    }

    public static void DebugDrawPose(Vector3 point, Quaternion rot, float sizex, float sizey, float sizez)
    {
        // Axes follow rot, with red for x, green for y and blue for z. The down and back rays are
        // half length, so the positive y and z directions can be told apart, while x stays
        // symmetric.
        Debug.DrawRay(point, rot * Vector3.up * sizey, Color.green);
        Debug.DrawRay(point, rot * Vector3.down * sizey * 0.5f, Color.green);
        Debug.DrawRay(point, rot * Vector3.left * sizex, Color.red);
        Debug.DrawRay(point, rot * Vector3.right * sizex, Color.red);
        Debug.DrawRay(point, rot * Vector3.forward * sizez, Color.blue);
        Debug.DrawRay(point, rot * Vector3.back * sizez * 0.5f, Color.blue);
    }
}

//======================================================================
//===============自毁组件，调用Destroy(Object)来销毁自身
public class DestroyTimer : MonoBehaviour
{
    public float m_LifeTime = 0.0f;
    public bool m_DisableDestroy = false;

    void Update()
    {
        // m_LifeTime is the seconds left; the default 0 destroys the object on the first Update
        // with a positive frame time.
        m_LifeTime -= Time.deltaTime;
        if (m_LifeTime < 0)
        {
            GameObject.Destroy(this.gameObject);
        }
    }

    void OnDisable()
    {
        // When set, disabling the object or this component also destroys the object.
        if (m_DisableDestroy) GameObject.Destroy(this.gameObject);
    }
}
