// Stands in for Unity's engine: the Transform of a UI element, a rectangle placed by anchors within its parent's.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
		Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
		Vector2 pivotValue = new Vector2(0.5f, 0.5f);
		Vector2 sizeDeltaValue = new Vector2(100f, 100f);
		Vector2 anchoredPositionValue;

		internal RectTransform()
		{
		}

		public Vector2 anchorMin
		{
			get { return this.anchorMinValue; }
			set { this.anchorMinValue = value; }
		}

		public Vector2 anchorMax
		{
			get { return this.anchorMaxValue; }
			set { this.anchorMaxValue = value; }
		}

		public Vector2 pivot
		{
			get { return this.pivotValue; }
			set { this.pivotValue = value; }
		}

		public Vector2 sizeDelta
		{
			get { return this.sizeDeltaValue; }
			set { this.sizeDeltaValue = value; }
		}

		public Vector2 anchoredPosition
		{
			get { return this.anchoredPositionValue; }
			set { this.anchoredPositionValue = value; }
		}

		public Vector2 offsetMin
		{
			get { return this.anchoredPositionValue - Vector2.Scale(this.sizeDeltaValue, this.pivotValue); }
			set
			{
				Vector2 offset = value - this.offsetMin;
				this.sizeDeltaValue -= offset;
				this.anchoredPositionValue += Vector2.Scale(offset, Vector2.one - this.pivotValue);
			}
		}

		public Vector2 offsetMax
		{
			get { return this.anchoredPositionValue + Vector2.Scale(this.sizeDeltaValue, Vector2.one - this.pivotValue); }
			set
			{
				Vector2 offset = value - this.offsetMax;
				this.sizeDeltaValue += offset;
				this.anchoredPositionValue += Vector2.Scale(offset, this.pivotValue);
			}
		}

		// The rectangle in its own local space: anchors stretch it with the parent's, sizeDelta adds to that.
		public Rect rect
		{
			get
			{
				Vector2 size = this.sizeDeltaValue;
				RectTransform p = this.parentTransform as RectTransform;
				if (p != null)
					size += Vector2.Scale(this.anchorMaxValue - this.anchorMinValue, p.rect.size);
				return new Rect(-this.pivotValue.x * size.x, -this.pivotValue.y * size.y, size.x, size.y);
			}
		}

		// The point in the parent's rectangle that anchoredPosition is measured from.
		Vector2 AnchorReference()
		{
			RectTransform p = this.parentTransform as RectTransform;
			if (p == null)
				return Vector2.zero;
			Rect pr = p.rect;
			Vector2 anchor = this.anchorMinValue + Vector2.Scale(this.anchorMaxValue - this.anchorMinValue, this.pivotValue);
			return pr.min + Vector2.Scale(pr.size, anchor);
		}

		public override Vector3 localPosition
		{
			get
			{
				Vector2 p = this.AnchorReference() + this.anchoredPositionValue;
				return new Vector3(p.x, p.y, this.localPos.z);
			}
			set
			{
				this.anchoredPositionValue = new Vector2(value.x, value.y) - this.AnchorReference();
				this.localPos.z = value.z;
			}
		}

		internal override void CopyLocal(Transform from)
		{
			base.CopyLocal(from);
			RectTransform r = from as RectTransform;
			if (r == null)
				return;
			this.anchorMinValue = r.anchorMinValue;
			this.anchorMaxValue = r.anchorMaxValue;
			this.pivotValue = r.pivotValue;
			this.sizeDeltaValue = r.sizeDeltaValue;
			this.anchoredPositionValue = r.anchoredPositionValue;
		}
	}
}
