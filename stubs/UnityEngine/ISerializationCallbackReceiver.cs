// Stands in for Unity's serializer: an object told before it is stored and after it is loaded.
namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();

		void OnAfterDeserialize();
	}
}
