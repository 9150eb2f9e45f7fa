/*
 * Keeps a static list of enabled UI rectangles, each paired with the camera of its canvas, and
 * blocked reports whether the mouse is over any of them. Enabling a zone adds an entry, and
 * disabling it removes every entry for its transform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class UIBlockZone : MonoBehaviour
{
	private void OnEnable()
	{
		this.trans = (base.transform as RectTransform);
		Canvas componentInParent = base.GetComponentInParent<Canvas>();
		if (componentInParent != null)
		{
			this.cam = componentInParent.worldCamera;
		}
		// A zone is registered only when both its rect transform and a camera are found.
		if (this.trans != null && this.cam != null)
		{
			if (UIBlockZone.allBlockTrans == null)
			{
				UIBlockZone.allBlockTrans = new List<UIBlockZone.Zone>(64);
			}
			UIBlockZone.allBlockTrans.Add(new UIBlockZone.Zone(this.trans, this.cam));
		}
	}

	private void OnDisable()
	{
		if (UIBlockZone.allBlockTrans != null)
		{
			for (int i = 0; i < UIBlockZone.allBlockTrans.Count; i++)
			{
				if (UIBlockZone.allBlockTrans[i].trans == this.trans)
				{
					UIBlockZone.allBlockTrans.RemoveAt(i);
					// Steps back after a removal so the entry shifted into this slot is not
					// skipped; duplicates from repeated enables are all removed.
					i--;
				}
			}
		}
	}

	public static bool blocked
	{
		get
		{
			if (UIBlockZone.allBlockTrans != null)
			{
				for (int i = 0; i < UIBlockZone.allBlockTrans.Count; i++)
				{
					Vector2 mousePosition = Input.mousePosition;
					Vector2 vector;
					// The mouse position is mapped into each rect's local space and tested against
					// that rect; the first hit returns true.
					if (RectTransformUtility.ScreenPointToLocalPointInRectangle(UIBlockZone.allBlockTrans[i].trans, mousePosition, UIBlockZone.allBlockTrans[i].cam, out vector) && UIBlockZone.allBlockTrans[i].trans.rect.Contains(vector))
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	private static List<UIBlockZone.Zone> allBlockTrans;

	private RectTransform trans;

	private Camera cam;

	/// <summary>
	/// Pairs a rect with the camera used to map screen points into it.
	/// </summary>
	public struct Zone
	{
		public Zone(RectTransform _trans, Camera _cam)
		{
			this.trans = _trans;
			this.cam = _cam;
		}

		public RectTransform trans;

		public Camera cam;
	}
}
