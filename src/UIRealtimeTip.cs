/*
 * Shows short floating text tips on the game HUD. The static Popup variants check that the game UI
 * is active and pass the text to the general tips panel, in some cases at a panel position
 * projected from a world point. Depending on the variant, they also play the error sound and
 * report a warning tip id to the scenario. Each tip instance is reset by SetText and animated by
 * Update. Update waits out delayTime, then stretches the tip in horizontally, floats it upward and
 * fades it over about 1.5 seconds before deactivating it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UIRealtimeTip : MonoBehaviour
{
    [SerializeField]
    public RectTransform rectTrans;
    [SerializeField]
    public Text textComp;
    [SerializeField]
    public Shadow shadow;
    [SerializeField]
    public Outline outline;

    /// <summary>
    /// Upward drift in anchored units per second, added to posWanted.y every frame after the delay.
    /// </summary>
    public float upSpeed = 40f;
    /// <summary>
    /// Seconds the tip stays hidden before it starts to animate; Update counts it down to exactly
    /// 0.
    /// </summary>
    public float delayTime;

    /// <summary>
    /// Remaining life from 1 to 0, drained at 0.6666666 per second, so a tip lasts 1.5 seconds.
    /// </summary>
    private float lifeTime = 1f;
    /// <summary>
    /// Keeps the fractional position so slow drift still accumulates; the rect only gets whole-unit
    /// positions.
    /// </summary>
    private Vector2 posWanted = Vector2.zero;

    /// <summary>
    /// Nothing is shown when the game UI is inactive; a tipId above 0 is also reported to the
    /// scenario.
    /// </summary>
    public static void Popup(string text, bool sound = true, int tipId = 0)
    {
        if (UIRoot.instance.uiGame.active)
        {
            UIRoot.instance.uiGame.generalTips.InvokeRealtimeTip(text);
            if (sound) VFAudio.Create("ui-error", null, Vector3.zero, true);
            if (tipId > 0) GameMain.gameScenario.NotifyOnWarningTip(tipId);
        }
    }

    /// <summary>
    /// This variant plays the error sound unconditionally.
    /// </summary>
    public static void Popup(string text, Vector2 pos, int tipId = 0)
    {
        if (UIRoot.instance.uiGame.active)
        {
            UIRoot.instance.uiGame.generalTips.InvokeRealtimeTip(text, pos);
            VFAudio.Create("ui-error", null, Vector3.zero, true);
            if (tipId > 0) GameMain.gameScenario.NotifyOnWarningTip(tipId);
        }
    }

    /// <summary>
    /// This variant places the tip at a panel position but never reports a tip id.
    /// </summary>
    public static void Popup(string text, Vector2 pos, bool sound)
    {
        if (UIRoot.instance.uiGame.active)
        {
            UIRoot.instance.uiGame.generalTips.InvokeRealtimeTip(text, pos);
            if (sound) VFAudio.Create("ui-error", null, Vector3.zero, true);
        }
    }

    /// <summary>
    /// Unlike the first three variants, this one is suppressed entirely while a fullscreen GUI is
    /// open.
    /// </summary>
    public static void PopupAhead(string text, bool sound = true, int tipId = 0)
    {
        if (VFInput.inFullscreenGUI)
        {
            return;
        }
        if (UIRoot.instance.uiGame.active)
        {
            UIRoot.instance.uiGame.generalTips.InvokeRealtimeTipAhead(text);
            if (sound) VFAudio.Create("ui-error", null, Vector3.zero, true);
            if (tipId > 0) GameMain.gameScenario.NotifyOnWarningTip(tipId);
        }
    }

    public static void Popup(string text, Vector3 worldPos, bool sound = true, int tipId = 0)
    {
        if (VFInput.inFullscreenGUI)
        {
            return;
        }
        // z is depth in front of the camera; requiring z > 0.1 drops points behind or right at the
        // camera.
        Vector3 v = GameCamera.main.WorldToScreenPoint(worldPos);
        if (v.z > 0.1f)
        {
            UIGeneralTips generalTips = UIRoot.instance.uiGame.generalTips;
            // Converts pixels to a 0..1 fraction and accepts a 10% margin past each edge: on a
            // 1920-wide screen x 2000 gives 1.04 and is shown, while x 2200 gives 1.146 and is
            // rejected.
            v.x /= (float)Screen.width;
            v.y /= (float)Screen.height;
            if (v.x <= -0.1 || v.x >= 1.1 || v.y <= -0.1 || v.y >= 1.1)
            {
                return;
            }
            Rect panelRect = generalTips.panelRect;
            // Rescales the fraction into the tips panel's own units, e.g. 0.5 on a 1280-wide panel
            // gives 640.
            v.x *= panelRect.width;
            v.y *= panelRect.height;
            if (UIRoot.instance.uiGame.active)
            {
                generalTips.InvokeRealtimeTip(text, new Vector2(v.x, v.y));
                if (sound) VFAudio.Create("ui-error", null, Vector3.zero, true);
                if (tipId > 0) GameMain.gameScenario.NotifyOnWarningTip(tipId);
            }
        }
    }

    /// <summary>
    /// Shows a silent "+count name" pickup tip; non-positive ids or counts and unknown items
    /// produce nothing.
    /// </summary>
    public static void PopupItemGet(int itemId, int count, Vector3 worldPos, int queue)
    {
        if (VFInput.inFullscreenGUI)
        {
            return;
        }
        if (itemId <= 0 || count <= 0)
        {
            return;
        }
        ItemProto itemProto = LDB.items.Select(itemId);
        if (itemProto == null)
        {
            return;
        }
        Vector3 v = GameCamera.main.WorldToScreenPoint(worldPos);
        if (v.z > 0.1f)
        {
            UIGeneralTips generalTips = UIRoot.instance.uiGame.generalTips;
            v.x /= (float)Screen.width;
            v.y /= (float)Screen.height;
            if (v.x <= -0.1 || v.x >= 1.1 || v.y <= -0.1 || v.y >= 1.1)
            {
                return;
            }
            Rect panelRect = generalTips.panelRect;
            v.x *= panelRect.width;
            v.y *= panelRect.height;
            if (UIRoot.instance.uiGame.active)
            {
                // The last argument grows by 0.26 per queue step, e.g. queue 3 passes 0.78.
                generalTips.InvokeRealtimeTip("+" + count.ToString() + " " + itemProto.name, new Vector2(v.x, v.y), 2f, (float)queue * 0.26f);
            }
        }
    }

    /// <summary>
    /// Resets position, text and life, then runs Update at once so the first visible frame already
    /// has its scale and alpha, or stays hidden while delayTime is pending.
    /// </summary>
    public void SetText(string text, Vector2 pos)
    {
        rectTrans.anchoredPosition = pos;
        posWanted = pos;
        textComp.text = text;
        lifeTime = 1f;
        gameObject.SetActive(true);
        Update();
    }

    /// <summary>
    /// Starts fully transparent so the text does not flash opaque before the first Update.
    /// </summary>
    void Start()
    {
        Color color = textComp.color;
        color.a = 0f;
        textComp.color = color;
    }

    void Update()
    {
        float dt = Time.deltaTime;
        // While delayed, the tip is hidden, keeps alpha 0, and neither moves nor ages.
        if (delayTime > 0)
        {
            delayTime -= dt;
            if (delayTime < 0) delayTime = 0;

            outline.enabled = false;
            shadow.enabled = false;
            textComp.enabled = false;

            Color transparentColor = textComp.color;
            transparentColor.a = 0f;
            textComp.color = transparentColor;

            return;
        }

        Color color = textComp.color;
        // Width is sqrt(clamp01(0.2 + (1 - lifeTime) * 7)): at lifeTime 1 it is about 0.447, and
        // it reaches full width once lifeTime drops below about 0.886, about 0.17 s in.
        rectTrans.localScale = new Vector3(Mathf.Sqrt(Mathf.Clamp01(0.2f + (1f - lifeTime) * 7f)), 1f, 1f);
        posWanted.y += dt * upSpeed;
        rectTrans.anchoredPosition = new Vector2((int)posWanted.x, (int)posWanted.y);
        // Alpha stays at 1 until lifeTime falls below 1/9, then fades; e.g. lifeTime 0.04 gives
        // sqrt 0.2 times 3, which is 0.6.
        color.a = Mathf.Clamp01(Mathf.Sqrt(lifeTime) * 3f);
        textComp.color = color;
        lifeTime -= dt * 0.6666666f;
        if (lifeTime < 0f)
        {
            gameObject.SetActive(false);
            lifeTime = 0f;
        }
        textComp.enabled = true;
        // Outline and shadow appear only while nearly opaque, so they drop out during the final
        // fade.
        outline.enabled = color.a > 0.9f;
        shadow.enabled = color.a > 0.9f;
    }
}
