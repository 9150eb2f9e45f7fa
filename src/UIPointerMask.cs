/*
 * Lays out a screen mask around a target area by sizing panels to its left, right, top and bottom,
 * with center and border images spanning its height. The three Show overloads configure the single
 * shared instance held by the game UI: one for a fixed rect, one for a tracked RectTransform, and
 * one for a world point with a radius. Each overload clears the other target kinds, then opens the
 * mask or refreshes it if it is already open. RefreshRects runs on every update, so moving targets
 * stay framed. Show returns null while the game UI is inactive.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPointerMask : ManualBehaviour
{
	[SerializeField]
	public CanvasGroup canvas;
	[SerializeField]
	public RectTransform fullRect;
	[SerializeField]
	public RectTransform leftRect;
	[SerializeField]
	public RectTransform rightRect;
	[SerializeField]
	public RectTransform topRect;
	[SerializeField]
	public RectTransform bottomRect;
	[SerializeField]
	public Image centerRect;
	[SerializeField]
	public Image borderRect;
	/// <summary>
	/// Measured in fullRect coordinates with y growing downward from the top, matching the y flips
	/// done in RefreshRects.
	/// </summary>
	public Rect targetRect;
	public RectTransform targetRectTrans;
	public Vector3 target3D;
	public float radius;
	public RectOffset border;
	public string text;
	public static UIPointerMask Show(Rect rect, RectOffset border, string text)
	{
		if (UIRoot.instance.uiGame.active)
		{
			UIPointerMask pointerMask = UIRoot.instance.uiGame.pointerMask;
			pointerMask.targetRect = rect;
			pointerMask.targetRectTrans = null;
			pointerMask.target3D = Vector3.zero;
			pointerMask.radius = 0f;
			pointerMask.border = border;
			pointerMask.text = text;
			if (!pointerMask.active)
			{
				pointerMask._Open();
			}
			else
			{
				pointerMask.RefreshRects();
			}
			return pointerMask;
		}
		return null;
	}
	public static UIPointerMask Show(RectTransform rectTrans, RectOffset border, string text)
	{
		if (UIRoot.instance.uiGame.active)
		{
			UIPointerMask pointerMask = UIRoot.instance.uiGame.pointerMask;
			pointerMask.targetRect = Rect.zero;
			pointerMask.targetRectTrans = rectTrans;
			pointerMask.target3D = Vector3.zero;
			pointerMask.radius = 0f;
			pointerMask.border = border;
			pointerMask.text = text;
			if (!pointerMask.active)
			{
				pointerMask._Open();
			}
			else
			{
				pointerMask.RefreshRects();
			}
			return pointerMask;
		}
		return null;
	}
	public static UIPointerMask Show(Vector3 pos3d, float radius, RectOffset border, string text)
	{
		if (UIRoot.instance.uiGame.active)
		{
			UIPointerMask pointerMask = UIRoot.instance.uiGame.pointerMask;
			pointerMask.targetRect = Rect.zero;
			pointerMask.targetRectTrans = null;
			pointerMask.target3D = pos3d;
			pointerMask.radius = radius;
			pointerMask.border = border;
			pointerMask.text = text;
			if (!pointerMask.active)
			{
				pointerMask._Open();
			}
			else
			{
				pointerMask.RefreshRects();
			}
			return pointerMask;
		}
		return null;
	}
	protected override void _OnOpen()
	{
		RefreshRects();
	}
	protected override void _OnUpdate()
	{
		RefreshRects();
	}
	private void RefreshRects()
	{
		Rect rect = targetRect;
		Rect rect2 = fullRect.rect;
		// Target priority: a RectTransform first, then a world point only when farther than 1 unit
		// from the origin (zero marks it unset), otherwise the fixed rect.
		if (targetRectTrans != null)
		{
			Vector2 vector = fullRect.InverseTransformPoint(targetRectTrans.TransformPoint(targetRectTrans.rect.min));
			Vector2 vector2 = fullRect.InverseTransformPoint(targetRectTrans.TransformPoint(targetRectTrans.rect.max));
			// Negating y turns fullRect's upward local y into the downward y the panels use; the
			// min/max pick then reorders corners that the flip or a rotation swapped.
			vector.y = 0f - vector.y;
			vector2.y = 0f - vector2.y;
			rect = Rect.MinMaxRect((vector.x < vector2.x) ? vector.x : vector2.x, (vector.y < vector2.y) ? vector.y : vector2.y, (vector.x > vector2.x) ? vector.x : vector2.x, (vector.y > vector2.y) ? vector.y : vector2.y);
			// Clamping keeps far off-screen or degenerate transforms from producing huge panel
			// sizes.
			rect.x = Mathf.Clamp(rect.x, -10000f, 10000f);
			rect.y = Mathf.Clamp(rect.y, -10000f, 10000f);
			rect.width = Mathf.Clamp(rect.width, -10000f, 10000f);
			rect.height = Mathf.Clamp(rect.height, -10000f, 10000f);
			rect = border.Add(rect);
		}
		else if (target3D.sqrMagnitude > 1f)
		{
			rect.width = 0f;
			rect.height = 0f;
			Vector3 vector3 = GameCamera.main.WorldToScreenPoint(target3D);
			// Projects a point offset by radius along the camera's right axis and takes the
			// horizontal pixel distance as the on-screen radius, capped at 200; e.g. radius 50 at
			// screen (400,300) with a 1080-high rect gives x 350, y 730, size 100x100 before the
			// border.
			float num = Mathf.Abs(GameCamera.main.WorldToScreenPoint(target3D + GameCamera.main.transform.right * radius).x - vector3.x);
			num = Mathf.Clamp(num, 0f, 200f);
			// A point behind or almost on the camera plane collapses the hole to a zero-size rect
			// at the top-left corner, with no border added.
			if (vector3.z > 0.1f)
			{
				rect.x = vector3.x - num;
				rect.y = rect2.height - vector3.y - num;
				rect.x = Mathf.Clamp(rect.x, -10000f, 10000f);
				rect.y = Mathf.Clamp(rect.y, -10000f, 10000f);
				rect.width = num * 2f;
				rect.height = num * 2f;
				rect = border.Add(rect);
			}
			else
			{
				rect.x = 0f;
				rect.y = 0f;
			}
		}
		else
		{
			rect = targetRect;
			rect = border.Add(rect);
		}
		rect.x = Mathf.Round(rect.x);
		rect.width = Mathf.Round(rect.width);
		rect.y = Mathf.Round(rect.y);
		rect.height = Mathf.Round(rect.height);
		// Side panels take the widths beside the hole; top and bottom take the heights above and
		// below it and are only as wide as the hole.
		leftRect.sizeDelta = new Vector2(rect.xMin, 0f);
		rightRect.sizeDelta = new Vector2(rect2.width - rect.xMax, 0f);
		topRect.sizeDelta = new Vector2(rect.width, rect.yMin);
		bottomRect.sizeDelta = new Vector2(rect.width, rect2.height - rect.yMax);
		centerRect.rectTransform.sizeDelta = new Vector2(0f, rect.height);
		borderRect.rectTransform.sizeDelta = new Vector2(0f, rect.height);
	}
}
