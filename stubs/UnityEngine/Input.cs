// Stands in for Unity's Input: a device on which no key or button is down until host/ or a test presses it
// (Engine.PressKey, ReleaseKey, MoveMouse, ScrollMouse, TypeText); presses take effect from the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> pressedPending = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> releasedPending = new HashSet<KeyCode>();
		static HashSet<KeyCode> downThisFrame = new HashSet<KeyCode>();
		static HashSet<KeyCode> upThisFrame = new HashSet<KeyCode>();
		internal static Vector3 mousePositionValue;
		static Vector3 lastMousePosition;
		static Vector3 mouseDelta;
		internal static float scrollPending;
		static float scrollThisFrame;
		internal static string typedPending = "";
		// The text typed on the device this frame.
		internal static string typed = "";

		internal static void Press(KeyCode key)
		{
			if (Input.held.Add(key))
				Input.pressedPending.Add(key);
		}

		internal static void Release(KeyCode key)
		{
			if (Input.held.Remove(key))
				Input.releasedPending.Add(key);
		}

		internal static void BeginFrame()
		{
			Input.downThisFrame = new HashSet<KeyCode>(Input.pressedPending);
			Input.upThisFrame = new HashSet<KeyCode>(Input.releasedPending);
			Input.pressedPending.Clear();
			Input.releasedPending.Clear();
			Input.mouseDelta = Input.mousePositionValue - Input.lastMousePosition;
			Input.lastMousePosition = Input.mousePositionValue;
			Input.scrollThisFrame = Input.scrollPending;
			Input.scrollPending = 0f;
			Input.typed = Input.typedPending;
			Input.typedPending = "";
		}

		public static bool GetKey(KeyCode key)
		{
			return Input.held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return Input.downThisFrame.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return Input.upThisFrame.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return Input.GetKey(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return Input.GetKeyDown(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return Input.GetKeyUp(KeyCode.Mouse0 + button);
		}

		public static bool anyKey
		{
			get { return Input.held.Count > 0; }
		}

		public static bool anyKeyDown
		{
			get { return Input.downThisFrame.Count > 0; }
		}

		public static Vector3 mousePosition
		{
			get { return Input.mousePositionValue; }
		}

		// The axes the code reads: mouse movement, the wheel, and the arrow/WASD keys.
		public static float GetAxis(string axisName)
		{
			switch (axisName)
			{
				case "Mouse X":
					return Input.mouseDelta.x * 0.1f;
				case "Mouse Y":
					return Input.mouseDelta.y * 0.1f;
				case "Mouse Wheel":
					return Input.scrollThisFrame;
				// Jumps straight to -1, 0 or 1; Unity's default axes ease toward these over
				// several frames.
				case "Horizontal":
					return (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow) ? 1f : 0f) - (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow) ? 1f : 0f);
				case "Vertical":
					return (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow) ? 1f : 0f) - (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow) ? 1f : 0f);
			}
			throw new System.ArgumentException("Input Axis " + axisName + " is not setup.");
		}

		public static void ResetInputAxes()
		{
			// A key still held stays up here until pressed again; Unity reads it as held after one
			// frame.
			Input.held.Clear();
			Input.pressedPending.Clear();
			Input.releasedPending.Clear();
			Input.downThisFrame.Clear();
			Input.upThisFrame.Clear();
			Input.mouseDelta = Vector3.zero;
			Input.scrollThisFrame = 0f;
		}
	}
}
