/*
 * Draws a soft coloured outline after the camera renders, on the frames where the static draw flag
 * is set. It clears rtex[0] and lets onOutlineRender subscribers draw shapes into it. It then
 * downsamples through a chain of ever smaller textures and adds the smaller levels back into
 * rtex[1], weighted by alphas. Finally it blends rtex[1] over the camera target through
 * excludeMat, which gets rtex[0] as an exclusion texture and colors[colorIndex] as its tint. draw
 * and colorIndex are cleared only after a composite, so requesters set them again for each frame.
 * Update rebuilds the texture chain whenever the screen-derived size or the buffer count changes.
 */
using System;
using UnityEngine;

public class OutlineRenderer : MonoBehaviour
{
    /// <summary>
    /// These are static, so they are shared by every OutlineRenderer; callers set them before the
    /// camera renders.
    /// </summary>
    public static bool draw = false;
    public static int colorIndex;
    public static float alpha = 1f;
    public static float sundot = 1f;
    public static Action onOutlineRender;

    /// <summary>
    /// bufferCount is capped at 10, and with fewer than 2 buffers OnPostRender draws nothing.
    /// </summary>
    public int bufferCount = 7;
    public float octave = 0.5f;

    public RenderTexture[] rtex;
    /// <summary>
    /// OnPostRender reads alphas at indices from bufferCount-1 down to 2, so the array needs at
    /// least bufferCount entries.
    /// </summary>
    public float[] alphas;
    public Color[] colors;

    public Material solidMat;
    public Material downSampleMat;
    public Material upSampleMat;
    public Material excludeMat;

    public int bufferWidth;
    public int bufferHeight;

    private void Awake()
    {
        // Copies of the materials let SetTexture and SetColor calls leave the shared assets
        // unchanged; OnDestroy frees them.
        this.solidMat = Instantiate(this.solidMat);
        this.downSampleMat = Instantiate(this.downSampleMat);
        this.upSampleMat = Instantiate(this.upSampleMat);
        this.excludeMat = Instantiate(this.excludeMat);
        ValidateRenderTextures();
    }

    private void OnDestroy()
    {
        if (this.rtex != null)
        {
            for (int i = 0; i < this.rtex.Length; i++)
            {
                this.rtex[i].Release();
                Destroy(this.rtex[i]);
            }
            this.rtex = null;
        }
        if (this.solidMat != null)
        {
            Destroy(this.solidMat);
            this.solidMat = null;
        }
        if (this.downSampleMat != null)
        {
            Destroy(this.downSampleMat);
            this.downSampleMat = null;
        }
        if (this.upSampleMat != null)
        {
            Destroy(this.upSampleMat);
            this.upSampleMat = null;
        }
        if (this.excludeMat != null)
        {
            Destroy(this.excludeMat);
            this.excludeMat = null;
        }
    }

    private void ValidateRenderTextures()
    {
        // Halves or doubles both sides until the height lies in the range 650 to 1300. For
        // example, 3840x2160 becomes 1920x1080, 854x480 becomes 1708x960, and a height under 9
        // starts from 16x9 and doubles up to 2048x1152.
        int bw = Screen.width;
        int bh = Screen.height;
        if(bh < 9)
        {
            bw = 16;
            bh = 9;
        }
        while (bh > 1300)
        {
            bw /= 2;
            bh /= 2;
        }
        while (bh < 650)
        {
            bw *= 2;
            bh *= 2;
        }
        if (this.bufferCount > 10)
        {
            this.bufferCount = 10;
        }
        if (this.octave > 1f)
        {
            this.octave = 1f;
        }
        else if (this.octave < 0.25f)
        {
            this.octave = 0.25f;
        }
        // The chain is rebuilt only when the normalised size or the buffer count changed, so
        // calling this from Update every frame stays cheap.
        if (bw != this.bufferWidth || bh != this.bufferHeight || rtex.Length != this.bufferCount)
        {
            if (this.rtex != null)
            {
                for (int i = 0; i < this.rtex.Length; i++)
                {
                    this.rtex[i].Release();
                    Destroy(this.rtex[i]);
                }
                this.rtex = null;
            }
            this.rtex = new RenderTexture[this.bufferCount];
            float width = (float)bw;
            float height = (float)bh;
            for (int j = 0; j < this.bufferCount; j++)
            {
                // Adding 0.499 rounds to the nearest pixel. Each level is octave times the one
                // before it, with a floor of 2, so at octave 0.5 the sizes run 1920x1080, 960x540,
                // 480x270 and so on.
                this.rtex[j] = new RenderTexture((int)(width + 0.499f), (int)(height + 0.499f), 0, RenderTextureFormat.ARGB32);
                this.rtex[j].filterMode = FilterMode.Bilinear;
                width *= this.octave;
                height *= this.octave;
                if (width < 2f)
                {
                    width = 2f;
                }
                if (height < 2f)
                {
                    height = 2f;
                }
            }
            this.bufferWidth = bw;
            this.bufferHeight = bh;
        }
    }

    private void Update()
    {
        ValidateRenderTextures();
    }

    private void OnPostRender()
    {
        if (this.bufferCount < 2)
        {
            return;
        }
        if (!OutlineRenderer.draw)
        {
            return;
        }
        // Saves the camera's current target so it can be restored before the final composite draws
        // onto it.
        RenderTexture active = RenderTexture.active;
        RenderTexture.active = this.rtex[0];
        GL.Clear(true, true, Color.clear);
        if (onOutlineRender != null)
        {
            onOutlineRender();
        }
        RenderTexture.active = active;
        if (OutlineRenderer.colorIndex == 0)
        {
            return;
        }
        this.excludeMat.SetTexture("_ExcludeTex", this.rtex[0]);
        // Each level is made from the level before it, clearing both colour and depth first.
        for (int i = 0; i < this.bufferCount - 1; i++)
        {
            OutlineRenderer.Blit(this.rtex[i], this.rtex[i + 1], this.downSampleMat, 0, true, true, 1f);
        }
        // Works from the smallest level up to level 2, drawing into rtex[1] without clearing, so
        // every level adds onto rtex[1]'s downsampled content with its own alpha.
        for (int j = this.bufferCount - 1; j >= 2; j--)
        {
            OutlineRenderer.Blit(this.rtex[j], this.rtex[1], this.upSampleMat, 0, false, false, this.alphas[j]);
        }
        // colorIndex wraps modulo the palette size, and the static alpha replaces the palette
        // colour's own alpha.
        Color tintColor = this.colors[OutlineRenderer.colorIndex % this.colors.Length];
        tintColor.a = OutlineRenderer.alpha;
        this.excludeMat.SetColor("_TintColor", tintColor);
        this.excludeMat.SetFloat("_SunDot", OutlineRenderer.sundot);
        OutlineRenderer.Blit(this.rtex[1], active, this.excludeMat, 0, false, false, 1f);
        OutlineRenderer.draw = false;
        OutlineRenderer.colorIndex = 0;
    }

    /// <summary>
    /// Draws a full-target quad in a 0 to 1 orthographic space with source bound as _MainTex.
    /// GL.Clear takes depth before colour, and passing false for both keeps the existing content so
    /// draws accumulate. The alpha goes in as vertex colour, and the colour is set back to opaque
    /// white afterwards.
    /// </summary>
    public static void Blit(Texture source, RenderTexture destination, Material material, int pass, bool clearColor = true, bool clearDepth = false, float alpha = 1f)
    {
        RenderTexture active = RenderTexture.active;
        RenderTexture.active = destination;
        GL.Clear(clearDepth, clearColor, Color.clear);
        GL.PushMatrix();
        GL.LoadOrtho();
        material.SetTexture("_MainTex", source);
        material.SetPass(pass);
        GL.Begin(GL.QUADS);
        GL.Color(new Color(1f, 1f, 1f, alpha));
        GL.TexCoord2(0f, 0f);
        GL.Vertex3(0f, 0f, 0f);
        GL.Color(new Color(1f, 1f, 1f, alpha));
        GL.TexCoord2(0f, 1f);
        GL.Vertex3(0f, 1f, 0f);
        GL.Color(new Color(1f, 1f, 1f, alpha));
        GL.TexCoord2(1f, 1f);
        GL.Vertex3(1f, 1f, 0f);
        GL.Color(new Color(1f, 1f, 1f, alpha));
        GL.TexCoord2(1f, 0f);
        GL.Vertex3(1f, 0f, 0f);
        GL.End();
        GL.Color(new Color(1f, 1f, 1f, 1f));
        GL.PopMatrix();
        RenderTexture.active = active;
    }
}
