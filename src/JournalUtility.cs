/*
 * Turns a stored long journal value into a display value chosen by EJournalDataType. DataTranslate
 * sends each type to a helper: numeric types come back boxed, and id-based types look up a planet,
 * star or item. Lookups give an empty string when gameData or the record is missing, and an
 * unlisted type gives null.
 */
using System;
using System.Text;
using UnityEngine;

// Token: 0x02000A2A RID: 2602
public static class JournalUtility
{
	// Token: 0x060079C6 RID: 31174 RVA: 0x00372C94 File Offset: 0x00370E94
	public static object DataTranslate(GameData gameData, long value, EJournalDataType type)
	{
		switch (type)
		{
		case EJournalDataType.Default:
			return value;
		case EJournalDataType.SimpleValue:
			return value;
		case EJournalDataType.DoubleValue:
			// DoubleValue is stored as a fixed-point number scaled by 10000, so a stored 12345
			// becomes 1.2345.
			return (double)value / 10000.0;
		case EJournalDataType.KMGValue:
			return JournalUtility.TranslateKMGValue(value);
		case EJournalDataType.TimeFormat1:
			return JournalUtility.TranslateTimeFormat1(value);
		case EJournalDataType.ItemName:
			return JournalUtility.TranslateItemName(value);
		case EJournalDataType.PlanetDisplayName:
			return JournalUtility.TranslatePlanetDisplayName(gameData, value);
		case EJournalDataType.PlanetPhrase1:
			return JournalUtility.TranslatePlanetPhrase1(gameData, value);
		case EJournalDataType.StarDisplayName:
			return JournalUtility.TranslateStarDisplayName(gameData, value);
		case EJournalDataType.StarTypeName:
			return JournalUtility.TranslateStarTypeName(gameData, value);
		case EJournalDataType.StarSystemName:
			return JournalUtility.TranslateStarSystemName(gameData, value);
		case EJournalDataType.LatitudeZone:
			return JournalUtility.TranslateLatitudeZone(value);
		case EJournalDataType.PlanetOriginName:
			return JournalUtility.TranslatePlanetOriginName(gameData, value);
		// An unhandled type gives null rather than the raw value, so callers must allow for a null
		// result.
		default:
			return null;
		}
	}

	// Token: 0x060079C7 RID: 31175 RVA: 0x00372D54 File Offset: 0x00370F54
	public static string TranslatePlanetDisplayName(GameData gameData, long planetId)
	{
		if (gameData != null)
		{
			// The long id is narrowed to int before the lookup, so only ids within int range find
			// a planet.
			PlanetData planetData = gameData.galaxy.PlanetById((int)planetId);
			if (planetData != null)
			{
				return planetData.displayName;
			}
		}
		return "";
	}

	// Token: 0x060079C8 RID: 31176 RVA: 0x00372D80 File Offset: 0x00370F80
	public static string TranslatePlanetOriginName(GameData gameData, long planetId)
	{
		if (gameData != null)
		{
			PlanetData planetData = gameData.galaxy.PlanetById((int)planetId);
			if (planetData != null)
			{
				return planetData.name;
			}
		}
		return "";
	}

	// Token: 0x060079C9 RID: 31177 RVA: 0x00372DAC File Offset: 0x00370FAC
	public static string TranslatePlanetPhrase1(GameData gameData, long planetId)
	{
		string result = "";
		if (gameData != null)
		{
			PlanetData planetData = gameData.galaxy.PlanetById((int)planetId);
			// A phrase is produced only when the planet has a non-empty overrideName; otherwise
			// the result stays an empty string.
			if (planetData != null && !string.IsNullOrEmpty(planetData.overrideName))
			{
				result = string.Format(Localization.Translate("逗号并将其命名为"), planetData.overrideName);
			}
		}
		return result;
	}

	// Token: 0x060079CA RID: 31178 RVA: 0x00372DFC File Offset: 0x00370FFC
	public static string TranslateItemName(long itemId)
	{
		ItemProto itemProto = LDB.items.Select((int)itemId);
		if (itemProto != null)
		{
			return itemProto.name;
		}
		return "";
	}

	// Token: 0x060079CB RID: 31179 RVA: 0x00372E24 File Offset: 0x00371024
	public static string TranslateStarDisplayName(GameData gameData, long starId)
	{
		if (gameData != null)
		{
			StarData starData = gameData.galaxy.StarById((int)starId);
			if (starData != null)
			{
				return starData.displayName;
			}
		}
		return "";
	}

	// Token: 0x060079CC RID: 31180 RVA: 0x00372E50 File Offset: 0x00371050
	public static string TranslateStarTypeName(GameData gameData, long starId)
	{
		if (gameData != null)
		{
			StarData starData = gameData.galaxy.StarById((int)starId);
			if (starData != null)
			{
				return starData.typeString;
			}
		}
		return "";
	}

	// Token: 0x060079CD RID: 31181 RVA: 0x00372E80 File Offset: 0x00371080
	public static string TranslateStarSystemName(GameData gameData, long starId)
	{
		if (gameData != null)
		{
			StarData starData = gameData.galaxy.StarById((int)starId);
			if (starData != null)
			{
				// Three fixed display names map straight to fixed system names with no
				// localization lookup. Any other name gets a translated suffix appended.
				if (starData.displayName.Equals("太阳"))
				{
					return "太阳系";
				}
				if (starData.displayName.Equals("Sol"))
				{
					return "Solar System";
				}
				if (starData.displayName.Equals("Sun"))
				{
					return "Solar System";
				}
				return starData.displayName + Localization.Translate("空格行星系");
			}
			// With gameData present but no star for the id, a translated fallback is returned
			// instead of an empty string.
			return Localization.Translate("外太空");
		}
		return "";
	}

	// Token: 0x060079CE RID: 31182 RVA: 0x00372F3C File Offset: 0x0037113C
	public static string TranslateTimeFormat1(long time)
	{
		// Each step divides by 60. For 223200: num = 3720, num2 = 62 and num3 = 1, so the result
		// is "01:02:00". The leading field is not wrapped, so 100 or more shows three digits.
		long num = time / 60L;
		long num2 = num / 60L;
		long num3 = num2 / 60L;
		return string.Format("{0:00}:{1:00}:{2:00}", num3, num2 % 60L, num % 60L);
	}

	// Token: 0x060079CF RID: 31183 RVA: 0x00372F78 File Offset: 0x00371178
	public static string TranslateKMGValue(long value)
	{
		// The builder starts filled with spaces so WriteKMG has positions to write into. The Trim
		// below removes any leftover padding around the written value.
		StringBuilder stringBuilder = new StringBuilder("         ", 12);
		StringBuilderUtility.WriteKMG(stringBuilder, 8, value, false);
		return stringBuilder.ToString().Trim();
	}

	// Token: 0x060079D0 RID: 31184 RVA: 0x00372FA4 File Offset: 0x003711A4
	public static string TranslateLatitudeZone(long latitude)
	{
		// Bands use the absolute value: 10 or less, above 75, or in between. The sign then picks
		// one of the two keys; for example, -80 has magnitude 80, is above 75 and is negative.
		float num = Mathf.Abs((float)latitude);
		if (num <= 10f)
		{
			return Localization.Translate("在赤道上");
		}
		if (num > 75f)
		{
			if (latitude < 0L)
			{
				return Localization.Translate("在南极");
			}
			return Localization.Translate("在北极");
		}
		else
		{
			if (latitude < 0L)
			{
				return Localization.Translate("在南半球");
			}
			return Localization.Translate("在北半球");
		}
	}
}
