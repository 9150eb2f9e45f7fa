/*
 * Holds a critical warning's id, an integer parameter and its text. Each constructor fills the
 * text through SetText, and only the Null and Fuel ids get text there, so any other id leaves
 * warningText null.
 */
using UnityEngine;

public class CriticalWarningData
{
	public ECriticalWarning warningId;

	public int warningParam;

	public string warningText;

	public CriticalWarningData(ECriticalWarning id)
	{
		warningId = id;
		warningParam = 0;
		SetText();
	}

	public CriticalWarningData(ECriticalWarning id, int param)
	{
		warningId = id;
		warningParam = param;
		SetText();
	}

	public CriticalWarningData(ECriticalWarning id, int param, int life)
	{
		warningId = id;
		warningParam = param;
		SetText();
	}

	private void SetText()
	{
		switch (warningId)
		{
		case ECriticalWarning.Null:
			warningText = "";
			break;
		case ECriticalWarning.Fuel:
			warningText = Localization.Translate("能量耗尽补充燃料");
			break;
		}
	}

	public void Update()
	{
	}
}
