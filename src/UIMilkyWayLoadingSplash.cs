/*
 * Loading overlay for the galaxy view: opening resets progress, LoadingProgressCallBack feeds a
 * target progress through the static instance while it is active, and each update eases the bar
 * toward that target and picks a phase label. Escape ends the loading.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMilkyWayLoadingSplash: ManualBehaviour
{
	public static UIMilkyWayLoadingSplash instance { get; private set; }

	public CanvasGroup canvas;
    
	public Text loadText;
	public Text stateText;

    public GameObject loadingBg;
    public GameObject progressGroup;
    public Image progressBar;
    public float tarProgress;
    private float curProgress;

	public static void LoadingProgressCallBack(float progress)
	{
		if (instance != null && instance.active) instance.tarProgress = progress;
	}

	protected override void _OnCreate()
	{
		instance = this;
	}
	protected override void _OnDestroy()
	{
		instance = null;
	}
	protected override bool _OnInit()
	{
		return true;
	}
	protected override void _OnOpen()
	{
		loadingBg.gameObject.SetActive(true);
		loadText.text = "银河系载入中".Translate();

        canvas.alpha = 1;
		
		tarProgress = curProgress = 0;
	}
	protected override void _OnClose()
	{
        canvas.alpha = 0;
	}
	protected override void _OnFree()
	{

	}
	protected override void _OnUpdate()
	{
		if (VFInput.escape)
        {
		    DSPGame.milkyWayLogic.EndLoading();
            VFInput.escape = false;
        }

        if (tarProgress > curProgress)
            curProgress += (tarProgress - curProgress) * Mathf.Min(1f, Time.deltaTime * 4f);

        // The scaled value splits into phases: curProgress 0.3 gives 0.354, shown as 71% of the
        // first phase; 0.6 gives 0.708, 42% of the second; from about 0.85 the final label shows.
        float progressPart = curProgress * 1.18f;
        instance.progressBar.rectTransform.sizeDelta = new Vector2(224 * curProgress, 7);

        if (progressPart < 0.5)
        {
            instance.stateText.text = "银河系扫描".Translate() + " " + (progressPart * 2).ToString("0%");
        }
        else if (progressPart < 1)
        {
            instance.stateText.text = "星团数据分析".Translate() + " " + ((progressPart - 0.5f) * 2).ToString("0%");
        }
        else
        {
            instance.stateText.text = "构建银河系视图".Translate();
        }
	}
}
