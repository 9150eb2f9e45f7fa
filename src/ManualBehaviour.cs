using System;
using UnityEngine;

/// <summary>
/// Base of the behaviours whose lifecycle is driven by hand from their owner instead of by Unity's
/// callbacks: _Create once, _Init with a data object, _Open and _Close any number of times, _Update
/// and _LateUpdate every frame, _Free to drop the data, _Destroy at the end (with its object). Each step runs only
/// from the state before it, calls the matching _On* hook, and a failing hook only logs.
/// </summary>
public class ManualBehaviour : MonoBehaviour
{
	/// <summary>The object handed to _Init; null while not inited.</summary>
	public object data { get; private set; }

	public bool created { get; private set; }

	public bool destroyed { get; private set; }

	public bool inited { get; private set; }

	/// <summary>True between _Open and _Close; the game object is shown then and while _OnInit runs.</summary>
	public bool active { get; private set; }

	/// <summary>
	/// Set for behaviours whose game object must keep its active state, such as armor models on
	/// the bones of a skeleton, where hiding the object would hide every child bone: _Open and
	/// _Close then leave the game object alone.
	/// </summary>
	[NonSerialized]
	public bool unsafeGameObjectState;

	public void _Create()
	{
		if (this.created)
		{
			return;
		}
		this.created = true;
		this.destroyed = false;
		try
		{
			this._OnCreate();
		}
		catch (Exception ex)
		{
			Debug.LogError(ex);
		}
		// Not open yet, so not shown.
		if (!this.active && !this.unsafeGameObjectState)
		{
			base.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Frees first when still inited, so _OnClose and _OnFree always run before _OnDestroy.
	/// </summary>
	public void _Destroy()
	{
		if (!this.created)
		{
			return;
		}
		this._Free();
		try
		{
			this._OnDestroy();
		}
		catch (Exception ex)
		{
			Debug.LogError(ex);
		}
		this.created = false;
		this.destroyed = true;
		UnityEngine.Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Does nothing when already inited; an owner that wants new data frees first. When _OnInit
	/// reports failure (or throws) the behaviour stays uninited and keeps no data.
	/// </summary>
	public void _Init(object _data)
	{
		if (this.inited)
		{
			return;
		}
		this.data = _data;
		// Shown while it inits, as Unity's finders (GetComponentInChildren and the like) see only
		// shown objects; hidden again after, since it is not open yet.
		if (!this.unsafeGameObjectState)
		{
			base.gameObject.SetActive(true);
		}
		bool ok;
		try
		{
			ok = this._OnInit();
		}
		catch (Exception ex)
		{
			Debug.LogError(ex);
			ok = false;
		}
		if (!this.unsafeGameObjectState)
		{
			base.gameObject.SetActive(false);
		}
		if (!ok)
		{
			this.data = null;
			return;
		}
		// Set before _OnRegEvent so handlers fired during registration already see an inited
		// behaviour.
		this.inited = true;
		try
		{
			this._OnRegEvent();
		}
		catch (Exception ex2)
		{
			Debug.LogError(ex2);
		}
	}

	/// <summary>
	/// Closes first, so _OnClose runs while events and data are still in place.
	/// </summary>
	public void _Free()
	{
		if (!this.inited)
		{
			return;
		}
		this._Close();
		try
		{
			this._OnUnregEvent();
		}
		catch (Exception ex)
		{
			Debug.LogError(ex);
		}
		try
		{
			this._OnFree();
		}
		catch (Exception ex2)
		{
			Debug.LogError(ex2);
		}
		this.inited = false;
		this.data = null;
	}

	/// <summary>
	/// Opens only an inited, closed behaviour. active is set before _OnOpen, so a hook that finds
	/// nothing to show can _Close again at once.
	/// </summary>
	public void _Open()
	{
		if (!this.inited || this.active)
		{
			return;
		}
		this.active = true;
		if (!this.unsafeGameObjectState)
		{
			base.gameObject.SetActive(true);
		}
		try
		{
			this._OnOpen();
		}
		catch (Exception ex)
		{
			Debug.LogError(ex);
		}
	}

	public void _Close()
	{
		if (!this.active)
		{
			return;
		}
		this.active = false;
		try
		{
			this._OnClose();
		}
		catch (Exception ex)
		{
			Debug.LogError(ex);
		}
		if (!this.unsafeGameObjectState)
		{
			base.gameObject.SetActive(false);
		}
	}

	/// <summary>Runs _OnUpdate only while open; owners call it every frame regardless.</summary>
	public void _Update()
	{
		if (!this.active)
		{
			return;
		}
		try
		{
			this._OnUpdate();
		}
		catch (Exception ex)
		{
			Debug.LogError(ex);
		}
	}

	public void _LateUpdate()
	{
		if (!this.active)
		{
			return;
		}
		try
		{
			this._OnLateUpdate();
		}
		catch (Exception ex)
		{
			Debug.LogError(ex);
		}
	}

	protected virtual void _OnCreate()
	{
	}

	protected virtual void _OnDestroy()
	{
	}

	protected virtual bool _OnInit()
	{
		return true;
	}

	protected virtual void _OnFree()
	{
	}

	protected virtual void _OnRegEvent()
	{
	}

	protected virtual void _OnUnregEvent()
	{
	}

	protected virtual void _OnOpen()
	{
	}

	protected virtual void _OnClose()
	{
	}

	protected virtual void _OnUpdate()
	{
	}

	protected virtual void _OnLateUpdate()
	{
	}
}
