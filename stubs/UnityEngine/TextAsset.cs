// Stands in for Unity's engine: a text or binary file shipped in Resources.
namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] content;

		internal TextAsset(byte[] content)
		{
			this.content = content;
		}

		public byte[] bytes
		{
			get { return this.content; }
		}
	}
}
