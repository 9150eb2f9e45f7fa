/*
 * Orders achievement entries by ascending achievement id using plain integer comparison.
 */
using System;
using System.Collections.Generic;

public class AchievementIdComparer : IComparer<UIAchievementEntry>
{
	public int Compare(UIAchievementEntry x, UIAchievementEntry y)
	{
		return x.achievementId.CompareTo(y.achievementId);
	}
}
