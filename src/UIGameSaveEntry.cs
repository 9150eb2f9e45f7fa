using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One row of the load and save windows: a save file with its list position and name. Clicking
/// the row selects it in the window that lists it.
/// </summary>
public class UIGameSaveEntry : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
{
	[SerializeField]
	private Text nameText;

	[SerializeField]
	private Text timeText;

	[SerializeField]
	private GameObject selectedMark;

	public int index;

	/// <summary>0 for the last-exit save, -1 to -4 for the autosave slots, 1 and up for manual saves.</summary>
	public int displayIndex;

	public FileInfo fileInfo;

	/// <summary>The save's file name without folder and extension.</summary>
	public string _saveName;

	private bool _selected;

	public string saveName => this._saveName;

	public bool selected
	{
		get
		{
			return this._selected;
		}
		set
		{
			this._selected = value;
			if (this.selectedMark != null)
			{
				this.selectedMark.SetActive(value);
			}
		}
	}

	public void SetEntry(int _index, int _displayIndex, FileInfo _fileInfo)
	{
		this.index = _index;
		this.displayIndex = _displayIndex;
		this.fileInfo = _fileInfo;
		this._saveName = Path.GetFileNameWithoutExtension(_fileInfo.Name);
		(base.transform as RectTransform).anchoredPosition = new Vector2(0f, (float)(-40 * (_index - 1)));
		if (this.nameText != null)
		{
			this.nameText.text = this._saveName;
		}
		if (this.timeText != null)
		{
			this.timeText.text = _fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		UILoadGameWindow loadWindow = base.GetComponentInParent<UILoadGameWindow>();
		if (loadWindow != null)
		{
			loadWindow.selected = this;
			return;
		}
		UISaveGameWindow saveWindow = base.GetComponentInParent<UISaveGameWindow>();
		if (saveWindow != null)
		{
			saveWindow.selected = this;
		}
	}
}
