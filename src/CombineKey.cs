/*
 * Describes one key combination, made of a key code, a Shift/Ctrl/Alt bit mask and an action, and
 * polls Unity's Input for it each frame. SetCurrentModifier stores the held and just-pressed
 * modifier masks in static fields that every instance's modifierMatch and modifierDownMatch read,
 * so checks see the state from its last call. Codes below 1000 are KeyCode values, while 1001 and
 * 1002 are wheel up and down, read through the "Mouse Wheel" axis. The struct also builds a
 * display label and saves to binary and XML. It tells an unbound key (IsNull) apart from one set
 * to none (IsNone).
 */
using System;
using System.IO;
using System.Xml;
using UnityEngine;

[Serializable]
public struct CombineKey
{
	public int keyCode;

	/// <summary>
	/// Bit mask: 1 is Shift, 2 is Ctrl and 4 is Alt, matching what SetCurrentModifier builds.
	/// </summary>
	public byte modifier;

	/// <summary>
	/// When true, the held modifiers must equal modifier exactly; when false, extra held modifiers
	/// are allowed.
	/// </summary>
	public bool modifierExact;

	public ECombineKeyAction action;

	public bool noneKey;

	/// <summary>
	/// Shared by all instances and written only by SetCurrentModifier.
	/// </summary>
	public static int currModifier;

	public static int currModifierDown;

	public const byte SHIFT_COMB = 1;

	public const byte CTRL_COMB = 2;

	public const byte ALT_COMB = 4;

	private const int OTHER_KEY_BEGIN_INDEX = 1000;

	public const int SCROLL_UP = 1001;

	public const int SCROLL_DOWN = 1002;

	public CombineKey(int _keyCode, byte _modifier, ECombineKeyAction _action, bool _noneKey)
	{
		keyCode = _keyCode;
		// Only the low three bits are kept, and any higher bit in _modifier turns exact matching
		// off. For example, 9 gives modifier 1 with modifierExact false, so holding Shift+Ctrl
		// still matches.
		modifier = (byte)(_modifier & 7);
		action = _action;
		noneKey = _noneKey;
		modifierExact = _modifier < 8;
	}

	public bool isKeyCodeEnum
	{
		get
		{
			// keyCode 0 counts as an enum code; it is the modifier-only or empty case.
			return keyCode < OTHER_KEY_BEGIN_INDEX;
		}
	}

	public KeyCode _keyCode
	{
		get
		{
			if (isKeyCodeEnum)
			{
				return (KeyCode)keyCode;
			}
			return KeyCode.None;
		}
		set
		{
			keyCode = (int)value;
		}
	}

	public static void SetCurrentModifier()
	{
		currModifier = 0;
		currModifier |= (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) ? 1 : 0;
		currModifier |= ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) ? 2 : 0);
		currModifier |= ((Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) ? 4 : 0);
		currModifierDown = 0;
		currModifierDown |= (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift)) ? 1 : 0;
		currModifierDown |= ((Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl)) ? 2 : 0);
		currModifierDown |= ((Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.RightAlt)) ? 4 : 0);
	}

	public bool modifierMatch
	{
		get
		{
			if (!modifierExact)
			{
				// A loose match with modifier 1 accepts held masks 1, 3, 5 and 7, while an exact
				// match accepts only 1. An empty modifier with exact matching requires that no
				// modifier is held.
				return (currModifier & modifier) == modifier;
			}
			return currModifier == modifier;
		}
	}

	public bool modifierDownMatch
	{
		get
		{
			if (!modifierExact)
			{
				return (currModifierDown & modifier) == modifier;
			}
			return currModifierDown == modifier;
		}
	}

	public bool GetKey()
	{
		// keyCode 0 is a modifier-only binding, true while its modifiers match. With no modifier
		// either, it never fires.
		if (isKeyCodeEnum)
		{
			if (keyCode == 0)
			{
				if (modifier > 0)
				{
					return modifierMatch;
				}
				return false;
			}
			return modifierMatch && Input.GetKey((KeyCode)keyCode);
		}
		// Wheel codes fire on any frame the wheel axis moves in their direction while the
		// modifiers match.
		if (modifierMatch)
		{
			float axis = Input.GetAxis("Mouse Wheel");
			if (keyCode == 1001 && axis > 0f)
			{
				return true;
			}
			if (keyCode == 1002 && axis < 0f)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Keys report a fixed 0.1 while held. Wheel codes return the raw axis value, positive for 1001
	/// and negative for 1002.
	/// </summary>
	public float GetAxis()
	{
		if (isKeyCodeEnum)
		{
			if (keyCode == 0)
			{
				if (modifierMatch && modifier > 0)
				{
					return 0.1f;
				}
				return 0f;
			}
			if (modifierMatch && Input.GetKey((KeyCode)keyCode))
			{
				return 0.1f;
			}
			return 0f;
		}
		if (modifierMatch)
		{
			float axis = Input.GetAxis("Mouse Wheel");
			if (keyCode == 1001 && axis > 0f)
			{
				return axis;
			}
			if (keyCode == 1002 && axis < 0f)
			{
				return axis;
			}
			return 0f;
		}
		return 0f;
	}

	/// <summary>
	/// Modifier-only bindings fire on the frame a modifier goes down. Other bindings fire on the
	/// key's own down frame, with the modifiers already held. Wheel codes never report a down
	/// event.
	/// </summary>
	public bool GetKeyDown()
	{
		if (isKeyCodeEnum)
		{
			if (keyCode == 0)
			{
				if (modifier > 0)
				{
					return modifierDownMatch;
				}
				return false;
			}
			if (modifierMatch)
			{
				return Input.GetKeyDown((KeyCode)keyCode);
			}
		}
		return false;
	}

	/// <summary>
	/// Counts the parts of the combination, one per set modifier bit plus one for a nonzero key. It
	/// fires when every part is either held or released this frame and at least one was released.
	/// For Ctrl+S, releasing S while Ctrl stays held gives required 2, held 1 and released 1, so it
	/// fires. modifierExact isn't consulted, and wheel codes never fire.
	/// </summary>
	public bool GetKeyUp()
	{
		if (isKeyCodeEnum)
		{
			int required = 0;
			int held = 0;
			int released = 0;
			if ((modifier & 1) > 0)
			{
				required++;
				if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift))
				{
					released++;
				}
				if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
				{
					held++;
				}
			}
			if ((modifier & 2) > 0)
			{
				required++;
				if (Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl))
				{
					released++;
				}
				if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
				{
					held++;
				}
			}
			if ((modifier & 4) > 0)
			{
				required++;
				if (Input.GetKeyUp(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.RightAlt))
				{
					released++;
				}
				if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
				{
					held++;
				}
			}
			if (keyCode > 0)
			{
				required++;
				if (Input.GetKeyUp((KeyCode)keyCode))
				{
					released++;
				}
				if (Input.GetKey((KeyCode)keyCode))
				{
					held++;
				}
			}
			if (held + released == required && released >= 1)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Unbound means no key, no modifier and noneKey false. IsNone is the same test with noneKey
	/// true.
	/// </summary>
	public bool IsNull()
	{
		if (keyCode == 0 && modifier == 0)
		{
			return !noneKey;
		}
		return false;
	}

	/// <summary>
	/// Builds the prefix and suffix from the action, then appends each modifier followed by " + ".
	/// For a modifier-only binding, a single modifier returns early, for example "Shift". Several
	/// modifiers are joined and the trailing " + " is removed, so modifier 3 gives "Shift + Ctrl".
	/// </summary>
	public override string ToString()
	{
		string prefix = "";
		string suffix = "";
		if (IsNone())
		{
			return Localization.Translate("无按键");
		}
		if (action == ECombineKeyAction.DoubleClick)
		{
			prefix += Localization.Translate("双击");
		}
		else if (action == ECombineKeyAction.LongPress)
		{
			prefix += Localization.Translate("长按");
		}
		else if (action == ECombineKeyAction.Drag)
		{
			suffix += Localization.Translate("拖动");
		}
		if ((modifier & 1) > 0)
		{
			if (keyCode != 0)
			{
				prefix += "Shift + ";
			}
			else
			{
				if (modifier == 1)
				{
					return prefix + "Shift" + suffix;
				}
				prefix += "Shift + ";
			}
		}
		if ((modifier & 2) > 0)
		{
			if (keyCode != 0)
			{
				prefix += "Ctrl + ";
			}
			else
			{
				if (modifier == 2)
				{
					return prefix + "Ctrl" + suffix;
				}
				prefix += "Ctrl + ";
			}
		}
		if ((modifier & 4) > 0)
		{
			if (keyCode != 0)
			{
				prefix += "Alt + ";
			}
			else
			{
				if (modifier == 4)
				{
					return prefix + "Alt" + suffix;
				}
				prefix += "Alt + ";
			}
		}
		if (keyCode == 0)
		{
			if (modifier > 0)
			{
				// Removes the last three characters, the " + " after the final modifier.
				prefix = prefix.Substring(0, prefix.Length - 3);
			}
			return prefix + suffix;
		}
		if (keyCode == 1001)
		{
			prefix += Localization.Translate("鼠标滚轮上滚");
			return prefix + suffix;
		}
		if (keyCode == 1002)
		{
			prefix += Localization.Translate("鼠标滚轮下滚");
			return prefix + suffix;
		}
		// Common keys get localized or symbol labels; any other code falls back to the KeyCode
		// enum name.
		switch (_keyCode)
		{
		case KeyCode.Return:
			return prefix + "Enter" + suffix;
		case KeyCode.Space:
			return prefix + Localization.Translate("空格键") + suffix;
		case KeyCode.Keypad0:
			return prefix + Localization.Translate("小键盘0") + suffix;
		case KeyCode.Keypad1:
			return prefix + Localization.Translate("小键盘1") + suffix;
		case KeyCode.Keypad2:
			return prefix + Localization.Translate("小键盘2") + suffix;
		case KeyCode.Keypad3:
			return prefix + Localization.Translate("小键盘3") + suffix;
		case KeyCode.Keypad4:
			return prefix + Localization.Translate("小键盘4") + suffix;
		case KeyCode.Keypad5:
			return prefix + Localization.Translate("小键盘5") + suffix;
		case KeyCode.Keypad6:
			return prefix + Localization.Translate("小键盘6") + suffix;
		case KeyCode.Keypad7:
			return prefix + Localization.Translate("小键盘7") + suffix;
		case KeyCode.Keypad8:
			return prefix + Localization.Translate("小键盘8") + suffix;
		case KeyCode.Keypad9:
			return prefix + Localization.Translate("小键盘9") + suffix;
		case KeyCode.KeypadPeriod:
			return prefix + Localization.Translate("小键盘.") + suffix;
		case KeyCode.KeypadDivide:
			return prefix + Localization.Translate("小键盘/") + suffix;
		case KeyCode.KeypadMultiply:
			return prefix + Localization.Translate("小键盘*") + suffix;
		case KeyCode.KeypadMinus:
			return prefix + Localization.Translate("小键盘-") + suffix;
		case KeyCode.KeypadPlus:
			return prefix + Localization.Translate("小键盘+") + suffix;
		case KeyCode.KeypadEquals:
			return prefix + Localization.Translate("小键盘=") + suffix;
		case KeyCode.KeypadEnter:
			return prefix + Localization.Translate("小键盘Enter") + suffix;
		case KeyCode.Alpha0:
			return prefix + Localization.Translate("字母数字键0") + suffix;
		case KeyCode.Alpha1:
			return prefix + Localization.Translate("字母数字键1") + suffix;
		case KeyCode.Alpha2:
			return prefix + Localization.Translate("字母数字键2") + suffix;
		case KeyCode.Alpha3:
			return prefix + Localization.Translate("字母数字键3") + suffix;
		case KeyCode.Alpha4:
			return prefix + Localization.Translate("字母数字键4") + suffix;
		case KeyCode.Alpha5:
			return prefix + Localization.Translate("字母数字键5") + suffix;
		case KeyCode.Alpha6:
			return prefix + Localization.Translate("字母数字键6") + suffix;
		case KeyCode.Alpha7:
			return prefix + Localization.Translate("字母数字键7") + suffix;
		case KeyCode.Alpha8:
			return prefix + Localization.Translate("字母数字键8") + suffix;
		case KeyCode.Alpha9:
			return prefix + Localization.Translate("字母数字键9") + suffix;
		case KeyCode.UpArrow:
			return prefix + "↑" + suffix;
		case KeyCode.DownArrow:
			return prefix + "↓" + suffix;
		case KeyCode.LeftArrow:
			return prefix + "←" + suffix;
		case KeyCode.RightArrow:
			return prefix + "→" + suffix;
		case KeyCode.BackQuote:
			return prefix + "~" + suffix;
		case KeyCode.Minus:
			return prefix + "-" + suffix;
		case KeyCode.Equals:
			return prefix + "+" + suffix;
		case KeyCode.LeftBracket:
			return prefix + "{" + suffix;
		case KeyCode.RightBracket:
			return prefix + "}" + suffix;
		case KeyCode.Semicolon:
			return prefix + ":" + suffix;
		case KeyCode.Quote:
			return prefix + "\"" + suffix;
		case KeyCode.Backslash:
			return prefix + "|" + suffix;
		case KeyCode.Comma:
			return prefix + "<" + suffix;
		case KeyCode.Period:
			return prefix + ">" + suffix;
		case KeyCode.Slash:
			return prefix + "?" + suffix;
		case KeyCode.LeftWindows:
			return prefix + Localization.Translate("左Win键") + suffix;
		case KeyCode.RightWindows:
			return prefix + Localization.Translate("右Win键") + suffix;
		case KeyCode.Mouse0:
			return prefix + Localization.Translate("鼠标左键") + suffix;
		case KeyCode.Mouse1:
			return prefix + Localization.Translate("鼠标右键") + suffix;
		case KeyCode.Mouse2:
			return prefix + Localization.Translate("鼠标中键") + suffix;
		default:
			return prefix + _keyCode.ToString() + suffix;
		}
	}

	/// <summary>
	/// Writes a leading int 0, then keyCode, the modifier byte and the action as an int. noneKey
	/// and modifierExact aren't stored in this format.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(keyCode);
		w.Write(modifier);
		w.Write((int)action);
	}

	/// <summary>
	/// Reads in the same order and discards the leading int. noneKey and modifierExact keep their
	/// current values.
	/// </summary>
	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		keyCode = r.ReadInt32();
		modifier = r.ReadByte();
		action = (ECombineKeyAction)r.ReadInt32();
	}

	public void ExportXML(XmlWriter w)
	{
		w.WriteAttributeString("KeyCode", keyCode.ToString());
		w.WriteAttributeString("Modifier", modifier.ToString());
		w.WriteAttributeString("Action", ((int)action).ToString());
		w.WriteAttributeString("NoneKey", noneKey ? "1" : "0");
	}

	/// <summary>
	/// Reads all four attributes. modifier is cast to byte without the constructor's masking, and
	/// modifierExact is left unchanged.
	/// </summary>
	public void ImportXML(XmlNode n)
	{
		int result = 0;
		StringConversion.ToInt(n.Attributes["KeyCode"].InnerText, out result);
		keyCode = result;
		StringConversion.ToInt(n.Attributes["Modifier"].InnerText, out result);
		modifier = (byte)result;
		StringConversion.ToInt(n.Attributes["Action"].InnerText, out result);
		action = (ECombineKeyAction)result;
		StringConversion.ToInt(n.Attributes["NoneKey"].InnerText, out result);
		noneKey = result > 0;
	}

	/// <summary>
	/// Clears to the unbound state that IsNull reports; action and modifierExact are kept.
	/// </summary>
	public void Reset()
	{
		keyCode = 0;
		modifier = 0;
		noneKey = false;
	}

	/// <summary>
	/// Matches keyCode and modifier only when neither side is a none binding; action is not
	/// compared.
	/// </summary>
	public bool IsEquals(int _keyCode, byte _modifier, bool _noneKey)
	{
		if (keyCode == _keyCode && modifier == _modifier && !noneKey)
		{
			return !_noneKey;
		}
		return false;
	}

	public void SetNone()
	{
		keyCode = 0;
		modifier = 0;
		noneKey = true;
	}

	public bool IsNone()
	{
		if (keyCode == 0 && modifier == 0)
		{
			return noneKey;
		}
		return false;
	}

	/// <summary>
	/// Only a binding with no modifier that isn't none can count as mouse, and only for the seven
	/// codes 323 to 329 or the two wheel codes.
	/// </summary>
	public static bool IsMouseKey(int _keyCode, byte _modifier, bool _noneKey)
	{
		if (_noneKey)
		{
			return false;
		}
		if (_modifier > 0)
		{
			return false;
		}
		if (_keyCode == 323)
		{
			return true;
		}
		if (_keyCode == 324)
		{
			return true;
		}
		if (_keyCode == 325)
		{
			return true;
		}
		if (_keyCode == 326)
		{
			return true;
		}
		if (_keyCode == 327)
		{
			return true;
		}
		if (_keyCode == 328)
		{
			return true;
		}
		if (_keyCode == 329)
		{
			return true;
		}
		if (_keyCode == 1001)
		{
			return true;
		}
		if (_keyCode == 1002)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Any other binding that isn't none counts as keyboard, including every binding with a
	/// modifier, even one on a mouse code.
	/// </summary>
	public static bool IsKeyboardKey(int _keyCode, byte _modifier, bool _noneKey)
	{
		if (_noneKey)
		{
			return false;
		}
		return !IsMouseKey(_keyCode, _modifier, _noneKey);
	}
}
