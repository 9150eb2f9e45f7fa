/*
 * Lists a folder in a UIListView, driven by the text of m_CurrentPath. Each frame Update compares
 * the normalized text with the last listed path and rebuilds the list when they differ. UpdateList
 * shows the logical drives for a path shorter than two characters; otherwise it shows visible
 * subfolders, then files matching SearchPattern, each as a UIFileBrowserNode with an icon picked
 * by extension. Double-clicking a folder or going back rebuilds the list and rewrites the text
 * field. Paths are kept with forward slashes and a trailing slash.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

public class UIFileBrowser : MonoBehaviour
{
	[System.Serializable]
	public class ExtDesc
	{
		public string Ext;
		public Sprite Icon;
	}
	[SerializeField]
	public InputField m_CurrentPath;
	[SerializeField]
	public UIListView m_FileList;
	public Sprite DriveSprite;
	public Sprite DirectorySprite;
	public Sprite FileSprite;
	public ExtDesc[] SpecifySprites;
	/// <summary>
	/// Keyed by lower-cased extension with its leading dot, as FileInfo.Extension returns it, e.g.
	/// ".png"; a duplicate Ext in SpecifySprites makes Start throw on Add.
	/// </summary>
	Dictionary<string, Sprite> _specifySprite;
	public string SearchPattern = "*.*";

	[System.Serializable]
	public class SelectEvent : UnityEvent { }
	public SelectEvent onDirectoryDoubleClick;
	public SelectEvent onFileDoubleClick;


	public string currentPath
	{
		get { return ValidDirectory(m_CurrentPath.text); }
		set { m_CurrentPath.text = ValidDirectory(value); }
	}

	public string selectedPath
	{
		get { var a = m_FileList.GetLastSelected<UIFileBrowserNode>(); return a != null ? a.fullPath : ""; }
	}


	string _lastCurrentPath = "";
	void Start()
	{
		// currentPath is either empty or ends in '/', so it never equals "0" and the first Update
		// always builds the list.
		_lastCurrentPath = "0";
		_specifySprite = new Dictionary<string, Sprite>();
		foreach (var i in SpecifySprites) { _specifySprite.Add(i.Ext.ToLower(), i.Icon); }
	}
	void Update()
	{
		if (currentPath != _lastCurrentPath) { UpdateList(currentPath); }
	}

	void UpdateList(string path)
	{
		_lastCurrentPath = currentPath;
		m_FileList.Clear();
		// An empty path, or "/" after ValidDirectory, lists the drives instead of a folder.
		if (path.Trim().Length < 2)
		{
			var dirs = System.IO.Directory.GetLogicalDrives();
			foreach (var i in dirs)
			{
				var b = m_FileList.AddItem<UIFileBrowserNode>();
				b.fullPath = i;
				b.m_Parent = this;
				b.SetIcon(DriveSprite);
			}
		}
		else
		{
			if (System.IO.Directory.Exists(path))
			{
				var dirs = System.IO.Directory.GetDirectories(path, "*", System.IO.SearchOption.TopDirectoryOnly);
				var files = new List<string>();
				// Each '|'-separated pattern is searched on its own, e.g. "*.png|*.jpg" runs two
				// searches; a file matched twice is added once, and the merged list is sorted.
				foreach (var p in SearchPattern.Split(new string[] { "|" }, System.StringSplitOptions.RemoveEmptyEntries))
				{
					foreach (var f in System.IO.Directory.GetFiles(path, p, System.IO.SearchOption.TopDirectoryOnly))
					{
						if (!files.Contains(f)) { files.Add(f); }
					}
				}
				files.Sort();

				int counter = 0;
				foreach (var i in dirs)
				{
					// A folder whose attributes cannot be read is skipped, as are hidden and
					// system folders.
					try
					{
						var a = new System.IO.DirectoryInfo(i); var att = a.Attributes;
						if ((att & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden) { continue; }
						if ((att & System.IO.FileAttributes.System) == System.IO.FileAttributes.System) { continue; }
					}
					catch { continue; }
					var b = m_FileList.AddItem<UIFileBrowserNode>();
					b.fullPath = i;
					b.m_Parent = this;
					b.SetIcon(DirectorySprite);
					// The same counter continues in the file loop, so with 100 folders listed the
					// file loop stops after 156 files.
					if ((++counter) == 256) { break; }
				}
				foreach (var i in files)
				{
					string ext = "";
					try
					{
						var a = new System.IO.FileInfo(i); var att = a.Attributes;
						if ((att & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden) { continue; }
						if ((att & System.IO.FileAttributes.System) == System.IO.FileAttributes.System) { continue; }
						if (a.Extension != null) { ext = a.Extension.ToLower(); }
					}
					catch { continue; }
					var b = m_FileList.AddItem<UIFileBrowserNode>();
					b.fullPath = i;
					b.m_Parent = this;

					// ext keeps the dot and is lower-cased, so "A.PNG" matches a ".png" key; no
					// match or no extension falls back to FileSprite.
					if (_specifySprite != null && _specifySprite.ContainsKey(ext)) { b.SetIcon(_specifySprite[ext]); }
					else { b.SetIcon(FileSprite); }
					if ((++counter) == 256) { break; }
				}
			}
		}
		// Defers the content resize and pauses scroll inertia for a second.
		m_FileList.RepositionContentPanel();
	}

	public void OnFileNodeDoubleClick()
	{
		var a = m_FileList.GetLastSelected<UIFileBrowserNode>();
		if (a.isDirectory)
		{
			UpdateList(a.fullPath);
			currentPath = a.fullPath;
			onDirectoryDoubleClick.Invoke();
		}
		else { onFileDoubleClick.Invoke(); }
	}

	public void OnBackClick()
	{
		if (currentPath.Length > 0)
		{
			// Parent ignores the trailing slash ValidDirectory adds, so "C:/Games/" moves up to
			// "C:/"; a root has no parent and falls back to the drive list.
			var p = new System.IO.DirectoryInfo(currentPath).Parent;
			if (p != null)
			{
				var np = ValidDirectory(p.FullName);
				UpdateList(np);
				currentPath = np;
			}
			else
			{
				UpdateList("");
				currentPath = "";
			}
		}
	}

	/// <summary>
	/// Turns backslashes into slashes, collapses doubled slashes and ensures a trailing slash, e.g.
	/// "C:\Data\\Maps" becomes "C:/Data/Maps/"; null and empty give "".
	/// </summary>
	public static string ValidDirectory(string dir)
	{
		if (dir == null) { return ""; }
		if (dir == "") { return ""; }
		dir = dir.Replace("\\", "/").Replace("//", "/").Replace("//", "/");
		if (dir[dir.Length - 1] != '/') { dir += "/"; }
		return dir;
	}
	/// <summary>
	/// Same normalization but without a trailing slash, e.g. "C:/Data/" becomes "C:/Data"; a bare
	/// "/" gives "".
	/// </summary>
	public static string ValidFilename(string dir)
	{
		if (dir == null) { return ""; }
		if (dir == "") { return ""; }
		dir = dir.Replace("\\", "/").Replace("//", "/").Replace("//", "/");
		if (dir == "/") { return ""; }
		if (dir[dir.Length - 1] == '/') { dir = dir.Substring(0, dir.Length - 1); }
		return dir;
	}
}
