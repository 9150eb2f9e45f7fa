/*
 * Sorts achievement entries by completion fraction, highest first, reading each entry's progress
 * and target from the global achievement system by id.
 */
using System;
using System.Collections.Generic;

public class AchievementProgressComparer : IComparer<UIAchievementEntry>
{
	public int Compare(UIAchievementEntry x, UIAchievementEntry y)
	{
		AchievementState achievementState = DSPGame.achievementSystem.achievements[x.achievementId];
		AchievementState achievementState2 = DSPGame.achievementSystem.achievements[y.achievementId];
		double num = (double)achievementState.progressValue / (double)achievementState.targetValue;
		double num2 = (double)achievementState2.progressValue / (double)achievementState2.targetValue;
		// Each key is the fraction scaled by 740725 plus the id, so equal fractions fall back to
		// the id; for example 0.5 for id 3 gives 370365.5.
		num = num * 740725.0 + (double)x.achievementId;
		num2 = num2 * 740725.0 + (double)y.achievementId;
		// Comparing the second key against the first reverses the order, so larger keys sort
		// first, and among equal fractions the larger id sorts first.
		return num2.CompareTo(num);
	}
}
