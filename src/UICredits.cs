/*
 * Runs the credits roll: an ordered chain of UICreditsPage pages followed by UIThanksPage pages.
 * Each page gets a running index, so when one finishes, PageEnd shows the next, and the canvas
 * fades out after the last. moveSpeed scales both the fade and each page's clock, and 0 means
 * paused.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICredits : ManualBehaviour
{
	[SerializeField]
	public CanvasGroup canvas;

	[SerializeField]
	public UICreditsPage[] pages;

	[SerializeField]
	public UIThanksPage[] thanksPages;

	[SerializeField]
	public Button backButton;

	[SerializeField]
	public Image pauseBtImage;

	[SerializeField]
	public Sprite pauseSprite;

	[SerializeField]
	public Sprite continueSprite;

	/// <summary>
	/// Speed restored when the pause button is pressed again.
	/// </summary>
	private int pausingMoveSpeed;

	private bool keepOpen;

	[System.NonSerialized]
	public int moveSpeed = 1;

	protected override bool _OnInit()
	{
		for (int i = 0; i < pages.Length; i++)
		{
			pages[i].index = i;
		}
		for (int j = 0; j < thanksPages.Length; j++)
		{
			// Thanks pages continue the numbering after the credits pages: with 3 pages and 2
			// thanks pages they get 3 and 4, and PageEnd(4) ends the roll because 5 equals the
			// total.
			thanksPages[j].index = j + pages.Length;
			thanksPages[j].textsOriPos = thanksPages[j].texts[0].rectTransform.anchoredPosition;
		}
		return true;
	}

	protected override void _OnRegEvent()
	{
		backButton.onClick.AddListener(OnBackButtonClick);
	}

	protected override void _OnUnregEvent()
	{
		backButton.onClick.RemoveListener(OnBackButtonClick);
	}

	protected override void _OnOpen()
	{
		keepOpen = true;
		canvas.alpha = 0f;
		pages[0].gameObject.SetActive(value: true);
	}

	protected override void _OnClose()
	{
		keepOpen = false;
		for (int i = 0; i < pages.Length; i++)
		{
			pages[i].gameObject.SetActive(value: false);
		}
		for (int j = 0; j < thanksPages.Length; j++)
		{
			thanksPages[j].ResetTextsPosition();
			thanksPages[j].gameObject.SetActive(value: false);
		}
		// A paused roll is reset to speed 1, so the next opening plays.
		if (moveSpeed == 0)
		{
			moveSpeed = 1;
		}
	}

	protected override void _OnUpdate()
	{
		if (keepOpen)
		{
			canvas.alpha += Time.deltaTime * 5f * (float)moveSpeed;
		}
		else
		{
			canvas.alpha -= Time.deltaTime * 5f * (float)moveSpeed;
		}
		backButton.gameObject.SetActive(pages[0].time > 0.5f);
		if (!keepOpen && canvas.alpha <= 0f)
		{
			_Close();
		}
	}

	private void OnBackButtonClick()
	{
		// While paused the fade cannot progress, so the window closes at once and the pause icon
		// is reset.
		if (moveSpeed == 0)
		{
			_Close();
			pauseBtImage.sprite = pauseSprite;
		}
		keepOpen = false;
	}

	public void PageEnd(int index)
	{
		index++;
		if (index == pages.Length + thanksPages.Length)
		{
			keepOpen = false;
		}
		else if (index < pages.Length)
		{
			pages[index].gameObject.SetActive(value: true);
		}
		else
		{
			thanksPages[index - pages.Length].gameObject.SetActive(value: true);
		}
	}

	public void OnMinusButtonClick()
	{
		if (moveSpeed > 1)
		{
			moveSpeed--;
		}
	}

	public void OnPlusButtonClick()
	{
		// Speed steps between 1 and 4; while paused at 0, plus and minus do nothing.
		if (moveSpeed >= 1 && moveSpeed < 4)
		{
			moveSpeed++;
		}
	}

	public void OnPauseButtonClick()
	{
		if (moveSpeed > 0)
		{
			pausingMoveSpeed = moveSpeed;
			moveSpeed = 0;
			pauseBtImage.sprite = continueSprite;
		}
		else
		{
			moveSpeed = pausingMoveSpeed;
			pauseBtImage.sprite = pauseSprite;
		}
	}
}
