/*
 * Runs the periodic autosave and shows its notice. The static lastSaveTick and autoSaveTime are
 * shared by every instance, and ticks convert to seconds at 60 per second. When fewer than 1.8
 * seconds remain in the interval and the local star and planet are loaded, a 3.6 second notice
 * fades in. Halfway through the notice the save runs, the tick is reset and the text reports the
 * result. An interval of 10 seconds or less disables autosaving.
 */
using NGPT;
using UnityEngine;
using UnityEngine.UI;
public class UIAutoSave : ManualBehaviour
{
	protected override void _OnCreate()
	{
	}

	protected override void _OnDestroy()
	{
	}

	protected override void _OnOpen()
	{
		UIAutoSave.lastSaveTick = GameMain.gameTick;
		this.showTime = 0f;
		this.saveText.text = "自动保存中".Translate();
		string text = "";
		text = "Steam";
		this.checkText.text = text + " " + "成就系统已禁用".Translate();
		this.checkText.gameObject.SetActive(false);
	}

	protected override void _OnClose()
	{
		UIAutoSave.lastSaveTick = 0L;
		this.showTime = 0f;
	}

	protected override void _OnLateUpdate()
	{
		if (UIAutoSave.autoSaveTime > 10f)
		{
			// Seconds left until the next save. With a 300 second interval and 15000 ticks since
			// the last save, this is 300 - 250 = 50.
			this.nextSaveCountDown = UIAutoSave.autoSaveTime - (float)((GameMain.gameTick - UIAutoSave.lastSaveTick) * 0.016666666666666666);
			if ((float)(GameMain.gameTick - UIAutoSave.lastSaveTick) * 0.016666666666666666 > UIAutoSave.autoSaveTime - 1.8f && this.showTime <= 0f)
			{
				bool flag = true;
				if (GameMain.localStar != null && !GameMain.localStar.loaded)
				{
					flag = false;
				}
				if (GameMain.localPlanet != null && (!GameMain.localPlanet.loaded || !GameMain.localPlanet.factoryLoaded))
				{
					flag = false;
				}
				if (flag)
				{
					this.showTime = 3.6f;
					this.contentTweener.Play0To1();
					this.saveText.text = "自动保存中".Translate();
				}
			}
		}
		else
		{
			this.nextSaveCountDown = 0f;
		}
		if (this.showTime > 0f)
		{
			bool flag2 = true;
			if (GameMain.localStar != null && !GameMain.localStar.loaded)
			{
				flag2 = false;
			}
			if (GameMain.localPlanet != null && (!GameMain.localPlanet.loaded || !GameMain.localPlanet.factoryLoaded))
			{
				flag2 = false;
			}
			// Alpha rises over the first 0.6 seconds and falls over the last 0.6 seconds. At
			// showTime 3.3 it is min(5.5, 0.5) = 0.5.
			this.contentCanvas.alpha = Mathf.Min(this.showTime / 0.6f, (3.6f - this.showTime) / 0.6f);
			this.contentCanvas.gameObject.SetActive(true);
			if (flag2)
			{
				// The save fires once, in the second half of the notice. Resetting lastSaveTick
				// makes this condition false on later frames.
				if (this.showTime < 1.8f && (float)(GameMain.gameTick - UIAutoSave.lastSaveTick) * 0.016666666666666666 > UIAutoSave.autoSaveTime - 1.8f && UIAutoSave.autoSaveTime > 10f)
				{
					Debug.Log("UIAutoSave启动自动保存");
					UIAutoSave.lastSaveTick = GameMain.gameTick;
					if (GameSave.AutoSave())
					{
						this.saveText.text = "保存成功".Translate();
					}
					else
					{
						this.saveText.text = "保存失败".Translate();
					}
					this.contentTweener.Play1To0();
				}
				// The countdown pauses while star or planet data is loading, so the notice stays
				// on screen.
				this.showTime -= Time.deltaTime;
				if (this.showTime < 0f)
				{
					this.showTime = 0f;
				}
			}
		}
		else
		{
			this.contentCanvas.alpha = 0f;
			this.contentCanvas.gameObject.SetActive(false);
		}
	}

	public static float autoSaveTime;

	public static long lastSaveTick;

	public float nextSaveCountDown;

	[SerializeField]
	public CanvasGroup contentCanvas;

	[SerializeField]
	public Tweener contentTweener;

	[SerializeField]
	public Text saveText;

	[SerializeField]
	public Text checkText;

	[SerializeField]
	public UIButton checkTipButton;

	private float showTime;
}
