using System;
using UnityEngine;

/// <summary>
/// When isIcon is set, Start places a clone of iconPrefab, next to the template, at this object's
/// position and fills it with milestoneId's data.
/// </summary>
public class UIMilestoneDesc : MonoBehaviour
{
	private void Start()
	{
		if (this.isIcon)
		{
			// The clone is parented beside the prefab, so the prefab object serves as an in-scene
			// template.
			UIMilestoneItem uimilestoneItem = UnityEngine.Object.Instantiate<UIMilestoneItem>(this.iconPrefab, this.iconPrefab.transform.parent);
			uimilestoneItem.selfRect.anchoredPosition = this.selfRect.anchoredPosition;
			uimilestoneItem.SetMilestoneData(this.milestoneId);
			uimilestoneItem.gameObject.SetActive(true);
		}
	}

	[SerializeField]
	public int milestoneId;

	[SerializeField]
	public RectTransform selfRect;

	[SerializeField]
	public bool isIcon;

	[SerializeField]
	public UIMilestoneItem iconPrefab;

	[SerializeField]
	public UIMilestoneItem linePrefab;
}
