/*
 * Sets the global shader switches for entity signs and icons, then draws a factory's sign lines
 * from its model's sign buffer in one procedural call.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class EntitySignRenderer
{
    public static bool entitySignOn = true;
    public static bool showSign = true;
    public static bool showIcon = true;
    public static int buildingWarningMask = int.MaxValue;

    public PlanetFactory factory;
    public FactoryModel factoryModel;

    private Material entitySignMat;

    /// <summary>
    /// Restores only the sign and icon switches; entitySignOn and buildingWarningMask keep their
    /// values.
    /// </summary>
    public static void RevertStaticSettings()
    {
        showSign = true;
        showIcon = true;
    }

    public void Init()
    {
        entitySignMat = Configs.builtin.entitySignMat;
    }

    public void Free()
    {
    }

    public void Draw()
    {
        Shader.SetGlobalFloat("_Global_ShowEntitySign", (showSign && entitySignOn) ? 1 : 0);
        Shader.SetGlobalFloat("_Global_ShowEntityIcon", (showIcon && entitySignOn) ? 1 : 0);
        if(this.factory.entityCursor > 1) {
            this.entitySignMat.SetBuffer("_SignBuffer", this.factoryModel.entitySignBuffer);
            this.entitySignMat.SetPass(0);
            // Eight vertices, that is four line segments, for each index below entityCursor, slot
            // 0 included.
            Graphics.DrawProcedural(MeshTopology.Lines, 8 * this.factory.entityCursor, 1);
        }
    }
}
