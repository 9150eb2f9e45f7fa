// Stands in for Unity's engine: the base of scripts, whose messages the frame loop (Engine) sends.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		// The messages a script type answers, found by name on its private and public instance methods.
		internal sealed class Messages
		{
			public MethodInfo awake;
			public MethodInfo onEnable;
			public MethodInfo start;
			public MethodInfo fixedUpdate;
			public MethodInfo update;
			public MethodInfo lateUpdate;
			public MethodInfo onPostRender;
			public MethodInfo onGUI;
			public MethodInfo onDisable;
			public MethodInfo onDestroy;
			public MethodInfo onApplicationQuit;
		}

		static readonly Dictionary<Type, Messages> messagesByType = new Dictionary<Type, Messages>();

		internal bool awoken;
		internal bool live;
		internal bool started;
		internal Messages messages;

		internal static Messages MessagesOf(Type type)
		{
			Messages m;
			if (!MonoBehaviour.messagesByType.TryGetValue(type, out m))
			{
				m = new Messages();
				m.awake = MonoBehaviour.FindMessage(type, "Awake");
				m.onEnable = MonoBehaviour.FindMessage(type, "OnEnable");
				m.start = MonoBehaviour.FindMessage(type, "Start");
				m.fixedUpdate = MonoBehaviour.FindMessage(type, "FixedUpdate");
				m.update = MonoBehaviour.FindMessage(type, "Update");
				m.lateUpdate = MonoBehaviour.FindMessage(type, "LateUpdate");
				m.onPostRender = MonoBehaviour.FindMessage(type, "OnPostRender");
				m.onGUI = MonoBehaviour.FindMessage(type, "OnGUI");
				m.onDisable = MonoBehaviour.FindMessage(type, "OnDisable");
				m.onDestroy = MonoBehaviour.FindMessage(type, "OnDestroy");
				m.onApplicationQuit = MonoBehaviour.FindMessage(type, "OnApplicationQuit");
				MonoBehaviour.messagesByType[type] = m;
			}
			return m;
		}

		static MethodInfo FindMessage(Type type, string name)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo mi = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (mi != null)
					return mi;
			}
			return null;
		}

		// Calls a message and logs what it throws, as Unity does, so one script does not stop the frame.
		internal void Send(MethodInfo message)
		{
			if (message == null)
				return;
			try
			{
				message.Invoke(this, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!this.owner.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + this.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			Engine.coroutines.Add(c);
			c.Step();
			return c;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo mi = MonoBehaviour.FindMethod(this.GetType(), methodName);
			// A name with no matching method leaves mi null and throws here; Unity logs that the
			// coroutine couldn't be started instead.
			return this.StartCoroutine((IEnumerator)mi.Invoke(this, null));
		}

		public void Invoke(string methodName, float time)
		{
			Engine.invokes.Add(new Engine.Invocation(this, methodName, Time.time + time));
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				MethodInfo mi = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (mi != null)
					return mi;
			}
			return null;
		}
	}
}
