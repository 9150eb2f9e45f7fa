/*
 * Wraps a Unity Toggle. It plays the UIButton audio names on pointer down, enter and up, tracks
 * hover in isMouseEnter, and in LateUpdate swaps the image sprite and activates the on or off
 * object sets to match the toggle.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIToggle : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
	public bool isOn
	{
		get
		{
			return this.toggle.isOn;
		}
		set
		{
			// Writes to the wrapped toggle only when the value actually changes.
			if (value != this.toggle.isOn)
			{
				this.toggle.isOn = value;
			}
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (!string.IsNullOrEmpty(this.audios.downName))
		{
			// Each sound plays only when its name is set; an empty name means no sound.
			VFAudio.Create(this.audios.downName, null, Vector3.zero, true, 0, -1, -1L);
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		this.isMouseEnter = true;
		if (!string.IsNullOrEmpty(this.audios.enterName))
		{
			VFAudio.Create(this.audios.enterName, null, Vector3.zero, true, 0, -1, -1L);
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.isMouseEnter = false;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (!string.IsNullOrEmpty(this.audios.upName))
		{
			VFAudio.Create(this.audios.upName, null, Vector3.zero, true, 0, -1, -1L);
		}
	}

	private void OnDisable()
	{
		// Hover is cleared when the toggle is disabled or the window loses focus, since a
		// pointer-exit may not arrive in those cases.
		this.isMouseEnter = false;
	}

	private void OnApplicationFocus(bool focus)
	{
		if (!focus)
		{
			this.isMouseEnter = false;
		}
	}

	private void LateUpdate()
	{
		// The visuals are polled every frame rather than on change events, so they follow the
		// toggle however its state was set.
		this.image.sprite = (this.toggle.isOn ? this.onSprite : this.offSprite);
		if (this.onObjects != null)
		{
			foreach (GameObject gameObject in this.onObjects)
			{
				gameObject.SetActive(this.toggle.isOn);
			}
		}
		if (this.offObjects != null)
		{
			foreach (GameObject gameObject2 in this.offObjects)
			{
				gameObject2.SetActive(!this.toggle.isOn);
			}
		}
	}

	public RectTransform rectTransform;

	public Toggle toggle;

	public Image image;

	public Sprite onSprite;

	public Sprite offSprite;

	public GameObject[] onObjects;

	public GameObject[] offObjects;

	public UIButton.AudioSettings audios;

	public bool isMouseEnter;
}
