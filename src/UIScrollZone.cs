/*
 * Keeps a static list of every enabled scroll zone together with the camera of its canvas.
 * OnEnable adds the zone and OnDisable removes it. inScroll reports whether the mouse lies inside
 * any listed zone's rect. The list is created lazily on the first registration and is shared by
 * all instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIScrollZone : MonoBehaviour
{
	public struct Zone
	{
		public RectTransform trans;

		public Camera cam;

		public Zone(RectTransform _trans, Camera _cam)
		{
			this.trans = _trans;
			this.cam = _cam;
		}
	}

	private static List<Zone> allScrollTrans;

	private RectTransform trans;

	private Camera cam;

	private void OnEnable()
	{
		this.trans = (base.transform as RectTransform);
		Canvas componentInParent = base.GetComponentInParent<Canvas>();
		if (componentInParent != null)
		{
			this.cam = componentInParent.worldCamera;
		}
		// A zone is listed only when its canvas has a world camera, so zones without one never
		// make inScroll true.
		if (this.trans != null && this.cam != null)
		{
			if (UIScrollZone.allScrollTrans == null)
			{
				UIScrollZone.allScrollTrans = new List<Zone>(64);
			}
			UIScrollZone.allScrollTrans.Add(new Zone(this.trans, this.cam));
		}
	}

	private void OnDisable()
	{
		if (UIScrollZone.allScrollTrans != null)
		{
			for (int i = 0; i < UIScrollZone.allScrollTrans.Count; i++)
			{
				// Removes every entry for this transform; stepping i back keeps the entry that
				// shifts into slot i from being skipped.
				if (UIScrollZone.allScrollTrans[i].trans == this.trans)
				{
					UIScrollZone.allScrollTrans.RemoveAt(i);
					i--;
				}
			}
		}
	}

	public static bool inScroll
	{
		get
		{
			if (UIScrollZone.allScrollTrans != null)
			{
				for (int i = 0; i < UIScrollZone.allScrollTrans.Count; i++)
				{
					Vector2 screenPosition = Input.mousePosition;
					Vector2 localPoint;
					// The point is mapped into each zone's local space with its own camera, then
					// tested against the rect.
					if (RectTransformUtility.ScreenPointToLocalPointInRectangle(UIScrollZone.allScrollTrans[i].trans, screenPosition, UIScrollZone.allScrollTrans[i].cam, out localPoint) && UIScrollZone.allScrollTrans[i].trans.rect.Contains(localPoint))
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
