// Stands in for the references a Unity scene wires: blank objects for what no scene fills.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Placeholders
	{
		// One asset per ScriptableObject type, as a scene wires the same config asset wherever it is used.
		internal static readonly Dictionary<Type, ScriptableObject> scriptables = new Dictionary<Type, ScriptableObject>();

		// Set while the blanks of a scene object's saved form (Resources/Scene/...) are made.
		internal static bool sceneForm;

		// The blank object whose own blanks are being made.
		static Transform blank;

		// The places where the saved forms being read now will be copied, the nearest last.
		static readonly List<Transform> places = new List<Transform>();

		// Fills the stored fields of target as Unity's loader leaves them: each null Object reference gets a blank
		// placeholder (each type once along the path, so that it ends), null strings become "", null arrays and
		// lists empty, null [Serializable] class fields a fresh instance; then tells it that it is loaded.
		internal static void Fill(object target, List<Type> path, bool asAsset)
		{
			Transform owner = target is Component ? ((Component)target).transform : null;
			foreach (FieldInfo f in SerializedFields.Of(target.GetType(), true))
			{
				Type ft = f.FieldType;
				object v = f.GetValue(target);
				if (v != null)
				{
					if (v is IList)
					{
						Type et = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
						if (Placeholders.IsPlainData(et) && !et.IsValueType)
							foreach (object item in (IList)v)
								if (item != null)
									Placeholders.FillNested(item, et, path, asAsset);
					}
					else if (Placeholders.IsPlainData(ft))
					{
						Placeholders.FillNested(v, ft, path, asAsset);
						if (ft.IsValueType)
							f.SetValue(target, v);
					}
					continue;
				}
				if ((ft == typeof(Camera) || ft == typeof(Rigidbody)) && owner != null)
				{
					// A script that wires a camera or a body sits on it in the scene, and reads it from its own object.
					v = owner.gameObject.GetComponent(ft);
					if (v == null)
						v = owner.gameObject.AddComponent(ft);
				}
				else if (typeof(Component).IsAssignableFrom(ft) && path.Contains(ft) && owner != null)
					v = Placeholders.Above(target, owner, ft);
				else if (typeof(Object).IsAssignableFrom(ft))
					v = Placeholders.Make(ft, f.Name, path, asAsset || f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0, owner);
				else if (ft == typeof(string))
					v = "";
				else if (ft.IsArray)
					v = Array.CreateInstance(ft.GetElementType(), 0);
				else if (ft.IsGenericType)
					v = Activator.CreateInstance(ft);
				else if (!ft.IsAbstract && !path.Contains(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
				{
					v = Activator.CreateInstance(ft);
					path.Add(ft);
					Placeholders.Fill(v, path, asAsset);
					path.RemoveAt(path.Count - 1);
				}
				if (v != null)
					f.SetValue(target, v);
			}
			Placeholders.AfterDeserialize(target);
		}

		// A reference back to a type that wired this object: in a scene it is the object above that holds it.
		static Component Above(object target, Transform owner, Type t)
		{
			for (Transform tr = owner; tr != null; tr = tr.parent)
			{
				Component c = tr.gameObject.GetComponent(t);
				if (c != null && c != target)
					return c;
			}
			return null;
		}

		// A [Serializable] class or struct of the game's, whose own fields Unity loads.
		static bool IsPlainData(Type t)
		{
			return !typeof(Object).IsAssignableFrom(t) && !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !SerializedFields.IsStandIn(t);
		}

		static void FillNested(object value, Type t, List<Type> path, bool asAsset)
		{
			if (path.Contains(t))
				return;
			path.Add(t);
			Placeholders.Fill(value, path, asAsset);
			path.RemoveAt(path.Count - 1);
		}

		internal static void AfterDeserialize(object target)
		{
			ISerializationCallbackReceiver receiver = target as ISerializationCallbackReceiver;
			if (receiver == null)
				return;
			try
			{
				receiver.OnAfterDeserialize();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		// A blank object of type t: a component on a new GameObject (under owner in the scene, or an asset) with a
		// RectTransform, since a wired object is as often UI as not and a RectTransform serves as a Transform too;
		// a ScriptableObject from its data file in Resources (Resources/<TypeName>.json) or blank; art blank.
		internal static Object Make(Type t, string name, List<Type> path, bool asAsset, Transform owner)
		{
			if (t.IsAbstract || path.Contains(t) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject))
				return null;
			if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
			{
				// In a scene object's saved form, a wired scene object (not a prefab) belongs to it as its blanks do; a script of
				// the game's whose object holds a place where such a copy lands is that holder, as a scene wires the object above.
				bool own = asAsset && Placeholders.sceneForm && owner != null && name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) < 0;
				if (own && !SerializedFields.IsStandIn(t))
					for (int i = Placeholders.places.Count - 1; i >= 0; i--)
					{
						Component above = Placeholders.Above(null, Placeholders.places[i], t);
						if (above != null)
							return above;
					}
				// A scene object of a type whose saved form ships (Resources/Scene/<TypeName>.prefab.json) is a copy of it.
				GameObject saved = null;
				if (own)
					Placeholders.places.Add(owner);
				try
				{
					if (t != typeof(GameObject))
						saved = Resources.Load("Scene/" + t.Name, typeof(GameObject)) as GameObject;
				}
				finally
				{
					if (own)
						Placeholders.places.RemoveAt(Placeholders.places.Count - 1);
				}
				if (saved != null)
				{
					if (asAsset && !own)
						return saved.GetComponent(t);
					GameObject copy = (GameObject)Cloner.Clone(saved, owner);
					copy.name = name;
					return copy.GetComponent(t);
				}
				GameObject go = new GameObject(name);
				go.AddComponent(typeof(RectTransform));
				go.isAsset = asAsset;
				// A prefab that a scene object wires is its template beside it: a copy made under the prefab's parent lands there.
				// In a scene object's saved form, and in a blank template, the blanks belong to it, so that each copy has its own.
				if (owner != null && (!owner.gameObject.inAsset || Placeholders.sceneForm || owner == Placeholders.blank))
					go.transform.SetParent(owner, false);
				if (t == typeof(GameObject))
					return go;
				Component c = typeof(Transform).IsAssignableFrom(t) ? go.transform : go.AddComponent(t);
				// A renderer in a scene draws with a material.
				if (c is Renderer)
					((Renderer)c).sharedMaterial = (Material)Placeholders.Make(typeof(Material), name, path, true, null);
				path.Add(t);
				Transform outer = Placeholders.blank;
				Placeholders.blank = go.transform;
				try
				{
					Placeholders.Fill(c, path, asAsset);
				}
				finally
				{
					Placeholders.blank = outer;
				}
				path.RemoveAt(path.Count - 1);
				return c;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(t))
			{
				ScriptableObject so;
				if (!Placeholders.scriptables.TryGetValue(t, out so))
				{
					so = (ScriptableObject)Resources.Load(t.Name, t);
					if (so == null)
					{
						so = (ScriptableObject)Activator.CreateInstance(t, true);
						so.name = t.Name;
						path.Add(t);
						Placeholders.Fill(so, path, true);
						path.RemoveAt(path.Count - 1);
					}
					Placeholders.scriptables[t] = so;
				}
				return so;
			}
			if (t.GetConstructor(Type.EmptyTypes) == null)
				return null;
			Object art = (Object)Activator.CreateInstance(t);
			art.name = name;
			return art;
		}
	}
}
