/*
 * Runs the foldable panel that lists mecha files as a grid of reusable UIMechaLoadFileEntry tiles.
 * RefreshFileEntries scans the built-in folder and then the user's mecha folder, reuses or
 * instantiates one entry per file, frees the spare ones and computes the content height. Each
 * update eases the panel height toward that height or the folded height, opens the entries only
 * once the panel is nearly fully expanded, and then updates every entry. Closing frees the entries
 * for reuse, and freeing the group destroys them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIMechaLoadGroup : ManualBehaviour
{
	public UIMechaEditor mechaEditor;

	public RectTransform rectTrans;

	[SerializeField]
	public Button foldButton;

	[SerializeField]
	public Button expandButton;

	private RectTransform foldButtonTrans;

	private RectTransform expandButtonTrans;

	public GameObject foldGroup0;

	[SerializeField]
	public UIMechaLoadFileEntry fileEntryPrefab;

	private List<UIMechaLoadFileEntry> fileEntries;

	public bool expand = true;

	private float _height;

	private float _contentHeight;

	private float _posY;

	/// <summary>
	/// Setting height resizes the panel to the nearest whole pixel, so 186.6 becomes 187; the field
	/// keeps the unrounded value for easing.
	/// </summary>
	public float height
	{
		get
		{
			return this._height;
		}
		set
		{
			this._height = value;
			this.rectTrans.sizeDelta = new Vector2(this.rectTrans.sizeDelta.x, (float)((int)(this._height + 0.5f)));
		}
	}

	public float posY
	{
		get
		{
			return this._posY;
		}
		set
		{
			this._posY = value;
			this.rectTrans.anchoredPosition = new Vector2(0f, (float)((int)(this._posY + 0.5f)));
		}
	}

	/// <summary>
	/// Counts as fully expanded within 5 units of the content height, because the easing approaches
	/// the target without landing on it exactly.
	/// </summary>
	public bool fullExpanded
	{
		get
		{
			return this.expand && this.height > this._contentHeight - 5f;
		}
	}

	protected override void _OnCreate()
	{
		this._height = this.rectTrans.sizeDelta.y;
		this.foldButtonTrans = (this.foldButton.transform as RectTransform);
		this.expandButtonTrans = (this.expandButton.transform as RectTransform);
		this.fileEntries = new List<UIMechaLoadFileEntry>();
	}

	protected override void _OnDestroy()
	{
		this.fileEntries.Clear();
		this.fileEntries = null;
	}

	protected override bool _OnInit()
	{
		return true;
	}

	protected override void _OnFree()
	{
		this.DestroyFileEntries();
	}

	protected override void _OnRegEvent()
	{
		this.foldButton.onClick.AddListener(new UnityAction(this.OnFoldButtonClick));
		this.expandButton.onClick.AddListener(new UnityAction(this.OnExpandButtonClick));
	}

	protected override void _OnUnregEvent()
	{
		this.foldButton.onClick.RemoveAllListeners();
		this.expandButton.onClick.RemoveAllListeners();
	}

	protected override void _OnOpen()
	{
		this.expand = true;
		this.RefreshFileEntries();
	}

	protected override void _OnClose()
	{
		this.FreeFileEntries();
	}

	protected override void _OnUpdate()
	{
		float speed = 0.25f;
		// Moves a quarter of the remaining distance each frame toward the content height or the
		// folded height of 34, so the speed depends on frame rate.
		this.height = Mathf.Lerp(this.height, this.expand ? this._contentHeight : 34f, speed);
		// Entries open only when the panel is fully expanded, so they stay closed during the fold
		// and unfold animation.
		if (this.fullExpanded)
		{
			this.foldGroup0.gameObject.SetActive(true);
			for (int i = 0; i < this.fileEntries.Count; i++)
			{
				this.fileEntries[i]._Open();
			}
		}
		else
		{
			this.foldGroup0.gameObject.SetActive(false);
			for (int j = 0; j < this.fileEntries.Count; j++)
			{
				this.fileEntries[j]._Close();
			}
		}
		for (int k = 0; k < this.fileEntries.Count; k++)
		{
			this.fileEntries[k]._Update();
		}
		this.UpdateTopButtons();
	}

	protected override void _OnLateUpdate()
	{
	}

	private void UpdateTopButtons()
	{
		this.foldButton.gameObject.SetActive(this.expand && this.fullExpanded);
		// The expand button appears only once the panel has folded below 50.
		this.expandButton.gameObject.SetActive(!this.expand && this.height < 50f);
	}

	private void OnFoldButtonClick()
	{
		this.expand = false;
	}

	private void OnExpandButtonClick()
	{
		this.expand = true;
	}

	public void RefreshFileEntries()
	{
		string text = "Icarus/Mecha/";
		string mechaFolder = GameConfig.mechaFolder;
		int i = 0;
		// Built-in files come first and are marked isBuiltin. This folder path is relative to the
		// working directory.
		if (Directory.Exists(text))
		{
			string[] files = Directory.GetFiles(text, "*.mecha");
			int j = 0;
			while (j < files.Length)
			{
				// The list grows with null slots, and a missing entry is instantiated from the
				// prefab under the prefab's own parent.
				while (this.fileEntries.Count <= i)
				{
					this.fileEntries.Add(null);
				}
				if (this.fileEntries[i] == null)
				{
					this.fileEntries[i] = UnityEngine.Object.Instantiate<UIMechaLoadFileEntry>(this.fileEntryPrefab, this.fileEntryPrefab.transform.parent);
					CommonUtils.SetTransformIdentity(this.fileEntries[i]);
				}
				if (!this.fileEntries[i].created)
				{
					this.fileEntries[i]._Create();
				}
				// An entry still holding an earlier file is freed before its new index and path
				// are set and it is initialised again.
				if (this.fileEntries[i].inited)
				{
					this.fileEntries[i]._Free();
				}
				this.fileEntries[i].index = i;
				this.fileEntries[i].filePath = files[j];
				this.fileEntries[i].isBuiltin = true;
				this.fileEntries[i]._Init(this.data);
				i++;
				j++;
			}
		}
		if (Directory.Exists(mechaFolder))
		{
			string[] files2 = Directory.GetFiles(mechaFolder, "*.mecha");
			int k = 0;
			while (k < files2.Length)
			{
				while (this.fileEntries.Count <= i)
				{
					this.fileEntries.Add(null);
				}
				if (this.fileEntries[i] == null)
				{
					this.fileEntries[i] = UnityEngine.Object.Instantiate<UIMechaLoadFileEntry>(this.fileEntryPrefab, this.fileEntryPrefab.transform.parent);
					CommonUtils.SetTransformIdentity(this.fileEntries[i]);
				}
				if (!this.fileEntries[i].created)
				{
					this.fileEntries[i]._Create();
				}
				if (this.fileEntries[i].inited)
				{
					this.fileEntries[i]._Free();
				}
				this.fileEntries[i].index = i;
				this.fileEntries[i].filePath = files2[k];
				this.fileEntries[i].isBuiltin = false;
				this.fileEntries[i]._Init(this.data);
				i++;
				k++;
			}
		}
		// Entries beyond the file count stay in the list for later refreshes but are freed; they
		// are created first if needed.
		for (int l = i; l < this.fileEntries.Count; l++)
		{
			if (this.fileEntries[l] == null)
			{
				this.fileEntries[l] = UnityEngine.Object.Instantiate<UIMechaLoadFileEntry>(this.fileEntryPrefab, this.fileEntryPrefab.transform.parent);
				CommonUtils.SetTransformIdentity(this.fileEntries[l]);
			}
			if (!this.fileEntries[l].created)
			{
				this.fileEntries[l]._Create();
			}
			this.fileEntries[l]._Free();
		}
		// Rows are the file count divided by 3 and rounded up, at 152 each, plus 38. Seven files
		// give 3 rows and 494. With no files, -1 / 3 truncates to 0, so one empty row still counts
		// and the height is 190.
		this._contentHeight = (float)((i - 1) / 3 + 1) * 152f + 38f;
		// The height snaps at once here instead of easing.
		this.height = (this.expand ? this._contentHeight : 34f);
	}

	public void FreeFileEntries()
	{
		if (this.fileEntries != null)
		{
			for (int i = 0; i < this.fileEntries.Count; i++)
			{
				this.fileEntries[i]._Free();
			}
		}
	}

	public void DestroyFileEntries()
	{
		if (this.fileEntries != null)
		{
			for (int i = 0; i < this.fileEntries.Count; i++)
			{
				this.fileEntries[i]._Destroy();
				this.fileEntries[i] = null;
			}
			this.fileEntries.Clear();
		}
	}
}
