/*
 * Holds the editor's selected and hovered item, each as a part id or a bone id. Setting one id to
 * a positive value zeroes its partner, so both are never positive together. Every real change
 * raises the matching event unless event_lock is set, while Init and Free zero the fields without
 * any events.
 */
using System;

public class MechaEditorSelection
{
	private int _partId;

	private int _boneId;

	public bool event_lock;

	private int _hoverPartId;

	private int _hoverBoneId;

	public int partId
	{
		get
		{
			return _partId;
		}
		set
		{
			if (_partId != value)
			{
				_partId = value;
				if (_partId > 0)
				{
					_boneId = 0;
				}
				if (!event_lock)
				{
					this.onArmorSelectionChange?.Invoke();
				}
			}
		}
	}

	public int boneId
	{
		get
		{
			return _boneId;
		}
		set
		{
			if (_boneId != value)
			{
				_boneId = value;
				if (_boneId > 0)
				{
					_partId = 0;
				}
				if (!event_lock)
				{
					this.onArmorSelectionChange?.Invoke();
				}
			}
		}
	}

	public int hoverPartId
	{
		get
		{
			return _hoverPartId;
		}
		set
		{
			if (_hoverPartId != value)
			{
				_hoverPartId = value;
				if (_hoverPartId > 0)
				{
					_hoverBoneId = 0;
				}
				if (!event_lock)
				{
					this.onArmorHoveringChange?.Invoke();
				}
			}
		}
	}

	public int hoverBoneId
	{
		get
		{
			return _hoverBoneId;
		}
		set
		{
			if (_hoverBoneId != value)
			{
				_hoverBoneId = value;
				if (_hoverBoneId > 0)
				{
					_hoverPartId = 0;
				}
				if (!event_lock)
				{
					this.onArmorHoveringChange?.Invoke();
				}
			}
		}
	}

	public event Action onArmorSelectionChange;

	public event Action onArmorHoveringChange;

	public void Init()
	{
		_partId = 0;
		_boneId = 0;
		_hoverPartId = 0;
		_hoverBoneId = 0;
	}

	public void Free()
	{
		_partId = 0;
		_boneId = 0;
		_hoverPartId = 0;
		_hoverBoneId = 0;
	}

	/// <summary>
	/// Unlike Free, clearing through the properties raises onArmorSelectionChange when an id was
	/// set.
	/// </summary>
	public void ClearSelection()
	{
		partId = 0;
		boneId = 0;
	}

	public void ClearHovering()
	{
		hoverPartId = 0;
		hoverBoneId = 0;
	}
}
