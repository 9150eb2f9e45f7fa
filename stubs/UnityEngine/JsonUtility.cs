// Stands in for Unity's JsonUtility: JSON of an object's stored fields (public or [SerializeField]).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		/// <summary>
		/// A null object throws here; Unity's ToJson returns an empty string.
		/// </summary>
		public static string ToJson(object obj)
		{
			if (obj is ISerializationCallbackReceiver)
				((ISerializationCallbackReceiver)obj).OnBeforeSerialize();
			using (MemoryStream ms = new MemoryStream())
			{
				using (Utf8JsonWriter w = new Utf8JsonWriter(ms))
					JsonUtility.WriteObject(w, obj);
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		/// <summary>
		/// A component type is made with new here; Unity's FromJson refuses MonoBehaviour and
		/// ScriptableObject types.
		/// </summary>
		public static T FromJson<T>(string json)
		{
			T result;
			using (JsonDocument doc = JsonDocument.Parse(json))
				result = (T)JsonUtility.ReadValue(doc.RootElement, typeof(T));
			Placeholders.AfterDeserialize(result);
			return result;
		}

		static void WriteObject(Utf8JsonWriter w, object obj)
		{
			w.WriteStartObject();
			foreach (FieldInfo f in SerializedFields.Of(obj.GetType(), true))
			{
				w.WritePropertyName(f.Name);
				JsonUtility.WriteValue(w, f.GetValue(obj), f.FieldType);
			}
			w.WriteEndObject();
		}

		static void WriteValue(Utf8JsonWriter w, object v, Type t)
		{
			if (typeof(Object).IsAssignableFrom(t))
			{
				w.WriteStartObject();
				w.WriteNumber("instanceID", v == null ? 0 : ((Object)v).GetInstanceID());
				w.WriteEndObject();
			}
			else if (t == typeof(string))
				w.WriteStringValue((string)v ?? "");
			else if (t == typeof(bool))
				w.WriteBooleanValue((bool)v);
			else if (t.IsEnum)
				w.WriteNumberValue(Convert.ToInt64(v));
			else if (t == typeof(float))
				w.WriteNumberValue((float)v);
			else if (t == typeof(double))
				w.WriteNumberValue((double)v);
			else if (t == typeof(ulong))
				w.WriteNumberValue((ulong)v);
			else if (t.IsPrimitive)
				w.WriteNumberValue(Convert.ToInt64(v));
			else if (t.IsArray || v is IList)
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				w.WriteStartArray();
				if (v != null)
					foreach (object item in (IList)v)
						JsonUtility.WriteValue(w, item, et);
				w.WriteEndArray();
			}
			else
				JsonUtility.WriteObject(w, v ?? Activator.CreateInstance(t));
		}

		// Sets the stored fields of target that the JSON object names;
		// on the stand-in's own types a settable property of that name serves too.
		internal static void Populate(object target, JsonElement obj)
		{
			Type type = target.GetType();
			foreach (JsonProperty p in obj.EnumerateObject())
			{
				FieldInfo field = SerializedFields.Named(type, p.Name);
				if (field != null)
				{
					field.SetValue(target, JsonUtility.ReadValue(p.Value, field.FieldType));
					continue;
				}
				PropertyInfo prop = SerializedFields.IsStandIn(type) ? type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public) : null;
				if (prop != null && prop.CanWrite)
					prop.SetValue(target, JsonUtility.ReadValue(p.Value, prop.PropertyType));
			}
		}

		internal static object ReadValue(JsonElement e, Type t)
		{
			if (e.ValueKind == JsonValueKind.Null)
				return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (typeof(Object).IsAssignableFrom(t))
			{
				// A string names the asset by its path in Resources, or within the prefab being read when it starts with "/"
				// ("/a/b:Type" names that component of the object, for a field that holds any component);
				// an asset that ships no file is a blank placeholder.
				if (e.ValueKind == JsonValueKind.String && e.GetString().StartsWith("/") && Resources.building != null)
				{
					string path = e.GetString().Substring(1);
					int colon = path.IndexOf(':');
					if (colon >= 0)
					{
						t = Resources.ComponentType(path.Substring(colon + 1));
						path = path.Substring(0, colon);
					}
					Transform found = path.Length == 0 ? Resources.building : Resources.building.Find(path);
					if (found == null)
						throw new InvalidDataException("No object " + e.GetString() + " in " + Resources.building.name);
					if (t == typeof(GameObject))
						return found.gameObject;
					return typeof(Transform).IsAssignableFrom(t) ? found : found.gameObject.GetComponent(t);
				}
				Object asset = e.ValueKind == JsonValueKind.String ? Resources.Load(e.GetString(), t) : null;
				return asset != null ? asset : Placeholders.Make(t, e.ValueKind == JsonValueKind.String ? e.GetString() : t.Name, new List<Type>(), true, null);
			}
			if (t == typeof(string))
				return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (t.IsEnum)
				return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
			if (t == typeof(bool))
				return e.GetBoolean();
			if (t == typeof(float))
				return e.GetSingle();
			if (t == typeof(double))
				return e.GetDouble();
			if (t == typeof(ulong))
				return e.GetUInt64();
			if (t.IsPrimitive)
				return Convert.ChangeType(e.GetInt64(), t);
			if (t.IsArray)
			{
				Type et = t.GetElementType();
				Array a = Array.CreateInstance(et, e.GetArrayLength());
				int i = 0;
				foreach (JsonElement item in e.EnumerateArray())
					a.SetValue(JsonUtility.ReadValue(item, et), i++);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (JsonElement item in e.EnumerateArray())
					list.Add(JsonUtility.ReadValue(item, t.GetGenericArguments()[0]));
				return list;
			}
			object obj = Activator.CreateInstance(t, true);
			JsonUtility.Populate(obj, e);
			return obj;
		}
	}
}
