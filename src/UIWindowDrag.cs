/*
 * Drags a UI window with an eased, momentum-like motion and keeps it inside the screen. OnEnable
 * hooks pointer down and up callbacks into dragTrigger, and OnDisable clears that trigger list.
 * Pointer down records the mouse position, scaled into screenRect units, along with the window's
 * anchored position. Update moves a target position once the mouse passes dragThreshold, eases the
 * shown position toward it and pushes it back on screen. Motion stops when the two positions are
 * close. A click while the pointer is over the window raises it above its siblings.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UIWindowDrag : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	public bool dragging { get; private set; }

	private void OnEnable()
	{
		// Listeners are added on every enable; since OnDisable clears the whole list,
		// enable/disable cycles do not stack duplicates.
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerDown;
		entry.callback.AddListener(new UnityAction<BaseEventData>(this.OnPointerDown));
		this.dragTrigger.triggers.Add(entry);
		EventTrigger.Entry entry2 = new EventTrigger.Entry();
		entry2.eventID = EventTriggerType.PointerUp;
		entry2.callback.AddListener(new UnityAction<BaseEventData>(this.OnPointerUp));
		this.dragTrigger.triggers.Add(entry2);
		// Both default to this object's rect; dragTrans is moved, refTrans supplies the bounds
		// checked against the screen.
		if (this.dragTrans == null)
		{
			this.dragTrans = (base.transform as RectTransform);
		}
		if (this.refTrans == null)
		{
			this.refTrans = (base.transform as RectTransform);
		}
		VFAudio.Create("common-popup-3", null, Vector3.zero, true, 2, -1, -1L);
	}

	private void OnDisable()
	{
		this.dragTrigger.triggers.Clear();
		this.mouseDown = false;
		this.dragMouseBegin = Vector2.zero;
		this.dragPositionBegin = Vector2.zero;
		this.prevMouseDelta = Vector2.zero;
		this.mouseAveVel = Vector2.zero;
		// A slide still in progress is snapped to its target, rounded to whole units, so the
		// window is not left midway.
		if (this.moving)
		{
			this.dragPositionCurrent = this.dragPositionWanted;
			this.dragTrans.anchoredPosition = new Vector2(Mathf.Round(this.dragPositionCurrent.x), Mathf.Round(this.dragPositionCurrent.y));
			this.moving = false;
		}
		this.pointerIn = false;
	}

	private void OnApplicationFocus(bool focus)
	{
		if (!focus)
		{
			this.pointerIn = false;
		}
	}

	private void OnPointerDown(BaseEventData eventData)
	{
		this.mouseDown = true;
		// Mouse pixels are scaled by proportion into screenRect units; x 960 on a 1920-pixel
		// screen with a 1600-wide rect gives 800.
		float x = Input.mousePosition.x / (float)Screen.width * this.screenRect.rect.width;
		float y = Input.mousePosition.y / (float)Screen.height * this.screenRect.rect.height;
		Vector2 dragMouseBegin = new Vector2(x, y);
		this.dragMouseBegin = dragMouseBegin;
		this.dragPositionBegin = this.dragTrans.anchoredPosition;
		this.dragPositionWanted = this.dragTrans.anchoredPosition;
		this.dragPositionCurrent = this.dragPositionWanted;
		this.prevMouseDelta = Vector2.zero;
	}

	private void OnPointerUp(BaseEventData eventData)
	{
		this.mouseDown = false;
		this.dragMouseBegin = Vector2.zero;
		this.dragPositionBegin = Vector2.zero;
		this.prevMouseDelta = Vector2.zero;
	}

	/// <summary>
	/// Re-orders only when not already last, so BlingBling runs only on a real change.
	/// </summary>
	private void BringToFront()
	{
		int childCount = base.transform.parent.childCount;
		if (base.transform.GetSiblingIndex() < childCount - 1)
		{
			base.transform.SetAsLastSibling();
			this.BlingBling();
		}
	}

	private void BlingBling()
	{
	}

	private void Update()
	{
		if (this.mouseDown)
		{
			// Ends the drag if neither button is still held, covering a release that PointerUp
			// missed; this frame's movement is still applied.
			if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1))
			{
				this.mouseDown = false;
			}
			float x = Input.mousePosition.x / (float)Screen.width * this.screenRect.rect.width;
			float y = Input.mousePosition.y / (float)Screen.height * this.screenRect.rect.height;
			Vector2 vector = new Vector2(x, y);
			Vector2 vector2 = vector - this.dragMouseBegin;
			// Manhattan distance: a delta of (3, 2) sums to 5, above the default 4, and starts the
			// drag, which stays on until the button is released.
			if (Mathf.Abs(vector2.x) + Mathf.Abs(vector2.y) > (float)this.dragThreshold)
			{
				this.dragging = true;
			}
			if (this.dragging)
			{
				this.dragPositionWanted = this.dragPositionBegin + vector2;
				this.moving = true;
			}
			// Smoothed frame-to-frame mouse movement; after release it decays toward zero.
			this.mouseAveVel = Lerp.Tween(this.mouseAveVel, vector2 - this.prevMouseDelta, 20f);
			this.prevMouseDelta = vector2;
		}
		else
		{
			this.dragging = false;
			this.dragMouseBegin = Vector2.zero;
			this.dragPositionBegin = Vector2.zero;
			this.mouseAveVel = Lerp.Tween(this.mouseAveVel, Vector2.zero, 20f);
		}
		if (this.moving)
		{
			// The target is pushed ahead by velocity times spring, the shown position eases toward
			// it, then 30% of the push is taken back; velocity (2, 0) with spring 5 adds 10 and
			// removes 3.
			this.dragPositionWanted += this.mouseAveVel * this.spring;
			this.dragPositionCurrent = Lerp.Tween(this.dragPositionCurrent, this.dragPositionWanted, this.damping * 100f);
			this.dragPositionWanted -= this.mouseAveVel * this.spring * 0.3f;
			// Placing the window at the target first lets the bounds check measure where it is
			// heading; the end of this block overwrites it with the eased, rounded position.
			this.dragTrans.anchoredPosition = this.dragPositionWanted;
			Vector3 position = this.refTrans.TransformPoint(this.refTrans.rect.min);
			Vector3 position2 = this.refTrans.TransformPoint(this.refTrans.rect.max);
			Vector2 b = UIRoot.WorldToScreenPoint(position);
			Vector2 b2 = UIRoot.WorldToScreenPoint(position2);
			// Any overshoot of refTrans past a screen edge is added back to the target; left and
			// bottom are checked first, so a window larger than the screen stays pinned at those
			// edges.
			if (b.x < 0f)
			{
				this.dragPositionWanted.x = this.dragPositionWanted.x + -b.x * 1f;
			}
			else if (b2.x > (float)Screen.width)
			{
				this.dragPositionWanted.x = this.dragPositionWanted.x - (b2.x - (float)Screen.width) * 1f;
			}
			if (b.y < 0f)
			{
				this.dragPositionWanted.y = this.dragPositionWanted.y + -b.y * 1f;
			}
			else if (b2.y > (float)Screen.height)
			{
				this.dragPositionWanted.y = this.dragPositionWanted.y - (b2.y - (float)Screen.height) * 1f;
			}
			// A squared distance under 0.1, about 0.32 units, ends the motion, and the velocity is
			// zeroed from the next frame on.
			if ((this.dragPositionCurrent - this.dragPositionWanted).sqrMagnitude < 0.1f)
			{
				this.moving = false;
			}
			this.dragTrans.anchoredPosition = new Vector2(Mathf.Round(this.dragPositionCurrent.x), Mathf.Round(this.dragPositionCurrent.y));
		}
		else
		{
			this.mouseAveVel = Vector2.zero;
		}
		// pointerIn comes from enter and exit events and is cleared when the application loses
		// focus.
		if (this.pointerIn && (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)))
		{
			this.BringToFront();
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		this.pointerIn = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.pointerIn = false;
	}

	public EventTrigger dragTrigger;

	public RectTransform dragTrans;

	public RectTransform refTrans;

	public RectTransform screenRect;

	/// <summary>
	/// Compared against the Manhattan length of the mouse delta, in screenRect units.
	/// </summary>
	public int dragThreshold = 4;

	/// <summary>
	/// Multiplied by 100 before being used as the easing rate.
	/// </summary>
	[Range(0.01f, 1f)]
	public float damping = 0.3f;

	/// <summary>
	/// Scales the smoothed mouse velocity into how far the target leads the mouse.
	/// </summary>
	public float spring = 5f;

	private bool moving;

	private bool mouseDown;

	private Vector2 dragMouseBegin;

	private Vector2 dragPositionBegin;

	private Vector2 dragPositionWanted;

	private Vector2 dragPositionCurrent;

	private Vector2 prevMouseDelta;

	private Vector2 mouseAveVel;

	public bool pointerIn;
}
