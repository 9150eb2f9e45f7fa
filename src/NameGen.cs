using System.Collections.Generic;
using System.Text;

// Names for the generated stars and planets.
public static class NameGen
{
	/// <summary>
	/// Index 0 is empty so an orbit number indexes its own numeral directly; roman[3] is "III".
	/// </summary>
	public static readonly string[] roman = new string[]
	{
		"", "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X",
		"XI", "XII", "XIII", "XIV", "XV", "XVI", "XVII", "XVIII", "XIX", "XX"
	};

	private static readonly string[] onsets = new string[]
	{
		"b", "c", "d", "f", "g", "h", "k", "l", "m", "n", "p", "r", "s", "t", "v", "z",
		"br", "dr", "kr", "tr", "st", "th", "ph", "sh", "gl", "pl"
	};

	private static readonly string[] vowels = new string[]
	{
		"a", "e", "i", "o", "u", "ae", "ai", "ia", "eo", "ou", "y"
	};

	private static readonly string[] codas = new string[]
	{
		"", "", "", "n", "r", "s", "x", "l", "m", "th", "nd", "rk"
	};

	// A pronounceable name of two or three syllables, different from every name in used.
	public static string RandomStarName(int seed, HashSet<string> used)
	{
		DotNet35Random random = new DotNet35Random(seed);
		for (int attempt = 0; attempt < 64; attempt++)
		{
			StringBuilder sb = new StringBuilder();
			int syllables = 2 + random.Next(2);
			for (int i = 0; i < syllables; i++)
			{
				sb.Append(NameGen.onsets[random.Next(NameGen.onsets.Length)]);
				sb.Append(NameGen.vowels[random.Next(NameGen.vowels.Length)]);
			}
			sb.Append(NameGen.codas[random.Next(NameGen.codas.Length)]);
			// Every onset is non-empty, so the name always has a first character to capitalize.
			sb[0] = char.ToUpperInvariant(sb[0]);
			string text = sb.ToString();
			if (random.Next(6) == 0)
			{
				text = text + " " + (random.Next(9) + 1).ToString();
			}
			// Add returns false for a name already in used, so a taken name costs another attempt,
			// and a new name is reserved as it is returned.
			if (used.Add(text))
			{
				return text;
			}
		}
		// After 64 collisions the seed in eight hex digits names the star; seed 255 gives "Star
		// 000000FF".
		string fallback = "Star " + seed.ToString("X8");
		used.Add(fallback);
		return fallback;
	}

	// A planet is named after its star and its orbit number; a moon after its planet and a letter.
	public static string PlanetName(PlanetData planet)
	{
		if (planet.orbitAroundPlanet != null)
		{
			int moon = 0;
			// Only entries before this one that orbit the same planet are counted, so the first
			// moon gets "a" and the third gets "c".
			for (int i = 0; i < planet.star.planetCount && planet.star.planets[i] != planet; i++)
			{
				if (planet.star.planets[i].orbitAroundPlanet == planet.orbitAroundPlanet)
				{
					moon++;
				}
			}
			return planet.orbitAroundPlanet.displayName + " " + (char)('a' + moon);
		}
		// Orbit numbers 1 to 20 take a numeral; 0, negatives and 21 upward keep their digits.
		int number = (planet.number < NameGen.roman.Length) ? planet.number : 0;
		return planet.star.displayName + " " + ((number > 0) ? NameGen.roman[number] : planet.number.ToString());
	}
}
