// Stands in for Unity's Instantiate: copies an object, or a GameObject with its components and children,
// pointing references inside the copy at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		sealed class ByReference : IEqualityComparer<object>
		{
			public new bool Equals(object x, object y)
			{
				return ReferenceEquals(x, y);
			}

			public int GetHashCode(object obj)
			{
				return RuntimeHelpers.GetHashCode(obj);
			}
		}

		internal static Object Clone(Object original, Transform parent)
		{
			return Cloner.Clone(original, parent, false, Vector3.zero, Quaternion.identity);
		}

		internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			Dictionary<object, object> map = new Dictionary<object, object>(new ByReference());
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (go == null && comp == null)
			{
				Object copy = (Object)Cloner.NewInstance(original.GetType());
				map[original] = copy;
				Cloner.CopyFields(original, copy, map);
				Placeholders.AfterDeserialize(copy);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject source = go ?? comp.owner;
			Engine.loading++;
			GameObject root;
			try
			{
				root = Cloner.CloneTree(source, map);
				root.name = source.name + "(Clone)";
				foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
				{
					if (pair.Key is Component && !(pair.Key is Transform))
					{
						Cloner.CopyFields(pair.Key, pair.Value, map);
						Placeholders.AfterDeserialize(pair.Value);
					}
				}
				if (parent != null)
					root.transform.SetParent(parent, false);
				if (placed)
				{
					root.transform.position = position;
					root.transform.rotation = rotation;
				}
			}
			finally
			{
				Engine.loading--;
			}
			Engine.RefreshTree(root);
			return go != null ? (Object)root : (Object)map[comp];
		}

		static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(source.name);
			map[source] = copy;
			copy.activeSelfFlag = source.activeSelfFlag;
			copy.tag = source.tag;
			copy.layer = source.layer;
			if (source.transform is RectTransform)
				copy.AddComponent(typeof(RectTransform));
			copy.transform.CopyLocal(source.transform);
			map[source.transform] = copy.transform;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.isDestroyed)
					continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.owner = copy;
				copy.components.Add(cc);
				map[c] = cc;
				if (c is Behaviour)
					((Behaviour)cc).enabled = ((Behaviour)c).enabled;
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject childCopy = Cloner.CloneTree(child.owner, map);
				childCopy.transform.parentTransform = copy.transform;
				copy.transform.children.Add(childCopy.transform);
			}
			return copy;
		}

		static object NewInstance(Type t)
		{
			if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(t, true);
			return RuntimeHelpers.GetUninitializedObject(t);
		}

		// Copies what Unity would: every field of the stand-in's own types, the stored fields of a script's.
		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			Type t = from.GetType();
			foreach (FieldInfo f in SerializedFields.Of(t, !SerializedFields.IsStandIn(t)))
				f.SetValue(to, Cloner.CopyValue(f.GetValue(from), map));
		}

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null)
				return null;
			Type t = v.GetType();
			if (v is Object)
			{
				object mapped;
				return map.TryGetValue(v, out mapped) ? mapped : v;
			}
			if (v is Delegate)
				return null;
			if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType)
				return v;
			object done;
			if (map.TryGetValue(v, out done))
				return done;
			if (t.IsArray)
			{
				Array a = (Array)v;
				Array copy = (Array)a.Clone();
				map[v] = copy;
				if (!t.GetElementType().IsValueType)
					for (int i = 0; i < a.Length; i++)
						copy.SetValue(Cloner.CopyValue(a.GetValue(i), map), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				map[v] = list;
				foreach (object item in (IList)v)
				{
					object c = Cloner.CopyValue(item, map);
					if (c != null || !(item is Delegate))
						list.Add(c);
				}
				return list;
			}
			if (t.Namespace != null && t.Namespace.StartsWith("System"))
			{
				// A .NET collection: a copy of its own, holding the same items.
				foreach (Type i in t.GetInterfaces())
				{
					if (i.IsGenericType && (i.GetGenericTypeDefinition() == typeof(IDictionary<,>) || i.GetGenericTypeDefinition() == typeof(IEnumerable<>)))
					{
						ConstructorInfo ci = t.GetConstructor(new Type[] { i });
						if (ci != null)
							return ci.Invoke(new object[] { v });
					}
				}
				return v;
			}
			if (t.IsSerializable || SerializedFields.IsStandIn(t))
			{
				object copy = Cloner.NewInstance(t);
				map[v] = copy;
				Cloner.CopyFields(v, copy, map);
				return copy;
			}
			return v;
		}
	}
}
