// Stands in for Unity's engine: a background operation that a coroutine waits on until it is done.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}
}
