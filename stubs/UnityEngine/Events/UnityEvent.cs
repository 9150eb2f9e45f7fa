// Stands in for Unity's events (UnityEngine.Events): listeners are kept in order and Invoke calls each of them.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			this.listeners.Add(call);
		}

		// A listener is the same when its target and method are (a new delegate of the same method matches).
		public void RemoveListener(UnityAction call)
		{
			this.listeners.RemoveAll(x => x.Equals(call));
		}

		public void RemoveAllListeners()
		{
			this.listeners.Clear();
		}

		public void Invoke()
		{
			foreach (UnityAction call in this.listeners.ToArray())
				call();
		}

		// Listeners set in the editor; the stand-in has none, only those added with AddListener.
		public int GetPersistentEventCount()
		{
			return 0;
		}
	}

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			this.listeners.Add(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			this.listeners.RemoveAll(x => x.Equals(call));
		}

		public void RemoveAllListeners()
		{
			this.listeners.Clear();
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in this.listeners.ToArray())
				call(arg0);
		}
	}
}
