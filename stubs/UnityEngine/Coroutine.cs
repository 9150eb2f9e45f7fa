// Stands in for Unity's engine: a running coroutine, stepped by the frame loop (Engine).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
		object waitingOn;
		int yieldFrame;
		float resumeTime;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routines.Push(routine);
		}

		// Whether what the coroutine last yielded is over, so that it runs on this frame.
		internal bool Ready()
		{
			object w = this.waitingOn;
			if (w is CustomYieldInstruction)
				return !((CustomYieldInstruction)w).keepWaiting;
			if (w is AsyncOperation)
				return ((AsyncOperation)w).isDone;
			if (w is Coroutine)
				return ((Coroutine)w).done;
			if (Time.frameCount <= this.yieldFrame)
				return false;
			if (w is WaitForSeconds)
				return Time.time >= this.resumeTime;
			return true;
		}

		// Runs the coroutine up to its next yield.
		internal void Step()
		{
			while (this.routines.Count > 0)
			{
				IEnumerator top = this.routines.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
					this.routines.Clear();
					break;
				}
				if (!more)
				{
					this.routines.Pop();
					continue;
				}
				object w = top.Current;
				if (w is IEnumerator && !(w is CustomYieldInstruction))
				{
					this.routines.Push((IEnumerator)w);
					continue;
				}
				this.waitingOn = w;
				this.yieldFrame = Time.frameCount;
				if (w is WaitForSeconds)
					this.resumeTime = Time.time + ((WaitForSeconds)w).seconds;
				return;
			}
			this.done = true;
		}
	}
}
