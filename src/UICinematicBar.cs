/*
 * Each frame sizes two bars to letterbox the overlay canvas to a 2.42:1 width-to-height ratio,
 * scaled by shadeRatio. A 1600×900 canvas gives round((900 − 661.16) / 2) = 119 units per bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICinematicBar : MonoBehaviour
{
	private void LateUpdate()
	{
		Rect rect = (UIRoot.instance.overlayCanvas.transform as RectTransform).rect;
		float num = Mathf.Round((rect.height - rect.width / 2.42f) / 2f);
		this.cinematicBar0.sizeDelta = new Vector2(0f, num * this.shadeRatio);
		this.cinematicBar1.sizeDelta = new Vector2(0f, num * this.shadeRatio);
	}

	public float shadeRatio = 1f;

	public RectTransform cinematicBar0;

	public RectTransform cinematicBar1;

	public Text subTitle0;

	public Text subTitle1;
}
