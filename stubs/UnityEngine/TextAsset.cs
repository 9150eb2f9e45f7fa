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

		// The content read as UTF-8 (a byte order mark is dropped).
		public string text
		{
			get
			{
				using (System.IO.StreamReader r = new System.IO.StreamReader(new System.IO.MemoryStream(this.content), System.Text.Encoding.UTF8, true))
					return r.ReadToEnd();
			}
		}
	}
}
