using System;

/// <summary>
/// A game version: Major.Minor.Release, plus the Build number.
/// </summary>
[Serializable]
public struct Version
{
	public Version(int major, int minor, int release, int build)
	{
		this.Major = major;
		this.Minor = minor;
		this.Release = release;
		this.Build = build;
	}

	/// <summary>
	/// Major, Minor and Release packed into one comparable number.
	/// </summary>
	public int sig
	{
		get
		{
			// Major takes the top 8 bits, Minor 8 and Release the low 16; 0.10.28 gives 655388.
			// Ordering holds only for Major below 128, Minor up to 255 and Release up to 65535.
			return (this.Major << 24) | ((this.Minor & 255) << 16) | (this.Release & 65535);
		}
	}

	/// <summary>
	/// Reads "Major.Minor.Release.Build"; missing or unreadable parts become 0.
	/// </summary>
	public void FromFullString(string str)
	{
		this.Major = 0;
		this.Minor = 0;
		this.Release = 0;
		this.Build = 0;
		if (string.IsNullOrEmpty(str))
		{
			return;
		}
		// Whitespace is trimmed first. A part that fails to parse stays 0 while later parts are
		// still read: "1.x.3" gives 1.0.3.0.
		string[] parts = str.Trim().Split('.');
		int value;
		if (parts.Length > 0 && int.TryParse(parts[0], out value))
		{
			this.Major = value;
		}
		if (parts.Length > 1 && int.TryParse(parts[1], out value))
		{
			this.Minor = value;
		}
		if (parts.Length > 2 && int.TryParse(parts[2], out value))
		{
			this.Release = value;
		}
		if (parts.Length > 3 && int.TryParse(parts[3], out value))
		{
			this.Build = value;
		}
	}

	public string ToFullString()
	{
		return string.Format("{0}.{1}.{2}.{3}", this.Major, this.Minor, this.Release, this.Build);
	}

	public override string ToString()
	{
		// Build is left out here; ToFullString includes it.
		return string.Format("{0}.{1}.{2}", this.Major, this.Minor, this.Release);
	}

	private static int Compare(Version lhs, Version rhs)
	{
		if (lhs.sig != rhs.sig)
		{
			// Build decides only when Major, Minor and Release are all equal.
			return (lhs.sig < rhs.sig) ? -1 : 1;
		}
		return lhs.Build.CompareTo(rhs.Build);
	}

	public static bool operator >(Version lhs, Version rhs)
	{
		return Version.Compare(lhs, rhs) > 0;
	}

	public static bool operator <(Version lhs, Version rhs)
	{
		return Version.Compare(lhs, rhs) < 0;
	}

	public int Major;

	public int Minor;

	public int Release;

	public int Build;
}
