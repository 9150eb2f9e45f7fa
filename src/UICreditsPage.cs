/*
 * Shows one credits page: its image and texts fade in, glow and fade out over showTime seconds of
 * credits-scaled time. The page then hides itself and asks UICredits to show the next one.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICreditsPage : MonoBehaviour
{
	[SerializeField]
	public UICredits credits;

	[SerializeField]
	public float fadeTarget = 2f;

	[SerializeField]
	public float showTime = 6f;

	[SerializeField]
	public AnimationCurve glowDuringShowTime = AnimationCurve.Constant(0f, 1f, 5f);

	[System.NonSerialized]
	public int index;

	[SerializeField]
	public RawImage rawImage;

	[SerializeField]
	public Text[] texts;

	private Material mat;

	[System.NonSerialized]
	public float time;

	private void Awake()
	{
		if (texts.Length != 0)
		{
			// The texts share one cloned material, so setting shader values here leaves the source
			// material unchanged.
			mat = Object.Instantiate(texts[0].material);
			Text[] array = texts;
			foreach (Text text in array)
			{
				text.material = mat;
			}
		}
	}

	private void OnEnable()
	{
		time = 0f;
		float num = (float)rawImage.texture.width / (float)rawImage.texture.height;
		Rect rect = rawImage.rectTransform.rect;
		// Height follows the texture's aspect, rounded to an even number: a 1920×1080 texture at
		// width 801 gives 450.6, halved 225.3, rounded 225, doubled 450.
		float num2 = Mathf.Round(rect.width / num * 0.5f) * 2f;
		rawImage.rectTransform.sizeDelta = new Vector2(rawImage.rectTransform.sizeDelta.x, num2);
		rawImage.color = new Color(1f, 1f, 1f, 0f);
		if (mat != null)
		{
			mat.SetFloat("_AnimFade", -1f);
			mat.SetFloat("_Multiplier", 0f);
		}
	}

	private void OnDisable()
	{
		if (mat != null)
		{
			mat.SetFloat("_AnimFade", -1f);
			mat.SetFloat("_Multiplier", 0f);
			rawImage.color = new Color(1f, 1f, 1f, 0f);
		}
	}

	private void Update()
	{
		// Fade rises from 0.8 s over one second and falls over the last half second; with showTime
		// 6, time 5.75 gives min(4.95, 0.5) = 0.5.
		float num = Mathf.Min((time - 0.8f) * 1f, (showTime - time) * 2f);
		rawImage.color = new Color(1f, 1f, 1f, Mathf.Clamp01(num));
		if (mat != null)
		{
			// _AnimFade moves in steps of 1/15.
			mat.SetFloat("_AnimFade", Mathf.Round((num * fadeTarget - 1f) * 15f) / 15f);
			mat.SetFloat("_Multiplier", glowDuringShowTime.Evaluate(time / showTime));
		}
		if (time > showTime)
		{
			// Hiding first runs OnDisable, which resets the shader values, before the next page is
			// enabled.
			base.gameObject.SetActive(value: false);
			credits.PageEnd(index);
		}
		time += Time.deltaTime * (float)credits.moveSpeed;
	}
}
