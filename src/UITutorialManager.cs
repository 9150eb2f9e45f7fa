/*
 * Holds the list of tutorials, runs at most one of them and drives the panel that suggests one.
 * tutorials is used from index 1: index 0 or any out-of-range value means none, and lifecycle
 * calls go to every entry from 1 up. BeginTutorial opens the chosen tutorial, and _OnUpdate ticks
 * it and shows the completion text once it has finished. The suggest, abort and done buttons
 * switch between suggesting, running and closing.
 */
using UnityEngine;
using UnityEngine.UI;
using NGPT;
using UnityEngine.EventSystems;

public class UITutorialManager : ManualBehaviour
{
	public UITutorial currentTutorial
	{
		get
		{
			// Index 0 or below, or past the end, counts as no tutorial.
			if (this.currentIndex <= 0 || this.currentIndex >= this.tutorials.Length)
			{
				return null;
			}
			return this.tutorials[this.currentIndex];
		}
	}

	public UITutorial suggestTutorial
	{
		get
		{
			if (this.suggestIndex <= 0 || this.suggestIndex >= this.tutorials.Length)
			{
				return null;
			}
			return this.tutorials[this.suggestIndex];
		}
	}

	protected override void _OnCreate()
	{
		for (int i = 1; i < this.tutorials.Length; i++)
		{
			this.tutorials[i]._Create();
		}
	}

	protected override void _OnDestroy()
	{
		for (int i = 1; i < this.tutorials.Length; i++)
		{
			this.tutorials[i]._Destroy();
		}
	}

	protected override bool _OnInit()
	{
		for (int i = 1; i < this.tutorials.Length; i++)
		{
			this.tutorials[i]._Init(this.data);
		}
		return true;
	}

	protected override void _OnRegEvent()
	{
		this.suggestStartButton.onClick += this.OnSuggestStartButtonClick;
		this.suggestCancelButton.onClick += this.OnSuggestCancelButtonClick;
		this.tutorialAbortButton.onClick += this.OnTutorialAbortClick;
		this.tutorialDoneButton.onClick += this.OnTutorialDoneClick;
	}

	protected override void _OnUnregEvent()
	{
		this.suggestStartButton.onClick -= this.OnSuggestStartButtonClick;
		this.suggestCancelButton.onClick -= this.OnSuggestCancelButtonClick;
		this.tutorialAbortButton.onClick -= this.OnTutorialAbortClick;
		this.tutorialDoneButton.onClick -= this.OnTutorialDoneClick;
	}

	protected override void _OnFree()
	{
		for (int i = 1; i < this.tutorials.Length; i++)
		{
			this.tutorials[i]._Free();
		}
		this.currentIndex = 0;
	}

	protected override void _OnClose()
	{
		this.CloseCurrentTutorial();
	}

	public void BeginTutorial(int index)
	{
		this.currentIndex = index;
		if (this.currentTutorial != null)
		{
			this.currentTutorial._Open();
			// The completion text is filled in now with the tutorial name inserted, but is only
			// shown once the tutorial reports finished.
			completeText.text = string.Format(Localization.Translate("恭喜通过教程"), currentTutorial.tutorialName);
		}
	}

	public void CloseCurrentTutorial()
	{
		if (this.currentTutorial != null)
		{
			this.currentTutorial._Close();
			// currentIndex is reset only when a tutorial was actually running.
			this.currentIndex = 0;
		}
	}

	public void SuggestTutorial(int index)
	{
		this.suggestIndex = index;
	}

	protected override void _OnUpdate()
	{
		if (this.currentTutorial != null)
		{
			// While a tutorial runs, the suggestion tracks it, so the panel shows the running
			// tutorial's icon and name.
			this.suggestIndex = this.currentIndex;
			this.currentTutorial._Update();
			this.completeText.gameObject.SetActive(this.currentTutorial.finished);
		}
		else
		{
			this.DetermineTutorial();
			this.completeText.gameObject.SetActive(false);
		}
		bool flag = this.suggestTutorial != null;
		bool flag2 = this.currentTutorial != null;
		Vector2 anchoredPosition = this.suggestGroup.anchoredPosition;
		// The group slides toward x = -350 when there is a suggestion and back to 0 otherwise;
		// once it is about 0, it is hidden and snapped to exactly 0.
		anchoredPosition.x = Lerp.Tween(this.suggestGroup.anchoredPosition.x, (float)((!flag) ? 0 : -350), 18f);
		if (Mathf.Approximately(0f, anchoredPosition.x))
		{
			this.suggestGroup.gameObject.SetActive(false);
			anchoredPosition.x = 0f;
		}
		else
		{
			this.suggestGroup.gameObject.SetActive(true);
		}
		this.suggestGroup.anchoredPosition = anchoredPosition;
		// Start and cancel are usable only when a suggestion exists and nothing runs; abort shows
		// only while a tutorial runs.
		this.suggestStartButton.button.interactable = (flag && !flag2);
		this.suggestCancelButton.button.interactable = (flag && !flag2);
		this.tutorialAbortButton.button.interactable = flag2;
		this.suggestStartButton.gameObject.SetActive(!flag2);
		this.suggestCancelButton.gameObject.SetActive(!flag2);
		this.tutorialAbortButton.gameObject.SetActive(flag2);
		// With no suggestion the icon and name are left as they were, so the panel keeps showing
		// the last one while it slides away.
		if (this.suggestIndex > 0)
		{
			this.suggestIcon.sprite = this.suggestTutorial.tutorialIcon;
			this.suggestText.text = this.suggestTutorial.tutorialName;
		}
	}

	public void DetermineTutorial()
	{
	}

	public void OnSuggestStartButtonClick(int arg)
	{
		this.BeginTutorial(this.suggestIndex);
	}

	public void OnSuggestCancelButtonClick(int arg)
	{
		this.SuggestTutorial(0);
	}

	public void OnTutorialAbortClick(int arg)
	{
		this.CloseCurrentTutorial();
	}

	public void OnTutorialDoneClick(int arg)
	{
		this.CloseCurrentTutorial();
		// Done also clears the suggestion, whereas abort leaves it, so the same tutorial is
		// offered again.
		this.SuggestTutorial(0);
	}

	public UITutorial[] tutorials;

	public int currentIndex;

	public int suggestIndex;

	[SerializeField]
	public RectTransform suggestGroup;

	[SerializeField]
	public Image suggestIcon;

	[SerializeField]
	public Text suggestText;

	[SerializeField]
	public UIButton suggestStartButton;

	[SerializeField]
	public UIButton suggestCancelButton;

	[SerializeField]
	public UIButton tutorialAbortButton;

	[SerializeField]
	public UIButton tutorialDoneButton;

	[SerializeField]
	public Text completeText;

	public const int TU_BASIC_OP = 1;
}
