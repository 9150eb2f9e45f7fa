/*
 * Presents a row of orbit buttons plus an edit button, highlights the button whose index equals
 * the selected orbit id, and re-raises their clicks as its own events. RegInnerEvents tags each
 * orbit button with its index, so the click handler receives that index. UnregInnerEvents detaches
 * the same handlers and must pair with it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIOrbitPicker : MonoBehaviour
{
	[SerializeField]
	public UIButton editButton;
	[SerializeField]
	public UIButton[] orbitButtons;
	private int _orbitId;
	public int orbitId
	{
		get
		{
			return _orbitId;
		}
		set
		{
			// Only a changed value reaches SetOrbitId; call SetOrbitId directly to force the
			// highlights to refresh.
			if (value != _orbitId)
			{
				SetOrbitId(value);
			}
		}
	}
	public event Action<int> onOrbitButtonClick;
	public event Action onOrbitEditClick;
	public void SetOrbitId(int orbit)
	{
		_orbitId = orbit;
		for (int i = 0; i < orbitButtons.Length; i++)
		{
			if (orbitButtons[i] != null)
			{
				if (orbitId == i)
				{
					orbitButtons[i].highlighted = true;
				}
				else
				{
					orbitButtons[i].highlighted = false;
				}
			}
		}
	}
	public void UpdateEnables(SailOrbit[] arr, int cursor)
	{
		if (arr == null)
		{
			cursor = 0;
		}
		for (int i = 0; i < orbitButtons.Length; i++)
		{
			if (orbitButtons[i] != null && orbitButtons[i].button != null)
			{
				// Button 0 is always interactable; any other needs an index below cursor and an
				// enabled entry whose id matches its slot. When arr is null, cursor drops to 0, so
				// only button 0 stays interactable and arr is never indexed.
				orbitButtons[i].button.interactable = i == 0 || (i < cursor && arr[i].id == i && arr[i].enabled);
			}
		}
	}
	public void RegInnerEvents()
	{
		if (editButton != null)
		{
			editButton.onClick += OnEditButtonClick;
		}
		for (int i = 0; i < orbitButtons.Length; i++)
		{
			if (orbitButtons[i] != null)
			{
				// The index stored here is the value OnOrbitButtonClick receives and forwards to
				// listeners.
				orbitButtons[i].data = i;
				orbitButtons[i].onClick += OnOrbitButtonClick;
			}
		}
	}
	public void UnregInnerEvents()
	{
		if (editButton != null)
		{
			editButton.onClick -= OnEditButtonClick;
		}
		for (int i = 0; i < orbitButtons.Length; i++)
		{
			if (orbitButtons[i] != null)
			{
				orbitButtons[i].data = i;
				orbitButtons[i].onClick -= OnOrbitButtonClick;
			}
		}
	}
	private void OnOrbitButtonClick(int obj)
	{
		if (this.onOrbitButtonClick != null)
		{
			this.onOrbitButtonClick(obj);
		}
	}
	private void OnEditButtonClick(int obj)
	{
		if (this.onOrbitEditClick != null)
		{
			this.onOrbitEditClick();
		}
	}
}
