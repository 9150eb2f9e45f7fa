// The options window as the player uses it from the main menu: what it applies is what the player set,
// kept in the settings file and read back on the next start; keys rebound in it are kept or refused.
using System;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class OptionsTests
{
	// The main menu's options button opens the window; its first frames show the settings in its controls.
	// A game left running by another test is ended first from its Esc menu, back to the main menu.
	static UIOptionWindow Open()
	{
		Play.Boot();
		UIRoot.instance.uiMainMenu.optionsButton.button.onClick.Invoke();
		UIOptionWindow window = UIRoot.instance.optionWindow;
		Assert.True(Play.Until(() => window.active, 10), "the options button did not open the options window");
		Play.Frames(2);
		return window;
	}

	static void Apply(UIOptionWindow window)
	{
		window.applyButton.OnPointerClick(Play.leftClick);
		Play.Frames(2);
		Assert.False(window.active, "Apply did not close the options window");
	}

	// The settings as the next start reads them from the settings file.
	static GameOption NextStart()
	{
		GameOption next = default(GameOption);
		next.LoadGlobal();
		return next;
	}

	// Opening the options and applying changes nothing (the language the player chose included); volumes
	// set to 70 and 30 are kept and read back.
	[Fact]
	public void ApplyKeepsWhatThePlayerDidNotTouchAndTheVolumesSet()
	{
		Play.Boot();
		GameOption original = DSPGame.globalOption;
		GameOption before = original;
		before.languageLCID = 2052;
		DSPGame.globalOption = before;
		DSPGame.globalOption.Apply();
		try
		{
			Apply(Open());
			GameOption after = NextStart();
			Assert.Equal(GameOptionText(before), GameOptionText(after));

			UIOptionWindow window = Open();
			window.audioVolumeComp.value = 70;
			window.musicVolumeComp.value = 30;
			Play.Frames(1);
			Apply(window);
			after = NextStart();
			Assert.Equal(0.7f, after.audioVolume, 3);
			Assert.Equal(0.3f, after.musicVolume, 3);
			Assert.Equal(before.soundVolume, after.soundVolume, 3);
		}
		finally
		{
			DSPGame.globalOption = original;
			DSPGame.globalOption.Apply();
		}
	}

	// The key entry of the options window for a built-in key, found where SetEntry places it.
	static UIKeyEntry Entry(UIOptionWindow window, int id)
	{
		int index = Array.FindIndex(DSPGame.key.builtinKeys, k => k.id == id);
		float y = -42 * index - 10;
		return Array.Find(window.GetComponentsInChildren<UIKeyEntry>(), e => e.rectTrans.anchoredPosition.y == y);
	}

	// The player clicks the entry's key button, then presses and lets go of a key.
	static void Rebind(UIKeyEntry entry, KeyCode key)
	{
		entry.inputUIButton.OnPointerClick(Play.leftClick);
		Play.Frames(1);
		Engine.PressKey(key);
		Play.Frames(1);
		Engine.ReleaseKey(key);
		Play.Frames(2);
	}

	// The star map's key rebound to a free key (K) is kept and read back on the next start; rebound to
	// the mecha light's key (L) it is refused as a conflict.
	[Fact]
	public void AKeyReboundToAFreeKeyIsKeptAndToAKeyInUseRefused()
	{
		Play.Boot();
		GameOption before = DSPGame.globalOption;
		try
		{
			UIOptionWindow window = Open();
			UIKeyEntry starmap = Entry(window, BuiltinKey.打开星图);
			Assert.NotNull(starmap);
			Rebind(starmap, KeyCode.K);
			Assert.Equal((int)KeyCode.K, window.GetTempOption().overrideKeys[BuiltinKey.打开星图].keyCode);
			Rebind(starmap, KeyCode.L);
			Assert.Equal((int)KeyCode.K, window.GetTempOption().overrideKeys[BuiltinKey.打开星图].keyCode);
			Assert.Contains(Localization.Translate("KEY开启关闭夜晚指示灯光"), starmap.conflictText.text);
			Apply(window);
			Assert.Equal((int)KeyCode.K, VFInput.override_keys[BuiltinKey.打开星图].keyCode);
			Assert.Equal((int)KeyCode.K, NextStart().overrideKeys[BuiltinKey.打开星图].keyCode);
		}
		finally
		{
			DSPGame.globalOption = before;
			DSPGame.globalOption.Apply();
		}
	}

	// Every setting but the key tables, one a line.
	static string GameOptionText(GameOption option)
	{
		StringBuilder sb = new StringBuilder();
		foreach (FieldInfo f in typeof(GameOption).GetFields())
		{
			if (!f.IsStatic && !f.FieldType.IsArray)
			{
				sb.Append(f.Name).Append('=').Append(f.GetValue(option)).Append('\n');
			}
		}
		return sb.ToString();
	}
}
