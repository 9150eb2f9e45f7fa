/*
 * Turns raw Unity keyboard and mouse state into per-action input values that game code reads
 * through static properties. OnUpdate samples held keys, modifier flags and axes once per rendered
 * frame and expires edge flags left over from earlier frames. OnFixedUpdate turns those sampled
 * press states into value, down and up edges, so Init must run before either loop and both loops
 * must keep running for edges to appear and expire. Each action property reads a user binding from
 * override_keys when one is set, falls back to a default slot of simple_buttons otherwise, and
 * filters the result through GUI, text-entry or fullscreen state from UpdateGameStates. The Use
 * methods swallow a button for two fixed steps so that one click cannot drive two actions.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// All state is static and shared by every caller; axis_button and axis_combine_key stay null until
/// Init runs, and most properties below index them without a null check.
/// </summary>
public static class VFInput
{
    /// <summary>
    /// Parallel arrays with one slot per key; slot i in every array describes the same key, and all
    /// arrays share the same size.
    /// </summary>
    public class InputAxis
    {
        /// <summary>
        /// Set once by the constructor to the size of every array below.
        /// </summary>
        public int length { get; private set; }

        /// <summary>
        /// 1 while the key is held and not swallowed by Use, else 0; written only by the fixed-step
        /// pass and by ResetAllAxes.
        /// </summary>
        public readonly float[] value;

        /// <summary>
        /// True for the fixed step in which press switched on, then kept until the first OnUpdate
        /// of a later frame clears it.
        /// </summary>
        public readonly bool[] down;

        /// <summary>
        /// True for the fixed step in which press switched off; it expires the same way as down.
        /// </summary>
        public readonly bool[] up;

        /// <summary>
        /// Raw held state sampled by OnUpdate, forced false while a text field has focus.
        /// </summary>
        public readonly bool[] press;

        /// <summary>
        /// The press value seen by the previous fixed step; comparing it with press yields the down
        /// and up edges.
        /// </summary>
        public readonly bool[] lastPress;

        /// <summary>
        /// Number of fixed steps for which value and edges are still suppressed; Use sets it to 2,
        /// and each fixed step lowers it toward 0.
        /// </summary>
        public readonly int[] useCounter;

        /// <summary>
        /// Time.frameCount at which an edge was last raised, or 0 once cleared; OnUpdate keeps an
        /// edge only while this equals the current frame.
        /// </summary>
        public readonly int[] eventFrame;

        /// <summary>
        /// Length sizes every array, and all slots start released with zero counters.
        /// </summary>
        public InputAxis(int Length)
        {
            length = Length;
            value = new float[Length];
            down = new bool[Length];
            up = new bool[Length];
            press = new bool[Length];
            lastPress = new bool[Length];
            useCounter = new int[Length];
            eventFrame = new int[Length];
        }

        /// <summary>
        /// Swallows the key at once and for the next two fixed steps. Trace: Use sets the counter
        /// to 2; the next step sees 2, reports nothing and lowers it to 1; the step after that sees
        /// 1 and lowers it to 0; from the third step on the key reports normally. lastPress keeps
        /// following press throughout, so a key still held when suppression ends gets value 1 back
        /// but no new down edge.
        /// </summary>
        public void Use(int index)
        {
            useCounter[index] = 2;
            value[index] = 0f;
            down[index] = false;
            up[index] = false;
            eventFrame[index] = 0;
        }
    }

    /// <summary>
    /// Snapshot of one action returned to callers; the implicit conversions let it be used directly
    /// as a float (value) or a bool (pressing).
    /// </summary>
    public struct InputValue
    {
        public float value;

        public bool pressing;

        public bool onDown;

        public bool onUp;

        public static implicit operator float(InputValue iv)
        {
            return iv.value;
        }

        /// <summary>
        /// Converts to pressing, not onDown, so a bool property that returns an InputValue reports
        /// the held state.
        /// </summary>
        public static implicit operator bool(InputValue iv)
        {
            return iv.pressing;
        }

        /// <summary>
        /// Merges two bindings of one action: values add and clamp, flags OR. Example: 1 and 1 give
        /// value 1 with pressing true; 0 and 1 give 1; two released inputs give 0 and all flags
        /// false.
        /// </summary>
        public static InputValue operator |(InputValue lhs, InputValue rhs)
        {
            InputValue result = default(InputValue);
            result.value = Mathf.Clamp01(lhs.value + rhs.value);
            result.pressing = (lhs.pressing || rhs.pressing);
            result.onDown = (lhs.onDown || rhs.onDown);
            result.onUp = (lhs.onUp || rhs.onUp);
            result.pressing = lhs.pressing || rhs.pressing;
            result.onDown = lhs.onDown || rhs.onDown;
            result.onUp = lhs.onUp || rhs.onUp;
            return result;
        }

        /// <summary>
        /// Flags print as 1 or 0 and value with up to two decimals, for example "[value = 1,
        /// pressing = 1, onDown = 0, onUp = 0]".
        /// </summary>
        public override string ToString()
        {
            return $"[value = {value:0.##}, pressing = {(pressing ? 1 : 0):0}, onDown = {(onDown ? 1 : 0):0}, onUp = {(onUp ? 1 : 0):0}]";
        }
    }

    /// <summary>
    /// Indexed in the same order as simple_buttons, so changing that array's order changes what
    /// every default binding below reads.
    /// </summary>
    public static InputAxis axis_button;

    /// <summary>
    /// Indexed in the same order as override_keys; a slot is updated only while its binding reports
    /// IsNull false.
    /// </summary>
    public static InputAxis axis_combine_key;

    /// <summary>
    /// Horizontal and Vertical axes from the input manager, zero while a text field has focus.
    /// </summary>
    public static Vector2 moveAxis { get; private set; }

    /// <summary>
    /// Rewritten at every OnUpdate; SetMouseMoveAxisDirect can replace it until the next one.
    /// </summary>
    public static Vector2 mouseMoveAxis { get; private set; }

    public static Vector2 camJoystickAxis { get; private set; }

    /// <summary>
    /// Wheel axis that camera zoom reads; zero while a text field has focus or while the pointer is
    /// inside a scroll zone.
    /// </summary>
    public static float mouseWheel { get; private set; }

	/// <summary>
	/// The wheel value before scroll-zone zeroing, still zero while a text field has focus, for
	/// code that scrolls inside a scroll view.
	/// </summary>
	public static float inScrollMouseWheel { get; private set; }



    /// <summary>
    /// True only in the OnUpdate where Escape went down, and false when a text field had focus.
    /// </summary>
    public static bool escape;

    /// <summary>
    /// The value escape held before the latest OnUpdate, so it lags one frame behind.
    /// </summary>
    public static bool delayedEscape;

    public static bool shift;

    public static bool control;

    public static bool alt;

    /// <summary>
    /// True when none of the Shift, Control or Alt keys on either side is held; default bindings
    /// use it to keep plain keys from firing on modified presses.
    /// </summary>
    public static bool noModifier;

    /// <summary>
    /// True when a fullscreen panel is open or the pointer is over an EventSystem UI object.
    /// </summary>
    public static bool onGUI;

    /// <summary>
    /// onGUI latched while any mouse button is held, so a drag keeps the GUI state it started with.
    /// </summary>
    public static bool onGUIOperate;

    /// <summary>
    /// True while the selected UI object has an InputField, meaning the user is typing.
    /// </summary>
    public static bool inputing;

    /// <summary>
    /// Set by UpdateGameStates from the view mode, open panels and the main player's state.
    /// </summary>
    public static bool readyToBuild;

    public static bool readyToPlant;

    /// <summary>
    /// True while the mouse lies inside the window, with the lower edges inclusive and the upper
    /// edges exclusive.
    /// </summary>
    public static bool inScreen;

    /// <summary>
    /// Tech tree, star map and Dyson editor panels, or a paused game, count as fullscreen, unless
    /// the milky-way logic is running.
    /// </summary>
    public static bool inFullscreenGUI;

    /// <summary>
    /// True while the game UI is active and its zScreen is showing.
    /// </summary>
    public static bool inCombatScreenGUI;

    /// <summary>
    /// Copied from UIScrollZone.inScroll at each GUI state update.
    /// </summary>
    public static bool inScrollView;

    /// <summary>
    /// Any nonzero value blocks the fast-transfer, fast-fill and fast-take-out properties; this
    /// class only reads it.
    /// </summary>
    public static int fastTransferLock;

    /// <summary>
    /// User bindings: an entry whose IsNull is true means the action uses its default key. The
    /// properties below index it up to 92, so the array must be at least 93 long.
    /// </summary>
    public static CombineKey[] override_keys;


    /// <summary>
    /// Keeps an override_keys array that was assigned before Init and creates 256 empty entries
    /// only when none exists. The combine-key axis takes its length from whichever array is kept,
    /// so Init must run again if override_keys is later replaced by a longer array, because
    /// OnUpdate indexes both arrays by the same position.
    /// </summary>
    public static void Init()
    {
        axis_button = new InputAxis(simple_buttons.Length);
        if (override_keys == null)
        {
            override_keys = new CombineKey[256];
        }
        axis_combine_key = new InputAxis(override_keys.Length);
    }

    /// <summary>
    /// Called from both OnUpdate and OnFixedUpdate, so the GUI filters see current UI state in
    /// either loop.
    /// </summary>
    public static void UpdateGameStates()
    {
        if (UIRoot.instance == null)
        {
            // Without a UI root only onGUI is reset; the fullscreen, combat, operate, inputing and
            // scroll flags keep their last values.
            onGUI = false;
        }
        else
        {
            UIGame uiGame = UIRoot.instance.uiGame;
            // Order matters: pause forces fullscreen on after the panel check, and a running
            // milky-way view then forces it off, even during a pause.
            inFullscreenGUI = (uiGame.active && (uiGame.techTree.active || uiGame.starmap.active || uiGame.dysonEditor.active));
            if (GameMain.isPaused)
            {
                inFullscreenGUI = true;
            }
            if (DSPGame.milkyWayLogic.running)
            {
                inFullscreenGUI = false;
            }
            inCombatScreenGUI = (uiGame.active && uiGame.zScreen.active);
            // Fullscreen panels count as GUI whatever the pointer position, so world clicks are
            // blocked even when the pointer is not over a UI object.
            onGUI = (inFullscreenGUI || (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()));
            // With no mouse button held, onGUIOperate just follows onGUI.
            if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2))
            {
                onGUIOperate = onGUI;
            }
            // On the frame a button goes down the value is latched and then held through the drag.
            // Example: pressing the left button over the world and dragging onto a panel leaves
            // onGUIOperate false, so the NoGUIOP build inputs keep working until release.
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
            {
                onGUIOperate = onGUI;
            }
            GameObject currentSelectedGameObject = EventSystem.current.currentSelectedGameObject;
            // The selected object is checked for an InputField each call, so focus changes take
            // effect on the next update.
            inputing = (currentSelectedGameObject != null && currentSelectedGameObject.GetComponent<InputField>() != null);
            inScrollView = UIScrollZone.inScroll;
        }
        Player mainPlayer = GameMain.mainPlayer;
        // Coordinates outside the window, which Unity can report while the cursor is off-screen,
        // make inScreen false and zero the NoGUI, NoGUIOP and NoInputing filters.
        inScreen = (Input.mousePosition.x >= 0f && Input.mousePosition.x < (float)Screen.width && Input.mousePosition.y >= 0f && Input.mousePosition.y < (float)Screen.height);
        // Every condition must hold: not in globe view, no fullscreen or combat panel, a player
        // standing on a planet whose factory is loaded, not sailing, and alive.
        readyToBuild = (UIGame.viewMode != EViewMode.Globe && !inFullscreenGUI && !inCombatScreenGUI && mainPlayer != null && mainPlayer.planetData != null && mainPlayer.factory != null
            && mainPlayer.planetData.factoryLoaded && !mainPlayer.sailing && mainPlayer.isAlive);
        // Same conditions as readyToBuild, checked in a different order.
        readyToPlant = (!inFullscreenGUI && !inCombatScreenGUI && GameMain.mainPlayer != null && UIGame.viewMode != EViewMode.Globe && mainPlayer.planetData != null && mainPlayer.factory != null
            && mainPlayer.planetData.factoryLoaded && !mainPlayer.sailing && mainPlayer.isAlive);
    }

    /// <summary>
    /// Per-frame sampling pass; it must run every rendered frame so that edge flags expire and
    /// press stays current for the fixed-step pass.
    /// </summary>
    public static void OnUpdate()
    {
        // inputing still holds the value from the previous GUI update at this point, because
        // UpdateGameStates runs further down.
        moveAxis = ((!inputing) ? new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical")) : Vector2.zero);
        mouseMoveAxis = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
        mouseWheel = ((!inputing) ? Input.GetAxis("Mouse Wheel") : 0f);
		// The unfiltered wheel is saved before scroll-zone zeroing, so scroll views can still read
		// it.
		inScrollMouseWheel = mouseWheel;
		mouseWheel = ((!inScrollView) ? mouseWheel : 0f);

        // Must come before escape is recomputed so that delayedEscape gets the previous frame's
        // value.
        delayedEscape = escape;
        escape = (Input.GetKeyDown(KeyCode.Escape) && !inputing);
        shift = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
        control = (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl));
        alt = (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt));
        // Left and right keys of each modifier both count; the properties below test noModifier or
        // combine the three flags for exact modifier checks.
        noModifier = (!shift && !control && !alt);
        // Refreshes GUI state before the press loop, so press below uses the current inputing
        // value.
        UpdateGameStates();
        int frameCount = Time.frameCount;
        for (int i = 0; i < simple_buttons.Length; i++)
        {
            axis_button.press[i] = (Input.GetKey(simple_buttons[i]) && !inputing);
            // An edge raised by a fixed step during an earlier frame is cleared here; one stamped
            // during this frame survives, so Update code in that frame can still read it.
            if (axis_button.up[i] && axis_button.eventFrame[i] != frameCount)
            {
                axis_button.up[i] = false;
                axis_button.eventFrame[i] = 0;
            }
            if (axis_button.down[i] && axis_button.eventFrame[i] != frameCount)
            {
                axis_button.down[i] = false;
                axis_button.eventFrame[i] = 0;
            }
        }
        // Runs once before the binding loop so every GetKey call below is evaluated after it.
        CombineKey.SetCurrentModifier();
        for (int j = 0; j < override_keys.Length; j++)
        {
            CombineKey combineKey = override_keys[j];
            // Empty bindings are skipped, and their slots keep whatever they last held.
            if (!combineKey.IsNull())
            {
                axis_combine_key.press[j] = (combineKey.GetKey() && !inputing);
                if (axis_combine_key.up[j] && axis_combine_key.eventFrame[j] != frameCount)
                {
                    axis_combine_key.up[j] = false;
                    axis_combine_key.eventFrame[j] = 0;
                }
                if (axis_combine_key.down[j] && axis_combine_key.eventFrame[j] != frameCount)
                {
                    axis_combine_key.down[j] = false;
                    axis_combine_key.eventFrame[j] = 0;
                }
            }
        }
    }

    /// <summary>
    /// Fixed-step pass that turns press, as sampled by the last OnUpdate, into value and edges.
    /// </summary>
    public static void OnFixedUpdate()
    {
        UpdateGameStates();
        for (int i = 0; i < simple_buttons.Length; i++)
        {
            // value is 1 only while the key is held and no Use suppression is pending.
            axis_button.value[i] = ((axis_button.press[i] && axis_button.useCounter[i] == 0) ? 1f : 0f);
            // Edges compare with the previous fixed step; each step recomputes them, so down is
            // true only for the step in which press first differs from lastPress.
            axis_button.up[i] = (!axis_button.press[i] && axis_button.lastPress[i] && axis_button.useCounter[i] == 0);
            axis_button.down[i] = (axis_button.press[i] && !axis_button.lastPress[i] && axis_button.useCounter[i] == 0);
            // lastPress is updated even while suppressed, so a press swallowed by Use never yields
            // a late down edge.
            axis_button.lastPress[i] = axis_button.press[i];



            // Counts a Use suppression down and clamps it at 0, so the usual state is 0 and only
            // Use raises it.
            axis_button.useCounter[i]--;
            if (axis_button.useCounter[i] < 0)
            {
                axis_button.useCounter[i] = 0;
            }
            // Stamps the frame of a new edge so that the next OnUpdate in this frame keeps it and
            // a later frame's OnUpdate clears it.
            if (axis_button.up[i])
            {
                axis_button.eventFrame[i] = Time.frameCount;
            }
            if (axis_button.down[i])
            {
                axis_button.eventFrame[i] = Time.frameCount;
            }
        }
        // Same edge logic for bound combination keys, skipping empty bindings.
        for (int j = 0; j < override_keys.Length; j++)
        {
            CombineKey combineKey = override_keys[j];
            if (!combineKey.IsNull())
            {
                axis_combine_key.value[j] = ((axis_combine_key.press[j] && axis_combine_key.useCounter[j] == 0) ? 1f : 0f);
                axis_combine_key.up[j] = (!axis_combine_key.press[j] && axis_combine_key.lastPress[j] && axis_combine_key.useCounter[j] == 0);
                axis_combine_key.down[j] = (axis_combine_key.press[j] && !axis_combine_key.lastPress[j] && axis_combine_key.useCounter[j] == 0);
                axis_combine_key.lastPress[j] = axis_combine_key.press[j];
                axis_combine_key.useCounter[j]--;
                if (axis_combine_key.useCounter[j] < 0)
                {
                    axis_combine_key.useCounter[j] = 0;
                }
                if (axis_combine_key.up[j])
                {
                    axis_combine_key.eventFrame[j] = Time.frameCount;
                }
                if (axis_combine_key.down[j])
                {
                    axis_combine_key.eventFrame[j] = Time.frameCount;
                }
            }
        }
    }

    /// <summary>
    /// Forces every key to read as released, for example after focus or scene changes, and emits up
    /// edges for keys that were held.
    /// </summary>
    public static void ResetAllAxes()
    {
        Input.ResetInputAxes();
        // Returns early when Init has not run yet; Unity's axes are still reset.
        if (axis_button == null)
        {
            return;
        }
        // press is cleared for all keys before the edge pass, so that pass sees every key as
        // released.
        for (int i = 0; i < VFInput.simple_buttons.Length; i++)
        {
            axis_button.press[i] = false;
        }
        for (int j = 0; j < VFInput.simple_buttons.Length; j++)
        {
            axis_button.value[j] = 0f;
            // A key held at the last fixed step and not suppressed gets an up edge here, so its
            // release handler still runs; down is always false because press is false.
            axis_button.up[j] = (!axis_button.press[j] && axis_button.lastPress[j] && axis_button.useCounter[j] == 0);
            axis_button.down[j] = (axis_button.press[j] && !axis_button.lastPress[j] && axis_button.useCounter[j] == 0);
            axis_button.lastPress[j] = axis_button.press[j];
            axis_button.useCounter[j]--;
            if (axis_button.useCounter[j] < 0)
            {
                axis_button.useCounter[j] = 0;
            }
            if (axis_button.up[j])
            {
                axis_button.eventFrame[j] = Time.frameCount;
            }
            if (axis_button.down[j])
            {
                axis_button.eventFrame[j] = Time.frameCount;
            }
        }
        // Returns if the combine-key axis does not exist, leaving the buttons already reset.
        if (axis_combine_key == null)
        {
            return;
        }
        for (int k = 0; k < override_keys.Length; k++)
        {
            axis_combine_key.press[k] = false;
        }
        for (int l = 0; l < override_keys.Length; l++)
        {
            CombineKey combineKey = override_keys[l];
            if (!combineKey.IsNull())
            {
                axis_combine_key.value[l] = 0f;
                axis_combine_key.up[l] = (!axis_combine_key.press[l] && axis_combine_key.lastPress[l] && axis_combine_key.useCounter[l] == 0);
                // For bindings, down comes from the binding's own GetKeyDown rather than from
                // press, so a binding pressed in this very frame still reports down.
                axis_combine_key.down[l] = (combineKey.GetKeyDown() && axis_combine_key.useCounter[l] == 0);
                axis_combine_key.lastPress[l] = axis_combine_key.press[l];
                axis_combine_key.useCounter[l]--;
                if (axis_combine_key.useCounter[l] < 0)
                {
                    axis_combine_key.useCounter[l] = 0;
                }
                if (axis_combine_key.up[l])
                {
                    axis_combine_key.eventFrame[l] = Time.frameCount;
                }
                if (axis_combine_key.down[l])
                {
                    axis_combine_key.eventFrame[l] = Time.frameCount;
                }
            }
        }
    }

    /// <summary>
    /// Public raw reader for axis_button with no filter. An index outside the array returns the
    /// default: value 0 and all flags false.
    /// </summary>
    public static InputValue _InputValue(int btnIdx)
    {
        InputValue result = default(InputValue);
        if (btnIdx >= 0 && btnIdx < axis_button.value.Length)
        {
            result.pressing = (axis_button.value[btnIdx] > 0.5f);
            result.onDown = axis_button.down[btnIdx];
            result.onUp = axis_button.up[btnIdx];
            result.value = axis_button.value[btnIdx];
        }
        return result;
    }

    /// <summary>
    /// A null axis falls back to axis_button. The result is unfiltered, and pressing means value
    /// above 0.5, which is the same as value 1 here.
    /// </summary>
    private static InputValue _InputValue(InputAxis axis, int axisIdx)
    {
        InputValue result = default(InputValue);
        if (axis == null)
        {
            axis = axis_button;
        }
        if (axisIdx >= 0 && axisIdx < axis.value.Length)
        {
            result.pressing = (axis.value[axisIdx] > 0.5f);
            result.onDown = axis.down[axisIdx];
            result.onUp = axis.up[axisIdx];
            result.value = axis.value[axisIdx];
        }
        return result;
    }

    /// <summary>
    /// Zeroes the result while the pointer is over GUI or outside the window, using the live onGUI
    /// rather than the drag-latched flag.
    /// </summary>
    private static InputValue _InputValueNoGUI(InputAxis axis, int axisIdx)
    {
        InputValue result = default(InputValue);
        if (axis == null)
        {
            axis = axis_button;
        }
        if (axisIdx >= 0 && axisIdx < axis.value.Length)
        {
            result.pressing = (axis.value[axisIdx] > 0.5f && !onGUI && inScreen);
            result.onDown = (axis.down[axisIdx] && !onGUI && inScreen);
            result.onUp = (axis.up[axisIdx] && !onGUI && inScreen);
            result.value = axis.value[axisIdx] * ((onGUI || !inScreen) ? 0f : 1f);
        }
        return result;
    }

    /// <summary>
    /// Like the NoGUI filter but uses onGUIOperate, so a press that started over the world keeps
    /// working when dragged over UI, and one that started over UI stays blocked.
    /// </summary>
    private static InputValue _InputValueNoGUIOP(InputAxis axis, int axisIdx)
    {
        InputValue result = default(InputValue);
        if (axis == null)
        {
            axis = axis_button;
        }
        if (axisIdx >= 0 && axisIdx < axis.value.Length)
        {
            result.pressing = (axis.value[axisIdx] > 0.5f && !onGUIOperate && inScreen);
            result.onDown = (axis.down[axisIdx] && !onGUIOperate && inScreen);
            result.onUp = (axis.up[axisIdx] && !onGUIOperate && inScreen);
            result.value = axis.value[axisIdx] * ((onGUIOperate || !inScreen) ? 0f : 1f);
        }
        return result;
    }

    /// <summary>
    /// Blocks only text entry and off-window positions; pressing over a panel still counts.
    /// </summary>
    private static InputValue _InputValueNoInputing(InputAxis axis, int axisIdx)
    {
        InputValue result = default(InputValue);
        if (axis == null)
        {
            axis = axis_button;
        }
        if (axisIdx >= 0 && axisIdx < axis.value.Length)
        {
            result.pressing = (axis.value[axisIdx] > 0.5f && !inputing && inScreen);
            result.onDown = (axis.down[axisIdx] && !inputing && inScreen);
            result.onUp = (axis.up[axisIdx] && !inputing && inScreen);
            result.value = axis.value[axisIdx] * ((inputing || !inScreen) ? 0f : 1f);
        }
        return result;
    }

    /// <summary>
    /// Blocks fullscreen panels and text entry, with no window-bounds check, so movement keys work
    /// whatever the cursor position.
    /// </summary>
    private static InputValue _InputValueNoFullscreen(InputAxis axis, int axisIdx)
    {
        InputValue result = default(InputValue);
        if (axis == null)
        {
            axis = axis_button;
        }
        if (axisIdx >= 0 && axisIdx < axis.value.Length)
        {
            result.pressing = (axis.value[axisIdx] > 0.5f && !inFullscreenGUI && !inputing);
            result.onDown = (axis.down[axisIdx] && !inFullscreenGUI && !inputing);
            result.onUp = (axis.up[axisIdx] && !inFullscreenGUI && !inputing);
            result.value = axis.value[axisIdx] * ((inFullscreenGUI || inputing) ? 0f : 1f);
        }
        return result;
    }

    /// <summary>
    /// Adds the combat screen to the fullscreen and text-entry blocks, again with no pointer or
    /// bounds check.
    /// </summary>
    private static InputValue _InputValueNoCombatOrFullscreen(InputAxis axis, int axisIdx)
    {
        InputValue result = default(InputValue);
        if (axis == null)
        {
            axis = axis_button;
        }
        if (axisIdx >= 0 && axisIdx < axis.value.Length)
        {
            result.pressing = (axis.value[axisIdx] > 0.5f && !inFullscreenGUI && !inCombatScreenGUI && !inputing);
            result.onDown = (axis.down[axisIdx] && !inFullscreenGUI && !inCombatScreenGUI && !inputing);
            result.onUp = (axis.up[axisIdx] && !inFullscreenGUI && !inCombatScreenGUI && !inputing);
            result.value = axis.value[axisIdx] * ((inFullscreenGUI || inCombatScreenGUI || inputing) ? 0f : 1f);
        }
        return result;
    }

	/// <summary>
	/// The value lasts only until the next OnUpdate rewrites mouseMoveAxis from the input axes.
	/// </summary>
	public static void SetMouseMoveAxisDirect(Vector2 move)
    {
        mouseMoveAxis = move;
    }

    /// <summary>
    /// Slot 7 is S in simple_buttons; unfiltered.
    /// </summary>
    public static InputValue rtsStop
    {
        get
        {
            return _InputValue(axis_button, 7);
        }
    }

    /// <summary>
    /// Left mouse, Return or KeypadEnter, each gated by the drag-latched GUI flag and window
    /// bounds, then merged.
    /// </summary>
    public static InputValue rtsConfirm
    {
        get
        {
            return _InputValueNoGUIOP(axis_button, 0) | _InputValueNoGUIOP(axis_button, 30) | _InputValueNoGUIOP(axis_button, 31);
        }
    }

    /// <summary>
    /// Slot 1 is the right mouse button; unfiltered, so it still reads true over GUI.
    /// </summary>
    public static InputValue rtsCancel
    {
        get
        {
            return _InputValue(axis_button, 1);
        }
    }

    /// <summary>
    /// Slot 5 is Escape through the axis, so UseEscape suppresses it, unlike a direct Unity key
    /// check.
    /// </summary>
    public static InputValue escKey
    {
        get
        {
            return _InputValue(axis_button, 5);
        }
    }

    /// <summary>
    /// The general camera buttons read middle, right and left mouse (slots 2, 1, 0) with no GUI
    /// filter.
    /// </summary>
    public static InputValue cameraGeneralRotateButton
    {
        get
        {
            return _InputValue(axis_button, 2);
        }
    }

    public static InputValue cameraGeneralRollButton
    {
        get
        {
            return _InputValue(axis_button, 1);
        }
    }

    public static InputValue cameraGeneralPanButton
    {
        get
        {
            return _InputValue(axis_button, 0);
        }
    }

    /// <summary>
    /// Slot 13 is Delete.
    /// </summary>
    public static InputValue discardItem
    {
        get
        {
            return _InputValue(axis_button, 13);
        }
    }

    /// <summary>
    /// Slot 14 is Tab.
    /// </summary>
    public static InputValue switchAmmo
    {
        get
        {
            return _InputValue(axis_button, 14);
        }
    }

    /// <summary>
    /// Down edge of Q (slot 20) with no modifier, blocked by fullscreen, combat screen and text
    /// entry.
    /// </summary>
    public static bool miningMachineKey
    {
        get
        {
            return noModifier && _InputValueNoCombatOrFullscreen(axis_button, 20).onDown;
        }
    }

    /// <summary>
    /// Space or Q pans up; LeftAlt or Z (slots 15 and 41) pan down below.
    /// </summary>
    public static InputValue milkyWayPanUp
    {
        get
        {
            return _InputValue(axis_button, 28) | _InputValue(axis_button, 20);
        }
    }

    public static InputValue milkyWayPanDown
    {
        get
        {
            return _InputValue(axis_button, 15) | _InputValue(axis_button, 41);
        }
    }

    /// <summary>
    /// Both blueprint copy and paste use the left mouse as operate 0 through the drag-latched GUI
    /// filter, and Return or KeypadEnter through the text-entry filter as operate 1.
    /// </summary>
    public static InputValue blueprintCopyOperate0
    {
        get
        {
            return _InputValueNoGUIOP(axis_button, 0);
        }
    }

    public static InputValue blueprintCopyOperate1
    {
        get
        {
            return _InputValueNoInputing(axis_button, 30) | _InputValueNoInputing(axis_button, 31);
        }
    }

    public static InputValue blueprintPasteOperate0
    {
        get
        {
            return _InputValueNoGUIOP(axis_button, 0);
        }
    }

    public static InputValue blueprintPasteOperate1
    {
        get
        {
            return _InputValueNoInputing(axis_button, 30) | _InputValueNoInputing(axis_button, 31);
        }
    }

    /// <summary>
    /// Requires Return or KeypadEnter held or just pressed together with LeftShift or RightShift
    /// (slots 3 and 44), each outside text entry and inside the window.
    /// </summary>
    public static bool blueprintPasteForceDown
    {
        get
        {
            return (blueprintPasteOperate1.onDown || blueprintPasteOperate1.pressing) && (_InputValueNoInputing(axis_button, 3).onDown || _InputValueNoInputing(axis_button, 44).onDown || _InputValueNoInputing(axis_button, 3).pressing || _InputValueNoInputing(axis_button, 44).pressing);
        }
    }

    /// <summary>
    /// RightArrow raises pitch and LeftArrow lowers it; both unfiltered.
    /// </summary>
    public static InputValue speakerPitchUp
    {
        get
        {
            return _InputValue(axis_button, 27);
        }
    }

    public static InputValue speakerPitchDown
    {
        get
        {
            return _InputValue(axis_button, 26);
        }
    }

    /// <summary>
    /// Unfiltered confirm for UI: left mouse, Return or KeypadEnter.
    /// </summary>
    public static InputValue uiConfirm
    {
        get
        {
            return _InputValue(axis_button, 0) | _InputValue(axis_button, 30) | _InputValue(axis_button, 31);
        }
    }

    /// <summary>
    /// The InputValue converts implicitly to bool through pressing, so this is true while the left
    /// mouse is held outside GUI.
    /// </summary>
    public static bool instantConstruct
    {
        get
        {
            return _InputValueNoGUIOP(axis_button, 0);
        }
    }

    /// <summary>
    /// Movement properties follow one pattern: a bound combination key at the given override index
    /// replaces the default simple_buttons slot (here W), and both paths go through the fullscreen
    /// and text-entry filter.
    /// </summary>
    public static InputValue _moveForward
    {
        get
        {
            if (!override_keys[1].IsNull())
            {
                return _InputValueNoFullscreen(axis_combine_key, 1);
            }
            return _InputValueNoFullscreen(axis_button, 22);
        }
    }

    /// <summary>
    /// Default S (slot 23).
    /// </summary>
    public static InputValue _moveBackward
    {
        get
        {
            if (!override_keys[2].IsNull())
            {
                return _InputValueNoFullscreen(axis_combine_key, 2);
            }
            return _InputValueNoFullscreen(axis_button, 23);
        }
    }

    /// <summary>
    /// Default A (slot 24).
    /// </summary>
    public static InputValue _moveLeft
    {
        get
        {
            if (!override_keys[3].IsNull())
            {
                return _InputValueNoFullscreen(axis_combine_key, 3);
            }
            return _InputValueNoFullscreen(axis_button, 24);
        }
    }

    /// <summary>
    /// Default D (slot 25).
    /// </summary>
    public static InputValue _moveRight
    {
        get
        {
            if (!override_keys[4].IsNull())
            {
                return _InputValueNoFullscreen(axis_combine_key, 4);
            }
            return _InputValueNoFullscreen(axis_button, 25);
        }
    }

    /// <summary>
    /// Default right mouse, filtered by live GUI and window bounds; _rtsMine below shares the same
    /// default button.
    /// </summary>
    public static InputValue _rtsMove
    {
        get
        {
            if (!override_keys[5].IsNull())
            {
                return _InputValueNoGUI(axis_combine_key, 5);
            }
            return _InputValueNoGUI(axis_button, 1);
        }
    }

    /// <summary>
    /// The condition is written inverted but has the same effect: the binding at 6 wins, and
    /// LeftShift is the default.
    /// </summary>
    public static InputValue _multiOrdering
    {
        get
        {
            if (override_keys[6].IsNull())
            {
                return _InputValueNoGUI(axis_button, 3);
            }
            return _InputValueNoGUI(axis_combine_key, 6);
        }
    }

    public static InputValue _rtsMine
    {
        get
        {
            if (!override_keys[7].IsNull())
            {
                return _InputValueNoGUI(axis_combine_key, 7);
            }
            return _InputValueNoGUI(axis_button, 1);
        }
    }

    /// <summary>
    /// Jump and take-off both default to Space, with separate bindings at 8 and 9.
    /// </summary>
    public static InputValue _jump
    {
        get
        {
            if (!override_keys[8].IsNull())
            {
                return _InputValueNoFullscreen(axis_combine_key, 8);
            }
            return _InputValueNoFullscreen(axis_button, 28);
        }
    }

    public static InputValue _takeOff
    {
        get
        {
            if (!override_keys[9].IsNull())
            {
                return _InputValueNoFullscreen(axis_combine_key, 9);
            }
            return _InputValueNoFullscreen(axis_button, 28);
        }
    }

    /// <summary>
    /// Each of three bindings (10, 11, 12) falls back on its own to Space, UpArrow or Keypad5, and
    /// the results are merged, so any one of them pulls up.
    /// </summary>
    public static InputValue _pullUp
    {
        get
        {
            return ((override_keys[10].IsNull() ? _InputValueNoFullscreen(axis_button, 28) : _InputValueNoFullscreen(axis_combine_key, 10)) | (override_keys[11].IsNull() ? _InputValueNoFullscreen(axis_button, 8) : _InputValueNoFullscreen(axis_combine_key, 11))) | ((override_keys[12].IsNull() ? _InputValueNoFullscreen(axis_button, 17) : _InputValueNoFullscreen(axis_combine_key, 12)));
        }
    }

    /// <summary>
    /// Bindings 13 to 15 fall back to LeftAlt, DownArrow and Keypad8.
    /// </summary>
    public static InputValue _pushDown
    {
        get
        {
            return ((override_keys[13].IsNull() ? _InputValueNoFullscreen(axis_button, 15) : _InputValueNoFullscreen(axis_combine_key, 13)) | (override_keys[14].IsNull() ? _InputValueNoFullscreen(axis_button, 9) : _InputValueNoFullscreen(axis_combine_key, 14))) | ((override_keys[15].IsNull() ? _InputValueNoFullscreen(axis_button, 16) : _InputValueNoFullscreen(axis_combine_key, 15)));
        }
    }

    /// <summary>
    /// Bindings 16 to 18 fall back to Q, LeftArrow and Keypad4.
    /// </summary>
    public static InputValue _rollLeft
    {
        get
        {
            return ((override_keys[16].IsNull() ? _InputValueNoFullscreen(axis_button, 20) : _InputValueNoFullscreen(axis_combine_key, 16)) | (override_keys[17].IsNull() ? _InputValueNoFullscreen(axis_button, 26) : _InputValueNoFullscreen(axis_combine_key, 17))) | ((override_keys[18].IsNull() ? _InputValueNoFullscreen(axis_button, 18) : _InputValueNoFullscreen(axis_combine_key, 18)));
        }
    }

    /// <summary>
    /// Bindings 19 to 21 fall back to R (slot 21), RightArrow and Keypad6.
    /// </summary>
    public static InputValue _rollRight
    {
        get
        {
            return ((override_keys[19].IsNull() ? _InputValueNoFullscreen(axis_button, 21) : _InputValueNoFullscreen(axis_combine_key, 19)) | (override_keys[20].IsNull() ? _InputValueNoFullscreen(axis_button, 27) : _InputValueNoFullscreen(axis_combine_key, 20))) | ((override_keys[21].IsNull() ? _InputValueNoFullscreen(axis_button, 19) : _InputValueNoFullscreen(axis_combine_key, 21)));
        }
    }

    /// <summary>
    /// Reads the binding or the shift flag directly, so no GUI, text-entry or Use filter applies.
    /// </summary>
    public static bool _sailSpeedUp
    {
        get
        {
            if (!override_keys[22].IsNull())
            {
                return override_keys[22].GetKey();
            }
            return shift;
        }
    }

    /// <summary>
    /// Tab is read straight from Unity with no modifier or text-entry check.
    /// </summary>
    public static bool _sailLockCursor
    {
        get
        {
            if (!override_keys[23].IsNull())
            {
                return override_keys[23].GetKeyDown();
            }
            return Input.GetKeyDown(KeyCode.Tab);
        }
    }

    /// <summary>
    /// A binding is checked without the noModifier test; the default is the CapsLock down edge with
    /// no modifier.
    /// </summary>
    public static bool _warpKey
    {
        get
        {
            if (!override_keys[24].IsNull())
            {
                return _InputValueNoFullscreen(axis_combine_key, 24).onDown;
            }
            return noModifier && _InputValueNoFullscreen(axis_button, 29).onDown;
        }
    }

    /// <summary>
    /// Three separately bindable confirms (25 to 27) defaulting to left mouse, Return and
    /// KeypadEnter, all through the drag-latched GUI filter.
    /// </summary>
    public static InputValue _buildConfirm
    {
        get
        {
            return ((override_keys[25].IsNull() ? _InputValueNoGUIOP(axis_button, 0) : _InputValueNoGUIOP(axis_combine_key, 25)) | (override_keys[26].IsNull() ? _InputValueNoGUIOP(axis_button, 30) : _InputValueNoGUIOP(axis_combine_key, 26))) | ((override_keys[27].IsNull() ? _InputValueNoGUIOP(axis_button, 31) : _InputValueNoGUIOP(axis_combine_key, 27)));
        }
    }

    /// <summary>
    /// Default needs Shift alone, with Control and Alt released, plus a confirm key going down.
    /// </summary>
    public static bool _copyBuilding
    {
        get
        {
            if (!override_keys[28].IsNull())
            {
                return _InputValueNoGUIOP(axis_combine_key, 28).onDown;
            }
            return shift && !control && !alt && (_InputValueNoGUIOP(axis_button, 0).onDown || _InputValueNoGUIOP(axis_button, 30).onDown || _InputValueNoGUIOP(axis_button, 31).onDown);
        }
    }

    /// <summary>
    /// Default is Control alone with a left click going down; any nonzero fastTransferLock cancels
    /// both the bound and default paths.
    /// </summary>
    public static bool _fastTransferWithEntityDown
    {
        get
        {
            return ((override_keys[89].IsNull() ? (!shift && control && !alt && _InputValueNoGUIOP(axis_button, 0).onDown) : _InputValueNoGUIOP(axis_combine_key, 89).onDown) && fastTransferLock == 0);
        }
    }

    /// <summary>
    /// Held-state twin of the down check above, sharing binding 89 and the same lock.
    /// </summary>
    public static bool _fastTransferWithEntityPress
    {
        get
        {
            return ((override_keys[89].IsNull() ? (!shift && control && !alt && _InputValueNoGUIOP(axis_button, 0).pressing) : _InputValueNoGUIOP(axis_combine_key, 89).pressing) && fastTransferLock == 0);
        }
    }

    /// <summary>
    /// Default is a confirm key going down with no modifier; copyBuildingAndBuildingPanelConflict
    /// checks the case where this binding and the copy-building binding match.
    /// </summary>
    public static bool _openBuildingPanel
    {
        get
        {
            if (!override_keys[29].IsNull())
            {
                return _InputValueNoGUIOP(axis_combine_key, 29).onDown;
            }
            return noModifier && (_InputValueNoGUIOP(axis_button, 0).onDown || _InputValueNoGUIOP(axis_button, 30).onDown || _InputValueNoGUIOP(axis_button, 31).onDown);
        }
    }

    /// <summary>
    /// Default Comma for copy and Period for paste, both as down edges with no modifier.
    /// </summary>
    public static bool _copyKey
    {
        get
        {
            if (!override_keys[30].IsNull())
            {
                return _InputValueNoCombatOrFullscreen(axis_combine_key, 30).onDown;
            }
            return noModifier && _InputValueNoCombatOrFullscreen(axis_button, 32).onDown;
        }
    }

    public static bool _pasteKey
    {
        get
        {
            if (!override_keys[31].IsNull())
            {
                return _InputValueNoCombatOrFullscreen(axis_combine_key, 31).onDown;
            }
            return noModifier && _InputValueNoCombatOrFullscreen(axis_button, 33).onDown;
        }
    }

    /// <summary>
    /// Default held Tab for fill and BackQuote for take-out, both with no modifier and gated by
    /// fastTransferLock.
    /// </summary>
    public static bool _fastFillInPress
    {
        get
        {
            return ((override_keys[90].IsNull() ? (noModifier && _InputValueNoCombatOrFullscreen(axis_button, 14).pressing) : _InputValueNoCombatOrFullscreen(axis_combine_key, 90).pressing) && fastTransferLock == 0);
        }
    }

    public static bool _fastTakeOutPress
    {
        get
        {
            return ((override_keys[91].IsNull() ? (noModifier && _InputValueNoCombatOrFullscreen(axis_button, 6).pressing) : _InputValueNoCombatOrFullscreen(axis_combine_key, 91).pressing) && fastTransferLock == 0);
        }
    }

    /// <summary>
    /// Default is exactly Control plus the C key (slot 42) going down; paste below uses V (slot
    /// 43).
    /// </summary>
    public static bool _copyBlueprintKey
    {
        get
        {
            if (!override_keys[85].IsNull())
            {
                return _InputValueNoCombatOrFullscreen(axis_combine_key, 85).onDown;
            }
            return control && !shift && !alt && _InputValueNoCombatOrFullscreen(axis_button, 42).onDown;
        }
    }

    public static bool _pasteBlueprintKey
    {
        get
        {
            if (!override_keys[86].IsNull())
            {
                return _InputValueNoCombatOrFullscreen(axis_combine_key, 86).onDown;
            }
            return control && !shift && !alt && _InputValueNoCombatOrFullscreen(axis_button, 43).onDown;
        }
    }

    /// <summary>
    /// Panel keys from here on read Unity or the binding's GetKeyDown directly, so Use, text entry
    /// and GUI state do not affect them. E serves both this and the inventory panel by default.
    /// </summary>
    public static bool _closePanelE
    {
        get
        {
            if (!override_keys[32].IsNull())
            {
                return override_keys[32].GetKeyDown();
            }
            return noModifier && Input.GetKeyDown(KeyCode.E);
        }
    }

    public static bool _openInventoryPanel
    {
        get
        {
            if (!override_keys[34].IsNull())
            {
                return override_keys[34].GetKeyDown();
            }
            return noModifier && Input.GetKeyDown(KeyCode.E);
        }
    }

    public static bool _openReplicatorPanel
    {
        get
        {
            if (!override_keys[35].IsNull())
            {
                return override_keys[35].GetKeyDown();
            }
            return noModifier && Input.GetKeyDown(KeyCode.F);
        }
    }

    public static bool _openMechaPanel
    {
        get
        {
            if (!override_keys[36].IsNull())
            {
                return override_keys[36].GetKeyDown();
            }
            return noModifier && Input.GetKeyDown(KeyCode.C);
        }
    }

    public static bool _openTutorialPanel
    {
        get
        {
            if (!override_keys[37].IsNull())
            {
                return override_keys[37].GetKeyDown();
            }
            return noModifier && Input.GetKeyDown(KeyCode.G);
        }
    }

    public static bool _openProductionPanel
    {
        get
        {
            if (!override_keys[38].IsNull())
            {
                return override_keys[38].GetKeyDown();
            }
            return noModifier && Input.GetKeyDown(KeyCode.P);
        }
    }

    public static bool _openTechTree
    {
        get
        {
            if (!override_keys[39].IsNull())
            {
                return override_keys[39].GetKeyDown();
            }
            return noModifier && Input.GetKeyDown(KeyCode.T);
        }
    }

    /// <summary>
    /// Either binding can open the library: O and Alpha0 by default. The non-short-circuit |
    /// evaluates both sides on every call.
    /// </summary>
    public static bool _openBlueprintLibrary
    {
        get
        {
            return (override_keys[87].IsNull() ? (noModifier && Input.GetKeyDown(KeyCode.O)) : override_keys[87].GetKeyDown()) | (override_keys[88].IsNull() ? (noModifier && Input.GetKeyDown(KeyCode.Alpha0)) : override_keys[88].GetKeyDown());
        }
    }

    public static bool _openDetailFunc
    {
        get
        {
            if (!override_keys[40].IsNull())
            {
                return override_keys[40].GetKeyDown();
            }
            return noModifier && Input.GetKeyDown(KeyCode.H);
        }
    }

    public static bool _openMechLight
    {
        get
        {
            if (!override_keys[41].IsNull())
            {
                return override_keys[41].GetKeyDown();
            }
            return noModifier && Input.GetKeyDown(KeyCode.L);
        }
    }

    public static bool _openPlanetView
    {
        get
        {
            if (!override_keys[42].IsNull())
            {
                return override_keys[42].GetKeyDown();
            }
            return noModifier && Input.GetKeyDown(KeyCode.M);
        }
    }

    /// <summary>
    /// N is the default for both camera-to-north and straighten-starmap, with separate bindings 43
    /// and 45.
    /// </summary>
    public static bool _cameraToTheNorth
    {
        get
        {
            if (!override_keys[43].IsNull())
            {
                return override_keys[43].GetKeyDown();
            }
            return noModifier && Input.GetKeyDown(KeyCode.N);
        }
    }

    public static bool _openStarmap
    {
        get
        {
            if (!override_keys[44].IsNull())
            {
                return override_keys[44].GetKeyDown();
            }
            return noModifier && Input.GetKeyDown(KeyCode.V);
        }
    }

    public static bool _straightenStarmap
    {
        get
        {
            if (!override_keys[45].IsNull())
            {
                return override_keys[45].GetKeyDown();
            }
            return noModifier && Input.GetKeyDown(KeyCode.N);
        }
    }

    public static bool _openDysonEditor
    {
        get
        {
            if (!override_keys[46].IsNull())
            {
                return override_keys[46].GetKeyDown();
            }
            return noModifier && Input.GetKeyDown(KeyCode.Y);
        }
    }

    /// <summary>
    /// RTS rotate and roll default to middle and right mouse, unfiltered.
    /// </summary>
    public static InputValue _cameraRTSRotateButton
    {
        get
        {
            if (!override_keys[48].IsNull())
            {
                return _InputValue(axis_combine_key, 48);
            }
            return _InputValue(axis_button, 2);
        }
    }

    public static InputValue _cameraRTSRollButton
    {
        get
        {
            if (!override_keys[49].IsNull())
            {
                return _InputValue(axis_combine_key, 49);
            }
            return _InputValue(axis_button, 1);
        }
    }

    /// <summary>
    /// A binding gives half its axis. Otherwise only a non-negative wheel passes: 0.1 gives 0.1 and
    /// -0.1 gives 0.
    /// </summary>
    public static float _cameraZoomIn
    {
        get
        {
            if (!override_keys[50].IsNull())
            {
                return 0.5f * override_keys[50].GetAxis();
            }
            if (!(mouseWheel < 0f))
            {
                return mouseWheel;
            }
            return 0f;
        }
    }

    /// <summary>
    /// A binding gives half its negated axis. Otherwise only a non-positive wheel passes unchanged:
    /// -0.1 gives -0.1 and 0.1 gives 0.
    /// </summary>
    public static float _cameraZoomOut
    {
        get
        {
            if (!override_keys[51].IsNull())
            {
                return 0.5f * (0f - override_keys[51].GetAxis());
            }
            if (!(mouseWheel > 0f))
            {
                return mouseWheel;
            }
            return 0f;
        }
    }

    /// <summary>
    /// Default B going down with no modifier, blocked by fullscreen, combat screen and text entry;
    /// UseBuildKey can swallow it.
    /// </summary>
    public static bool _buildModeKey
    {
        get
        {
            if (!override_keys[52].IsNull())
            {
                return _InputValueNoCombatOrFullscreen(axis_combine_key, 52).onDown;
            }
            return noModifier && _InputValueNoCombatOrFullscreen(axis_button, 12).onDown;
        }
    }

    /// <summary>
    /// Z for the combat screen is read directly, with no GUI filter.
    /// </summary>
    public static bool _zScreenKey
    {
        get
        {
            if (!override_keys[92].IsNull())
            {
                return override_keys[92].GetKeyDown();
            }
            return noModifier && Input.GetKeyDown(KeyCode.Z);
        }
    }

    public static bool _dismantleModeKey
    {
        get
        {
            if (!override_keys[53].IsNull())
            {
                return override_keys[53].GetKeyDown();
            }
            return noModifier && Input.GetKeyDown(KeyCode.X);
        }
    }

    /// <summary>
    /// Held state of the binding, or the shift flag by default.
    /// </summary>
    public static bool _godModeMechaMove
    {
        get
        {
            if (!override_keys[54].IsNull())
            {
                return override_keys[54].GetKey();
            }
            return shift;
        }
    }

    /// <summary>
    /// BackQuote or Backspace by default, each separately bindable (83 and 84).
    /// </summary>
    public static InputValue _cancelTemplateInserter
    {
        get
        {
            return (override_keys[83].IsNull() ? _InputValueNoCombatOrFullscreen(axis_button, 6) : _InputValueNoCombatOrFullscreen(axis_combine_key, 83)) | (override_keys[84].IsNull() ? _InputValueNoCombatOrFullscreen(axis_button, 40) : _InputValueNoCombatOrFullscreen(axis_combine_key, 84));
        }
    }

    /// <summary>
    /// R or RightArrow rotates; LeftArrow counter-rotates below. All use the live GUI filter.
    /// </summary>
    public static InputValue _rotate
    {
        get
        {
            return (override_keys[55].IsNull() ? _InputValueNoGUI(axis_button, 10) : _InputValueNoGUI(axis_combine_key, 55)) | (override_keys[56].IsNull() ? _InputValueNoGUI(axis_button, 27) : _InputValueNoGUI(axis_combine_key, 56));
        }
    }

    public static InputValue _counterRotate
    {
        get
        {
            if (!override_keys[57].IsNull())
            {
                return _InputValueNoGUI(axis_combine_key, 57);
            }
            return _InputValueNoGUI(axis_button, 26);
        }
    }

    public static InputValue _switchModelStyle
    {
        get
        {
            if (!override_keys[58].IsNull())
            {
                return _InputValueNoGUI(axis_combine_key, 58);
            }
            return _InputValueNoGUI(axis_button, 14);
        }
    }

    /// <summary>
    /// Binding 59 replaces only Equals; KeypadPlus and RightBracket stay active whatever the
    /// binding.
    /// </summary>
    public static InputValue _cursorPlusKey
    {
        get
        {
            return (override_keys[59].IsNull() ? _InputValueNoCombatOrFullscreen(axis_button, 34) : _InputValueNoCombatOrFullscreen(axis_combine_key, 59)) | _InputValueNoCombatOrFullscreen(axis_button, 36) | _InputValueNoCombatOrFullscreen(axis_button, 38);
        }
    }

    /// <summary>
    /// Binding 60 replaces only Minus; KeypadMinus and LeftBracket stay active.
    /// </summary>
    public static InputValue _cursorMinusKey
    {
        get
        {
            return (override_keys[60].IsNull() ? _InputValueNoCombatOrFullscreen(axis_button, 35) : _InputValueNoCombatOrFullscreen(axis_combine_key, 60)) | _InputValueNoCombatOrFullscreen(axis_button, 37) | _InputValueNoCombatOrFullscreen(axis_button, 39);
        }
    }

    /// <summary>
    /// Ignore-grid and no-snap both default to the shift flag and read held state.
    /// </summary>
    public static bool _ignoreGrid
    {
        get
        {
            if (!override_keys[61].IsNull())
            {
                return override_keys[61].GetKey();
            }
            return shift;
        }
    }

    public static bool _notSnapBuild
    {
        get
        {
            if (!override_keys[62].IsNull())
            {
                return override_keys[62].GetKey();
            }
            return shift;
        }
    }

    /// <summary>
    /// Belt height keys default to UpArrow, DownArrow, Keypad0 and R as down edges under the live
    /// GUI filter.
    /// </summary>
    public static bool _liftBeltsHeight
    {
        get
        {
            if (!override_keys[63].IsNull())
            {
                return _InputValueNoGUI(axis_combine_key, 63).onDown;
            }
            return _InputValueNoGUI(axis_button, 8).onDown;
        }
    }

    public static bool _reduceBeltsHeight
    {
        get
        {
            if (!override_keys[64].IsNull())
            {
                return _InputValueNoGUI(axis_combine_key, 64).onDown;
            }
            return _InputValueNoGUI(axis_button, 9).onDown;
        }
    }

    public static bool _beltsZeroKey
    {
        get
        {
            if (!override_keys[65].IsNull())
            {
                return _InputValueNoGUI(axis_combine_key, 65).onDown;
            }
            return _InputValueNoGUI(axis_button, 11).onDown;
        }
    }

    public static bool _switchBeltsPath
    {
        get
        {
            if (!override_keys[66].IsNull())
            {
                return _InputValueNoGUI(axis_combine_key, 66).onDown;
            }
            return _InputValueNoGUI(axis_button, 10).onDown;
        }
    }

    /// <summary>
    /// Tab or RightArrow switches right by default; the two bindings (68 and 69) are evaluated
    /// together.
    /// </summary>
    public static bool _switchRightSorter
    {
        get
        {
            return (override_keys[68].IsNull() ? (noModifier && Input.GetKeyDown(KeyCode.Tab)) : override_keys[68].GetKeyDown()) | (override_keys[69].IsNull() ? (noModifier && Input.GetKeyDown(KeyCode.RightArrow)) : override_keys[69].GetKeyDown());
        }
    }

    public static bool _switchLeftSorter
    {
        get
        {
            if (!override_keys[70].IsNull())
            {
                return override_keys[70].GetKeyDown();
            }
            return noModifier && Input.GetKeyDown(KeyCode.LeftArrow);
        }
    }

    /// <summary>
    /// Raw left click from Unity by default, with no GUI or Use filter.
    /// </summary>
    public static bool _takeItems
    {
        get
        {
            if (!override_keys[71].IsNull())
            {
                return override_keys[71].GetKeyDown();
            }
            return Input.GetMouseButtonDown(0);
        }
    }

    public static bool _splitItems
    {
        get
        {
            if (!override_keys[72].IsNull())
            {
                return override_keys[72].GetKeyDown();
            }
            return Input.GetMouseButtonDown(1);
        }
    }

    /// <summary>
    /// Shift plus a left click by default; the shift check is not exclusive, so Control may also be
    /// held. _transferGroupItems shares this default.
    /// </summary>
    public static bool _takeMultiItems
    {
        get
        {
            if (override_keys[73].IsNull())
            {
                return shift && Input.GetKeyDown(KeyCode.Mouse0);
            }
            return override_keys[73].GetKeyDown();
        }
    }

    /// <summary>
    /// Control plus a left click by default, shared with _transferAllItems.
    /// </summary>
    public static bool _takeAllItems
    {
        get
        {
            if (override_keys[74].IsNull())
            {
                return control && Input.GetKeyDown(KeyCode.Mouse0);
            }
            return override_keys[74].GetKeyDown();
        }
    }

    public static bool _takeAnyItems
    {
        get
        {
            if (override_keys[75].IsNull())
            {
                return control && Input.GetKeyDown(KeyCode.Mouse1);
            }
            return override_keys[75].GetKeyDown();
        }
    }

    /// <summary>
    /// Goes through the axis, so UseMouseRight suppresses the default right-click path.
    /// </summary>
    public static bool _putBackItems
    {
        get
        {
            if (!override_keys[76].IsNull())
            {
                return _InputValue(axis_combine_key, 76).onDown;
            }
            return _InputValue(axis_button, 1).onDown;
        }
    }

    public static bool _transferGroupItems
    {
        get
        {
            if (override_keys[77].IsNull())
            {
                return shift && Input.GetKeyDown(KeyCode.Mouse0);
            }
            return override_keys[77].GetKeyDown();
        }
    }

    public static bool _transferAllItems
    {
        get
        {
            if (override_keys[78].IsNull())
            {
                return control && Input.GetKeyDown(KeyCode.Mouse0);
            }
            return override_keys[78].GetKeyDown();
        }
    }

    public static bool _hideUI
    {
        get
        {
            if (!override_keys[79].IsNull())
            {
                return override_keys[79].GetKeyDown();
            }
            return noModifier && Input.GetKeyDown(KeyCode.F11);
        }
    }

    /// <summary>
    /// Shift is not exclusive here, so other modifiers may be held with F12.
    /// </summary>
    public static bool _showFPS
    {
        get
        {
            if (!override_keys[80].IsNull())
            {
                return override_keys[80].GetKeyDown();
            }
            return shift && Input.GetKeyDown(KeyCode.F12);
        }
    }

    public static bool _upgradeModeKey
    {
        get
        {
            if (!override_keys[81].IsNull())
            {
                return override_keys[81].GetKeyDown();
            }
            return noModifier && Input.GetKeyDown(KeyCode.U);
        }
    }

    public static bool _chainReaction
    {
        get
        {
            if (!override_keys[82].IsNull())
            {
                return override_keys[82].GetKey();
            }
            return shift;
        }
    }

    /// <summary>
    /// Compares the RTS rotate binding (48) with the RTS move binding (5), each reduced by 323 or
    /// replaced by a default when unbound. With both unbound, 2 and 1 differ, so this is false.
    /// </summary>
    public static bool rtsMoveCameraConflict
    {
        get
        {
            int num = override_keys[48].IsNull() ? 2 : (override_keys[48].keyCode - 323);
            int num2 = override_keys[5].IsNull() ? 1 : (override_keys[5].keyCode - 323);
            return num == num2;
        }
    }

    /// <summary>
    /// Uses the same bindings and arithmetic as rtsMoveCameraConflict.
    /// </summary>
    public static bool rtsMineCameraConflict
    {
        get
        {
            int num = override_keys[48].IsNull() ? 2 : (override_keys[48].keyCode - 323);
            int num2 = override_keys[5].IsNull() ? 1 : (override_keys[5].keyCode - 323);
            return num == num2;
        }
    }

    /// <summary>
    /// With both bindings unbound, both key codes default to 323 and the modifier defaults to 1, so
    /// the result is just the current shift flag.
    /// </summary>
    public static bool copyBuildingAndBuildingPanelConflict
    {
        get
        {
            int num = override_keys[28].IsNull() ? 323 : override_keys[28].keyCode;
            int num2 = override_keys[29].IsNull() ? 323 : override_keys[29].keyCode;
            int num3 = override_keys[28].IsNull() ? 1 : override_keys[28].modifier;
            // A key code of 0 on either side never counts as a conflict.
            if (num == num2 && num != 0 && num2 != 0)
            {
                bool flag = true;
                // Modifier bits are tested here as 1 for shift, 2 for control and 4 for alt; each
                // bit set requires that key to be held now. A modifier of 0 returns true whenever
                // the keys match.
                if ((num3 & 1) > 0)
                {
                    flag = shift;
                }
                if ((num3 & 2) > 0)
                {
                    flag = (flag && control);
                }
                if ((num3 & 4) > 0)
                {
                    flag = (flag && alt);
                }
                return flag;
            }
            return false;
        }
    }

    /// <summary>
    /// Defaults 323 and 99 differ, so there is a conflict only when bindings make the key codes
    /// equal.
    /// </summary>
    public static bool copyBuildingAndMechPanelConflict
    {
        get
        {
            int num = override_keys[28].IsNull() ? 323 : override_keys[28].keyCode;
            int num2 = override_keys[36].IsNull() ? 99 : override_keys[36].keyCode;
            int num3 = override_keys[28].IsNull() ? 1 : override_keys[28].modifier;
            if (num == num2 && num != 0 && num2 != 0)
            {
                bool flag = true;
                if ((num3 & 1) > 0)
                {
                    flag = shift;
                }
                if ((num3 & 2) > 0)
                {
                    flag = (flag && control);
                }
                if ((num3 & 4) > 0)
                {
                    flag = (flag && alt);
                }
                return flag;
            }
            return false;
        }
    }

    /// <summary>
    /// Same modifier test for the copy-recipe binding (30) against the mecha-panel binding (36).
    /// </summary>
    public static bool copyRecipeAndMechPanelConflict
    {
        get
        {
            int num = override_keys[30].IsNull() ? 323 : override_keys[30].keyCode;
            int num2 = override_keys[36].IsNull() ? 99 : override_keys[36].keyCode;
            int num3 = override_keys[30].IsNull() ? 1 : override_keys[30].modifier;
            if (num == num2 && num != 0 && num2 != 0)
            {
                bool flag = true;
                if ((num3 & 1) > 0)
                {
                    flag = shift;
                }
                if ((num3 & 2) > 0)
                {
                    flag = (flag && control);
                }
                if ((num3 & 4) > 0)
                {
                    flag = (flag && alt);
                }
                return flag;
            }
            return false;
        }
    }

    /// <summary>
    /// Paste-recipe binding (31) against the star-map binding (44), defaulting to 323 and 118.
    /// </summary>
    public static bool pasteRecipeAndStarMapConflict
    {
        get
        {
            int num = override_keys[31].IsNull() ? 323 : override_keys[31].keyCode;
            int num2 = override_keys[44].IsNull() ? 118 : override_keys[44].keyCode;
            int num3 = override_keys[31].IsNull() ? 1 : override_keys[31].modifier;
            if (num == num2 && num != 0 && num2 != 0)
            {
                bool flag = true;
                if ((num3 & 1) > 0)
                {
                    flag = shift;
                }
                if ((num3 & 2) > 0)
                {
                    flag = (flag && control);
                }
                if ((num3 & 4) > 0)
                {
                    flag = (flag && alt);
                }
                return flag;
            }
            return false;
        }
    }

    /// <summary>
    /// Swallows only the default right-mouse slot; bound combination keys are not affected.
    /// </summary>
    public static void UseMouseRight()
    {
        axis_button.Use(1);
    }

    public static void UseMouseLeft()
    {
        axis_button.Use(0);
    }

    /// <summary>
    /// Return and KeypadEnter are both swallowed, since either one confirms.
    /// </summary>
    public static void UseEnterConfirm()
    {
        axis_button.Use(30);
        axis_button.Use(31);
    }

    public static void UseBuildKey()
    {
        axis_button.Use(12);
    }

    /// <summary>
    /// Also clears the escape flags, so code reading escape or delayedEscape later in this frame
    /// sees no Escape.
    /// </summary>
    public static void UseEscape()
    {
        axis_button.Use(5);
        escape = false;
        delayedEscape = false;
    }

    /// <summary>
    /// Clears the storage grid reference kept in mouseInStorage.
    /// </summary>
    public static void ResetGUIStates()
    {
        mouseInStorage = null;
    }


    /// <summary>
    /// Default key table; its length sizes axis_button, and its order defines every slot number
    /// used above. R (slots 10 and 21) and S (slots 7 and 23) each appear twice, so each copy is
    /// tracked and can be swallowed separately.
    /// </summary>
    public static KeyCode[] simple_buttons = new KeyCode[]
    {
        KeyCode.Mouse0,
        KeyCode.Mouse1,
        KeyCode.Mouse2,
        KeyCode.LeftShift,
        KeyCode.LeftControl,
        KeyCode.Escape,
        KeyCode.BackQuote,
        KeyCode.S,
        KeyCode.UpArrow,
        KeyCode.DownArrow,
        KeyCode.R,
        KeyCode.Keypad0,
        KeyCode.B,
        KeyCode.Delete,
        KeyCode.Tab,
        KeyCode.LeftAlt,
        KeyCode.Keypad8,
        KeyCode.Keypad5,
        KeyCode.Keypad4,
        KeyCode.Keypad6,
        KeyCode.Q,
        KeyCode.R,
        KeyCode.W,
        KeyCode.S,
        KeyCode.A,
        KeyCode.D,
        KeyCode.LeftArrow,
        KeyCode.RightArrow,
        KeyCode.Space,
        KeyCode.CapsLock,
        KeyCode.Return,
        KeyCode.KeypadEnter,
        KeyCode.Comma,
        KeyCode.Period,
        KeyCode.Equals,
        KeyCode.Minus,
        KeyCode.KeypadPlus,
        KeyCode.KeypadMinus,
        KeyCode.RightBracket,
        KeyCode.LeftBracket,
        KeyCode.Backspace,
        KeyCode.Z,
        KeyCode.C,
        KeyCode.V,
        KeyCode.RightShift
    };

    /// <summary>
    /// Storage grid reference shared through this class; ResetGUIStates sets it back to null.
    /// </summary>
    public static UIStorageGrid mouseInStorage = null;
}
