/*
 * Displays a tutorial entry name after passing it through Localization.Translate.
 */
using UnityEngine;
using UnityEngine.UI;
using NGPT;

public class UITutorialListEntry : MonoBehaviour
{
	public void SetText(string text)
	{
		this.nameText.text = Localization.Translate(text);
	}

	[SerializeField]
	public Text nameText;
}
