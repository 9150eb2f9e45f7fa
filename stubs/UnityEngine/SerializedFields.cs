// Stands in for Unity's serializer: which fields of a type Unity stores (public or [SerializeField], of a storable type).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class SerializedFields
	{
		static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, Dictionary<string, FieldInfo>> byName = new Dictionary<Type, Dictionary<string, FieldInfo>>();

		// The engine's own base classes, whose state is not a script's data.
		internal static bool IsEngineBase(Type t)
		{
			return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject) || t == typeof(ValueType);
		}

		internal static bool IsStandIn(Type t)
		{
			return t.Assembly == typeof(Object).Assembly;
		}

		// Every instance field below the engine's base classes; with serializedOnly, just those Unity stores.
		internal static FieldInfo[] Of(Type type, bool serializedOnly)
		{
			if (!serializedOnly)
				return SerializedFields.Collect(type, false);
			FieldInfo[] fields;
			if (!SerializedFields.cache.TryGetValue(type, out fields))
			{
				fields = SerializedFields.Collect(type, true);
				SerializedFields.cache[type] = fields;
			}
			return fields;
		}

		// A stored field of the type by name, or null.
		internal static FieldInfo Named(Type type, string name)
		{
			Dictionary<string, FieldInfo> fields;
			if (!SerializedFields.byName.TryGetValue(type, out fields))
			{
				fields = new Dictionary<string, FieldInfo>();
				foreach (FieldInfo f in SerializedFields.Of(type, true))
					if (!fields.ContainsKey(f.Name))
						fields[f.Name] = f;
				SerializedFields.byName[type] = fields;
			}
			FieldInfo found;
			return fields.TryGetValue(name, out found) ? found : null;
		}

		static FieldInfo[] Collect(Type type, bool serializedOnly)
		{
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && !SerializedFields.IsEngineBase(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (serializedOnly && !SerializedFields.IsSerialized(f))
						continue;
					list.Add(f);
				}
			}
			return list.ToArray();
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
				return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
				return false;
			return SerializedFields.IsStorable(f.FieldType);
		}

		internal static bool IsStorable(Type t)
		{
			if (t.IsArray)
				return t.GetArrayRank() == 1 && SerializedFields.IsStorableElement(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return SerializedFields.IsStorableElement(t.GetGenericArguments()[0]);
			return SerializedFields.IsStorableElement(t);
		}

		static bool IsStorableElement(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray || t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t))
				return false;
			if (SerializedFields.IsStandIn(t) && t.IsValueType)
				return true;
			return t.IsSerializable;
		}
	}
}
