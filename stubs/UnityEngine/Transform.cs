// Stands in for Unity's engine: position, rotation and scale of a GameObject, and its place in the hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 localPos;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;

		internal Transform()
		{
		}

		public virtual Vector3 localPosition
		{
			get { return this.localPos; }
			set { this.localPos = value; }
		}

		public Quaternion localRotation
		{
			get { return this.localRot; }
			set { this.localRot = value; }
		}

		public Vector3 localScale
		{
			get { return this.localScl; }
			set { this.localScl = value; }
		}

		public Vector3 position
		{
			get { return this.parentTransform == null ? this.localPosition : this.parentTransform.TransformPoint(this.localPosition); }
			set { this.localPosition = this.parentTransform == null ? value : this.parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return this.parentTransform == null ? this.localRot : this.parentTransform.rotation * this.localRot; }
			set { this.localRot = this.parentTransform == null ? value : Quaternion.Inverse(this.parentTransform.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			// Multiplied axis by axis, ignoring rotation; Unity derives it from the world matrix,
			// so the two differ under rotated, unevenly scaled parents.
			get { return this.parentTransform == null ? this.localScl : Vector3.Scale(this.parentTransform.lossyScale, this.localScl); }
		}

		public Vector3 eulerAngles
		{
			get { return this.rotation.eulerAngles; }
			set { this.rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return this.localRot.eulerAngles; }
			set { this.localRot = Quaternion.Euler(value); }
		}

		public Vector3 forward
		{
			get { return this.rotation * Vector3.forward; }
			set { this.rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 up
		{
			get { return this.rotation * Vector3.up; }
			set { this.rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Vector3 right
		{
			get { return this.rotation * Vector3.right; }
			set { this.rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(this.localPosition, this.localRot, this.localScl);
				return this.parentTransform == null ? local : this.parentTransform.localToWorldMatrix * local;
			}
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			return this.localToWorldMatrix.MultiplyPoint3x4(position);
		}

		public Vector3 TransformPoint(float x, float y, float z)
		{
			return this.TransformPoint(new Vector3(x, y, z));
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			return this.localToWorldMatrix.inverse.MultiplyPoint3x4(position);
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return this.rotation * direction;
		}

		public Vector3 TransformVector(Vector3 vector)
		{
			return this.localToWorldMatrix.MultiplyVector(vector);
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			return this.localToWorldMatrix.inverse.MultiplyVector(vector);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			this.localRot = this.localRot * Quaternion.Euler(xAngle, yAngle, zAngle);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			this.localRot = this.localRot * Quaternion.AngleAxis(angle, axis);
		}

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 dir = worldPosition - this.position;
			if (dir != Vector3.zero)
				this.rotation = Quaternion.LookRotation(dir, Vector3.up);
		}

		public Transform parent
		{
			get { return this.parentTransform; }
			set { this.SetParent(value, true); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentTransform != null)
					t = t.parentTransform;
				return t;
			}
		}

		public void SetParent(Transform parent)
		{
			this.SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			// No check against parenting to itself or a descendant; Unity refuses such a parent
			// and logs an error.
			if (parent == this.parentTransform)
				return;
			Vector3 pos = this.position;
			Quaternion rot = this.rotation;
			Vector3 scale = this.lossyScale;
			if (this.parentTransform != null)
				this.parentTransform.children.Remove(this);
			this.parentTransform = parent;
			if (parent != null)
				parent.children.Add(this);
			if (worldPositionStays)
			{
				this.position = pos;
				this.rotation = rot;
				Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
				this.localScl = new Vector3(ps.x == 0f ? scale.x : scale.x / ps.x, ps.y == 0f ? scale.y : scale.y / ps.y, ps.z == 0f ? scale.z : scale.z / ps.z);
			}
			Engine.RefreshTree(this.owner);
		}

		public int childCount
		{
			get { return this.children.Count; }
		}

		public Transform GetChild(int index)
		{
			return this.children[index];
		}

		public int GetSiblingIndex()
		{
			// Roots all give 0 and SetSiblingIndex leaves them in place; Unity orders roots within
			// their scene.
			return this.parentTransform == null ? 0 : this.parentTransform.children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			if (this.parentTransform == null)
				return;
			List<Transform> list = this.parentTransform.children;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}

		public void SetAsFirstSibling()
		{
			this.SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			this.SetSiblingIndex(int.MaxValue);
		}

		// Finds a descendant by a path of child names separated by '/'.
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.children)
				{
					if (c.owner.name == part)
					{
						next = c;
						break;
					}
				}
				if (next == null)
					return null;
				t = next;
			}
			return t;
		}

		public IEnumerator GetEnumerator()
		{
			return this.children.ToArray().GetEnumerator();
		}

		// Takes over another Transform's place, values and children (a RectTransform replacing a plain one).
		internal void ReplaceTransform(Transform old)
		{
			this.parentTransform = old.parentTransform;
			if (old.parentTransform != null)
				old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = this;
			this.localPosition = old.localPos;
			this.localRot = old.localRot;
			this.localScl = old.localScl;
			foreach (Transform c in old.children)
			{
				c.parentTransform = this;
				this.children.Add(c);
			}
			old.children.Clear();
			old.parentTransform = null;
		}

		// Copies the local values of another Transform of the same kind (used when cloning).
		internal virtual void CopyLocal(Transform from)
		{
			this.localPos = from.localPos;
			this.localRot = from.localRot;
			this.localScl = from.localScl;
		}
	}
}
