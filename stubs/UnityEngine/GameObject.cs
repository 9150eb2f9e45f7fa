// Stands in for Unity's engine: an object of the scene, holding a Transform and other components.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform transformComponent;
		internal bool activeSelfFlag = true;
		// An asset (a loaded prefab, a template the scene wires) is outside the scene: it gets no messages and is not found.
		internal bool isAsset;

		public GameObject()
			: this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			this.transformComponent = new Transform();
			this.transformComponent.owner = this;
			this.components.Add(this.transformComponent);
			Engine.gameObjects.Add(this);
		}

		public Transform transform
		{
			get { return this.transformComponent; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public int layer { get; set; }

		public string tag { get; set; } = "Untagged";

		public bool activeSelf
		{
			get { return this.activeSelfFlag; }
		}

		public bool activeInHierarchy
		{
			get
			{
				return !this.isDestroyed && !this.inAsset && this.ActiveInTree();
			}
		}

		// An asset, or a template that a scene object holds as its prefab: out of the scene, its copies in it.
		internal bool inAsset
		{
			get
			{
				for (Transform t = this.transformComponent; t != null; t = t.parent)
					if (t.owner.isAsset)
						return true;
				return false;
			}
		}

		bool ActiveInTree()
		{
			for (Transform t = this.transformComponent; t != null; t = t.parent)
				if (!t.owner.activeSelfFlag)
					return false;
			return true;
		}

		public void SetActive(bool value)
		{
			if (this.activeSelfFlag == value)
				return;
			this.activeSelfFlag = value;
			Engine.RefreshTree(this);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)this.AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(RectTransform) && !(this.transformComponent is RectTransform))
			{
				RectTransform rt = new RectTransform();
				rt.owner = this;
				rt.ReplaceTransform(this.transformComponent);
				this.components[this.components.IndexOf(this.transformComponent)] = rt;
				this.transformComponent = rt;
				return rt;
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
				return null;
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && this.GetComponent(t) == null)
						this.AddComponent(t);
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.owner = this;
			this.components.Add(c);
			if (c is Behaviour)
				Engine.RefreshBehaviour((Behaviour)c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in this.components)
				if (!c.isDestroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponent<T>()
		{
			object c = this.GetComponent(typeof(T));
			return c == null ? default(T) : (T)c;
		}

		public T GetComponentInChildren<T>()
		{
			return this.GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			this.CollectInChildren(found, includeInactive, true);
			return found.Count > 0 ? found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return this.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			this.CollectInChildren(found, includeInactive, false);
			return found.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
		{
			result.Clear();
			this.CollectInChildren(result, includeInactive, false);
		}

		void CollectInChildren<T>(List<T> found, bool includeInactive, bool firstOnly)
		{
			if (!includeInactive && !this.ActiveInTree())
				return;
			foreach (Component c in this.components)
			{
				if (!c.isDestroyed && c is T)
				{
					found.Add((T)(object)c);
					if (firstOnly)
						return;
				}
			}
			foreach (Transform child in this.transformComponent.children)
			{
				child.owner.CollectInChildren(found, includeInactive, firstOnly);
				if (firstOnly && found.Count > 0)
					return;
			}
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = this.transformComponent; t != null; t = t.parent)
			{
				if (!t.owner.ActiveInTree())
					continue;
				T c = t.owner.GetComponent<T>();
				if (c != null)
					return c;
			}
			return default(T);
		}

		/// <summary>
		/// A message that nothing receives passes silently here; Unity logs a no-receiver error by
		/// default.
		/// </summary>
		public void SendMessage(string methodName)
		{
			foreach (Component c in this.components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.isDestroyed)
					continue;
				MethodInfo mi = MonoBehaviour.FindMethod(c.GetType(), methodName);
				if (mi != null)
					mi.Invoke(c, null);
			}
		}

		// A cube or sphere with a mesh, a renderer and a collider of its shape, as Unity makes them.
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			// Every shape but the sphere gets a box collider here; Unity gives capsules and
			// cylinders a capsule collider, planes and quads a mesh collider.
			if (type == PrimitiveType.Sphere)
				go.AddComponent<SphereCollider>();
			else
				go.AddComponent<BoxCollider>();
			return go;
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.gameObjects.ToArray())
			{
				if (go.isDestroyed || !go.activeInHierarchy)
					continue;
				// Compares the whole name, so "a/b" finds nothing here; Unity reads a slash as a
				// path through parents.
				if (go.name == name)
					return go;
			}
			return null;
		}
	}
}
