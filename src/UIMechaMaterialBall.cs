/*
 * Renders a preview sphere of one mecha armor material into an offscreen texture and shows it in a
 * RawImage, next to the material's item icon and an optional color card. Both SetMaterial
 * overloads first clear the ball, then clone the source material, copy up to three custom colors
 * into the clone, and hand the same color array to the color card. RefreshBallImage draws the ball
 * mesh through the dedicated camera into that texture and makes the image visible. The lifecycle
 * overrides pass create, destroy, init, free, open, close and update on to the color card when one
 * is assigned. While any color picker is open, update re-renders the ball every frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIMechaMaterialBall : ManualBehaviour
{
    [SerializeField]
    public Camera ballCamera;

    [SerializeField]
    public Mesh ballMesh;

    [SerializeField]
    public RawImage ballImage;

    [SerializeField]
    public UIButton button;

    [SerializeField]
    public Button settingButton;

    [SerializeField]
    public Image itemIconImage;

    [SerializeField]
    public UIMechaColorCards colorCard;

    /// <summary>
    /// Offscreen target for the ball, created in _OnCreate and released in _OnDestroy.
    /// </summary>
    private RenderTexture rtex;
    /// <summary>
    /// Index into Configs.builtin.mechaArmorMaterials for the shown material, or -1 when none is
    /// set. It decides whether the color card is read-only.
    /// </summary>
    private int protoId;
    private int itemId;
    /// <summary>
    /// Per-ball clone of the source material, so shader properties set here stay off the shared
    /// asset. Each SetMaterial call destroys the previous clone.
    /// </summary>
    private Material matInst;
    /// <summary>
    /// Colors taken from the material when it is set. Up to the first three feed the shader's
    /// custom color slots, and the same array becomes the color card's target.
    /// </summary>
    private Color32[] colors;

    public bool highlighted
    {
        get
        {
            return button.highlighted;
        }
        set
        {
            button.highlighted = value;
        }
    }

    protected override void _OnCreate()
    {
        // Square texture with a 24-bit depth buffer and half-float channels. textureSize is read
        // only here, so changing it later does not resize an existing texture.
        this.rtex = new RenderTexture(this.textureSize, this.textureSize, 24, RenderTextureFormat.ARGBHalf);
        this.rtex.antiAliasing = 4;
        this.ballImage.texture = this.rtex;
        if (colorCard != null)
        {
            colorCard._Create();
        }
    }

    protected override void _OnDestroy()
    {
        // Release frees the GPU memory before the reference is dropped. The null check keeps a
        // second destroy harmless.
        if (this.rtex != null)
        {
            this.rtex.Release();
            this.rtex = null;
        }
        if (colorCard != null)
        {
            colorCard._Destroy();
        }
    }

    protected override bool _OnInit()
    {
        if (colorCard != null)
        {
            colorCard._Init(this.data);
        }
        return true;
    }

    protected override void _OnFree()
    {
        if (colorCard != null)
        {
            colorCard._Free();
        }
    }

    protected override void _OnOpen()
    {
        // Renders once on open. The color card block below runs only when a material is set.
        RefreshBallImage();
        if (colorCard != null && colors != null)
        {
            colorCard.colorTarget = colors;
            colorCard.usedIndex = new int[colors.Length];
            // The color card gets an identity index list, so a 3-color material yields usedIndex
            // {0,1,2}.
            for (int i = 0; i < colors.Length; i++)
            {
                colorCard.usedIndex[i] = i;
            }
            var configMats = Configs.builtin.mechaArmorMaterials;
            bool readOnly = true;
            // An out-of-range protoId, including the -1 of an empty ball, keeps the card
            // read-only. Otherwise the config's canModifyColor decides.
            if (protoId >= 0 && protoId < configMats.Length)
            {
                readOnly = !configMats[protoId].canModifyColor;
            }
            colorCard.readOnly = readOnly;
            colorCard._Open();
        }
    }

    protected override void _OnClose()
    {
        // Clearing the material destroys the clone and zeroes the image alpha, so a reopened ball
        // shows nothing until it is given a material and rendered again.
        this.SetMaterial(null);
        this.highlighted = false;
        if (colorCard != null)
        {
            colorCard.colorTarget = null;
            colorCard.usedIndex = new int[0];
            colorCard._Close();
        }
    }

    protected override void _OnUpdate()
    {
        if (this.settingButton != null)
        {
            // The setting button is visible only on the highlighted ball.
            this.settingButton.gameObject.SetActive(this.highlighted);
        }
        if (colorCard != null)
        {
            // Read-only is recomputed every frame from protoId with the same rule as in _OnOpen.
            var configMats = Configs.builtin.mechaArmorMaterials;
            bool readOnly = true;
            if (protoId >= 0 && protoId < configMats.Length)
            {
                readOnly = !configMats[protoId].canModifyColor;
            }
            colorCard.readOnly = readOnly;
            colorCard._Update();
        }
        // While a color picker is open, the ball is redrawn every frame so the preview picks up
        // the current contents of the colors array.
        if (UIMechaEditorColorPicker.current != null)
        {
            this.RefreshBallImage();
        }
    }

    public void SetMaterial(MechaMaterial mat)
    {
        // Resets to the empty state first: clone destroyed, protoId -1, itemId 0, icon cleared,
        // image alpha 0, color card emptied and closed. A null mat leaves the ball in that state.
        if (this.matInst != null)
        {
            UnityEngine.Object.Destroy(this.matInst);
            this.matInst = null;
        }
        this.colors = null;
        this.protoId = -1;
        this.itemId = 0;
        this.itemIconImage.sprite = null;
        // Alpha 0 hides the stale texture. Only RefreshBallImage sets it back to 1.
        this.ballImage.color = new Color(1f, 1f, 1f, 0f);
        if (colorCard != null)
        {
            colorCard.colorTarget = null;
            colorCard.usedIndex = new int[0];
            colorCard._Close();
        }
        if (mat != null)
        {
            this.protoId = mat.protoId;
            this.itemId = mat.itemId;
            // A clone keeps per-ball property changes out of mat.material.
            this.matInst = UnityEngine.Object.Instantiate(mat.material);
            this.colors = mat.colors;
            this.matInst.SetVector("_InitPositionSet", Vector3.up);
            // Missing slots get transparent white. A 2-color material sets _CustomColor0 and
            // _CustomColor1 from the array and _CustomColor2 to (1,1,1,0).
            this.matInst.SetColor("_CustomColor0", (this.colors.Length > 0) ? (Color)this.colors[0] : new Color(1f, 1f, 1f, 0f));
            this.matInst.SetColor("_CustomColor1", (this.colors.Length > 1) ? (Color)this.colors[1] : new Color(1f, 1f, 1f, 0f));
            this.matInst.SetColor("_CustomColor2", (this.colors.Length > 2) ? (Color)this.colors[2] : new Color(1f, 1f, 1f, 0f));
            this.matInst.SetVector("_TileSize", new Vector4(1f, 1f, 0f, 0f));
            this.matInst.SetFloat("_MaterialBall", 1f);
            // If no item matches itemId, the icon stays empty.
            ItemProto itemProto = LDB.items.Select(this.itemId);
            if (itemProto != null)
            {
                this.itemIconImage.sprite = itemProto.iconSprite;
            }
            if (colorCard != null)
            {
                colorCard.colorTarget = colors;
                colorCard.usedIndex = new int[colors.Length];
                for (int i = 0; i < colors.Length; i++)
                {
                    colorCard.usedIndex[i] = i;
                }
                var configMats = Configs.builtin.mechaArmorMaterials;
                bool readOnly = true;
                if (protoId >= 0 && protoId < configMats.Length)
                {
                    readOnly = !configMats[protoId].canModifyColor;
                }
                colorCard.readOnly = readOnly;
                colorCard._Open();
            }
        }
    }

    /// <summary>
    /// Same steps as the MechaMaterial overload, but the material comes from the built-in config
    /// list. A negative index leaves the ball empty. A non-negative index wraps by the list length,
    /// so with 12 entries, 14 becomes 2. After wrapping, protoId is always in range and
    /// canModifyColor alone decides read-only.
    /// </summary>
    public void SetMaterial(int _protoId)
    {
        if (this.matInst != null)
        {
            UnityEngine.Object.Destroy(this.matInst);
            this.matInst = null;
        }
        this.colors = null;
        this.protoId = -1;
        this.itemId = 0;
        this.itemIconImage.sprite = null;
        this.ballImage.color = new Color(1f, 1f, 1f, 0f);
        if (colorCard != null)
        {
            colorCard.colorTarget = null;
            colorCard.usedIndex = new int[0];
            colorCard._Close();
        }
        if (_protoId >= 0)
        {
            var configMats = Configs.builtin.mechaArmorMaterials;
            _protoId %= configMats.Length;
            MechaMaterialSetting mat = configMats[_protoId];

            this.protoId = _protoId;
            this.itemId = mat.itemId;
            this.matInst = UnityEngine.Object.Instantiate(mat.material);
            this.colors = mat.colors;
            this.matInst.SetVector("_InitPositionSet", Vector3.up);
            this.matInst.SetColor("_CustomColor0", (this.colors.Length > 0) ? (Color)this.colors[0] : new Color(1f, 1f, 1f, 0f));
            this.matInst.SetColor("_CustomColor1", (this.colors.Length > 1) ? (Color)this.colors[1] : new Color(1f, 1f, 1f, 0f));
            this.matInst.SetColor("_CustomColor2", (this.colors.Length > 2) ? (Color)this.colors[2] : new Color(1f, 1f, 1f, 0f));
            this.matInst.SetVector("_TileSize", new Vector4(1f, 1f, 0f, 0f));
            this.matInst.SetFloat("_MaterialBall", 1f);
            ItemProto itemProto = LDB.items.Select(this.itemId);
            if (itemProto != null)
            {
                this.itemIconImage.sprite = itemProto.iconSprite;
            }
            if (colorCard != null)
            {
                colorCard.colorTarget = colors;
                colorCard.usedIndex = new int[colors.Length];
                for (int i = 0; i < colors.Length; i++)
                {
                    colorCard.usedIndex[i] = i;
                }
                bool readOnly = true;
                if (protoId >= 0 && protoId < configMats.Length)
                {
                    readOnly = !configMats[protoId].canModifyColor;
                }
                colorCard.readOnly = readOnly;
                colorCard._Open();
            }
        }
    }

    public void RefreshBallImage()
    {
        // The camera is bound to rtex and enabled only for this call. Afterwards it is disabled
        // and unbound, so it renders nothing on its own.
        this.ballCamera.targetTexture = this.rtex;
        this.ballCamera.gameObject.SetActive(true);
        if (this.matInst != null)
        {
            // The colors are pushed again before each draw, so changes made to the colors array
            // since SetMaterial show up in the render.
            this.matInst.SetColor("_CustomColor0", (this.colors.Length > 0) ? (Color)this.colors[0] : new Color(1f, 1f, 1f, 0f));
            this.matInst.SetColor("_CustomColor1", (this.colors.Length > 1) ? (Color)this.colors[1] : new Color(1f, 1f, 1f, 0f));
            this.matInst.SetColor("_CustomColor2", (this.colors.Length > 2) ? (Color)this.colors[2] : new Color(1f, 1f, 1f, 0f));
            // The mesh is submitted for ballCamera only, at (0,-5,0) on layer 26. The explicit
            // Render below produces the image.
            Graphics.DrawMesh(this.ballMesh, Matrix4x4.TRS(new Vector3(0f, -5f, 0f), Quaternion.identity, Vector3.one), this.matInst, 26, this.ballCamera);
        }
        // This runs even with no material, in which case the camera renders without the ball and
        // the image is still made opaque.
        this.ballCamera.Render();
        this.ballCamera.gameObject.SetActive(false);
        this.ballCamera.targetTexture = null;
        this.ballImage.texture = this.rtex;
        this.ballImage.color = new Color(1f, 1f, 1f, 1f);
    }

    /// <summary>
    /// Moves the ball by its anchored position in its parent. The library uses this to lay out its
    /// grid.
    /// </summary>
    public void SetPosition(Vector2 pos)
    {
        (this.transform as RectTransform).anchoredPosition = pos;
    }

    public void SetPosition(int x, int y)
    {
        (this.transform as RectTransform).anchoredPosition = new Vector2((float)x, (float)y);
    }

    /// <summary>
    /// Edge length in pixels of the render texture, used only when the texture is created.
    /// </summary>
    public int textureSize = 100;
}
