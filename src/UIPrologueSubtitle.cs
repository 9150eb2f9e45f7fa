/*
 * Types out two location subtitles on the cinematic bar during the opening, revealing characters
 * according to two animation curves sampled against time since opening. _OnOpen formats both texts
 * from localization keys and plays a typewriter sound. _OnLateUpdate closes once the mission
 * passes the Drive stage or the guide is complete. While running, it fades the bar shade out over
 * the first 7.3 s and clears both lines after 12 s.
 */
using System.Globalization;
using UnityEngine;

public class UIPrologueSubtitle : ManualBehaviour
{
	public UICinematicBar cinematicBar;
	private GameData gameData;
	private GuideMissionStandardMode mission;
	private string subTitle0;
	private string subTitle1;
	public float time;
	public AnimationCurve subtitle0Curve;
	public AnimationCurve subtitle1Curve;
	protected override void _OnCreate()
	{
	}
	protected override void _OnOpen()
	{
		gameData = data as GameData;
		mission = gameData.guideMission as GuideMissionStandardMode;
		if (mission == null)
		{
			_Close();
		}
		try
		{
			// The second line is formatted with en-GB culture for its date; if anything in this
			// block throws, both lines are formatted again with the current culture.
			CultureInfo culture = CultureInfo.CreateSpecificCulture("en-GB");
			subTitle0 = string.Format(Localization.Translate("地点字幕大"), gameData.localStar.displayName);
			subTitle1 = string.Format(culture, Localization.Translate("地点字幕小"), gameData.gameDesc.clusterStringLong, System.DateTime.Now);
		}
		catch
		{
			subTitle0 = string.Format(Localization.Translate("地点字幕大"), gameData.localStar.displayName);
			subTitle1 = string.Format(Localization.Translate("地点字幕小"), gameData.gameDesc.clusterStringLong, System.DateTime.Now);
		}
		time = 0f;
		VFAudio.Create("prologue-typewriter", null, Vector3.zero, true);
	}
	protected override void _OnClose()
	{
		mission = null;
		time = 0f;
	}
	protected override void _OnLateUpdate()
	{
		if (mission == null || mission.stage > GuideMissionStandardMode.Stage.Drive)
		{
			_Close();
			return;
		}
		if (gameData.guideComplete)
		{
			_Close();
			return;
		}
		time += Time.deltaTime;
		// The shade stays at 1 until 6.3 s, then falls linearly to 0 at 7.3 s.
		cinematicBar.shadeRatio = Mathf.Clamp01(1f * (7.3f - time));
		float t = subtitle0Curve.Evaluate(time);
		float t2 = subtitle1Curve.Evaluate(time);
		string text = "<color=#FDA35Ee0>◥</color>";
		if (time < 12f)
		{
			float num = subTitle0.Length;
			float num2 = subTitle1.Length;
			// Curve output is the fraction of characters shown, rounded to nearest; e.g. 20
			// characters at 0.43 show (int)(8.6+0.5) = 9.
			int num3 = (int)((num * t) + 0.5f);
			int num4 = (int)((num2 * t2) + 0.5f);
			string text2 = subTitle0.Substring(0, num3);
			string text3 = subTitle1.Substring(0, num4);
			// Before 6 s a cursor glyph trails partially typed text; it is left off when a line is
			// empty or fully typed.
			if (time < 6f)
			{
				if (num3 < num && num3 > 0)
				{
					text2 += text;
				}
				if (num4 < num2 && num4 > 0)
				{
					text3 += text;
				}
			}
			cinematicBar.subTitle0.text = text2;
			cinematicBar.subTitle1.text = text3;
		}
		else
		{
			cinematicBar.subTitle0.text = "";
			cinematicBar.subTitle1.text = "";
		}
	}
}
