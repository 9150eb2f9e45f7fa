/*
 * Draws on-screen markers for mouse clicks and held keys. Each frame the mouse position is
 * converted into rectTrans local coordinates. On a left or right press, a marker labelled L or R
 * is cloned from the template and, when physics is on, pinned to the world point under the cursor.
 * Each enabled key has an overlay shown at keyScale while held; holding backquote with it moves
 * that overlay to the cursor. The WSAD overlay stays visible while enabled and brightens each
 * pressed letter.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMouseClickHighlight : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
		Vector2 vector;
		// Computed once per frame and shared by the click markers and the overlay moves.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(this.rectTrans, Input.mousePosition, this.uicam, out vector);
		// The ray comes from the game camera rather than uicam because the hit point is in the
		// world.
		Ray ray = GameCamera.main.ScreenPointToRay(Input.mousePosition);
		if (Input.GetMouseButtonDown(0))
		{
			// The clone goes under the template's parent, so anchoredPosition uses the same space
			// as vector.
			UIMouseClickSign uimouseClickSign = Object.Instantiate<UIMouseClickSign>(this.clickHighlightPrefab, this.clickHighlightPrefab.rectTrans.parent);
			uimouseClickSign.rectTrans.localScale = Vector3.one * this.scale;
			uimouseClickSign.rectTrans.anchoredPosition = vector;
			uimouseClickSign.gameObject.SetActive(true);
			uimouseClickSign.text.text = "L";
			RaycastHit raycastHit;
			// On a hit within 1000 units against the given layer mask, ignoring triggers, the
			// marker stores the point and follows it in its LateUpdate. On a miss it stays at the
			// click's screen position.
			if (this.physics && Physics.Raycast(ray, out raycastHit, 1000f, 15873, QueryTriggerInteraction.Ignore))
			{
				uimouseClickSign.worldPos = raycastHit.point;
				uimouseClickSign.usePhysics = true;
			}
		}
		// Same path as the left button with label R; both can fire in the same frame.
		if (Input.GetMouseButtonDown(1))
		{
			UIMouseClickSign uimouseClickSign2 = Object.Instantiate<UIMouseClickSign>(this.clickHighlightPrefab, this.clickHighlightPrefab.rectTrans.parent);
			uimouseClickSign2.rectTrans.localScale = Vector3.one * this.scale;
			uimouseClickSign2.rectTrans.anchoredPosition = vector;
			uimouseClickSign2.gameObject.SetActive(true);
			uimouseClickSign2.text.text = "R";
			RaycastHit raycastHit2;
			if (this.physics && Physics.Raycast(ray, out raycastHit2, 1000f, 15873, QueryTriggerInteraction.Ignore))
			{
				uimouseClickSign2.worldPos = raycastHit2.point;
				uimouseClickSign2.usePhysics = true;
			}
		}
		Vector3 localScale = Vector3.one * this.keyScale;
		// Either side's modifier key counts. The overlay hides when its toggle is off or the key
		// is up.
		if (this.shift && (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)))
		{
			this.shiftObj.localScale = localScale;
			this.shiftObj.gameObject.SetActive(true);
			// Backquote is a placement modifier: hold it with the key to move the overlay to the
			// cursor.
			if (Input.GetKey(KeyCode.BackQuote))
			{
				this.shiftObj.anchoredPosition = vector;
			}
		}
		else
		{
			this.shiftObj.gameObject.SetActive(false);
		}
		if (this.ctrl && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)))
		{
			this.ctrlObj.localScale = localScale;
			this.ctrlObj.gameObject.SetActive(true);
			if (Input.GetKey(KeyCode.BackQuote))
			{
				this.ctrlObj.anchoredPosition = vector;
			}
		}
		else
		{
			this.ctrlObj.gameObject.SetActive(false);
		}
		if (this.alt && (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)))
		{
			this.altObj.localScale = localScale;
			this.altObj.gameObject.SetActive(true);
			if (Input.GetKey(KeyCode.BackQuote))
			{
				this.altObj.anchoredPosition = vector;
			}
		}
		else
		{
			this.altObj.gameObject.SetActive(false);
		}
		if (this.space && Input.GetKey(KeyCode.Space))
		{
			this.spaceObj.localScale = localScale;
			this.spaceObj.gameObject.SetActive(true);
			if (Input.GetKey(KeyCode.BackQuote))
			{
				this.spaceObj.anchoredPosition = vector;
			}
		}
		else
		{
			this.spaceObj.gameObject.SetActive(false);
		}
		if (this.capslock && Input.GetKey(KeyCode.CapsLock))
		{
			this.capsObj.localScale = localScale;
			this.capsObj.gameObject.SetActive(true);
			if (Input.GetKey(KeyCode.BackQuote))
			{
				this.capsObj.anchoredPosition = vector;
			}
		}
		else
		{
			this.capsObj.gameObject.SetActive(false);
		}
		if (this.tab && Input.GetKey(KeyCode.Tab))
		{
			this.tabObj.localScale = localScale;
			this.tabObj.gameObject.SetActive(true);
			if (Input.GetKey(KeyCode.BackQuote))
			{
				this.tabObj.anchoredPosition = vector;
			}
		}
		else
		{
			this.tabObj.gameObject.SetActive(false);
		}
		// Custom overlays test the KeyCodes stored in customKey1 and customKey2.
		if (this.custom1 && Input.GetKey(this.customKey1))
		{
			this.custom1Obj.localScale = localScale;
			this.custom1Obj.gameObject.SetActive(true);
			if (Input.GetKey(KeyCode.BackQuote))
			{
				this.custom1Obj.anchoredPosition = vector;
			}
		}
		else
		{
			this.custom1Obj.gameObject.SetActive(false);
		}
		if (this.custom2 && Input.GetKey(this.customKey2))
		{
			this.custom2Obj.localScale = localScale;
			this.custom2Obj.gameObject.SetActive(true);
			if (Input.GetKey(KeyCode.BackQuote))
			{
				this.custom2Obj.anchoredPosition = vector;
			}
		}
		else
		{
			this.custom2Obj.gameObject.SetActive(false);
		}
		// When wsad is on, this block always returns, so any code added after it would be skipped.
		// Pressed letters turn full white and the rest 25% alpha. The overlay moves only with
		// backquote plus W.
		if (this.wsad)
		{
			this.wsadObj.localScale = localScale;
			this.wsadObj.gameObject.SetActive(true);
			if (Input.GetKey(KeyCode.BackQuote) && Input.GetKey(KeyCode.W))
			{
				this.wsadObj.anchoredPosition = vector;
			}
			if (Input.GetKey(KeyCode.W))
			{
				this.wImage.color = Color.white;
			}
			else
			{
				this.wImage.color = new Color(1f, 1f, 1f, 0.25f);
			}
			if (Input.GetKey(KeyCode.S))
			{
				this.sImage.color = Color.white;
			}
			else
			{
				this.sImage.color = new Color(1f, 1f, 1f, 0.25f);
			}
			if (Input.GetKey(KeyCode.A))
			{
				this.aImage.color = Color.white;
			}
			else
			{
				this.aImage.color = new Color(1f, 1f, 1f, 0.25f);
			}
			if (Input.GetKey(KeyCode.D))
			{
				this.dImage.color = Color.white;
				return;
			}
			this.dImage.color = new Color(1f, 1f, 1f, 0.25f);
			return;
		}
		else
		{
			this.wsadObj.gameObject.SetActive(false);
		}
	}

	public bool shift;

	public bool ctrl;

	public bool alt;

	public bool space;

	public bool capslock;

	public bool tab;

	public bool wsad;

	public bool custom1;

	public bool custom2;

	public KeyCode customKey1;

	public KeyCode customKey2;

	public float scale = 1f;

	public float keyScale = 1f;

	public bool physics = true;

	[Header("Objects")]
	public Camera uicam;

	public RectTransform rectTrans;

	public UIMouseClickSign clickHighlightPrefab;

	public RectTransform shiftObj;

	public RectTransform ctrlObj;

	public RectTransform altObj;

	public RectTransform spaceObj;

	public RectTransform capsObj;

	public RectTransform tabObj;

	public RectTransform wsadObj;

	public RectTransform custom1Obj;

	public RectTransform custom2Obj;

	public Image wImage;

	public Image sImage;

	public Image aImage;

	public Image dImage;
}
