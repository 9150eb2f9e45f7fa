/*
 * At start, opens one message box for each built-in key whose override flag in the global options
 * is set. The component then destroys itself once every box it opened is gone. Each box gets
 * CloseTips as its callback, which fades out all boxes still open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIOptionChangedTips : MonoBehaviour
{
	private GameOption tempOption;
	private List<UIMessageBox> tips;
	private bool[] overrideKeysChanged;
	private void Start()
	{
		tips = new List<UIMessageBox>();
		// The flag table has 256 entries indexed by key id; the outer loop walks ids from high to
		// low, so boxes are added in descending id order.
		int num = 256;
		overrideKeysChanged = new bool[num];
		tempOption.SetDefault();
		tempOption = DSPGame.globalOption;
		Array.Copy(tempOption.overrideKeysChanged, overrideKeysChanged, num);
		BuiltinKey[] builtinKeys = DSPGame.key.builtinKeys;
		int num2 = builtinKeys.Length;
		for (int num3 = num - 1; num3 >= 0; num3--)
		{
			for (int num4 = num2 - 1; num4 >= 0; num4--)
			{
				if (builtinKeys[num4].id == num3 && overrideKeysChanged[num3])
				{
					tips.Add(UIMessageBox.Show(Localization.Translate("按键恢复默认提示"), Localization.Translate("KEY" + builtinKeys[num4].name) + Localization.Translate("按键已恢复默认"), Localization.Translate("确定"), Localization.Translate("忽略全部"), 1, null, CloseTips));
				}
			}
		}
	}
	private void Update()
	{
		int num = 0;
		for (int i = 0; i < tips.Count; i++)
		{
			if (tips[i] == null)
			{
				num++;
			}
		}
		// Unity's overloaded == reports destroyed boxes as null, so closed boxes count here; with
		// no boxes opened at all, 0 equals 0 and the component removes itself on its first Update.
		if (num == tips.Count)
		{
			UnityEngine.Object.Destroy(this);
		}
	}
	private void CloseTips()
	{
		for (int i = 0; i < tips.Count; i++)
		{
			if (tips[i] != null)
			{
				tips[i].FadeOut();
			}
		}
	}
	private void OnDestroy()
	{
		overrideKeysChanged = null;
		tips = null;
	}
}
