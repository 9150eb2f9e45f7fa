// Stands in for Unity's UI input field: the text is kept (cut to the character limit) and shown in its text
// component; a change calls onValueChanged, the end of an edit onEndEdit. No keyboard focus reaches it here.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		string current = "";

		public int characterLimit;
		public Text textComponent;
		public Graphic placeholder;
		public SubmitEvent onEndEdit = new SubmitEvent();
		public OnChangeEvent onValueChanged = new OnChangeEvent();

		public string text
		{
			get { return this.current; }
			set
			{
				string v = value ?? "";
				if (this.characterLimit > 0 && v.Length > this.characterLimit)
					v = v.Substring(0, this.characterLimit);
				if (this.current == v)
					return;
				this.current = v;
				if (this.textComponent != null)
					this.textComponent.text = v;
				this.onValueChanged.Invoke(v);
			}
		}

		public bool isFocused
		{
			get { return false; }
		}

		public float preferredHeight
		{
			get { return this.textComponent != null ? this.textComponent.preferredHeight : 0f; }
		}
	}
}
