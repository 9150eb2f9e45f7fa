/*
 * Shows a stack of small tutorial and warning notices, reusing entry objects through two lists:
 * entryShowed holds visible entries in stacking order, and entryPool holds idle ones.
 * PopupTutorialTip takes an entry from the pool or instantiates a new one, and an entry that
 * closes hands itself back through RecycleTip. Each update eases every visible entry's y toward
 * its slot, 26 units per index, so entries below a removed one slide up. The position methods move
 * the whole stack depending on player state and which other panels are open.
 */
using UnityEngine;

public class UITutorialTip : ManualBehaviour
{
	public UITutorialWindow tutorialWindow;

	[SerializeField]
	public UITutorialTipEntry entryPrefab;

	public System.Collections.Generic.List<UITutorialTipEntry> entryPool;

	public System.Collections.Generic.List<UITutorialTipEntry> entryShowed;

	private const float kEntryHeight = 26f;

	protected override void _OnCreate()
	{
		entryPool = new System.Collections.Generic.List<UITutorialTipEntry>();
		entryShowed = new System.Collections.Generic.List<UITutorialTipEntry>();
	}

	protected override void _OnDestroy()
	{
		entryPool = null;
		entryShowed = null;
	}

	protected override bool _OnInit()
	{
		return true;
	}

	protected override void _OnFree()
	{
		// Iterates backward because closing an entry calls RecycleTip, which removes it from
		// entryShowed. After this loop the closed entries sit in the pool and are destroyed with
		// it.
		for (int i = entryShowed.Count - 1; i >= 0; i--)
		{
			entryShowed[i]._Close();
		}
		for (int i = 0; i < entryPool.Count; i++)
		{
			entryPool[i]._Destroy();
		}
		entryPool.Clear();
		entryShowed.Clear();
	}

	protected override void _OnUpdate()
	{
		for (int i = 0; i < entryShowed.Count; i++)
		{
			// Target slot for index i; for example, the third entry (i = 2) settles at y = 52.
			float num = 26f * (float)i;
			UITutorialTipEntry uITutorialTipEntry = entryShowed[i];
			uITutorialTipEntry.y = Lerp.Tween(uITutorialTipEntry.y, num, 25f);
			uITutorialTipEntry._Update();
		}
	}

	protected override void _OnLateUpdate()
	{
		SetPositionR();
	}

	/// <summary>
	/// Hidden when nothing is showing or the Z screen is up; otherwise placed on the right and
	/// opened.
	/// </summary>
	public void Determine()
	{
		if (entryShowed.Count == 0 || UIRoot.instance.uiGame.inZScreen)
		{
			_Close();
		}
		else
		{
			SetPositionR();
			_Open();
		}
	}

	/// <summary>
	/// x is 240 while the Dyson editor is open. Otherwise the mecha lab's x from -220 to 0 maps
	/// linearly to 50 to 170: -110 gives 110, and a closed lab counts as -220, giving 50. A dead or
	/// respawning player pushes the stack to -500. y is -218 with the tech tree open, else -143.
	/// The position is written only when it differs by more than half a unit.
	/// </summary>
	public void SetPositionL()
	{
		bool flag = GameMain.mainPlayer.isAlive && !GameMain.mainPlayer.respawning;
		bool active = UIRoot.instance.uiGame.mechaLab.active;
		bool active2 = UIRoot.instance.uiGame.techTree.active;
		bool active3 = UIRoot.instance.uiGame.dysonEditor.active;
		float num = (UIRoot.instance.uiGame.mechaLab.transform as RectTransform).anchoredPosition.x;
		if (!active)
		{
			num = -220f;
		}
		int num2 = (flag ? (active3 ? 240 : Mathf.RoundToInt(Mathf.Lerp(50f, 170f, Mathf.InverseLerp(-220f, 0f, num)))) : (-500));
		int num3 = ((!active2) ? (-143) : (-218));
		RectTransform rectTransform = base.transform as RectTransform;
		if (Mathf.Abs(rectTransform.anchoredPosition.x - (float)num2) > 0.5f || Mathf.Abs(rectTransform.anchoredPosition.y - (float)num3) > 0.5f)
		{
			rectTransform.anchoredPosition = new Vector2(num2, num3);
		}
	}

	/// <summary>
	/// x is 0 while a blueprint inspector is open and -290 otherwise. It becomes 500 when the
	/// player is dead or respawning. y stays at -195.
	/// </summary>
	public void SetPositionR()
	{
		bool flag = GameMain.mainPlayer.isAlive && !GameMain.mainPlayer.respawning;
		bool num = UIRoot.instance.uiGame.blueprintCopyInspector.active || UIRoot.instance.uiGame.blueprintPasteInspector.active;
		int num2 = (flag ? (num ? 0 : (-290)) : 500);
		int num3 = -195;
		RectTransform rectTransform = base.transform as RectTransform;
		if (Mathf.Abs(rectTransform.anchoredPosition.x - (float)num2) > 0.5f || Mathf.Abs(rectTransform.anchoredPosition.y - (float)num3) > 0.5f)
		{
			rectTransform.anchoredPosition = new Vector2(num2, num3);
		}
	}

	public void PopupTutorialTip(int tutorialId, int functionId, int color, ref string overrideText, bool forcePopup)
	{
		// Zero or unknown tutorial ids are ignored. Unless forcePopup is set, a notice whose
		// functionId is already showing is not added again.
		if (tutorialId == 0 || LDB.tutorial.Select(tutorialId) == null)
		{
			return;
		}
		if (!forcePopup)
		{
			for (int i = 0; i < entryShowed.Count; i++)
			{
				if (entryShowed[i].functionId == functionId)
				{
					return;
				}
			}
		}
		if (!active && !UIRoot.instance.uiGame.inZScreen)
		{
			_Open();
		}
		// Reuses the last pooled entry when one exists. If SetTutorialId leaves an entry inactive,
		// it goes back into the pool. Entries start at x = 250 and at the next free slot.
		int count = entryPool.Count;
		if (count > 0)
		{
			UITutorialTipEntry uITutorialTipEntry = entryPool[count - 1];
			entryPool.RemoveAt(count - 1);
			uITutorialTipEntry.SetTutorialId(tutorialId, functionId, color, ref overrideText);
			uITutorialTipEntry.x = 250f;
			uITutorialTipEntry.y = entryShowed.Count * 26;
			uITutorialTipEntry.RefreshPos();
			if (uITutorialTipEntry.active)
			{
				entryShowed.Add(uITutorialTipEntry);
			}
			else
			{
				entryPool.Add(uITutorialTipEntry);
			}
		}
		else
		{
			UITutorialTipEntry uITutorialTipEntry2 = Object.Instantiate(entryPrefab, entryPrefab.transform.parent);
			uITutorialTipEntry2._Create();
			uITutorialTipEntry2._Init(data);
			uITutorialTipEntry2.x = 250f;
			uITutorialTipEntry2.y = entryShowed.Count * 26;
			uITutorialTipEntry2.RefreshPos();
			uITutorialTipEntry2.SetTutorialId(tutorialId, functionId, color, ref overrideText);
			if (uITutorialTipEntry2.active)
			{
				entryShowed.Add(uITutorialTipEntry2);
			}
			else
			{
				entryPool.Add(uITutorialTipEntry2);
			}
		}
		BringToFront();
		// Each popup records the tutorial as unlocked and plays a sound chosen by color: 0 gives
		// the tutorial sound, any other value the warning sound.
		GameMain.history.UnlockTutorial(tutorialId);
		VFAudio.Create((color == 0) ? "tutorial-popup" : "warning-popup-0", null, Vector3.zero);
	}

	public void BringToFront()
	{
		// Moves the stack into the window group as its first sibling, so it is drawn before the
		// other windows there.
		base.transform.SetParent(UIRoot.instance.uiGame.windowGroup);
		base.transform.SetAsFirstSibling();
	}

	public void SendToBack()
	{
		base.transform.SetParent(UIRoot.instance.uiGame.lowGroup);
	}

	public void CloseTip(int tutorialId)
	{
		for (int i = 0; i < entryShowed.Count; i++)
		{
			// Closes at most one entry: the first whose tutorialId and functionId both equal the
			// given id.
			if (entryShowed[i].tutorialId == tutorialId && entryShowed[i].functionId == tutorialId)
			{
				entryShowed[i]._Close();
				break;
			}
		}
	}

	public void CloseFunctionTip(int functionId)
	{
		for (int i = 0; i < entryShowed.Count; i++)
		{
			if (entryShowed[i].functionId == functionId)
			{
				// Stops at once, because _Close recycles the entry out of entryShowed and changes
				// the list being walked.
				entryShowed[i]._Close();
				break;
			}
		}
	}

	public void RecycleTip(UITutorialTipEntry tip)
	{
		entryShowed.Remove(tip);
		entryPool.Add(tip);
	}
}
