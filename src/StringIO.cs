using System.IO;
using System.Text;

/// <summary>
/// Reads a whole file into a string, or writes a string over a file, using an encoding the caller
/// chooses.
/// </summary>
public static class StringIO
{
	public static string LoadFromFile(string filename, Encoding encoding)
	{
		// FileShare.Read lets other readers open the file meanwhile. The length is cast to int and
		// read into one byte array.
		using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
		{
			int length = (int)fileStream.Length;
			byte[] buffer = new byte[length];
			fileStream.Read(buffer, 0, length);
			string result = encoding.GetString(buffer);
			fileStream.Close();
			return result;
		}
	}

	public static void SaveToFile(string filename, string content, Encoding encoding)
	{
		// FileMode.Create truncates an existing file or creates a new one.
		using (FileStream fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
		{
			byte[] bytes = encoding.GetBytes(content);
			fileStream.Write(bytes, 0, bytes.Length);
			fileStream.Close();
		}
	}
}
