/*
 * Places one marker on the circular radar map for a world position rpos by projecting it through
 * the 3D minimap camera. Each LateUpdate centres the viewport point. Points outside the circle are
 * pulled back onto its rim and shown as an arrow rotated toward them; other points show the sprite
 * for guideType. Set stores the position and swaps the sprite only when the type changes. _OnOpen
 * must run before any update so the camera and sizes are cached.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIRadarMapGuideEntry : ManualBehaviour
{
    [SerializeField]
    public UIZS_RadarMap parent; //父级UIZS_RadarMap

    [SerializeField]
    public RectTransform rectTrans;

    [SerializeField]
    public Image markIcon;

    [SerializeField]
    public Sprite arrowSprite;

    [SerializeField]
    public Sprite baseSprite;

    [SerializeField]
    public Sprite hiveSprite;

    [SerializeField]
    public Sprite tinderSprite;

    [NonSerialized]
    public ERadarMapGuideType guideType;

    [NonSerialized]
    public int objId;  //索引指向UIZS_RadarMap.dfGroundSystem.bases
    [NonSerialized]
    public int itemId;
    [NonSerialized]
    public Vector3 rpos;

    private Camera mapCam; //成员变量

    private float parentWidth;

    private float maxDist;

    public void Set(ERadarMapGuideType _guideType, Vector3 _rpos)
    {
        this.rpos = _rpos;
        if (this.guideType != _guideType)
        {
            this.guideType = _guideType;
            this.OnObjectChange();
        }
    }

    protected override void _OnOpen()
    {
        this.mapCam = this.parent.radarMapControl.cam;
        this.parentWidth = this.parent.rectTrans.rect.width;
        // Rim radius in viewport units, pulled in by 12 pixels: a width of 240 gives 0.5 − 0.05 =
        // 0.45. It is captured only at open.
        this.maxDist = 0.5f - 12f / this.parentWidth; //小地图大小-光点直径
    }

    protected override void _OnClose()
    {
        this.mapCam = null;
    }

    protected override void _OnLateUpdate()
    {
        bool edgeFlag = false;

        Vector3 viewportPoint = this.mapCam.WorldToViewportPoint(this.rpos); 
        viewportPoint.x -= 0.5f;
        viewportPoint.y -= 0.5f; //一系列变换保证光点与地球处于正确方位
        if (viewportPoint.z > 0f) //距离投影屏距离大于0，光点与投影屏位于同一侧
        {
            // For example, an offset of (0.6, 0) with maxDist 0.45 gives 1.33; dividing by it puts
            // the point on the rim at 0.45 in the same direction.
            float num = Mathf.Sqrt(viewportPoint.x * viewportPoint.x + viewportPoint.y * viewportPoint.y) / this.maxDist; //计算光点与中心的距离相对最大距离的系数
            if (num > 1f)
            {
                viewportPoint /= num; //位于小地图外时光点按这个系数变换位置，使其保持相同方向却又处于小地图圆圈边缘
                edgeFlag = true;
            }
        }
        else
        {
            viewportPoint = -viewportPoint; //距离投影屏距离小于0，光点位于摄像机背面，这时反向变换后光点移动到正确位置
            float num = Mathf.Sqrt(viewportPoint.x * viewportPoint.x + viewportPoint.y * viewportPoint.y) / this.maxDist;
            if (num > 1f)
            {
                viewportPoint /= num;
                edgeFlag = true;
            }
        }

        if (edgeFlag)
        {
            this.markIcon.sprite = this.arrowSprite;
            // The arrow's angle in degrees (57.29578 per radian) follows the direction of the
            // clamped offset.
            this.markIcon.rectTransform.localEulerAngles = new Vector3(0f, 0f, Mathf.Atan2(viewportPoint.y, viewportPoint.x) * 57.29578f);
        }
        else if (this.guideType == ERadarMapGuideType.DFBase)
        {
            this.markIcon.sprite = this.baseSprite;
            this.markIcon.rectTransform.localRotation = Quaternion.identity;
        }
        else if (this.guideType == ERadarMapGuideType.DFHive)
        {
            this.markIcon.sprite = this.hiveSprite;
            this.markIcon.rectTransform.localRotation = Quaternion.identity;
        }
        else if (this.guideType == ERadarMapGuideType.DFTinder)
        {
            this.markIcon.sprite = this.tinderSprite;
            this.markIcon.rectTransform.localRotation = Quaternion.identity;
        }

        // Both axes are scaled by the width, so this placement treats the map as square.
        this.rectTrans.anchoredPosition = new Vector2(viewportPoint.x * this.parentWidth, viewportPoint.y * this.parentWidth); //将计算好的光点位置传回UI系统
    }

    public void OnObjectChange()
    {
        if (this.guideType == ERadarMapGuideType.DFBase)
        {
            this.markIcon.sprite = this.baseSprite;
            return;
        }
        if (this.guideType == ERadarMapGuideType.DFHive)
        {
            this.markIcon.sprite = this.hiveSprite;
            return;
        }
        if (this.guideType == ERadarMapGuideType.DFTinder)
        {
            this.markIcon.sprite = this.tinderSprite;
        }
    }
}
