/*
 * Draws one research queue slot. SetData hides the node when the slot is 0 or names an unknown
 * tech. Otherwise it places the node and sets its colours, progress fill, icon and index label.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIResearchQueueNode : MonoBehaviour
{
	public RectTransform trans;

	public Image bgImage;

	public Image progressImage;

	public Image techIcon;

	public Text indexText;

	public UIButton button;

	public Color bg0Color;

	public Color bg1Color;

	public Color bg2Color;

	public Color fg0Color;

	public Color fg1Color;

	public Color icon0Color;

	public Color icon1Color;

	public Color icon2Color;

	public void SetData(int currentTech, int[] researchQueue, int index, double fillAmount, bool state)
	{
		int protoId = researchQueue[index];
		TechProto techProto = LDB.techs.Select(protoId);
		if (techProto == null)
		{
			protoId = 0;
		}
		if (protoId == 0)
		{
			base.gameObject.SetActive(value: false);
			return;
		}
        // With no current tech, every node moves right by one 70-unit slot, so slot 2 sits at 210
        // instead of 140.
        int n = 0;
        if(currentTech == 0) {
            n = 1;
        } else {
            n = 0;
        }
		trans.anchoredPosition = new Vector2((index + n) * 70, 0f);
		// Only the head slot of an active research uses bg0 or bg2, chosen by state.
		bgImage.color = ((index == 0 && currentTech > 0) ? (state ? bg0Color : bg2Color) : bg1Color);
		double num = progressImage.fillAmount;
		// Fill changes of 0.006 or less are skipped, unless the target is exactly 0 or 1.
		if (System.Math.Abs(num - fillAmount) > 0.006)
		{
			progressImage.fillAmount = (float)fillAmount;
		}
		else if (num != 0.0 && fillAmount == 0.0)
		{
			progressImage.fillAmount = 0f;
		}
		else if (num != 1.0 && fillAmount == 1.0)
		{
			progressImage.fillAmount = 1f;
		}
		Color to = state ? fg0Color : fg1Color;
		if (to != progressImage.color)
		{
			progressImage.color = to;
		}
		// When no tech is current, icon2 wins over state.
		techIcon.color = ((currentTech == 0) ? icon2Color : (state ? icon0Color : icon1Color));
		techIcon.sprite = techProto.iconSprite;
		indexText.text = index.ToString();
		base.gameObject.SetActive(value: true);
	}
}
