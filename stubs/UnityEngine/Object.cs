// Stands in for Unity's engine: the base of every engine object (identity, cloning, destruction, lookup).
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		static int lastInstanceId;

		readonly int instanceId = Interlocked.Increment(ref Object.lastInstanceId);
		string objectName = "";
		internal bool isDestroyed;

		public virtual string name
		{
			get { return this.objectName; }
			set { this.objectName = value; }
		}

		public int GetInstanceID()
		{
			return this.instanceId;
		}

		public override string ToString()
		{
			return this.name + " (" + this.GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null)
				return false;
			return this == o;
		}

		public override int GetHashCode()
		{
			return this.instanceId;
		}

		static bool IsNull(Object o)
		{
			return (object)o == null || o.isDestroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xn = Object.IsNull(x);
			bool yn = Object.IsNull(y);
			if (xn || yn)
				return xn && yn;
			return (object)x == (object)y;
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return !Object.IsNull(exists);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Clone(original, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Cloner.Clone(original, parent);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			Object copy = Cloner.Clone(original, parent, true, position, rotation);
			return (T)copy;
		}

		public static void Destroy(Object obj)
		{
			if (Object.IsNull(obj))
				return;
			Engine.pendingDestroys.Add(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			Engine.DestroyNow(obj);
		}

		/// <summary>
		/// The body is empty, so the object is not kept across scene loads as Unity keeps it.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (Object o in Engine.SceneObjects(typeof(T)))
				return (T)o;
			return null;
		}
	}
}
