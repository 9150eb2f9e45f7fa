/*
 * Picks the mouse cursor image and lock state once per frame from requests made during that frame.
 * Callers run BeginCursorDetermine to reset, then SetCursor and LockCursor as needed, and
 * EndCursorDetermine applies the result. Textures load on first use, and Unity's cursor is written
 * only when the image index, visibility or lock state differs.
 */
using UnityEngine;

public static class UICursor
{
	private static Texture2D[] cursorTexs;

	private static Vector2[] cursorHots;

	private static bool loaded;

	private static int cursorIndex;

	private static bool cursorLocked;

	private static int _cursorIndexApplied;

	public static bool forceShowCursor;

	private static void LoadCursors()
	{
		if (loaded)
		{
			return;
		}
		// Array order must match the ECursor values, since SetCursor stores the enum's integer as
		// the index into both arrays.
		cursorTexs = new Texture2D[17]
		{
			Resources.Load<Texture2D>("UI/Cursor/cursor"),
			Resources.Load<Texture2D>("UI/Cursor/cursor-transfer"),
			Resources.Load<Texture2D>("UI/Cursor/cursor-target-in"),
			Resources.Load<Texture2D>("UI/Cursor/cursor-target-out"),
			Resources.Load<Texture2D>("UI/Cursor/cursor-target-a"),
			Resources.Load<Texture2D>("UI/Cursor/cursor-target-b"),
			Resources.Load<Texture2D>("UI/Cursor/cursor-ban"),
			Resources.Load<Texture2D>("UI/Cursor/cursor-delete"),
			Resources.Load<Texture2D>("UI/Cursor/cursor-reform"),
			Resources.Load<Texture2D>("UI/Cursor/cursor-dyson-node-create"),
			Resources.Load<Texture2D>("UI/Cursor/cursor-painter"),
			Resources.Load<Texture2D>("UI/Cursor/cursor-eyedropper"),
			Resources.Load<Texture2D>("UI/Cursor/cursor-eraser"),
			Resources.Load<Texture2D>("UI/Cursor/cursor-upgrade"),
			Resources.Load<Texture2D>("UI/Cursor/cursor-downgrade"),
			Resources.Load<Texture2D>("UI/Cursor/cursor-blank"),
			Resources.Load<Texture2D>("UI/Cursor/cursor-remove")
		};
		// Hotspot pixel for each texture above, at the same index.
		cursorHots = new Vector2[17]
		{
			new Vector2(5f, 6f),
			new Vector2(16f, 22f),
			new Vector2(16f, 16f),
			new Vector2(16f, 16f),
			new Vector2(9f, 9f),
			new Vector2(9f, 9f),
			new Vector2(16f, 16f),
			new Vector2(16f, 16f),
			new Vector2(4f, 4f),
			new Vector2(4f, 4f),
			new Vector2(4f, 26f),
			new Vector2(4f, 26f),
			new Vector2(6f, 27f),
			new Vector2(16f, 12f),
			new Vector2(16f, 20f),
			new Vector2(16f, 16f),
			new Vector2(4f, 26f)
		};
		loaded = true;
		// Cursor 0 is applied directly, so the cached index agrees with what Unity shows.
		_cursorIndexApplied = 0;
		Cursor.SetCursor(cursorTexs[0], cursorHots[0], CursorMode.Auto);
	}

	public static bool locked => Cursor.lockState == CursorLockMode.Locked;

	public static void BeginCursorDetermine()
	{
		cursorIndex = 0;
		cursorLocked = false;
	}

	public static void SetCursor(ECursor cursor)
	{
		cursorIndex = (int)cursor;
	}

	public static void LockCursor()
	{
		cursorLocked = true;
	}

	public static int cursorIndexApply
	{
		get
		{
			return _cursorIndexApplied;
		}
		set
		{
			if (_cursorIndexApplied != value)
			{
				_cursorIndexApplied = value;
				Cursor.SetCursor(cursorTexs[value], cursorHots[value], CursorMode.Auto);
			}
		}
	}

	public static void EndCursorDetermine()
	{
		LoadCursors();
		cursorIndexApply = cursorIndex;
		// forceShowCursor overrides any lock for one frame and is cleared after use.
		SetLockCursorDirect(cursorLocked && !forceShowCursor);
		forceShowCursor = false;
	}

	public static void ResetCursor()
	{
		LoadCursors();
		cursorIndexApply = 0;
		SetLockCursorDirect(lockCursor: false);
	}

	public static void SetLockCursorDirect(bool lockCursor)
	{
		// Visibility is always the opposite of the lock request.
		if (Cursor.visible != !lockCursor)
		{
			Cursor.visible = !lockCursor;
		}
		if (lockCursor)
		{
			if (Cursor.lockState != CursorLockMode.Locked)
			{
				Cursor.lockState = CursorLockMode.Locked;
			}
			return;
		}
		// An unlocked cursor is confined to the window in a fullscreen player and left free in the
		// editor or in windowed mode.
		CursorLockMode cursorLockMode = ((Application.isEditor || !Screen.fullScreen) ? CursorLockMode.None : CursorLockMode.Confined);
		if (Cursor.lockState != cursorLockMode)
		{
			Cursor.lockState = cursorLockMode;
		}
	}
}
