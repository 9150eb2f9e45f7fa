// Stands in for Unity's immediate-mode GUI: nothing is drawn; a button answers a click of the mouse inside its rect,
// a click in a text area gives it focus and the focused one takes the text typed on the input device (Engine.TypeText);
// a window and a group place their controls; styles, skins and the copy buffer keep what is set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUI
	{
		public delegate void WindowFunction(int id);

		public static Color color = new Color(1f, 1f, 1f, 1f);

		public static GUISkin skin;

		public static bool changed;

		static string nextControlName = "";
		static string focusedControl = "";

		// Where the current window or group starts on the screen, from the top left.
		static Vector2 origin;
		static readonly Stack<Vector2> groups = new Stack<Vector2>();

		// Before each script's OnGUI: nothing changed yet, no window or group open.
		internal static void Begin()
		{
			GUI.changed = false;
			GUI.origin = Vector2.zero;
			GUI.groups.Clear();
		}

		// Whether the mouse was pressed this frame inside the rect.
		static bool Clicked(Rect position)
		{
			Vector3 mouse = Input.mousePosition;
			return Input.GetMouseButtonDown(0) && new Rect(position.position + GUI.origin, position.size).Contains(new Vector2(mouse.x, Screen.height - mouse.y));
		}

		public static void Label(Rect position, string text)
		{
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
		}

		public static void Box(Rect position, string text)
		{
		}

		public static bool Button(Rect position, string text)
		{
			GUI.nextControlName = "";
			return GUI.Clicked(position);
		}

		public static void DrawTexture(Rect position, Texture image)
		{
		}

		// Backspace takes back the last character.
		public static string TextArea(Rect position, string text)
		{
			string name = GUI.nextControlName;
			GUI.nextControlName = "";
			if (GUI.Clicked(position))
				GUI.focusedControl = name;
			string typed = Input.typed;
			if (name.Length == 0 || name != GUI.focusedControl || typed.Length == 0)
				return text;
			foreach (char c in typed)
				text = c == '\b' ? (text.Length > 0 ? text.Substring(0, text.Length - 1) : text) : text + c;
			GUI.changed = true;
			return text;
		}

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			GUI.BeginGroup(clientRect);
			func(id);
			GUI.EndGroup();
			return clientRect;
		}

		public static void DragWindow(Rect position)
		{
		}

		public static void BeginGroup(Rect position)
		{
			GUI.groups.Push(GUI.origin);
			GUI.origin += position.position;
		}

		public static void EndGroup()
		{
			if (GUI.groups.Count > 0)
				GUI.origin = GUI.groups.Pop();
		}

		public static void SetNextControlName(string name)
		{
			GUI.nextControlName = name;
		}

		public static void FocusControl(string name)
		{
			GUI.focusedControl = name;
		}

		public static string GetNameOfFocusedControl()
		{
			return GUI.focusedControl;
		}
	}

	public class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options)
		{
		}

		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
		{
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return false;
		}

		public static string TextArea(string text, params GUILayoutOption[] options)
		{
			return text;
		}

		public static void Space(float pixels)
		{
		}

		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
		}

		public static void EndHorizontal()
		{
		}

		public static void BeginVertical(params GUILayoutOption[] options)
		{
		}

		public static void EndVertical()
		{
		}

		public static void BeginArea(Rect screenRect)
		{
		}

		public static void EndArea()
		{
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			return scrollPosition;
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
		{
			return scrollPosition;
		}

		public static void EndScrollView()
		{
		}

		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption();
		}

		public static GUILayoutOption MinWidth(float minWidth)
		{
			return new GUILayoutOption();
		}

		public static GUILayoutOption MaxWidth(float maxWidth)
		{
			return new GUILayoutOption();
		}

		public static GUILayoutOption MinHeight(float minHeight)
		{
			return new GUILayoutOption();
		}

		public static GUILayoutOption ExpandHeight(bool expand)
		{
			return new GUILayoutOption();
		}
	}

	public sealed class GUILayoutOption
	{
	}

	public class GUILayoutUtility
	{
		// Nothing is laid out: the last control has no area.
		public static Rect GetLastRect()
		{
			return new Rect(0f, 0f, 0f, 0f);
		}
	}

	public class GUIStyleState
	{
		public Color textColor;
	}

	public class GUIStyle
	{
		public int fontSize;
		public FontStyle fontStyle;
		public GUIStyleState normal = new GUIStyleState();

		// A style named in a call comes from the current skin, as in Unity.
		public static implicit operator GUIStyle(string str)
		{
			return GUI.skin != null ? GUI.skin.GetStyle(str) : new GUIStyle();
		}

		// The height of the text's lines at the style's font size.
		public float CalcHeight(GUIContent content, float width)
		{
			string text = content.text ?? "";
			int lines = text.Split('\n').Length;
			return lines * (this.fontSize > 0 ? this.fontSize : 13) * 1.2f;
		}
	}

	public class GUIContent
	{
		public string text;

		public GUIContent(string text)
		{
			this.text = text;
		}
	}

	public class GUIUtility
	{
		static readonly Dictionary<int, object> stateObjects = new Dictionary<int, object>();

		public static int keyboardControl;

		// The clipboard of this process: what is copied can be pasted back.
		public static string systemCopyBuffer = "";

		public static object GetStateObject(Type t, int controlID)
		{
			if (!GUIUtility.stateObjects.TryGetValue(controlID, out object o) || o.GetType() != t)
			{
				o = Activator.CreateInstance(t);
				GUIUtility.stateObjects[controlID] = o;
			}
			return o;
		}
	}

	public sealed class GUISkin : ScriptableObject
	{
		readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();

		public GUIStyle GetStyle(string styleName)
		{
			if (!this.styles.TryGetValue(styleName, out GUIStyle style))
			{
				style = new GUIStyle();
				this.styles[styleName] = style;
			}
			return style;
		}
	}

	// Stored with the object that holds it, as in Unity.
	[Serializable]
	public class RectOffset
	{
		public int left;
		public int right;
		public int top;
		public int bottom;

		public RectOffset()
		{
		}

		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}

		public Rect Add(Rect rect)
		{
			return new Rect(rect.x - this.left, rect.y - this.top, rect.width + this.left + this.right, rect.height + this.top + this.bottom);
		}
	}

	// The editing state of a text field; no text is being edited here.
	public class TextEditor
	{
		public void MoveTextEnd()
		{
		}
	}
}
