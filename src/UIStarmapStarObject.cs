/*
 * Renders one star on the starmap from three renderers and computes the view values that
 * UIStarmapStar reads: vpos, vdist and vscale. _OnInit binds the StarData, caches the view-scaled
 * radius and camera transform, and takes spot and mass material instances from the blenders;
 * _OnFree destroys them. Each late update places the star relative to the starmap view target and
 * enlarges it with distance so it stays visible. It also raises the render queue of the viewed
 * star. As the camera moves away, the spot glow fades in and the mass and black spheres fade out.
 */
using System;
using UnityEngine;

public class UIStarmapStarObject : ManualBehaviour
{
    public StarData star;

    public UIStarmap starmap;

    public Renderer spotObj;
    public Renderer massObj;
    public Renderer blackObj;

    public StarMaterialBlender spotBlender;
    public StarMaterialBlender massBlender;

    private Material spotMat;
    private Material massMat;

    private Transform camTrans;

    [NonSerialized]
    public Vector3 vscale;
    [NonSerialized]
    public Vector3 vpos;
    [NonSerialized]
    public float vdist;
    [NonSerialized]
    public float vradius;

    private VectorLF3 starObjPos;

    protected override void _OnCreate() { }
    protected override void _OnDestroy() { }
    protected override bool _OnInit()
    {
        this.star = (this.data as StarData);

        //球体中描画的星球本体的视角半径相对于真实大小放大或缩小的值
        this.vradius = (float)(this.star.viewRadius * 0.00025);

        this.camTrans = starmap.screenCamera.transform;
        //spotMat
        if (this.spotObj != null)
        {
            // The blender hands out a material for this star, which _OnFree destroys.
            this.spotMat = this.spotBlender.GetInstMaterial(this.star);
            this.spotObj.sharedMaterial = this.spotMat;
        }
        //massMat
        if (this.massObj != null)
        {
            this.massMat = this.massBlender.GetInstMaterial(this.star);
            this.massObj.sharedMaterial = this.massMat;
            // Giant stars get noise tiled three times finer and chaos three times coarser.
            if (this.star.type == EStarType.GiantStar)
            {
                this.massMat.SetFloat("_NoiseTile", this.massMat.GetFloat("_NoiseTile") * 3f);
                this.massMat.SetFloat("_ChaosTile", this.massMat.GetFloat("_ChaosTile") / 3f);
            }
        }

        // This resets the tweened position so the switch to the galaxy view starts from the origin
        // after each init.
        starObjPos = VectorLF3.zero;
        return true;
    }
    protected override void _OnFree()
    {
        if (this.spotMat != null)
        {
            UnityEngine.Object.Destroy(this.spotMat);
            this.spotMat = null;
        }
        if (this.massMat != null)
        {
            UnityEngine.Object.Destroy(this.massMat);
            this.massMat = null;
        }
        this.star = null;
        this.camTrans = null;
    }
    protected override void _OnOpen()
    {
    }
    protected override void _OnClose()
    {
    }
    protected override void _OnLateUpdate()
    {
        Vector3 position = this.camTrans.position;
        if (UIStarmap.isChangingToMilkyWay)
        {
            // While switching to the galaxy view, the drawn position moves toward the view target
            // through Lerp.Tween; otherwise it follows the star's real position.
            this.starObjPos = Lerp.Tween(this.starObjPos, this.starmap.viewTargetUPos, 30.0);
        }
        else
        {
            this.starObjPos = this.star.uPosition;
        }
        this.vpos = (Vector3)((this.starObjPos - this.starmap.viewTargetUPos) * 0.00025);
        this.vdist = (this.vpos - position).magnitude;

        // num grows slowly with radius (radius to the 0.15, with the radius at least 1), so larger
        // stars are enlarged more at the same distance ratio.
        float num = (float)Math.Pow(Mathf.Max(1f, this.star.radius), 0.15000000596046448);

        //值越大视距相对于自身半径越大
        float num2 = this.vdist / Mathf.Max(0.0001f, this.vradius);

        //逐个计算出一个星系不同大小的恒星的缩放比例
        float num3 = num2 / (160f / num);
        // The factor is num3 to the 0.7, never below 1, so the star keeps its true view size until
        // num3 passes 1. For num = 1 and num2 = 1600, num3 = 10 and the factor is about 5.01.
        float num4 = Mathf.Max(1f, (float)Math.Pow(num3, 0.7));
        if (!UIStarmap.isChangingToMilkyWay)
        {
            this.vscale = new Vector3(num4 * this.vradius * 2f, num4 * this.vradius * 2f, num4 * this.vradius * 2f);
        }
        else
        {
            // During the switch, vscale is only shrunk once starObjPos's squared magnitude is at
            // most 120000. Then the last vscale is multiplied each frame by sqrMagnitude/480000,
            // which is at most 0.25.
            double sqrMagnitude = this.starObjPos.sqrMagnitude;
            if (sqrMagnitude <= 120000.0)
            {
                this.vscale *= ((float)sqrMagnitude / 480000f);
            }
        }
        //蜃景位置
        base.transform.localPosition = this.vpos;
        //始终垂直与摄像机屏幕
        this.spotObj.transform.forward = this.camTrans.forward;
        //应用缩放比例
        if (this.transform.localScale - this.vscale != Vector3.zero)
            this.transform.localScale = this.vscale;
        //这部分主要用来处理星系视图中放大到一颗恒星时应该渲染在相机的前面还是后面
        //将星系中当前选中的恒星和星系设为RenderQueue更高的一类材质
        if (this.starmap.viewStar == this.star || this.starmap.viewStarSystem == this.star)
        {
            this.spotMat.renderQueue = 2981;
        }
        else
        {
            this.spotMat.renderQueue = 2979;
        }
        float num5 = 0f;
        float num6 = 0f;
        // num5, the spot glow, starts rising once num2 passes 15, by 0.05 per unit. num6 is sqrt(1
        // - num5) clamped, so it reaches 0 at num2 = 35; num2 = 25 gives num5 = 0.5 and num6 ≈
        // 0.71.
        num5 = Mathf.Max(0f, (num2 - 15f) * 0.05f);
        num6 = Mathf.Sqrt(Mathf.Clamp01(1f - num5));
        // Above 1, num5 is compressed by two rounds of log plus 1 and capped at 2; num5 = 20
        // becomes about 4.0, then 2.39, then 2.
        if (num5 > 1f)
        {
            num5 = Mathf.Log(num5) + 1f;
            num5 = Mathf.Log(num5) + 1f;
        }
        if (num5 > 2f)
        {
            num5 = 2f;
        }
        this.spotMat.SetFloat("_Multiplier", 0.3f * num5);
        // Once num6 reaches 0, the mass and black spheres are turned off rather than drawn at zero
        // brightness.
        if (num6 > 0f)
        {
            this.massObj.gameObject.SetActive(true);
            this.blackObj.gameObject.SetActive(true);
            this.massMat.SetFloat("_Multiplier", 4f * num6);
        }
        else
        {
            this.massObj.gameObject.SetActive(false);
            this.blackObj.gameObject.SetActive(false);
        }
    }
}
