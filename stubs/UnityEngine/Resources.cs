// Stands in for Unity's Resources: assets loaded by path from the Resources folder beside the program.
// <path>.prefab.json is a GameObject ({"name", "active", "components": [{"type", "fields"}], "children"}), <path>.json a
// ScriptableObject's stored fields, <path>.txt / .bytes / .json a TextAsset; art (sprites, textures, materials,
// meshes, sounds...) has no file and loads as a blank object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		// The assets being read now.
		static readonly HashSet<string> reading = new HashSet<string>();
		static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();

		static string Root
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
		}

		public static T Load<T>(string path) where T : Object
		{
			return Resources.Load(path, typeof(T)) as T;
		}

		public static Object Load(string path)
		{
			return Resources.Load(path, typeof(Object));
		}

		internal static Object Load(string path, Type type)
		{
			string key = type.FullName + "|" + path;
			Object obj;
			if (Resources.loaded.TryGetValue(key, out obj) && obj != null)
				return obj;
			// An asset that, through the blanks it wires, asks for itself while it is being read is not there yet.
			if (!Resources.reading.Add(key))
				return null;
			try
			{
				obj = Resources.Find(path, type);
			}
			finally
			{
				Resources.reading.Remove(key);
			}
			Resources.loaded[key] = obj;
			return obj;
		}

		static Object Find(string path, Type type)
		{
			string file = Path.Combine(Resources.Root, path);
			if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				if (File.Exists(file + ".prefab.json"))
				{
					GameObject go = Resources.LoadPrefab(file + ".prefab.json");
					if (type == typeof(Object) || type == typeof(GameObject))
						return go;
					return go.GetComponent(type);
				}
				if (type != typeof(Object))
					return null;
			}
			if (type == typeof(Object) || type == typeof(TextAsset))
			{
				foreach (string ext in new string[] { ".txt", ".bytes", ".json" })
				{
					if (File.Exists(file + ext))
					{
						TextAsset text = new TextAsset(File.ReadAllBytes(file + ext));
						text.name = Path.GetFileName(path);
						return text;
					}
				}
				return null;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				if (!File.Exists(file + ".json"))
					return null;
				ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
				so.name = Path.GetFileName(path);
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllBytes(file + ".json")))
					JsonUtility.Populate(so, doc.RootElement);
				Placeholders.Fill(so, new List<Type> { type }, true);
				return so;
			}
			return Placeholders.Make(type, Path.GetFileName(path), new List<Type>(), true, null);
		}

		// While a prefab's fields are read: its root, for the fields that name an object of the prefab by its path ("/" the root, "/a/b" below it).
		internal static Transform building;

		static GameObject LoadPrefab(string file)
		{
			List<Component> made = new List<Component>();
			List<KeyValuePair<Component, JsonElement>> fields = new List<KeyValuePair<Component, JsonElement>>();
			GameObject root;
			Engine.loading++;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllBytes(file)))
				{
					root = Resources.Build(doc.RootElement, null, made, fields);
					root.isAsset = true;
					Resources.building = root.transform;
					try
					{
						foreach (KeyValuePair<Component, JsonElement> pair in fields)
							JsonUtility.Populate(pair.Key, pair.Value);
					}
					finally
					{
						Resources.building = null;
					}
				}
				bool outer = Placeholders.sceneForm;
				Placeholders.sceneForm = Path.GetFullPath(file).StartsWith(Path.Combine(Resources.Root, "Scene") + Path.DirectorySeparatorChar);
				try
				{
					foreach (Component c in made)
						Placeholders.Fill(c, new List<Type> { c.GetType() }, true);
				}
				finally
				{
					Placeholders.sceneForm = outer;
				}
			}
			finally
			{
				Engine.loading--;
			}
			return root;
		}

		static GameObject Build(JsonElement e, Transform parent, List<Component> made, List<KeyValuePair<Component, JsonElement>> fields)
		{
			JsonElement part;
			GameObject go = new GameObject(e.TryGetProperty("name", out part) ? part.GetString() : "GameObject");
			if (parent != null)
				go.transform.SetParent(parent, false);
			if (e.TryGetProperty("active", out part))
				go.activeSelfFlag = part.GetBoolean();
			if (e.TryGetProperty("components", out part))
			{
				foreach (JsonElement ce in part.EnumerateArray())
				{
					Type t = Resources.ComponentType(ce.GetProperty("type").GetString());
					Component c = t == typeof(Transform) ? go.transform : (go.GetComponent(t) ?? go.AddComponent(t));
					JsonElement values;
					if (ce.TryGetProperty("fields", out values))
						fields.Add(new KeyValuePair<Component, JsonElement>(c, values.Clone()));
					if (!(c is Transform))
						made.Add(c);
				}
			}
			if (e.TryGetProperty("children", out part))
				foreach (JsonElement child in part.EnumerateArray())
					Resources.Build(child, go.transform, made, fields);
			return go;
		}

		// A component type by its name (or full name) in any loaded assembly.
		internal static Type ComponentType(string name)
		{
			Type t;
			if (Resources.componentTypes.TryGetValue(name, out t))
				return t;
			foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = asm.GetTypes();
				}
				catch (System.Reflection.ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type candidate in types)
				{
					if (candidate == null)
						continue;
					if ((candidate.Name == name || candidate.FullName == name) && typeof(Component).IsAssignableFrom(candidate))
					{
						Resources.componentTypes[name] = candidate;
						return candidate;
					}
				}
			}
			throw new InvalidDataException("No component type " + name);
		}
	}
}
