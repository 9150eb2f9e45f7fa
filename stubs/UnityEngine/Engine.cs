// Stands in for Unity's player loop: the scene root, the frame loop and the input device that host/ and tests drive.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal sealed class Invocation
		{
			public readonly MonoBehaviour owner;
			public readonly string methodName;
			public readonly float dueTime;

			public Invocation(MonoBehaviour owner, string methodName, float dueTime)
			{
				this.owner = owner;
				this.methodName = methodName;
				this.dueTime = dueTime;
			}
		}

		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal static readonly List<Object> pendingDestroys = new List<Object>();
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double lastFrameClock;
		static float fixedTimeDebt;
		internal static int loading;
		static bool quitDone;
		static bool initialized;
		static bool destroyedSinceCompact;

		// Seconds each frame lasts; 0 takes the real time since the last frame instead.
		public static float frameDeltaTime;

		// Set by Application.Quit; the frame that sees it ends the scene and host/ stops calling RunFrame.
		public static bool quitRequested { get; internal set; }

		internal static float realtimeSinceStartup
		{
			get { return (float)Engine.clock.Elapsed.TotalSeconds; }
		}

		// Creates a scene root object with the component of that type, the way a loaded scene brings it up:
		// its Object fields that the scene would wire get blank placeholders before Awake.
		public static Component LoadSceneObject(Type type)
		{
			return Engine.LoadSceneObject(type.Name, "Untagged", type).GetComponent(type);
		}

		// A scene root object that holds several components (the main camera with its scripts), tagged as in the scene.
		public static GameObject LoadSceneObject(string name, string tag, params Type[] types)
		{
			if (!Engine.initialized)
			{
				Type game = Array.Find(types, t => t.Assembly != typeof(Engine).Assembly);
				if (game != null)
				{
					Engine.initialized = true;
					Engine.RunInitializers(game.Assembly);
				}
			}
			// A scene object whose saved form ships (Resources/Scene/<name>.prefab.json) comes from it, with its
			// children and the references between them.
			GameObject saved = Resources.Load("Scene/" + name, typeof(GameObject)) as GameObject;
			if (saved != null)
			{
				saved.tag = tag;
				GameObject copy = (GameObject)Cloner.Clone(saved, null);
				copy.name = name;
				return copy;
			}
			GameObject go;
			Engine.loading++;
			try
			{
				go = new GameObject(name);
				go.tag = tag;
				foreach (Type type in types)
				{
					Component c = go.AddComponent(type);
					Placeholders.Fill(c, new List<Type> { type }, false);
				}
			}
			finally
			{
				Engine.loading--;
			}
			Engine.RefreshTree(go);
			return go;
		}

		// Runs the static methods marked [RuntimeInitializeOnLoadMethod] in the scene's assembly, as Unity does before its first scene.
		static void RunInitializers(Assembly assembly)
		{
			foreach (Type t in assembly.GetTypes())
			{
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!mi.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false))
						continue;
					try
					{
						mi.Invoke(null, null);
					}
					catch (TargetInvocationException e)
					{
						Debug.LogException(e.InnerException ?? e);
					}
				}
			}
		}

		public static T LoadSceneObject<T>() where T : Component
		{
			return (T)Engine.LoadSceneObject(typeof(T));
		}

		public static void PressKey(KeyCode key)
		{
			Input.Press(key);
		}

		public static void ReleaseKey(KeyCode key)
		{
			Input.Release(key);
		}

		public static void MoveMouse(Vector3 position)
		{
			Input.mousePositionValue = position;
		}

		public static void ScrollMouse(float amount)
		{
			Input.scrollPending += amount;
		}

		// Types text on the keyboard ("\n" for Return, "\b" for Backspace), for the focused text control of the next frame.
		public static void TypeText(string text)
		{
			Input.typedPending += text;
		}

		// Runs one frame: Start for new scripts, FixedUpdate and the bodies' moves at the fixed step, Update, Invoke and coroutines,
		// LateUpdate, the canvases placed before the cameras render, OnGUI, then the end of the frame with pending destroys; a
		// requested quit then ends the scene.
		public static void RunFrame()
		{
			double now = Engine.clock.Elapsed.TotalSeconds;
			float dt = Engine.frameDeltaTime > 0f ? Engine.frameDeltaTime : Mathf.Min((float)(now - Engine.lastFrameClock), Time.maximumDeltaTime);
			Engine.lastFrameClock = now;
			Time.BeginFrame(dt);
			Input.BeginFrame();
			// What was destroyed between frames (by the host or a test) is gone before this frame's
			// messages, as Unity removes a destroyed object before the frame it was destroyed in renders.
			Engine.RunDestroys();

			Engine.RunStarts();
			Engine.fixedTimeDebt += Time.deltaTime;
			while (Engine.fixedTimeDebt >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
			{
				Engine.fixedTimeDebt -= Time.fixedDeltaTime;
				Time.inFixedStep = true;
				for (int i = 0, n = Engine.Snapshot(); i < n; i++)
					if (Engine.round[i].live && Engine.round[i].started)
						Engine.round[i].Send(Engine.round[i].messages.fixedUpdate);
				Physics.Step(Time.fixedDeltaTime);
				Time.inFixedStep = false;
			}
			Engine.RunStarts();
			for (int i = 0, n = Engine.Snapshot(); i < n; i++)
				if (Engine.round[i].live && Engine.round[i].started)
					Engine.round[i].Send(Engine.round[i].messages.update);
			Engine.RunInvokes();
			Engine.RunCoroutines();
			for (int i = 0, n = Engine.Snapshot(); i < n; i++)
				if (Engine.round[i].live && Engine.round[i].started)
					Engine.round[i].Send(Engine.round[i].messages.lateUpdate);
			Canvas.PlaceAll();
			// Each enabled camera renders (drawing nothing), and the scripts on it hear that it has.
			for (int i = 0, n = Engine.Snapshot(); i < n; i++)
			{
				if (Engine.round[i].live && Engine.round[i].started && Engine.round[i].messages.onPostRender != null)
				{
					Camera camera = Engine.round[i].GetComponent<Camera>();
					if (camera != null && camera.enabled)
						Engine.round[i].Send(Engine.round[i].messages.onPostRender);
				}
			}
			for (int i = 0, n = Engine.Snapshot(); i < n; i++)
			{
				if (Engine.round[i].live && Engine.round[i].started && Engine.round[i].messages.onGUI != null)
				{
					GUI.Begin();
					Engine.round[i].Send(Engine.round[i].messages.onGUI);
				}
			}
			Engine.RunDestroys();
			if (Engine.quitRequested && !Engine.quitDone)
			{
				Engine.quitDone = true;
				foreach (MonoBehaviour b in Engine.behaviours.ToArray())
					b.Send(b.messages.onApplicationQuit);
				Engine.DestroyAll();
			}
		}

		// The behaviours as they stand when a round of messages begins (those that come or go during it wait for the
		// next), copied into one buffer that every round reuses: a scene's scripts are many and the rounds run each frame.
		static MonoBehaviour[] round = new MonoBehaviour[0];

		static int Snapshot()
		{
			int n = Engine.behaviours.Count;
			if (Engine.round.Length < n)
				Engine.round = new MonoBehaviour[n * 2];
			Engine.behaviours.CopyTo(Engine.round);
			return n;
		}

		// Ends the scene (OnDisable and OnDestroy for every object) and starts time, input, the frame loop and loaded assets afresh.
		public static void Reset()
		{
			Engine.DestroyAll();
			Engine.gameObjects.Clear();
			Engine.behaviours.Clear();
			Engine.pendingStarts.Clear();
			Engine.coroutines.Clear();
			Engine.invokes.Clear();
			Engine.pendingDestroys.Clear();
			Physics.colliders.Clear();
			Physics.bodies.Clear();
			Canvas.all.Clear();
			Engine.fixedTimeDebt = 0f;
			Engine.quitRequested = false;
			Engine.quitDone = false;
			Engine.initialized = false;
			Placeholders.scriptables.Clear();
			Resources.loaded.Clear();
			Engine.lastFrameClock = Engine.clock.Elapsed.TotalSeconds;
			Time.Reset();
			Input.ResetInputAxes();
		}

		// The roots go in the reverse of the order they came, so an object outlives the ones that came after it.
		static void DestroyAll()
		{
			GameObject[] all = Engine.gameObjects.ToArray();
			Array.Reverse(all);
			foreach (GameObject go in all)
				if (!go.isDestroyed && !go.isAsset && go.transform.parentTransform == null)
					Engine.DestroyNow(go);
			Engine.pendingDestroys.Clear();
			Engine.Compact();
		}

		static void RunStarts()
		{
			while (Engine.pendingStarts.Count > 0)
			{
				MonoBehaviour[] batch = Engine.pendingStarts.ToArray();
				Engine.pendingStarts.Clear();
				foreach (MonoBehaviour b in batch)
				{
					if (b.started || b.isDestroyed)
						continue;
					if (!b.live)
					{
						continue;
					}
					b.started = true;
					b.Send(b.messages.start);
				}
			}
		}

		static void RunInvokes()
		{
			foreach (Invocation inv in Engine.invokes.ToArray())
			{
				if (inv.dueTime > Time.time)
					continue;
				Engine.invokes.Remove(inv);
				if (inv.owner.isDestroyed)
					continue;
				MethodInfo mi = MonoBehaviour.FindMethod(inv.owner.GetType(), inv.methodName);
				if (mi != null)
					inv.owner.Send(mi);
			}
		}

		static void RunCoroutines()
		{
			foreach (Coroutine c in Engine.coroutines.ToArray())
			{
				if (!c.done && !c.owner.isDestroyed && c.Ready())
					c.Step();
				if (c.done || c.owner.isDestroyed)
					Engine.coroutines.Remove(c);
			}
		}

		static void RunDestroys()
		{
			while (Engine.pendingDestroys.Count > 0)
			{
				Object[] batch = Engine.pendingDestroys.ToArray();
				Engine.pendingDestroys.Clear();
				foreach (Object o in batch)
					Engine.DestroyNow(o);
			}
			Engine.Compact();
		}

		// Brings a script's state in line with its object's: Awake once the object is active, OnEnable and
		// OnDisable as it comes and goes, Start queued for its first frame.
		internal static void RefreshBehaviour(Behaviour behaviour)
		{
			MonoBehaviour b = behaviour as MonoBehaviour;
			if (b == null || b.isDestroyed || Engine.loading > 0)
				return;
			if (b.messages == null)
				b.messages = MonoBehaviour.MessagesOf(b.GetType());
			bool active = b.owner.activeInHierarchy;
			if (active && !b.awoken)
			{
				b.awoken = true;
				// Scripts get their messages by DefaultExecutionOrder, those of one order in the order they woke.
				int order = Engine.OrderOf(b);
				int at = Engine.behaviours.Count;
				while (at > 0 && Engine.OrderOf(Engine.behaviours[at - 1]) > order)
					at--;
				Engine.behaviours.Insert(at, b);
				b.Send(b.messages.awake);
				if (b.isDestroyed)
					return;
				active = b.owner.activeInHierarchy;
			}
			bool live = active && b.enabled && b.awoken;
			if (live != b.live)
			{
				b.live = live;
				if (live)
				{
					b.Send(b.messages.onEnable);
					if (!b.started)
						Engine.pendingStarts.Add(b);
				}
				else
				{
					b.Send(b.messages.onDisable);
				}
			}
			if (!active)
				Engine.coroutines.RemoveAll(c => c.owner == (object)b);
		}

		static int OrderOf(MonoBehaviour b)
		{
			DefaultExecutionOrder attr = (DefaultExecutionOrder)Attribute.GetCustomAttribute(b.GetType(), typeof(DefaultExecutionOrder));
			return attr == null ? 0 : attr.order;
		}

		internal static void RefreshTree(GameObject go)
		{
			if (Engine.loading > 0 || go.isDestroyed)
				return;
			foreach (Component c in go.components.ToArray())
				if (c is Behaviour)
					Engine.RefreshBehaviour((Behaviour)c);
			foreach (Transform child in go.transform.children.ToArray())
				Engine.RefreshTree(child.owner);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
				return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				List<GameObject> tree = new List<GameObject>();
				Engine.CollectTree(go, tree);
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray())
						Engine.DisableForDestroy(c);
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour && ((MonoBehaviour)c).awoken)
							((MonoBehaviour)c).Send(((MonoBehaviour)c).messages.onDestroy);
				if (go.transform.parentTransform != null)
					go.transform.parentTransform.children.Remove(go.transform);
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.components)
						Engine.Forget(c);
					g.isDestroyed = true;
				}
				Engine.destroyedSinceCompact = true;
				return;
			}
			Component comp = obj as Component;
			if (comp != null)
			{
				if (comp is Transform)
					return;
				Engine.DisableForDestroy(comp);
				if (comp is MonoBehaviour && ((MonoBehaviour)comp).awoken)
					((MonoBehaviour)comp).Send(((MonoBehaviour)comp).messages.onDestroy);
				comp.owner.components.Remove(comp);
				Engine.Forget(comp);
				return;
			}
			obj.isDestroyed = true;
		}

		static void CollectTree(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.transform.children)
				Engine.CollectTree(child.owner, tree);
		}

		static void DisableForDestroy(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && b.live)
			{
				b.live = false;
				b.Send(b.messages.onDisable);
			}
		}

		static void Forget(Component c)
		{
			c.isDestroyed = true;
			Engine.destroyedSinceCompact = true;
		}

		// Drops destroyed objects and scripts from the engine's lists in one pass, so a large scene ends in linear time.
		static void Compact()
		{
			if (!Engine.destroyedSinceCompact)
				return;
			Engine.destroyedSinceCompact = false;
			Engine.gameObjects.RemoveAll(g => g.isDestroyed);
			Engine.behaviours.RemoveAll(b => b.isDestroyed);
			Physics.colliders.RemoveAll(c => c.isDestroyed);
			Physics.bodies.RemoveAll(b => b.isDestroyed);
			Engine.coroutines.RemoveAll(x => x.owner.isDestroyed);
			Engine.invokes.RemoveAll(x => x.owner.isDestroyed);
		}

		// The components of a type on active objects of the scene, for FindObjectOfType.
		internal static IEnumerable<Object> SceneObjects(Type type)
		{
			foreach (GameObject go in Engine.gameObjects.ToArray())
			{
				if (!go.activeInHierarchy)
					continue;
				foreach (Component c in go.components)
					if (!c.isDestroyed && type.IsInstanceOfType(c))
						yield return c;
			}
		}
	}
}
