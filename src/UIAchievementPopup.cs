/*
 * Shows one achievement's name and icon as a popup that appears after an optional delay, places
 * itself in a two-column grid by index, and destroys itself when its lifetime runs out. Lifetime
 * and delay both tick at two thirds of real frame time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
public class UIAchievementPopup : MonoBehaviour
{
	public void SetAchievement(int achId, float showTime = 5f, float _delay = 0f)
	{
		AchievementProto achievementProto = LDB.achievements.Select(achId);
		// The lifetime includes the delay, so the popup stays visible for showTime after it
		// appears.
		this.lifeTime = showTime + _delay;
		this.delay = _delay;
		this.title.text = achievementProto.name;
		this.icon.sprite = achievementProto.iconSprite;
		if (this.delay == 0f)
		{
			base.gameObject.SetActive(true);
		}
	}

	public void SetPosition(int index, bool centered)
	{
		// Each row holds two popups. Index 3 is in row 1, placed one popup height plus 10 spacing
		// above the 270 bottom padding.
		int num = Mathf.FloorToInt((float)index / 2f) * ((int)this.selfRect.rect.height + this.spacingY) + this.bottomPadding;
		int num2 = 0;
		// Odd indices go left of centre and even indices go right; only an even index may stay
		// centred.
		if (index % 2 > 0)
		{
			centered = false;
		}
		if (!centered)
		{
			num2 = ((index % 2 > 0) ? (-(int)((this.selfRect.rect.width + (float)this.spacingX) / 2f)) : ((int)((this.selfRect.rect.width + (float)this.spacingX) / 2f)));
		}
		this.selfRect.anchoredPosition = new Vector2((float)num2, (float)num);
	}

	private void Update()
	{
		float num = Time.deltaTime;
		this.lifeTime -= num * 0.6666666f;
		this.delay -= num * 0.6666666f;
		if (this.delay <= 0f && !base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(true);
		}
		if (this.lifeTime < 0f)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void OnDestroy()
	{
	}

	public RectTransform selfRect;

	public Image icon;

	public Text title;

	private float lifeTime;

	private float delay;

	private int bottomPadding = 270;

	private int spacingX = 10;

	private int spacingY = 10;
}
