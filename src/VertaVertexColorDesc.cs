/*
 * Builds a vertex color from a local vertex position. For each channel, the color comes either
 * from a constant byte or from a curve evaluated at one of the vertex's x, y or z coordinates. The
 * result is then clamped to 0–255 and rounded to a byte.
 */
using UnityEngine;

public class VertaVertexColorDesc : MonoBehaviour
{
    public enum Mode { Constant, ColorByX, ColorByY, ColorByZ };

    public Mode RMode = Mode.Constant;
    public Mode GMode = Mode.Constant;
    public Mode BMode = Mode.Constant;

    /// <summary>
    /// The default curve returns 0 at all positions. Curves are read on a 0–255 scale, not 0–1.
    /// </summary>
    public AnimationCurve RCurve = AnimationCurve.Constant(0.0f,1.0f,0.0f); 
    public AnimationCurve GCurve = AnimationCurve.Constant(0.0f, 1.0f, 0.0f); 
    public AnimationCurve BCurve = AnimationCurve.Constant(0.0f, 1.0f, 0.0f); 

    /// <summary>
    /// Used only when that channel's mode is Constant.
    /// </summary>
    public byte RValue = 0; // 0：代表常数值
    public byte GValue = 0; // 0：代表常数值
    public byte BValue = 0; // 0：代表常数值

    /// <summary>
    /// Channels are independent, so each one can use a different axis or a constant. Alpha is
    /// always 255.
    /// </summary>
    public Color32 GetColor(Vector3 lvertex)
    {
        float R = RValue;
        float G = GValue;
        float B = BValue;

        if (RMode == Mode.ColorByX) { R = RCurve.Evaluate(lvertex.x); }
        else if (RMode == Mode.ColorByY) { R = RCurve.Evaluate(lvertex.y); }
        else if (RMode == Mode.ColorByZ) { R = RCurve.Evaluate(lvertex.z); }

        if (GMode == Mode.ColorByX) { G = GCurve.Evaluate(lvertex.x); }
        else if (GMode == Mode.ColorByY) { G = GCurve.Evaluate(lvertex.y); }
        else if (GMode == Mode.ColorByZ) { G = GCurve.Evaluate(lvertex.z); }

        if (BMode == Mode.ColorByX) { B = BCurve.Evaluate(lvertex.x); }
        else if (BMode == Mode.ColorByY) { B = BCurve.Evaluate(lvertex.y); }
        else if (BMode == Mode.ColorByZ) { B = BCurve.Evaluate(lvertex.z); }

        // Clamping happens before the rounding. A curve result of 127.6 gives 128.099, stored as
        // 128. A result of 127.4 gives 127.899, stored as 127. A result of 300 becomes 255.
        return new Color32((byte)(Mathf.Clamp(R,0,255) + 0.499f), (byte)(Mathf.Clamp(G, 0, 255) + 0.499f), 
            (byte)(Mathf.Clamp(B, 0, 255) + 0.499f), (byte)255);
    }
}
