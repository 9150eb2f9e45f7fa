/*
 * One notice in the tutorial tip stack. It shows a tutorial name or override text in a colour and
 * slides in along xCurve while fadeTime rises. When closed, it returns itself to the parent's
 * pool.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITutorialTipEntry : ManualBehaviour
{
	[SerializeField]
	public UITutorialTip parentTip;

	[SerializeField]
	public RectTransform rectTrans;

	[SerializeField]
	public Text nameText;

	[SerializeField]
	public Image colorImage;

	[SerializeField]
	public AnimationCurve xCurve;

	public Color[] colors;

	public int tutorialId;

	public int functionId;

	public float fadeTime;

	public float fadeTarget;

	public float x;

	public float y;

	public void RefreshPos()
	{
		// Rounded to whole pixels; y counts downward, so it is negated.
		rectTrans.anchoredPosition = new Vector2(Mathf.Round(x), Mathf.Round(0f - y));
	}

	/// <summary>
	/// Single-argument form used by the close button: the function id equals the tutorial id, and
	/// the first colour is used. An id of 0 or an unknown id closes the entry, which recycles it.
	/// </summary>
	public void SetTutorialId(int _tutorialId)
	{
		TutorialProto tutorialProto = null;
		if (_tutorialId > 0)
		{
			tutorialProto = LDB.tutorial.Select(_tutorialId);
		}
		if (tutorialProto != null)
		{
			tutorialId = _tutorialId;
			functionId = _tutorialId;
			nameText.text = Localization.Translate(tutorialProto.Name);
			if (colors.Length != 0)
			{
				colorImage.color = colors[0];
			}
			if (!active)
			{
				_Open();
			}
		}
		else
		{
			tutorialId = 0;
			if (active)
			{
				_Close();
			}
		}
	}

	public void SetTutorialId(int _tutorialId, int _functionId, int _color, ref string _overrideText)
	{
		TutorialProto tutorialProto = null;
		if (_tutorialId > 0)
		{
			tutorialProto = LDB.tutorial.Select(_tutorialId);
		}
		if (tutorialProto != null)
		{
			tutorialId = _tutorialId;
			functionId = _functionId;
			if (_overrideText == null)
			{
				nameText.text = Localization.Translate(tutorialProto.Name);
			}
			else
			{
				nameText.text = Localization.Translate(_overrideText);
			}
			if (colors.Length != 0)
			{
				// The colour index wraps; for example, with 3 colours, color 4 picks colors[1].
				colorImage.color = colors[_color % colors.Length];
			}
			if (!active)
			{
				_Open();
			}
		}
		else
		{
			tutorialId = 0;
			if (active)
			{
				_Close();
			}
		}
	}

	protected override void _OnOpen()
	{
		fadeTarget = 1f;
		fadeTime = 0f;
	}

	protected override void _OnClose()
	{
		nameText.text = "";
		fadeTime = 0f;
		fadeTarget = 0f;
		parentTip.RecycleTip(this);
	}

	/// <summary>
	/// fadeTime moves toward fadeTarget at 1.9 per second without overshooting, so a fade from 0 to
	/// 1 takes about 0.53 s. x then follows xCurve at that time.
	/// </summary>
	protected override void _OnUpdate()
	{
		float deltaTime = Time.deltaTime;
		float num = 1.9f;
		if (fadeTime < fadeTarget)
		{
			fadeTime += deltaTime * num;
			if (fadeTime > fadeTarget)
			{
				fadeTime = fadeTarget;
			}
		}
		if (fadeTime > fadeTarget)
		{
			fadeTime -= deltaTime * num;
			if (fadeTime < fadeTarget)
			{
				fadeTime = fadeTarget;
			}
		}
		x = xCurve.Evaluate(fadeTime);
		rectTrans.anchoredPosition = new Vector2(Mathf.Round(x), Mathf.Round(0f - y));
	}

	public void OnCloseButtonClick()
	{
		SetTutorialId(0);
	}

	/// <summary>
	/// A left release opens the tutorial window and a right release dismisses the notice. Any other
	/// activation also opens the window.
	/// </summary>
	public void OnEntryButtonClick()
	{
		if (Input.GetMouseButtonUp(0))
		{
			UIRoot.instance.uiGame.OpenTutorialWindow(tutorialId);
		}
		else if (Input.GetMouseButtonUp(1))
		{
			OnCloseButtonClick();
		}
		else
		{
			UIRoot.instance.uiGame.OpenTutorialWindow(tutorialId);
		}
	}
}
