/*
 * Plays the combat-mode opening cutscene over a demo game and then starts the real game. Each
 * frame _OnUpdate drives three phases. The blackout phase fades the splash in and, after one
 * second, asks DSPGame for a demo game whose loader calls OnGameLoaderComplete. The main phase,
 * entered once two seconds have passed and loading is done, follows bgmAudio.time against length.
 * The ending phase, begun by End or Skip, fades to black, starts the game described by newGameDesc
 * and frees this window.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICombatCutscene : ManualBehaviour
{
	public GameDesc newGameDesc;

	public GameData demoGameData;

	public GameLoader demoGameLoader;

	/// <summary>
	/// Set when the demo load has been requested, so the load in _OnUpdate is started only once
	/// until _OnClose clears it.
	/// </summary>
	public bool loadDemoGameTriggered;

	public bool loadDemoGameComplete;

	public bool mainCutsceneStart;

	public float blackoutTime;

	public float blackSplashAlpha;

	public float mainTime;

	public float length;

	/// <summary>
	/// Zero outside the ending phase. End sets it to 1, and it then counts frames with the splash
	/// above 0.95: the game starts at 5, and the window frees itself after 20 once loading has
	/// finished.
	/// </summary>
	public int endTick;

	public bool willSkip;

	public bool skipped;

	public bool hideCursor;

	public AudioSource bgmAudio;

	public CanvasGroup blackSplash;

	public UICinematicBar cinematicBar;

	public CutsceneDirector cutsceneDirector;

	protected override void _OnCreate()
	{
		cutsceneDirector._Create();
	}

	protected override void _OnDestroy()
	{
		cutsceneDirector._Destroy();
	}

	protected override bool _OnInit()
	{
		newGameDesc = (data as GameDesc);
		return true;
	}

	protected override void _OnFree()
	{
		newGameDesc = null;
		cutsceneDirector._Free();
	}

	protected override void _OnOpen()
	{
		blackSplash.alpha = 0f;
		blackSplashAlpha = 0f;
		blackoutTime = 0f;
		mainTime = 0f;
		endTick = 0;
		willSkip = false;
		skipped = false;
		hideCursor = true;
		bgmAudio.time = 0f;
		BGMController.Playback(0, 2.3f, 0f, EPlaybackOrigin.Begin, 0f);
	}

	protected override void _OnClose()
	{
		demoGameData = null;
		demoGameLoader = null;
		loadDemoGameTriggered = false;
		loadDemoGameComplete = false;
		mainCutsceneStart = false;
		blackoutTime = 0f;
		mainTime = 0f;
		endTick = 0;
		willSkip = false;
		hideCursor = false;
		bgmAudio.Stop();
		cinematicBar.gameObject.SetActive(value: false);
	}

	private void OnGameLoaderComplete()
	{
		// The loaded demo game is read from GameMain.data and kept only until End.
		demoGameData = GameMain.data;
		demoGameLoader = null;
		loadDemoGameComplete = true;
		mainCutsceneStart = false;
		cutsceneDirector._Init(demoGameData);
		cutsceneDirector.bgmAudio = bgmAudio;
		cutsceneDirector._Open();
	}

	public void Skip()
	{
		skipped = true;
		End();
	}

	public void End()
	{
		cutsceneDirector._Close();
		// The demo game is ended here, before the ending phase starts the real game at endTick 5.
		DSPGame.EndGame();
		demoGameData = null;
		demoGameLoader = null;
		loadDemoGameComplete = false;
		mainCutsceneStart = false;
		endTick = 1;
	}

	protected override void _OnUpdate()
	{
		if (endTick > 0)
		{
			if (skipped)
			{
				// A skip fades in three times as fast as a normal end, from 0 to 0.95 in about
				// 0.63 s instead of 1.9 s, and lowers the music volume five times faster.
				blackSplashAlpha += Time.deltaTime * 1.5f;
				bgmAudio.volume -= Time.deltaTime * 1f;
			}
			else
			{
				blackSplashAlpha += Time.deltaTime * 0.5f;
				bgmAudio.volume -= Time.deltaTime * 0.2f;
			}
			if (blackSplashAlpha > 0.95f)
			{
				endTick++;
				if (endTick == 5)
				{
					blackSplashAlpha = 1f;
					if (skipped)
					{
						DSPGame.StartGameSkipPrologue(newGameDesc);
					}
					else
					{
						DSPGame.StartGame(newGameDesc);
					}
				}
				if (endTick > 20 && !GameMain.isLoading)
				{
					_Free();
					return;
				}
			}
		}
		else if (mainCutsceneStart)
		{
			mainTime = bgmAudio.time;
			// Escape only sets willSkip; the skip itself happens here, once the main phase is
			// running.
			if (willSkip)
			{
				Skip();
			}
			if (mainTime >= length)
			{
				End();
			}
			else if (mainTime > length - 1.2f)
			{
				blackSplashAlpha += Time.deltaTime * 0.73f;
			}
			else
			{
				blackSplashAlpha -= Time.deltaTime * 0.5f;
			}
		}
		cutsceneDirector._Update();
		// For the first two seconds after opening, the splash is pushed up at 2.3 per second, so
		// it is fully black after about 0.43 s.
		if (blackoutTime < 2f)
		{
			blackSplashAlpha += Time.deltaTime * 2.3f;
			blackoutTime += Time.deltaTime;
		}
		else if (loadDemoGameComplete)
		{
			mainCutsceneStart = true;
			cinematicBar.gameObject.SetActive(value: true);
		}
		if (mainCutsceneStart && !willSkip && !bgmAudio.isPlaying)
		{
			// Music volume uses at least 0.65 of the music setting: master 1 with music 0.3 gives
			// 1 × 0.65 × 1.1 = 0.715.
			bgmAudio.volume = VFAudio.audioVolume * Mathf.Max(0.65f, VFAudio.musicVolume) * 1.1f;
			bgmAudio.Play();
		}
		if (blackoutTime > 1f && !loadDemoGameTriggered)
		{
			demoGameLoader = DSPGame.StartDemoGame(-99);
			demoGameLoader.onLoadComplete += OnGameLoaderComplete;
			loadDemoGameTriggered = true;
		}
		// The stored value stays linear, but its square root is shown, so the splash looks darker
		// early: 0.25 displays as 0.5 alpha.
		blackSplashAlpha = Mathf.Clamp01(blackSplashAlpha);
		blackSplash.alpha = Mathf.Pow(blackSplashAlpha, 0.5f);
		if (VFInput.escape)
		{
			willSkip = true;
			hideCursor = false;
			VFInput.UseEscape();
		}
		if (VFInput._sailLockCursor)
		{
			hideCursor = !hideCursor;
		}
		// The cursor is locked only while music plays and no skip is pending; the lock key toggles
		// hideCursor.
		if (hideCursor && bgmAudio.isPlaying && !willSkip)
		{
			UICursor.LockCursor();
		}
	}

	protected override void _OnLateUpdate()
	{
		cutsceneDirector._LateUpdate();
	}
}
