// Stands in for Unity's UI toggle: isOn is kept, and a change of it calls the listeners of onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		bool on;

		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get { return this.on; }
			set
			{
				if (this.on == value)
					return;
				this.on = value;
				this.onValueChanged.Invoke(value);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && this.IsActive() && this.interactable)
				this.isOn = !this.isOn;
		}
	}
}
