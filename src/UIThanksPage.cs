/*
 * One page of a credits sequence. Special pages fade their text in and out through one shared
 * material over showTime, driven by the credits' moveSpeed. Other pages scroll their first text
 * upward until it reaches moveLength. Either kind then deactivates itself and reports its index to
 * credits.PageEnd.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIThanksPage : MonoBehaviour
{
	private void Awake()
	{
		if (this.texts.Length != 0)
		{
			// A special page clones texts[0]'s material, and any other page clones texts[1]'s, so
			// non-special pages need at least two texts. The one clone is shared by every text.
			int protoIndex = this.isSpecial ? 0 : 1;
			this.mat = UnityEngine.Object.Instantiate<Material>(this.texts[protoIndex].material);
			foreach (Text text in this.texts)
			{
				text.material = this.mat;
			}
		}
	}

	private void OnEnable()
	{
		if (this.isSpecial)
		{
			this.time = 0f;
			this.mat.SetFloat("_AnimFade", -1f);
			this.mat.SetFloat("_Multiplier", 0f);
			return;
		}
		for (int i = 0; i < this.texts.Length; i++)
		{
			// Each text's modified render material gets the fade and glow values; mat ends up
			// pointing at the last text's material.
			this.mat = this.texts[i].GetModifiedMaterial(this.texts[i].material);
			this.mat.SetFloat("_AnimFade", -1f);
			this.mat.SetFloat("_Multiplier", 0f);
		}
	}

	private void OnDisable()
	{
		if (this.mat != null)
		{
			this.mat.SetFloat("_AnimFade", -1f);
			this.mat.SetFloat("_Multiplier", 0f);
		}
	}

	private void Update()
	{
		if (this.isSpecial)
		{
			// The fade rises from a time of 0.8 and falls near showTime, and the shader value is
			// rounded to 1/15 steps. For example, with time 1.0, showTime 6 and fadeTarget 2:
			// min(0.2, 10) * 4 = 0.8, then (1.6 - 1) * 15 = 9, which gives 0.6.
			float fade = Mathf.Min((this.time - 0.8f) * 1f, (this.showTime - this.time) * 2f) * 4f;
			this.mat.SetFloat("_AnimFade", Mathf.Round((fade * this.fadeTarget - 1f) * 15f) / 15f);
			this.mat.SetFloat("_Multiplier", this.glowDuringShowTime.Evaluate(this.time / this.showTime));
			if (this.time > this.showTime)
			{
				base.gameObject.SetActive(false);
				this.credits.PageEnd(this.index);
			}
			// Time advances at the credits' moveSpeed, so a faster playback shortens the page.
			this.time += Time.deltaTime * this.credits.moveSpeed;
			return;
		}
		for (int i = 0; i < this.texts.Length; i++)
		{
			this.mat = this.texts[i].GetModifiedMaterial(this.texts[i].material);
			this.mat.SetFloat("_AnimFade", 10f);
			this.mat.SetFloat("_Multiplier", 5f);
		}
		float scrollDelta = Time.deltaTime * this.scrollSpeed * this.credits.moveSpeed;
		// The end check runs before the move, so the page also moves one last step on the frame it
		// ends.
		if (this.texts[0].rectTransform.anchoredPosition.y >= this.moveLength)
		{
			base.gameObject.SetActive(false);
			this.credits.PageEnd(this.index);
		}
		this.texts[0].rectTransform.anchoredPosition += new Vector2(0f, scrollDelta);
	}

	public void ResetTextsPosition()
	{
		// Restores the first text to the start position held in textsOriPos, which this class
		// never assigns itself.
		this.texts[0].rectTransform.anchoredPosition = this.textsOriPos;
	}

	[SerializeField]
	public UICredits credits;

	[NonSerialized]
	public int index;

	public Text[] texts;

	private Material mat;

	[SerializeField]
	public float fadeTarget = 2f;

	[SerializeField]
	public float showTime = 6f;

	[SerializeField]
	public AnimationCurve glowDuringShowTime = AnimationCurve.Constant(0f, 1f, 5f);

	[NonSerialized]
	public float time;

	[SerializeField]
	public float scrollSpeed = 1f;

	[NonSerialized]
	public Vector2 textsOriPos;

	[SerializeField]
	public float moveLength = 2430f;

	public bool isSpecial;
}
