/*
 * Shows one row of a key-binding settings list and lets the player rebind that row's action.
 * SetEntry places the row and binds it to a builtin key and the option window. Update then runs a
 * small capture mode, gated by the toggle and the input button's highlight. While capturing, it
 * turns the modifiers and key pressed or released this frame into a combination. That combination
 * goes through SetOption and OverrideKey, where CheckKeyCanOverrided looks for clashes against
 * every builtin key. OnConflict then writes the result into the window's temporary option. Every
 * frame the row's text and colour are refreshed from that temporary option, and any conflict
 * message is hidden after three seconds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIKeyEntry : MonoBehaviour
{
	/// <summary>
	/// Must be called before the row is used, because Update and every handler dereference
	/// builtinKey and optionWin, which are only assigned here.
	/// </summary>
	public void SetEntry(int _index, BuiltinKey _builtinKey, UIOptionWindow _optionWin)
	{
		// Rows stack downward 42 units apart, starting 10 below the top; for example, index 3
		// gives y = -42*3 - 10 = -136, and the x position is kept.
		this.rectTrans.anchoredPosition = new Vector2(this.rectTrans.anchoredPosition.x, (float)(-42 * _index - 10));
		this.builtinKey = _builtinKey;
		this.optionWin = _optionWin;
		this.functionText.text = Localization.Translate("KEY" + this.builtinKey.name);
		this.keyText.text = this.builtinKey.key.ToString();
		this.keyText.color = this.builtinColor;
		// These handlers are removed again in OnDestroy, and each call here adds them once more.
		this.inputUIButton.onClick += this.OnInputUIButtonClick;
		this.setDefaultUIButton.onClick += this.OnSetDefaultKeyClick;
		this.setNoneKeyUIButton.onClick += this.OnSetNoneKeyClick;
		// When the builtin key cannot be overridden, the input field, the capture toggle and both
		// the default and none buttons are hidden, so the row only displays the binding.
		bool flag = this.builtinKey.canOverride;
		this.setTheKeyInput.gameObject.SetActive(flag);
		this.setTheKeyToggle.gameObject.SetActive(flag);
		this.setDefaultUIButton.gameObject.SetActive(flag);
		this.setNoneKeyUIButton.gameObject.SetActive(flag);
	}

	/// <summary>
	/// Detaches the three click handlers that SetEntry attached.
	/// </summary>
	public void OnDestroy()
	{
		this.inputUIButton.onClick -= this.OnInputUIButtonClick;
		this.setDefaultUIButton.onClick -= this.OnSetDefaultKeyClick;
		this.setNoneKeyUIButton.onClick -= this.OnSetNoneKeyClick;
		UnityEngine.Object.Destroy(this);
	}

	/// <summary>
	/// The toggle acts as the "listening for a key" flag and the input button's highlight as the
	/// request to listen; the two are kept in step here each frame.
	/// </summary>
	private void Update()
	{
		// OnInputUIButtonClick highlights the button, and this turns listening on at the next
		// frame.
		if (!this.setTheKeyToggle.isOn && this.inputUIButton.highlighted)
		{
			this.setTheKeyToggle.isOn = true;
		}
		if (this.setTheKeyToggle.isOn)
		{
			// A left press while the pointer is not over the input button cancels capture without
			// binding anything.
			if (!this.inputUIButton._isPointerEnter && Input.GetKeyDown(KeyCode.Mouse0))
			{
				this.inputUIButton.highlighted = false;
				this.setTheKeyToggle.isOn = false;
				this.Reset();
			}
			else if (!this.inputUIButton.highlighted)
			{
				// Other code (OverrideKey, OnConflict, OnInputUIButtonClick) clears the highlight
				// to end capture, so losing it here means stop listening.
				this.setTheKeyToggle.isOn = false;
				this.Reset();
			}
			else
			{
				// Modifiers are read twice: held ones as a bit mask, and ones released this frame
				// as a separate mask, so SetOption can bind a modifier-only combination on
				// release.
				this.waitingText.gameObject.SetActive(true);
				byte modifier = this.GetModifier();
				byte modifierUp = this.GetModifierUp();
				int keyCode = 0;
				int mouseWheel = this.GetMouseWheel();
				// A wheel movement takes priority over any key in the same frame; otherwise the
				// first key reported by GetKeyDown is used, and 0 means nothing was caught.
				if (mouseWheel != 0)
				{
					keyCode = mouseWheel;
				}
				else if ((mouseWheel = (int)this.GetKeyDown()) != 0)
				{
					keyCode = mouseWheel;
				}
				// False covers both "nothing usable yet, keep waiting" and "rejected"; on
				// rejection OverrideKey or OnConflict have already turned the toggle off and shown
				// a message, which Reset here would hide.
				bool flag = this.SetOption(modifier, modifierUp, keyCode, false);
				if (flag)
				{
					// Reset is only run on success, so it clears the waiting text and any leftover
					// conflict text.
					this.setTheKeyToggle.isOn = false;
					this.Reset();
				}
			}
		}
		// Runs even when not capturing, so this row always shows the current temporary override in
		// overrideColor, or the builtin key in builtinColor when the slot reports IsNull.
		CombineKey combineKey = this.optionWin.GetTempOption().overrideKeys[this.builtinKey.id];
		bool flag2 = !combineKey.IsNull();
		this.keyText.text = (flag2 ? combineKey.ToString() : this.builtinKey.key.ToString());
		this.keyText.color = (flag2 ? this.overrideColor : this.builtinColor);
		// Conflict messages stay visible for 3 seconds of frame time, counted from
		// StartConflictText resetting textTime to 0.
		if (this.startText)
		{
			this.textTime += Time.deltaTime;
			if (this.textTime >= 3f)
			{
				this.startText = false;
				this.conflictText.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Update rewrites keyText every frame from the temporary option, so the builtin text set here
	/// only lasts until the next frame.
	/// </summary>
	public void RefreshTranslate()
	{
		this.functionText.text = Localization.Translate("KEY" + this.builtinKey.name);
		this.keyText.text = this.builtinKey.key.ToString();
	}

	/// <summary>
	/// Bit mask of modifiers held now: Shift 1, Control 2, Alt 4, where left and right count the
	/// same; for example, Ctrl and Alt held gives 2|4 = 6.
	/// </summary>
	public byte GetModifier()
	{
		byte b = 0;
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			b |= 1;
		}
		if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
		{
			b |= 2;
		}
		if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
		{
			b |= 4;
		}
		return b;
	}

	/// <summary>
	/// Same bit layout as GetModifier, but set only for modifiers released during this frame.
	/// </summary>
	public byte GetModifierUp()
	{
		byte b = 0;
		if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift))
		{
			b |= 1;
		}
		if (Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl))
		{
			b |= 2;
		}
		if (Input.GetKeyUp(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.RightAlt))
		{
			b |= 4;
		}
		return b;
	}

	/// <summary>
	/// Returns 1001 for a positive wheel axis and 1002 for a negative one; these codes travel in
	/// the same int keyCode slot as real key codes.
	/// </summary>
	public int GetMouseWheel()
	{
		float axis = Input.GetAxis("Mouse Wheel");
		if (axis > 0f)
		{
			return 1001;
		}
		if (axis < 0f)
		{
			return 1002;
		}
		return 0;
	}

	/// <summary>
	/// Returns the first key in this fixed order that fired this frame, or KeyCode.None (0). Mouse
	/// buttons, arrows and Insert/Home/Delete/End/PageUp/PageDown are caught on press, and every
	/// other key on release.
	/// </summary>
	public KeyCode GetKeyDown()
	{
		KeyCode result = KeyCode.None;
		// Because this is one else-if chain, at most one key is reported per frame; if two fire
		// together, the earlier one in the list wins.
		if (Input.GetKeyDown(KeyCode.Mouse0))
		{
			result = KeyCode.Mouse0;
		}
		else if (Input.GetKeyDown(KeyCode.Mouse1))
		{
			result = KeyCode.Mouse1;
		}
		else if (Input.GetKeyDown(KeyCode.Mouse2))
		{
			result = KeyCode.Mouse2;
		}
		else if (Input.GetKeyDown(KeyCode.Mouse3))
		{
			result = KeyCode.Mouse3;
		}
		else if (Input.GetKeyDown(KeyCode.Mouse4))
		{
			result = KeyCode.Mouse4;
		}
		else if (Input.GetKeyDown(KeyCode.Mouse5))
		{
			result = KeyCode.Mouse5;
		}
		else if (Input.GetKeyDown(KeyCode.Mouse6))
		{
			result = KeyCode.Mouse6;
		}
		else if (Input.GetKeyUp(KeyCode.CapsLock))
		{
			result = KeyCode.CapsLock;
		}
		else if (Input.GetKeyUp(KeyCode.Tab))
		{
			result = KeyCode.Tab;
		}
		else if (Input.GetKeyUp(KeyCode.Escape))
		{
			result = KeyCode.Escape;
		}
		else if (Input.GetKeyUp(KeyCode.F1))
		{
			result = KeyCode.F1;
		}
		else if (Input.GetKeyUp(KeyCode.F2))
		{
			result = KeyCode.F2;
		}
		else if (Input.GetKeyUp(KeyCode.F3))
		{
			result = KeyCode.F3;
		}
		else if (Input.GetKeyUp(KeyCode.F4))
		{
			result = KeyCode.F4;
		}
		else if (Input.GetKeyUp(KeyCode.F5))
		{
			result = KeyCode.F5;
		}
		else if (Input.GetKeyUp(KeyCode.F6))
		{
			result = KeyCode.F6;
		}
		else if (Input.GetKeyUp(KeyCode.F7))
		{
			result = KeyCode.F7;
		}
		else if (Input.GetKeyUp(KeyCode.F8))
		{
			result = KeyCode.F8;
		}
		else if (Input.GetKeyUp(KeyCode.F9))
		{
			result = KeyCode.F9;
		}
		else if (Input.GetKeyUp(KeyCode.F10))
		{
			result = KeyCode.F10;
		}
		else if (Input.GetKeyUp(KeyCode.F11))
		{
			result = KeyCode.F11;
		}
		else if (Input.GetKeyUp(KeyCode.F12))
		{
			result = KeyCode.F12;
		}
		else if (Input.GetKeyUp(KeyCode.Backspace))
		{
			result = KeyCode.Backspace;
		}
		else if (Input.GetKeyUp(KeyCode.Return))
		{
			result = KeyCode.Return;
		}
		else if (Input.GetKeyUp(KeyCode.LeftWindows))
		{
			result = KeyCode.LeftWindows;
		}
		else if (Input.GetKeyUp(KeyCode.RightWindows))
		{
			result = KeyCode.RightWindows;
		}
		else if (Input.GetKeyUp(KeyCode.Menu))
		{
			result = KeyCode.Menu;
		}
		else if (Input.GetKeyDown(KeyCode.UpArrow))
		{
			result = KeyCode.UpArrow;
		}
		else if (Input.GetKeyDown(KeyCode.DownArrow))
		{
			result = KeyCode.DownArrow;
		}
		else if (Input.GetKeyDown(KeyCode.LeftArrow))
		{
			result = KeyCode.LeftArrow;
		}
		else if (Input.GetKeyDown(KeyCode.RightArrow))
		{
			result = KeyCode.RightArrow;
		}
		else if (Input.GetKeyDown(KeyCode.Insert))
		{
			result = KeyCode.Insert;
		}
		else if (Input.GetKeyDown(KeyCode.Home))
		{
			result = KeyCode.Home;
		}
		else if (Input.GetKeyDown(KeyCode.Delete))
		{
			result = KeyCode.Delete;
		}
		else if (Input.GetKeyDown(KeyCode.End))
		{
			result = KeyCode.End;
		}
		else if (Input.GetKeyDown(KeyCode.PageUp))
		{
			result = KeyCode.PageUp;
		}
		else if (Input.GetKeyDown(KeyCode.PageDown))
		{
			result = KeyCode.PageDown;
		}
		else if (Input.GetKeyUp(KeyCode.Numlock))
		{
			result = KeyCode.Numlock;
		}
		else if (Input.GetKeyUp(KeyCode.Keypad0))
		{
			result = KeyCode.Keypad0;
		}
		else if (Input.GetKeyUp(KeyCode.Keypad1))
		{
			result = KeyCode.Keypad1;
		}
		else if (Input.GetKeyUp(KeyCode.Keypad2))
		{
			result = KeyCode.Keypad2;
		}
		else if (Input.GetKeyUp(KeyCode.Keypad3))
		{
			result = KeyCode.Keypad3;
		}
		else if (Input.GetKeyUp(KeyCode.Keypad4))
		{
			result = KeyCode.Keypad4;
		}
		else if (Input.GetKeyUp(KeyCode.Keypad5))
		{
			result = KeyCode.Keypad5;
		}
		else if (Input.GetKeyUp(KeyCode.Keypad6))
		{
			result = KeyCode.Keypad6;
		}
		else if (Input.GetKeyUp(KeyCode.Keypad7))
		{
			result = KeyCode.Keypad7;
		}
		else if (Input.GetKeyUp(KeyCode.Keypad8))
		{
			result = KeyCode.Keypad8;
		}
		else if (Input.GetKeyUp(KeyCode.Keypad9))
		{
			result = KeyCode.Keypad9;
		}
		else if (Input.GetKeyUp(KeyCode.KeypadDivide))
		{
			result = KeyCode.KeypadDivide;
		}
		else if (Input.GetKeyUp(KeyCode.KeypadEnter))
		{
			result = KeyCode.KeypadEnter;
		}
		else if (Input.GetKeyUp(KeyCode.KeypadEquals))
		{
			result = KeyCode.KeypadEquals;
		}
		else if (Input.GetKeyUp(KeyCode.KeypadMinus))
		{
			result = KeyCode.KeypadMinus;
		}
		else if (Input.GetKeyUp(KeyCode.KeypadMultiply))
		{
			result = KeyCode.KeypadMultiply;
		}
		else if (Input.GetKeyUp(KeyCode.KeypadPeriod))
		{
			result = KeyCode.KeypadPeriod;
		}
		else if (Input.GetKeyUp(KeyCode.KeypadPlus))
		{
			result = KeyCode.KeypadPlus;
		}
		else if (Input.GetKeyUp(KeyCode.SysReq))
		{
			result = KeyCode.SysReq;
		}
		else if (Input.GetKeyUp(KeyCode.ScrollLock))
		{
			result = KeyCode.ScrollLock;
		}
		else if (Input.GetKeyUp(KeyCode.Pause))
		{
			result = KeyCode.Pause;
		}
		else if (Input.GetKeyUp(KeyCode.BackQuote))
		{
			result = KeyCode.BackQuote;
		}
		else if (Input.GetKeyUp(KeyCode.Minus))
		{
			result = KeyCode.Minus;
		}
		else if (Input.GetKeyUp(KeyCode.Equals))
		{
			result = KeyCode.Equals;
		}
		else if (Input.GetKeyUp(KeyCode.LeftBracket))
		{
			result = KeyCode.LeftBracket;
		}
		else if (Input.GetKeyUp(KeyCode.RightBracket))
		{
			result = KeyCode.RightBracket;
		}
		else if (Input.GetKeyUp(KeyCode.Semicolon))
		{
			result = KeyCode.Semicolon;
		}
		else if (Input.GetKeyUp(KeyCode.Quote))
		{
			result = KeyCode.Quote;
		}
		else if (Input.GetKeyUp(KeyCode.Backslash))
		{
			result = KeyCode.Backslash;
		}
		else if (Input.GetKeyUp(KeyCode.Comma))
		{
			result = KeyCode.Comma;
		}
		else if (Input.GetKeyUp(KeyCode.Period))
		{
			result = KeyCode.Period;
		}
		else if (Input.GetKeyUp(KeyCode.Space))
		{
			result = KeyCode.Space;
		}
		else if (Input.GetKeyUp(KeyCode.Greater))
		{
			result = KeyCode.Greater;
		}
		else if (Input.GetKeyUp(KeyCode.Slash))
		{
			result = KeyCode.Slash;
		}
		else if (Input.GetKeyUp(KeyCode.Alpha1))
		{
			result = KeyCode.Alpha1;
		}
		else if (Input.GetKeyUp(KeyCode.Alpha2))
		{
			result = KeyCode.Alpha2;
		}
		else if (Input.GetKeyUp(KeyCode.Alpha3))
		{
			result = KeyCode.Alpha3;
		}
		else if (Input.GetKeyUp(KeyCode.Alpha4))
		{
			result = KeyCode.Alpha4;
		}
		else if (Input.GetKeyUp(KeyCode.Alpha5))
		{
			result = KeyCode.Alpha5;
		}
		else if (Input.GetKeyUp(KeyCode.Alpha6))
		{
			result = KeyCode.Alpha6;
		}
		else if (Input.GetKeyUp(KeyCode.Alpha7))
		{
			result = KeyCode.Alpha7;
		}
		else if (Input.GetKeyUp(KeyCode.Alpha8))
		{
			result = KeyCode.Alpha8;
		}
		else if (Input.GetKeyUp(KeyCode.Alpha9))
		{
			result = KeyCode.Alpha9;
		}
		else if (Input.GetKeyUp(KeyCode.Alpha0))
		{
			result = KeyCode.Alpha0;
		}
		else if (Input.GetKeyUp(KeyCode.A))
		{
			result = KeyCode.A;
		}
		else if (Input.GetKeyUp(KeyCode.B))
		{
			result = KeyCode.B;
		}
		else if (Input.GetKeyUp(KeyCode.C))
		{
			result = KeyCode.C;
		}
		else if (Input.GetKeyUp(KeyCode.D))
		{
			result = KeyCode.D;
		}
		else if (Input.GetKeyUp(KeyCode.E))
		{
			result = KeyCode.E;
		}
		else if (Input.GetKeyUp(KeyCode.F))
		{
			result = KeyCode.F;
		}
		else if (Input.GetKeyUp(KeyCode.G))
		{
			result = KeyCode.G;
		}
		else if (Input.GetKeyUp(KeyCode.H))
		{
			result = KeyCode.H;
		}
		else if (Input.GetKeyUp(KeyCode.I))
		{
			result = KeyCode.I;
		}
		else if (Input.GetKeyUp(KeyCode.J))
		{
			result = KeyCode.J;
		}
		else if (Input.GetKeyUp(KeyCode.K))
		{
			result = KeyCode.K;
		}
		else if (Input.GetKeyUp(KeyCode.L))
		{
			result = KeyCode.L;
		}
		else if (Input.GetKeyUp(KeyCode.M))
		{
			result = KeyCode.M;
		}
		else if (Input.GetKeyUp(KeyCode.N))
		{
			result = KeyCode.N;
		}
		else if (Input.GetKeyUp(KeyCode.O))
		{
			result = KeyCode.O;
		}
		else if (Input.GetKeyUp(KeyCode.P))
		{
			result = KeyCode.P;
		}
		else if (Input.GetKeyUp(KeyCode.Q))
		{
			result = KeyCode.Q;
		}
		else if (Input.GetKeyUp(KeyCode.R))
		{
			result = KeyCode.R;
		}
		else if (Input.GetKeyUp(KeyCode.S))
		{
			result = KeyCode.S;
		}
		else if (Input.GetKeyUp(KeyCode.T))
		{
			result = KeyCode.T;
		}
		else if (Input.GetKeyUp(KeyCode.U))
		{
			result = KeyCode.U;
		}
		else if (Input.GetKeyUp(KeyCode.V))
		{
			result = KeyCode.V;
		}
		else if (Input.GetKeyUp(KeyCode.W))
		{
			result = KeyCode.W;
		}
		else if (Input.GetKeyUp(KeyCode.X))
		{
			result = KeyCode.X;
		}
		else if (Input.GetKeyUp(KeyCode.Y))
		{
			result = KeyCode.Y;
		}
		else if (Input.GetKeyUp(KeyCode.Z))
		{
			result = KeyCode.Z;
		}
		return result;
	}

	/// <summary>
	/// Same key list and order as GetKeyDown, but tests keys held right now. SetOption uses it when
	/// a modifier is released with no key event, to pick up a key still being held.
	/// </summary>
	public KeyCode GetKey()
	{
		KeyCode result = KeyCode.None;
		if (Input.GetKey(KeyCode.Mouse0))
		{
			result = KeyCode.Mouse0;
		}
		else if (Input.GetKey(KeyCode.Mouse1))
		{
			result = KeyCode.Mouse1;
		}
		else if (Input.GetKey(KeyCode.Mouse2))
		{
			result = KeyCode.Mouse2;
		}
		else if (Input.GetKey(KeyCode.Mouse3))
		{
			result = KeyCode.Mouse3;
		}
		else if (Input.GetKey(KeyCode.Mouse4))
		{
			result = KeyCode.Mouse4;
		}
		else if (Input.GetKey(KeyCode.Mouse5))
		{
			result = KeyCode.Mouse5;
		}
		else if (Input.GetKey(KeyCode.Mouse6))
		{
			result = KeyCode.Mouse6;
		}
		else if (Input.GetKey(KeyCode.CapsLock))
		{
			result = KeyCode.CapsLock;
		}
		else if (Input.GetKey(KeyCode.Tab))
		{
			result = KeyCode.Tab;
		}
		else if (Input.GetKey(KeyCode.Escape))
		{
			result = KeyCode.Escape;
		}
		else if (Input.GetKey(KeyCode.F1))
		{
			result = KeyCode.F1;
		}
		else if (Input.GetKey(KeyCode.F2))
		{
			result = KeyCode.F2;
		}
		else if (Input.GetKey(KeyCode.F3))
		{
			result = KeyCode.F3;
		}
		else if (Input.GetKey(KeyCode.F4))
		{
			result = KeyCode.F4;
		}
		else if (Input.GetKey(KeyCode.F5))
		{
			result = KeyCode.F5;
		}
		else if (Input.GetKey(KeyCode.F6))
		{
			result = KeyCode.F6;
		}
		else if (Input.GetKey(KeyCode.F7))
		{
			result = KeyCode.F7;
		}
		else if (Input.GetKey(KeyCode.F8))
		{
			result = KeyCode.F8;
		}
		else if (Input.GetKey(KeyCode.F9))
		{
			result = KeyCode.F9;
		}
		else if (Input.GetKey(KeyCode.F10))
		{
			result = KeyCode.F10;
		}
		else if (Input.GetKey(KeyCode.F11))
		{
			result = KeyCode.F11;
		}
		else if (Input.GetKey(KeyCode.F12))
		{
			result = KeyCode.F12;
		}
		else if (Input.GetKey(KeyCode.Backspace))
		{
			result = KeyCode.Backspace;
		}
		else if (Input.GetKey(KeyCode.Return))
		{
			result = KeyCode.Return;
		}
		else if (Input.GetKey(KeyCode.LeftWindows))
		{
			result = KeyCode.LeftWindows;
		}
		else if (Input.GetKey(KeyCode.RightWindows))
		{
			result = KeyCode.RightWindows;
		}
		else if (Input.GetKey(KeyCode.Menu))
		{
			result = KeyCode.Menu;
		}
		else if (Input.GetKey(KeyCode.UpArrow))
		{
			result = KeyCode.UpArrow;
		}
		else if (Input.GetKey(KeyCode.DownArrow))
		{
			result = KeyCode.DownArrow;
		}
		else if (Input.GetKey(KeyCode.LeftArrow))
		{
			result = KeyCode.LeftArrow;
		}
		else if (Input.GetKey(KeyCode.RightArrow))
		{
			result = KeyCode.RightArrow;
		}
		else if (Input.GetKey(KeyCode.Insert))
		{
			result = KeyCode.Insert;
		}
		else if (Input.GetKey(KeyCode.Home))
		{
			result = KeyCode.Home;
		}
		else if (Input.GetKey(KeyCode.Delete))
		{
			result = KeyCode.Delete;
		}
		else if (Input.GetKey(KeyCode.End))
		{
			result = KeyCode.End;
		}
		else if (Input.GetKey(KeyCode.PageUp))
		{
			result = KeyCode.PageUp;
		}
		else if (Input.GetKey(KeyCode.PageDown))
		{
			result = KeyCode.PageDown;
		}
		else if (Input.GetKey(KeyCode.Numlock))
		{
			result = KeyCode.Numlock;
		}
		else if (Input.GetKey(KeyCode.Keypad0))
		{
			result = KeyCode.Keypad0;
		}
		else if (Input.GetKey(KeyCode.Keypad1))
		{
			result = KeyCode.Keypad1;
		}
		else if (Input.GetKey(KeyCode.Keypad2))
		{
			result = KeyCode.Keypad2;
		}
		else if (Input.GetKey(KeyCode.Keypad3))
		{
			result = KeyCode.Keypad3;
		}
		else if (Input.GetKey(KeyCode.Keypad4))
		{
			result = KeyCode.Keypad4;
		}
		else if (Input.GetKey(KeyCode.Keypad5))
		{
			result = KeyCode.Keypad5;
		}
		else if (Input.GetKey(KeyCode.Keypad6))
		{
			result = KeyCode.Keypad6;
		}
		else if (Input.GetKey(KeyCode.Keypad7))
		{
			result = KeyCode.Keypad7;
		}
		else if (Input.GetKey(KeyCode.Keypad8))
		{
			result = KeyCode.Keypad8;
		}
		else if (Input.GetKey(KeyCode.Keypad9))
		{
			result = KeyCode.Keypad9;
		}
		else if (Input.GetKey(KeyCode.KeypadDivide))
		{
			result = KeyCode.KeypadDivide;
		}
		else if (Input.GetKey(KeyCode.KeypadEnter))
		{
			result = KeyCode.KeypadEnter;
		}
		else if (Input.GetKey(KeyCode.KeypadEquals))
		{
			result = KeyCode.KeypadEquals;
		}
		else if (Input.GetKey(KeyCode.KeypadMinus))
		{
			result = KeyCode.KeypadMinus;
		}
		else if (Input.GetKey(KeyCode.KeypadMultiply))
		{
			result = KeyCode.KeypadMultiply;
		}
		else if (Input.GetKey(KeyCode.KeypadPeriod))
		{
			result = KeyCode.KeypadPeriod;
		}
		else if (Input.GetKey(KeyCode.KeypadPlus))
		{
			result = KeyCode.KeypadPlus;
		}
		else if (Input.GetKey(KeyCode.SysReq))
		{
			result = KeyCode.SysReq;
		}
		else if (Input.GetKey(KeyCode.ScrollLock))
		{
			result = KeyCode.ScrollLock;
		}
		else if (Input.GetKey(KeyCode.Pause))
		{
			result = KeyCode.Pause;
		}
		else if (Input.GetKey(KeyCode.BackQuote))
		{
			result = KeyCode.BackQuote;
		}
		else if (Input.GetKey(KeyCode.Minus))
		{
			result = KeyCode.Minus;
		}
		else if (Input.GetKey(KeyCode.Equals))
		{
			result = KeyCode.Equals;
		}
		else if (Input.GetKey(KeyCode.LeftBracket))
		{
			result = KeyCode.LeftBracket;
		}
		else if (Input.GetKey(KeyCode.RightBracket))
		{
			result = KeyCode.RightBracket;
		}
		else if (Input.GetKey(KeyCode.Semicolon))
		{
			result = KeyCode.Semicolon;
		}
		else if (Input.GetKey(KeyCode.Quote))
		{
			result = KeyCode.Quote;
		}
		else if (Input.GetKey(KeyCode.Backslash))
		{
			result = KeyCode.Backslash;
		}
		else if (Input.GetKey(KeyCode.Comma))
		{
			result = KeyCode.Comma;
		}
		else if (Input.GetKey(KeyCode.Period))
		{
			result = KeyCode.Period;
		}
		else if (Input.GetKey(KeyCode.Space))
		{
			result = KeyCode.Space;
		}
		else if (Input.GetKey(KeyCode.Greater))
		{
			result = KeyCode.Greater;
		}
		else if (Input.GetKey(KeyCode.Slash))
		{
			result = KeyCode.Slash;
		}
		else if (Input.GetKey(KeyCode.Alpha1))
		{
			result = KeyCode.Alpha1;
		}
		else if (Input.GetKey(KeyCode.Alpha2))
		{
			result = KeyCode.Alpha2;
		}
		else if (Input.GetKey(KeyCode.Alpha3))
		{
			result = KeyCode.Alpha3;
		}
		else if (Input.GetKey(KeyCode.Alpha4))
		{
			result = KeyCode.Alpha4;
		}
		else if (Input.GetKey(KeyCode.Alpha5))
		{
			result = KeyCode.Alpha5;
		}
		else if (Input.GetKey(KeyCode.Alpha6))
		{
			result = KeyCode.Alpha6;
		}
		else if (Input.GetKey(KeyCode.Alpha7))
		{
			result = KeyCode.Alpha7;
		}
		else if (Input.GetKey(KeyCode.Alpha8))
		{
			result = KeyCode.Alpha8;
		}
		else if (Input.GetKey(KeyCode.Alpha9))
		{
			result = KeyCode.Alpha9;
		}
		else if (Input.GetKey(KeyCode.Alpha0))
		{
			result = KeyCode.Alpha0;
		}
		else if (Input.GetKey(KeyCode.A))
		{
			result = KeyCode.A;
		}
		else if (Input.GetKey(KeyCode.B))
		{
			result = KeyCode.B;
		}
		else if (Input.GetKey(KeyCode.C))
		{
			result = KeyCode.C;
		}
		else if (Input.GetKey(KeyCode.D))
		{
			result = KeyCode.D;
		}
		else if (Input.GetKey(KeyCode.E))
		{
			result = KeyCode.E;
		}
		else if (Input.GetKey(KeyCode.F))
		{
			result = KeyCode.F;
		}
		else if (Input.GetKey(KeyCode.G))
		{
			result = KeyCode.G;
		}
		else if (Input.GetKey(KeyCode.H))
		{
			result = KeyCode.H;
		}
		else if (Input.GetKey(KeyCode.I))
		{
			result = KeyCode.I;
		}
		else if (Input.GetKey(KeyCode.J))
		{
			result = KeyCode.J;
		}
		else if (Input.GetKey(KeyCode.K))
		{
			result = KeyCode.K;
		}
		else if (Input.GetKey(KeyCode.L))
		{
			result = KeyCode.L;
		}
		else if (Input.GetKey(KeyCode.M))
		{
			result = KeyCode.M;
		}
		else if (Input.GetKey(KeyCode.N))
		{
			result = KeyCode.N;
		}
		else if (Input.GetKey(KeyCode.O))
		{
			result = KeyCode.O;
		}
		else if (Input.GetKey(KeyCode.P))
		{
			result = KeyCode.P;
		}
		else if (Input.GetKey(KeyCode.Q))
		{
			result = KeyCode.Q;
		}
		else if (Input.GetKey(KeyCode.R))
		{
			result = KeyCode.R;
		}
		else if (Input.GetKey(KeyCode.S))
		{
			result = KeyCode.S;
		}
		else if (Input.GetKey(KeyCode.T))
		{
			result = KeyCode.T;
		}
		else if (Input.GetKey(KeyCode.U))
		{
			result = KeyCode.U;
		}
		else if (Input.GetKey(KeyCode.V))
		{
			result = KeyCode.V;
		}
		else if (Input.GetKey(KeyCode.W))
		{
			result = KeyCode.W;
		}
		else if (Input.GetKey(KeyCode.X))
		{
			result = KeyCode.X;
		}
		else if (Input.GetKey(KeyCode.Y))
		{
			result = KeyCode.Y;
		}
		else if (Input.GetKey(KeyCode.Z))
		{
			result = KeyCode.Z;
		}
		return result;
	}

	/// <summary>
	/// Turns one frame of input into a combination for OverrideKey, or returns false with no side
	/// effects when nothing can be formed yet. Update always passes noneKey false.
	/// </summary>
	public bool SetOption(byte modifier, byte modifierUp, int keyCode, bool noneKey)
	{
		GameOption tempOption = this.optionWin.GetTempOption();
		if (modifier == 0)
		{
			if (keyCode != 0)
			{
				// No modifier is held; a modifier released in the same frame still counts. For
				// example, releasing Shift and A together gives A with modifier 1, and A alone
				// gives modifier 0.
				return this.OverrideKey(tempOption, keyCode, (modifierUp != 0) ? modifierUp : modifier, noneKey);
			}
			if (modifierUp != 0)
			{
				// A modifier was just released with no key event, so any key still held is paired
				// with it; if none is held, keyCode stays 0 and the binding is the modifier alone.
				keyCode = (int)this.GetKey();
				return this.OverrideKey(tempOption, keyCode, modifierUp, noneKey);
			}
		}
		else
		{
			if (keyCode != 0)
			{
				// The normal case, a key event while modifiers are held; for example, Ctrl held
				// and A released gives A with 2.
				return this.OverrideKey(tempOption, keyCode, modifier, noneKey);
			}
			if (modifierUp != 0)
			{
				// One of several held modifiers was released, so the binding is modifiers only.
				// For example, holding Ctrl+Shift and releasing Shift gives keyCode 0 with 2|1 =
				// 3.
				return this.OverrideKey(tempOption, keyCode, (byte)(modifier | modifierUp), noneKey);
			}
		}
		return false;
	}

	/// <summary>
	/// Returns -2 when the requested combination matches this entry's builtin key, -1 when it can
	/// be applied, or the index into builtinKeys of the first other entry sharing a
	/// conflictKeyGroup bit that already uses it. For the first two, the return happens as soon as
	/// the loop reaches this entry, whatever index an earlier entry set.
	/// </summary>
	private int CheckKeyCanOverrided(CombineKey[] overrideKeys, int keyCode, byte modifier, bool noneKey, bool setDefault)
	{
		CombineKey key = this.builtinKey.key;
		BuiltinKey[] builtinKeys = DSPGame.key.builtinKeys;
		int num = builtinKeys.Length;
		int result = -1;
		for (int i = 0; i < num; i++)
		{
			if (builtinKeys[i].id == this.builtinKey.id)
			{
				// With no override, matching the builtin key means going back to default (-2).
				// With an override, matching the current override gives -1, so the same value is
				// simply rewritten.
				if (overrideKeys[builtinKeys[i].id].IsNull())
				{
					CombineKey key2 = builtinKeys[i].key;
					if (key2.IsEquals(keyCode, modifier, noneKey))
					{
						return -2;
					}
				}
				else
				{
					CombineKey combineKey = overrideKeys[builtinKeys[i].id];
					if (combineKey.IsEquals(keyCode, modifier, noneKey))
					{
						return -1;
					}
				}
				if (key.IsEquals(keyCode, modifier, noneKey))
				{
					return -2;
				}
			}
			if (overrideKeys[builtinKeys[i].id].IsNull())
			{
				// Entries clash only if their group masks share a bit; for example, groups 3 and 2
				// share bit 2, while 1 and 2 do not. The result == -1 guard keeps the first clash
				// found.
				if ((builtinKeys[i].conflictKeyGroup & this.builtinKey.conflictKeyGroup) > 0 && builtinKeys[i].key.IsEquals(keyCode, modifier, noneKey) && result == -1)
				{
					result = i;
				}
			}
			else if ((builtinKeys[i].conflictKeyGroup & this.builtinKey.conflictKeyGroup) > 0)
			{
				CombineKey combineKey2 = overrideKeys[builtinKeys[i].id];
				if (combineKey2.IsEquals(keyCode, modifier, noneKey) && result == -1)
				{
					result = i;
				}
				// On a reset to default, another entry whose override already equals this entry's
				// builtin key also blocks the reset.
				if (setDefault && combineKey2.IsEquals(key.keyCode, key.modifier, key.noneKey) && result == -1)
				{
					result = i;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Applies a captured combination, or a reset to default when called with 0, 0, false. Returns
	/// true only when the temporary option was updated.
	/// </summary>
	private bool OverrideKey(GameOption tempOption, int keyCode, byte modifier, bool noneKey)
	{
		// A left press on the input button itself is captured as Mouse0. This flag makes the click
		// event that follows cancel capture instead of starting it again.
		if (this.inputUIButton._isPointerEnter && Input.GetKeyDown(KeyCode.Mouse0))
		{
			this.nextNotOn = true;
		}
		// The all-zero, non-none combination is the request to go back to default; it skips the
		// mouse and keyboard checks and is passed to CheckKeyCanOverrided as setDefault.
		bool flag = keyCode == 0 && modifier == 0 && !noneKey;
		if (!flag)
		{
			// conflictGroup bit 4096 permits mouse bindings; without it, a mouse combination is
			// refused with the mouse message and capture ends.
			if ((this.builtinKey.conflictGroup & 4096) <= 0 && CombineKey.IsMouseKey(keyCode, modifier, noneKey))
			{
				this.StartConflictText(true);
				this.setTheKeyToggle.isOn = false;
				this.waitingText.gameObject.SetActive(false);
				this.inputUIButton.highlighted = false;
				return false;
			}
			// Likewise, bit 2048 permits keyboard bindings. Both bits are tested on conflictGroup,
			// not on conflictKeyGroup, which CheckKeyCanOverrided uses for clashes.
			if ((this.builtinKey.conflictGroup & 2048) <= 0 && CombineKey.IsKeyboardKey(keyCode, modifier, noneKey))
			{
				this.StartConflictText(false);
				this.setTheKeyToggle.isOn = false;
				this.waitingText.gameObject.SetActive(false);
				this.inputUIButton.highlighted = false;
				return false;
			}
		}
		int conflictIndex = this.CheckKeyCanOverrided(tempOption.overrideKeys, keyCode, modifier, noneKey, flag);
		return this.OnConflict(tempOption, keyCode, modifier, noneKey, conflictIndex);
	}

	/// <summary>
	/// Acts on the code from CheckKeyCanOverrided; every path clears the input button's highlight,
	/// so Update stops capturing on the next frame.
	/// </summary>
	private bool OnConflict(GameOption tempOption, int keyCode, byte modifier, bool noneKey, int conflictIndex)
	{
		if (conflictIndex == -1)
		{
			// -1: the combination is written into this entry's override slot, and the option is
			// passed back through SetTempOption.
			tempOption.overrideKeys[this.builtinKey.id].keyCode = keyCode;
			tempOption.overrideKeys[this.builtinKey.id].modifier = modifier;
			tempOption.overrideKeys[this.builtinKey.id].noneKey = noneKey;
			this.optionWin.SetTempOption(tempOption);
			this.inputUIButton.highlighted = false;
			return true;
		}
		if (conflictIndex == -2)
		{
			this.keyText.color = this.builtinColor;
			// -2: the override slot is reset, so Update shows the builtin key in builtinColor
			// again.
			tempOption.overrideKeys[this.builtinKey.id].Reset();
			this.optionWin.SetTempOption(tempOption);
			this.inputUIButton.highlighted = false;
			return true;
		}
		// Any index 0 or above names the clashing entry; the message is shown and capture stops
		// without changing the option.
		this.StartConflictText(conflictIndex);
		this.setTheKeyToggle.isOn = false;
		this.waitingText.gameObject.SetActive(false);
		this.inputUIButton.highlighted = false;
		return false;
	}

	/// <summary>
	/// The translated template receives the clashing entry's translated name (the "KEY" prefix plus
	/// its name) as its argument, and the 3-second timer restarts.
	/// </summary>
	private void StartConflictText(int conflictIndex)
	{
		this.startText = true;
		this.textTime = 0f;
		this.conflictText.gameObject.SetActive(true);
		this.conflictText.text = string.Format(Localization.Translate("按键设置冲突"), Localization.Translate("KEY" + DSPGame.key.builtinKeys[conflictIndex].name));
	}

	/// <summary>
	/// Shows the mouse or keyboard refusal message and restarts the same 3-second timer.
	/// </summary>
	private void StartConflictText(bool mouseConflict)
	{
		this.startText = true;
		this.textTime = 0f;
		this.conflictText.gameObject.SetActive(true);
		this.conflictText.text = (mouseConflict ? Localization.Translate("鼠标按键冲突") : Localization.Translate("键盘按键冲突"));
	}

	/// <summary>
	/// Hides both status texts and stops the conflict timer; it does not touch the toggle or the
	/// highlight.
	/// </summary>
	public void Reset()
	{
		this.conflictText.gameObject.SetActive(false);
		this.waitingText.gameObject.SetActive(false);
		this.startText = false;
		this.textTime = 0f;
	}

	/// <summary>
	/// Starting a capture only sets the highlight, and Update turns the toggle on from it. When
	/// OverrideKey set nextNotOn, this click is the one that was just bound, so capture is ended
	/// instead.
	/// </summary>
	public void OnInputUIButtonClick(int data)
	{
		this.inputUIButton.highlighted = true;
		if (this.nextNotOn)
		{
			this.nextNotOn = false;
			this.inputUIButton.highlighted = false;
			this.setTheKeyToggle.isOn = false;
			this.waitingText.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Goes through the same conflict check as a captured key, so the reset can be refused; the key
	/// text refreshes in Update.
	/// </summary>
	public void OnSetDefaultKeyClick(int data)
	{
		GameOption tempOption = this.optionWin.GetTempOption();
		this.OverrideKey(tempOption, 0, 0, false);
	}

	/// <summary>
	/// Sets this entry's slot to SetNone directly, without the conflict check or the SetTempOption
	/// call that the other paths use.
	/// </summary>
	public void OnSetNoneKeyClick(int data)
	{
		this.optionWin.GetTempOption().overrideKeys[this.builtinKey.id].SetNone();
	}

	[SerializeField]
	public Text functionText;

	[SerializeField]
	public Text keyText;

	[SerializeField]
	public InputField setTheKeyInput;

	[SerializeField]
	public Toggle setTheKeyToggle;

	[SerializeField]
	public RectTransform rectTrans;

	[SerializeField]
	public UIButton inputUIButton;

	[SerializeField]
	public Text conflictText;

	[SerializeField]
	public Text waitingText;

	[SerializeField]
	public UIButton setDefaultUIButton;

	[SerializeField]
	public UIButton setNoneKeyUIButton;

	/// <summary>
	/// Colour for a row showing its builtin key; overrideColor is used when the temporary option
	/// holds an override.
	/// </summary>
	[SerializeField]
	public Color builtinColor;

	[SerializeField]
	public Color overrideColor;

	/// <summary>
	/// Set by SetEntry; its id indexes overrideKeys, and its groups drive the conflict checks.
	/// </summary>
	private BuiltinKey builtinKey;

	private UIOptionWindow optionWin;

	/// <summary>
	/// Set by OverrideKey, and cleared and consumed by the next OnInputUIButtonClick.
	/// </summary>
	private bool nextNotOn;

	/// <summary>
	/// True while a conflict message is counting down in Update.
	/// </summary>
	private bool startText;

	/// <summary>
	/// Seconds the current conflict message has been shown; the message is hidden at 3.
	/// </summary>
	private float textTime;
}
