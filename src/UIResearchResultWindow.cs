/*
 * Shows the result of a finished research in a window that grows in height, fades its contents in,
 * and later fades out and shrinks before closing. SetTechId fills the unlocked-recipe icons and
 * the two texts, computes the target windowHeight and opens the window. _OnUpdate then animates
 * currentHeight toward windowHeight and drives contentGroup.alpha, with time delaying the growth.
 * FadeOut, triggered by the close button or Return, sets the target height to zero, so _OnUpdate
 * eventually calls _Close, whose handler notifies the game scenario of the tech and clears all
 * state.
 */
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIResearchResultWindow : ManualBehaviour
{
	[SerializeField]
	public RectTransform windowTrans;

	[SerializeField]
	public UnityEngine.UI.Image[] itemIcons;

	[SerializeField]
	public UIButton[] itemButtons;

	[SerializeField]
	public UnityEngine.UI.Text functionText;

	[SerializeField]
	public UnityEngine.UI.Text conclusionText;

	[SerializeField]
	public UnityEngine.UI.Button closeButton;

	[SerializeField]
	public CanvasGroup contentGroup;

	public GameHistoryData history;

	public GameData gameData;

	private int techId;

	private TechProto techProto;

	private StringBuilder sb;

	private float currentHeight;

	private float windowHeight;

	private float time;

	/// <summary>
	/// Interaction is allowed only at exactly full alpha. FadeOut sets 0.999, so this turns false
	/// at once and repeated requests are ignored.
	/// </summary>
	public bool ready => contentGroup.alpha == 1f;

	public void SetTechId(int _techId)
	{
		// A new tech arriving while a result is still open first notifies the scenario about the
		// one being replaced, as _OnClose would.
		if (active && techId > 0)
		{
			GameMain.gameScenario.NotifyTechResult(techId);
		}
		techId = _techId;
		techProto = LDB.techs.Select(techId);
		if (techProto != null)
		{
			RecipeProto[] unlockRecipeArray = techProto.unlockRecipeArray;
			// Shows no more recipes than there are icon slots: 5 recipes with 4 icons fills 4.
			int num = ((itemIcons.Length >= unlockRecipeArray.Length) ? unlockRecipeArray.Length : itemIcons.Length);
			for (int i = 0; i < itemIcons.Length; i++)
			{
				if (i < num)
				{
					itemIcons[i].gameObject.SetActive(true);
					itemIcons[i].sprite = unlockRecipeArray[i].iconSprite;
					// Explicit recipes give the tip the negated recipe ID; others give the ID of
					// their first result.
					itemButtons[i].tips.itemId = ((!unlockRecipeArray[i].Explicit) ? unlockRecipeArray[i].Results[0] : (-unlockRecipeArray[i].ID));
					// Centres the row at 90-unit spacing: with 3 icons, x is -90, 0 and 90.
					float x = (float)(num - 1) * -45f + 90f * (float)i;
					itemIcons[i].rectTransform.anchoredPosition = new Vector2(x, 0f);
				}
				else
				{
					itemIcons[i].gameObject.SetActive(false);
					itemIcons[i].sprite = null;
					itemButtons[i].tips.itemId = 0;
				}
			}
			// Stacks content downward: 90 for the icon row if there is one, then each nonempty
			// text's preferred height plus 5, then 110 more. Example: icons plus a 40-high
			// function text and no conclusion gives 90 + 45 + 110 = 245.
			int num2 = ((unlockRecipeArray.Length != 0) ? 90 : 0);
			string text = (functionText.text = techProto.UnlockFunctionText(sb));
			functionText.rectTransform.anchoredPosition = new Vector2(0f, -num2);
			if (!string.IsNullOrEmpty(text))
			{
				num2 += (int)functionText.preferredHeight;
				num2 += 5;
			}
			conclusionText.rectTransform.anchoredPosition = new Vector2(0f, -num2);
			conclusionText.text = techProto.conclusion;
			if (!string.IsNullOrEmpty(techProto.conclusion))
			{
				num2 += (int)conclusionText.preferredHeight;
				num2 += 5;
			}
			num2 += 110;
			windowHeight = num2;
			// Starts at zero height so that _OnUpdate grows the window from nothing after _Open
			// resets the animation state.
			windowTrans.sizeDelta = new Vector2(400f, 0f);
			_Open();
			return;
		}
		// An unknown tech ID only clears the contents; the window is not opened.
		for (int j = 0; j < itemIcons.Length; j++)
		{
			itemIcons[j].gameObject.SetActive(false);
		}
		functionText.text = "";
		conclusionText.text = "";
		techId = 0;
		techProto = null;
		windowHeight = 0f;
	}

	protected override void _OnCreate()
	{
		// Reusable buffer handed to UnlockFunctionText on each SetTechId call.
		sb = new StringBuilder("         ", 16);
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		gameData = data as GameData;
		history = gameData.history;
		return true;
	}

	protected override void _OnFree()
	{
		gameData = null;
		history = null;
	}

	protected override void _OnRegEvent()
	{
		closeButton.onClick.AddListener(FadeOut);
	}

	protected override void _OnUnregEvent()
	{
		closeButton.onClick.RemoveListener(FadeOut);
	}

	public void FadeOut()
	{
		if (ready)
		{
			windowHeight = 0f;
			// Dropping alpha just below 1 makes ready false and lets _OnUpdate enter the fade-out
			// branch.
			contentGroup.alpha = 0.999f;
		}
	}

	protected override void _OnOpen()
	{
		currentHeight = 0f;
		time = 0f;
		contentGroup.alpha = 0f;
		contentGroup.interactable = false;
		contentGroup.blocksRaycasts = false;
	}

	protected override void _OnClose()
	{
		if (techId > 0 && GameMain.gameScenario != null)
		{
			GameMain.gameScenario.NotifyTechResult(techId);
		}
		for (int i = 0; i < itemIcons.Length; i++)
		{
			itemIcons[i].gameObject.SetActive(false);
		}
		functionText.text = "";
		conclusionText.text = "";
		techId = 0;
		techProto = null;
		currentHeight = 0f;
		windowHeight = 0f;
		time = 0f;
		contentGroup.interactable = false;
		contentGroup.blocksRaycasts = false;
	}

	protected override void _OnUpdate()
	{
		// time counts from _OnOpen; growth waits until it passes 1.5 seconds.
		time += Time.deltaTime;
		if (ready && Input.GetKeyDown(KeyCode.Return))
		{
			FadeOut();
		}
		// Snaps once within 2 units to end the lerp; reaching zero height is what closes the
		// window.
		if (Mathf.Abs(currentHeight - windowHeight) < 2f)
		{
			currentHeight = windowHeight;
			if (windowHeight == 0f)
			{
				_Close();
			}
		}
		else if (windowHeight == 0f)
		{
			// Closing runs in two phases: the contents fade at 5 alpha per second, then the height
			// shrinks by a quarter of the remaining gap each frame.
			if (contentGroup.alpha > 0f)
			{
				contentGroup.alpha -= Time.deltaTime * 5f;
			}
			else
			{
				currentHeight = Mathf.Lerp(currentHeight, windowHeight, 0.25f);
			}
		}
		else if (time > 1.5f)
		{
			currentHeight = Mathf.Lerp(currentHeight, windowHeight, 0.25f);
		}
		// Contents fade in at 3 alpha per second once the height is within 60 of its target.
		if (windowHeight > 0f && currentHeight > windowHeight - 60f && contentGroup.alpha < 1f)
		{
			contentGroup.alpha += Time.deltaTime * 3f;
		}
		windowTrans.sizeDelta = new Vector2(400f, Mathf.Round(currentHeight));
		contentGroup.interactable = contentGroup.alpha == 1f;
		contentGroup.blocksRaycasts = contentGroup.alpha == 1f;
	}
}
