using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// MD5 digests as 32-character upper-case hex strings.
/// </summary>
public static class MD5F
{
	private static string Hex(byte[] hash)
	{
		StringBuilder sb = new StringBuilder(32);
		for (int i = 0; i < hash.Length; i++)
		{
			sb.Append(hash[i].ToString("X2"));
		}
		return sb.ToString();
	}

	public static string Compute(string str)
	{
		return MD5F.Compute(Encoding.UTF8.GetBytes(str));
	}

	public static string Compute(byte[] data)
	{
		using (MD5 md5 = MD5.Create())
		{
			return MD5F.Hex(md5.ComputeHash(data));
		}
	}

	/// <summary>
	/// Hashes the stream from its current position to its end without copying it first.
	/// </summary>
	public static string Compute_Opt(Stream stream)
	{
		using (MD5 md5 = MD5.Create())
		{
			return MD5F.Hex(md5.ComputeHash(stream));
		}
	}
}
