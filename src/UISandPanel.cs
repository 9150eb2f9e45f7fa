/*
 * Shows the player's sand count each frame, or ∞ when feature key 1100001 is registered and
 * sandbox tools are on. It also shows the sandbox-only button that toggles that key. While the
 * build command is in mode 4, SetChangedText adds reported changes into a signed "+ n" or "- n"
 * label. That label fades in on the first change after entering the mode. It fades out after
 * leaving the mode and is cleared once a further second of elapsed time passes.
 */
using System;
using XGamingRuntime;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System.Text;
using System.Diagnostics.CodeAnalysis;


public class UISandPanel : ManualBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	[SerializeField]
	public Text sandCountText;

	[SerializeField]
	public Text countChangedText;

	[SerializeField]
	public NGPT.Tweener tweener;

	[SerializeField]
	public NGPT.TweenGraphicColor changedTweenColor;

	[SerializeField]
	public UIButton infiniteSandButton;

	[SerializeField]
	public Color positiveToColor;

	[SerializeField]
	public Color positiveFromColor;

	[SerializeField]
	public Color negativeToColor;

	[SerializeField]
	public Color negativeFromColor;

	private StringBuilder sb1;

	private StringBuilder sb2;

	private Player player;

	private float time;

	/// <summary>
	/// Running sum of changes since the label last restarted.
	/// </summary>
	private long getCount;

	private ECommand lastCmdType;

	private int lastCmdMode;

	/// <summary>
	/// Set on entering build mode 4. SetChangedText consumes it to show the label and start the
	/// fade-in.
	/// </summary>
	private bool restart;

	/// <summary>
	/// Set when the fade-in finishes, so later colour changes apply directly.
	/// </summary>
	private bool tweenerEnded;

	/// <summary>
	/// Ensures the fade-out plays once per exit and starts the one-second timer.
	/// </summary>
	private bool fadeOutCalled;

	[HideInInspector]
	public bool isPointEnter;

	private bool focusPointEnter;

	private void _Reset()
	{
		getCount = 0L;
		time = 0f;
		countChangedText.text = "";
		fadeOutCalled = false;
	}

	protected override void _OnCreate()
	{
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		player = GameMain.mainPlayer;
		sb1 = new StringBuilder("         ", 12);
		sb2 = new StringBuilder("         ", 12);
		return true;
	}

	protected override void _OnFree()
	{
		player = null;
		sb1 = null;
		sb2 = null;
	}

	protected override void _OnRegEvent()
	{
		infiniteSandButton.onClick += OnInfiniteSandButtonClick;
	}

	protected override void _OnUnregEvent()
	{
		infiniteSandButton.onClick -= OnInfiniteSandButtonClick;
	}

	protected override void _OnOpen()
	{
		tweener.onForwardToEnding += OnForwardToEnding;
	}

	protected override void _OnClose()
	{
		tweener.onForwardToEnding -= OnForwardToEnding;
	}

	protected override void _OnUpdate()
	{
		bool infiniteSand = GameMain.data.history.HasFeatureKey(1100001) && GameMain.sandboxToolsEnabled;
		long sandCount = player.sandCount;
		StringBuilderUtility.WriteKMG(sb1, 8, sandCount, true);
		sandCountText.text = (infiniteSand ? "∞" : sb1.ToString().TrimEnd(Array.Empty<char>()));
		sandCountText.fontSize = (infiniteSand ? 36 : 25);
		infiniteSandButton.highlighted = infiniteSand;
		infiniteSandButton.gameObject.SetActive(GameMain.sandboxToolsEnabled);
		CommandState cmd = player.controller.cmd;
		// Leaving mode 4 zeroes the sum and starts the fade-out once.
		if (cmd.type != ECommand.Build || cmd.mode != 4)
		{
			getCount = 0L;
			if (lastCmdType == ECommand.Build && lastCmdMode == 4)
			{
				if (!fadeOutCalled)
				{
					tweener.Play1To0();
				}
				fadeOutCalled = true;
				tweenerEnded = false;
				restart = false;
			}
		}
		else if (lastCmdType != ECommand.Build || lastCmdMode != 4)
		{
			// Entering mode 4 only arms restart. The label appears on the first reported change.
			restart = true;
		}
		lastCmdType = cmd.type;
		lastCmdMode = cmd.mode;
		if (fadeOutCalled)
		{
			time += Time.deltaTime;
		}
		// More than one second after the fade-out starts, the label is hidden and the state is
		// reset.
		if (time > 1f)
		{
			countChangedText.gameObject.SetActive(false);
			_Reset();
		}
	}

	public void SetChangedText(long changedCount)
	{
		if (restart)
		{
			countChangedText.gameObject.SetActive(true);
			tweener.Play0To1();
			restart = false;
			_Reset();
		}
		getCount += changedCount;
		// The magnitude is formatted, and the sign becomes the text prefix.
		long absCount = ((getCount >= 0) ? getCount : (-getCount));
		StringBuilderUtility.WriteKMG(sb2, 8, absCount, true);
		if (getCount < 0)
		{
			countChangedText.text = "- " + sb2.ToString().Trim();
			// Once the fade-in has ended, the final colour is set directly. The from/to colours
			// are kept for the next tween.
			if (tweenerEnded)
			{
				countChangedText.color = negativeToColor;
			}
			changedTweenColor.from = negativeFromColor;
			changedTweenColor.to = negativeToColor;
		}
		else
		{
			countChangedText.text = "+ " + sb2.ToString().Trim();
			if (tweenerEnded)
			{
				countChangedText.color = positiveToColor;
			}
			changedTweenColor.from = positiveFromColor;
			changedTweenColor.to = positiveToColor;
		}
	}

	public void OnForwardToEnding()
	{
		tweenerEnded = true;
	}

	public void OnPointerEnter(PointerEventData _eventData)
	{
		isPointEnter = true;
	}

	public void OnPointerExit(PointerEventData _eventData)
	{
		isPointEnter = false;
	}

	private void OnApplicationFocus(bool focus)
	{
		// Hover is dropped while the app is unfocused and restored when focus returns.
		if (!focus)
		{
			focusPointEnter = isPointEnter;
			isPointEnter = false;
		}
		if (focus)
		{
			isPointEnter = focusPointEnter;
		}
	}

	public void OnInfiniteSandButtonClick(int obj)
	{
		GameData gameData = GameMain.data;
		// Toggles feature key 1100001: registers it if absent, otherwise unregisters it.
		if (!gameData.history.HasFeatureKey(1100001))
		{
			gameData.history.RegFeatureKey(1100001);
			return;
		}
		gameData.history.UnregFeatureKey(1100001);
	}
}
