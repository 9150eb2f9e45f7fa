/*
 * Tutorial browser window. On open it lists the tutorials the game history marks as unlocked.
 * Selecting a list entry sets tutorialId, which rebuilds the title, texts, optional looping video
 * and content height. event_lock blocks the list's selection callback while the code itself
 * changes the list, so programmatic selection does not feed back into tutorialId. Once a tutorial
 * has been viewed for over 4 seconds, the matching desktop tip is closed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class UITutorialWindow : ManualBehaviour
{
	[SerializeField]
	public UITutorialTip desktopTips;

	[SerializeField]
	public UIListView entryList;

	[SerializeField]
	public RectTransform contentRect;

	[SerializeField]
	public GameObject contentGroup;

	[SerializeField]
	public Text titleText;

	[SerializeField]
	public Text preText;

	[SerializeField]
	public Text postText;

	[SerializeField]
	public Camera videoClearCamera;

	[SerializeField]
	public RawImage videoImage;

	[SerializeField]
	public VideoPlayer videoPlayer;

	private float readTime;

	private TutorialProto tutorialProto;

	private GameHistoryData history;

	public bool event_lock;

	public int tutorialId
	{
		get
		{
			if (tutorialProto != null)
			{
				return tutorialProto.ID;
			}
			return 0;
		}
		// Compares resolved ids rather than the raw value, so any id with no tutorial becomes 0,
		// and setting the current tutorial again does nothing.
		set
		{
			int num = ((tutorialProto == null) ? 0 : tutorialProto.ID);
			TutorialProto newProto = LDB.tutorial.Select(value);
			int num2 = ((newProto == null) ? 0 : newProto.ID);
			if (num2 != num)
			{
				this.tutorialProto = newProto;
				OnTutorialChange();
			}
		}
	}

	private void OnTutorialChange()
	{
		event_lock = true;
		if (tutorialProto != null)
		{
			// Stopping playback, clearing the clip and rendering the clear camera remove the
			// previous video's frame before the new one loads.
			if (videoPlayer.isPlaying)
			{
				videoPlayer.Stop();
			}
			videoPlayer.clip = null;
			videoClearCamera.Render();
			videoPlayer.time = 0.0;
			titleText.text = Localization.Translate(tutorialProto.Name);
			preText.text = Localization.Translate(tutorialProto.PreText);
			postText.text = Localization.Translate(tutorialProto.PostText);
			// Stacks the content downward from -50 with 16-unit gaps. For example, with preText
			// 100 high, a 300-high video and postText 80 high, the video sits at -166 and postText
			// at -482, and the content height becomes 578.
			float num = -50f - preText.preferredHeight - 16f;
			if (tutorialProto.videoclip != null)
			{
				videoImage.gameObject.SetActive(value: true);
				videoImage.rectTransform.anchoredPosition = new Vector2(0f, num);
				num -= videoImage.rectTransform.sizeDelta.y;
				num -= 16f;
			}
			else
			{
				videoImage.gameObject.SetActive(value: false);
			}
			postText.rectTransform.anchoredPosition = new Vector2(postText.rectTransform.anchoredPosition.x, num);
			num -= postText.preferredHeight + 16f;
			if (num > 610f)
			{
				num -= 50f;
			}
			contentRect.sizeDelta = new Vector2(contentRect.sizeDelta.x, 0f - num);
			contentGroup.SetActive(value: true);
			videoPlayer.isLooping = true;
			videoPlayer.clip = tutorialProto.videoclip;
			if (videoPlayer.clip != null)
			{
				videoPlayer.Play();
			}
			// Selects the matching list row while event_lock is held, so OnListItemSelected
			// ignores the change.
			for (int i = 0; i < entryList.ItemCount; i++)
			{
				UIData itemNode = entryList.GetItemNode(i);
				if (itemNode.int_data == tutorialProto.ID)
				{
					entryList.SelectNode(itemNode, true);
					break;
				}
			}
		}
		else
		{
			titleText.text = "";
			preText.text = "";
			postText.text = "";
			if (videoPlayer.isPlaying)
			{
				videoPlayer.Stop();
			}
			videoPlayer.time = 0.0;
			videoPlayer.clip = null;
			videoClearCamera.Render();
			entryList.ClearSelection();
			contentGroup.SetActive(value: false);
		}
		readTime = 0f;
		event_lock = false;
	}

	private void Load(bool ignoreLock = false)
	{
		event_lock = true;
		entryList.Clear();
		TutorialProto[] dataArray = LDB.tutorial.dataArray;
		for (int i = 0; i < dataArray.Length; i++)
		{
			int iD = dataArray[i].ID;
			// Nothing is listed while history is null; ignoreLock lists every tutorial.
			if (history != null && (history.TutorialUnlocked(iD) || ignoreLock))
			{
				UITutorialListEntry uITutorialListEntry = entryList.AddItem<UITutorialListEntry>();
				uITutorialListEntry.SetText(dataArray[i].Name);
				UIData component = uITutorialListEntry.GetComponent<UIData>();
				component.int_data = iD;
				component.data = dataArray[i];
			}
		}
		event_lock = false;
	}

	/// <summary>
	/// Setting tutorialId to 0 clears the panel only if a tutorial was showing, so _OnClose also
	/// calls OnTutorialChange directly to clear it in every case.
	/// </summary>
	private void Unload()
	{
		event_lock = true;
		entryList.Clear();
		tutorialId = 0;
		event_lock = false;
	}

	protected override void _OnCreate()
	{
		entryList.onSelectionChange.AddListener(OnListItemSelected);
	}

	protected override void _OnDestroy()
	{
		entryList.onSelectionChange.RemoveListener(OnListItemSelected);
	}

	protected override bool _OnInit()
	{
		history = GameMain.history;
		return true;
	}

	protected override void _OnFree()
	{
		history = null;
	}

	protected override void _OnOpen()
	{
		Load();
		base.transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		Unload();
		OnTutorialChange();
		videoClearCamera.enabled = false;
	}

	public void Validate()
	{
		Load();
		base.transform.SetAsLastSibling();
	}

	protected override void _OnUpdate()
	{
		if (tutorialId > 0)
		{
			// The clear camera runs only while a clip is assigned but not playing.
			videoClearCamera.enabled = videoPlayer.clip != null && !videoPlayer.isPlaying;
			readTime += Time.deltaTime;
			if (readTime > 4f)
			{
				desktopTips.CloseTip(tutorialId);
				readTime = 0f;
			}
		}
		else
		{
			videoClearCamera.enabled = false;
			readTime = 0f;
		}
	}

	public void Determine()
	{
		// The combat screen always closes the window. The toggle key and Escape work only after
		// the guide is complete, the window will not open while the Dyson editor is active, and
		// Escape is consumed when it closes the window.
		if (VFInput.inCombatScreenGUI)
		{
			_Close();
		}
		if (GameMain.data.guideComplete)
		{
			if (VFInput._openTutorialPanel && !VFInput.inputing && !VFInput.inCombatScreenGUI)
			{
				if (active)
				{
					_Close();
				}
				else if (!UIRoot.instance.uiGame.dysonEditor.active)
				{
					_Open();
				}
			}
			if (active && VFInput.escape)
			{
				_Close();
				VFInput.UseEscape();
			}
		}
	}

	public void OnListItemSelected()
	{
		if (!event_lock)
		{
			UIData lastSelectedNode = entryList.LastSelectedNode;
			if (lastSelectedNode != null)
			{
				tutorialId = lastSelectedNode.int_data;
			}
			else
			{
				tutorialId = 0;
			}
		}
	}
}
