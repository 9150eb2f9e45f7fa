/*
 * One entry of the file browser list: setting fullPath stores the path, reads from its attributes
 * whether it is a folder, shows its name in m_Text, and hides the object when neither a
 * DirectoryInfo nor a FileInfo can be built.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFileBrowserNode : MonoBehaviour
{
	[SerializeField]
	public Image m_Icon;

	[SerializeField]
	public Text m_Text;

	public UIFileBrowser m_Parent;

	bool _isDir;
	private string _fullPath;

	public bool isDirectory
	{
		get { return _isDir; }
	}

	public string fullPath
	{
		get { return _fullPath; }
		set
		{
			_fullPath = value;
			System.IO.DirectoryInfo dir = null;
			System.IO.FileInfo file = null;

			// A DirectoryInfo can be built for file paths too, so FileInfo is tried only when this
			// constructor throws; the Directory attribute, not the info type, decides isDirectory.
			try { dir = new System.IO.DirectoryInfo(value); }
			catch
			{
				dir = null;
				try { file = new System.IO.FileInfo(value); }
				catch
				{
					file = null;
					gameObject.SetActive(false);
					return;
				}
			}
			if (dir != null)
			{
				gameObject.SetActive(true);
				_isDir = (dir.Attributes & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory ? true : false;
				m_Text.text = dir.Name;
			}
			else if (file != null)
			{
				gameObject.SetActive(true);
				_isDir = (file.Attributes & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory ? true : false;
				m_Text.text = file.Name;
			}
			else
			{
				_isDir = false;
				gameObject.SetActive(false);
			}
		}
	}

	public void SetIcon(Sprite icon)
	{
		m_Icon.sprite = icon;
	}
}
