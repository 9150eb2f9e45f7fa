// Stands in for Unity's UI slider and scrollbar: the value is kept within its range, and a change of it calls the
// listeners of onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		float min;
		float max = 1f;
		bool whole;
		float current;

		public SliderEvent onValueChanged = new SliderEvent();

		public float minValue
		{
			get { return this.min; }
			set
			{
				this.min = value;
				this.Set(this.current);
			}
		}

		public float maxValue
		{
			get { return this.max; }
			set
			{
				this.max = value;
				this.Set(this.current);
			}
		}

		public bool wholeNumbers
		{
			get { return this.whole; }
			set
			{
				this.whole = value;
				this.Set(this.current);
			}
		}

		public float value
		{
			get { return this.whole ? (float)Math.Round(this.current) : this.current; }
			set { this.Set(value); }
		}

		public float normalizedValue
		{
			get { return this.max == this.min ? 0f : Math.Clamp((this.value - this.min) / (this.max - this.min), 0f, 1f); }
			set { this.value = this.min + (this.max - this.min) * value; }
		}

		// Clamps into the range (either way round, as Unity allows), rounds for whole numbers, and reports a change.
		void Set(float input)
		{
			float v = this.max >= this.min ? Math.Clamp(input, this.min, this.max) : Math.Clamp(input, this.max, this.min);
			if (this.whole)
				v = (float)Math.Round(v);
			if (this.current == v)
				return;
			this.current = v;
			this.onValueChanged.Invoke(v);
		}
	}

	public class Scrollbar : Selectable
	{
	}
}
