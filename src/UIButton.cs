using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The game's button: raises onClick, onRightClick, onDoubleClick and onMouseDown with its data,
/// tints its transition targets for the normal, hover, pressed, highlighted and disabled states,
/// plays its sounds, and shows a tip (an item tip for an item, otherwise a text tip) after the
/// pointer has rested on it for the tip delay.
/// </summary>
public class UIButton : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
	public enum ItemTipType
	{
		Other,
		Item,
		Recipe,
		IgnoreIncPoint
	}

	/// <summary>
	/// One graphic the button tints, with its color per state. highlightColorOverride, when not
	/// fully transparent, replaces the normal color while the button is highlighted.
	/// </summary>
	[Serializable]
	public class Transition
	{
		public Graphic target;

		public Color normalColor = Color.white;

		public Color mouseoverColor = Color.white;

		public Color pressedColor = Color.white;

		public Color disabledColor = Color.white;

		public Color highlightColorOverride = Color.clear;
	}

	/// <summary>
	/// Names of the sounds played on pointer events; an empty name plays nothing.
	/// </summary>
	[Serializable]
	public class AudioSettings
	{
		public string enterName = "";

		public string downName = "";

		public string upName = "";
	}

	/// <summary>
	/// What the tip shows and where: an item tip when itemId is set, otherwise tipTitle and
	/// tipText. It shows only while level is at most the tip level of the options.
	/// </summary>
	[Serializable]
	public class TipSettings
	{
		public string tipTitle = "";

		public string tipText = "";

		public int itemId;

		public int itemCount;

		public int itemInc;

		public ItemTipType type;

		public int corner;

		public Vector2 offset;

		public int width;

		public float delay = 0.4f;

		public int level;

		public bool topLevel;
	}

	public Button button;

	public Transition[] transitions;

	public AudioSettings audios = new AudioSettings();

	public TipSettings tips = new TipSettings();

	/// <summary>Passed to every event handler, so one handler can serve many buttons.</summary>
	public int data;

	public bool highlighted;

	/// <summary>Set for one frame to refresh an open tip from changed tip settings.</summary>
	public bool updating;

	/// <summary>Filled into the tip text's format placeholder.</summary>
	public string tipTextFormatString = "";

	public Action<int> onClick;

	public Action<int> onRightClick;

	public Action<int> onDoubleClick;

	/// <summary>Raised on a press of any mouse button, with the button pressed.</summary>
	public Action<int, PointerEventData.InputButton> onMouseDown;

	[NonSerialized]
	public bool _isPointerEnter;

	[NonSerialized]
	public bool _isPointerDown;

	/// <summary>Seconds the pointer has rested on the button.</summary>
	[NonSerialized]
	public float pointerEnterTime;

	private UIButtonTip tip;

	private UIItemTip itemTip;

	public bool tipShowing => this.tip != null || this.itemTip != null;

	private bool interactable => this.button == null || this.button.interactable;

	/// <summary>
	/// Finds the Button on the same object when none is wired, and starts with no pointer state.
	/// </summary>
	public void Init()
	{
		if (this.button == null)
		{
			this.button = base.GetComponent<Button>();
		}
		this._isPointerEnter = false;
		this._isPointerDown = false;
		this.pointerEnterTime = 0f;
	}

	/// <summary>
	/// Binds a click handler once: binding the same handler again leaves a single binding.
	/// </summary>
	public void BindOnClickSafe(Action<int> handler)
	{
		this.onClick = (Action<int>)Delegate.Remove(this.onClick, handler);
		this.onClick = (Action<int>)Delegate.Combine(this.onClick, handler);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		this._isPointerEnter = true;
		this.pointerEnterTime = 0f;
		if (this.interactable && !string.IsNullOrEmpty(this.audios.enterName))
		{
			VFAudio.Create(this.audios.enterName, null, Vector3.zero, true, 0, -1, -1L);
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this._isPointerEnter = false;
		this.CloseTip();
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		this._isPointerDown = true;
		if (!this.interactable)
		{
			return;
		}
		if (!string.IsNullOrEmpty(this.audios.downName))
		{
			VFAudio.Create(this.audios.downName, null, Vector3.zero, true, 0, -1, -1L);
		}
		if (this.onMouseDown != null)
		{
			this.onMouseDown(this.data, eventData.button);
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		this._isPointerDown = false;
		if (this.interactable && !string.IsNullOrEmpty(this.audios.upName))
		{
			VFAudio.Create(this.audios.upName, null, Vector3.zero, true, 0, -1, -1L);
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (!this.interactable)
		{
			return;
		}
		if (eventData.button == PointerEventData.InputButton.Left)
		{
			if (eventData.clickCount == 2 && this.onDoubleClick != null)
			{
				this.onDoubleClick(this.data);
			}
			if (this.onClick != null)
			{
				this.onClick(this.data);
			}
		}
		else if (eventData.button == PointerEventData.InputButton.Right && this.onRightClick != null)
		{
			this.onRightClick(this.data);
		}
	}

	/// <summary>
	/// Rebuilds an open tip from the current tip settings, for callers that changed them while the
	/// pointer rests on the button.
	/// </summary>
	public void UpdateTip()
	{
		if (this.tip != null || this.itemTip != null)
		{
			this.CloseTip();
			this.OpenTip();
		}
	}

	public void CloseTip()
	{
		if (this.tip != null)
		{
			UnityEngine.Object.Destroy(this.tip.gameObject);
			this.tip = null;
		}
		if (this.itemTip != null)
		{
			UnityEngine.Object.Destroy(this.itemTip.gameObject);
			this.itemTip = null;
		}
	}

	private void OpenTip()
	{
		if (this.tips.level > UIRoot.tipLevel)
		{
			return;
		}
		if (this.tips.itemId > 0)
		{
			this.itemTip = UIItemTip.Create(this.tips.itemId, this.tips.corner, this.tips.offset, base.transform, this.tips.itemCount, this.tips.itemInc, this.tips.type, false, false, this.tips.type == ItemTipType.Recipe, false);
		}
		else if (!string.IsNullOrEmpty(this.tips.tipTitle) || !string.IsNullOrEmpty(this.tips.tipText))
		{
			this.tip = UIButtonTip.Create(this.tips.topLevel, this.tips.tipTitle, this.tips.tipText, this.tips.corner, this.tips.offset, this.tips.width, base.transform, "", this.tipTextFormatString);
		}
	}

	private void Update()
	{
		if (this._isPointerEnter)
		{
			this.pointerEnterTime += Time.deltaTime;
			if (this.tip == null && this.itemTip == null && this.pointerEnterTime >= this.tips.delay)
			{
				this.OpenTip();
			}
		}
	}

	/// <summary>
	/// Colors are applied every frame, so they follow state set directly by callers.
	/// </summary>
	public void LateUpdate()
	{
		if (this.updating)
		{
			this.updating = false;
			this.UpdateTip();
		}
		if (this.transitions == null)
		{
			return;
		}
		bool canUse = this.interactable;
		for (int i = 0; i < this.transitions.Length; i++)
		{
			Transition transition = this.transitions[i];
			if (transition == null || transition.target == null)
			{
				continue;
			}
			Color color;
			if (!canUse)
			{
				color = transition.disabledColor;
			}
			else if (this._isPointerDown && this._isPointerEnter)
			{
				color = transition.pressedColor;
			}
			else if (this._isPointerEnter)
			{
				color = transition.mouseoverColor;
			}
			else if (this.highlighted && transition.highlightColorOverride.a > 0f)
			{
				color = transition.highlightColorOverride;
			}
			else
			{
				color = transition.normalColor;
			}
			transition.target.color = color;
		}
	}

	/// <summary>
	/// A hidden button gets no exit event, so its pointer state and tip are dropped here.
	/// </summary>
	private void OnDisable()
	{
		this._isPointerEnter = false;
		this._isPointerDown = false;
		this.CloseTip();
	}
}
