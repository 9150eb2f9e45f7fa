using System;
using UnityEngine;

// Token: 0x02000A27 RID: 2599
public class DeterminatorBase
{
	// Token: 0x170007C4 RID: 1988
	// (get) Token: 0x06007986 RID: 31110 RVA: 0x00372465 File Offset: 0x00370665
	public int protoId { get; private set; }

	// Token: 0x170007C5 RID: 1989
	// (get) Token: 0x06007987 RID: 31111 RVA: 0x0037246D File Offset: 0x0037066D
	public bool inited { get; private set; }

	// Token: 0x06007988 RID: 31112 RVA: 0x00372478 File Offset: 0x00370678
	public void Init(GameData _gamedata, int _protoid, long[] _params)
	{
		// Init runs only once; calling it again while initialized does nothing, and Free must run
		// first to re-initialize.
		if (this.inited)
		{
			return;
		}
		if (_gamedata == null)
		{
			return;
		}
		this.gameData = _gamedata;
		this.protoId = _protoid;
		this.parameters = _params;
		bool flag = false;
		// Subclass failures are logged, not thrown, so one faulty determinator cannot stop others
		// from initializing.
		try
		{
			flag = this.OnInit();
		}
		catch (Exception ex)
		{
			Debug.LogError(ex);
		}
		if (flag)
		{
			// Marked initialized before events are registered, so a failure during registration
			// still leaves it initialized and Free will unregister.
			this.inited = true;
			try
			{
				this.OnRegEvent();
				return;
			}
			catch (Exception ex2)
			{
				Debug.LogError(ex2);
				return;
			}
		}
		// Failed initialization drops the game data reference so the object stays inert.
		this.inited = false;
		this.gameData = null;
	}

	// Token: 0x06007989 RID: 31113 RVA: 0x00372508 File Offset: 0x00370708
	public void Free()
	{
		// Free is a no-op unless initialized, which makes calling it twice harmless, including
		// from inside OnGameTick.
		if (!this.inited)
		{
			return;
		}
		try
		{
			this.OnUnregEvent();
		}
		catch (Exception ex)
		{
			Debug.LogError(ex);
		}
		try
		{
			this.OnFree();
		}
		catch (Exception ex2)
		{
			Debug.LogError(ex2);
		}
		this.inited = false;
		this.gameData = null;
		this.parameters = null;
	}

	// Token: 0x0600798A RID: 31114 RVA: 0x00372574 File Offset: 0x00370774
	public void GameTick(long time)
	{
		// Ticks are ignored until Init succeeds and after Free.
		if (!this.inited)
		{
			return;
		}
		try
		{
			this.OnGameTick(time);
		}
		catch (Exception ex)
		{
			Debug.LogError(ex);
		}
	}

	// Token: 0x0600798B RID: 31115 RVA: 0x000051EF File Offset: 0x000033EF
	protected virtual bool OnInit()
	{
		return true;
	}

	// Token: 0x0600798C RID: 31116 RVA: 0x000051EF File Offset: 0x000033EF
	protected virtual void OnFree()
	{
	}

	// Token: 0x0600798D RID: 31117 RVA: 0x000051EF File Offset: 0x000033EF
	protected virtual void OnRegEvent()
	{
	}

	// Token: 0x0600798E RID: 31118 RVA: 0x000051EF File Offset: 0x000033EF
	protected virtual void OnUnregEvent()
	{
	}

	// Token: 0x0600798F RID: 31119 RVA: 0x000051EF File Offset: 0x000033EF
	protected virtual void OnGameTick(long time)
	{
	}

	// Token: 0x06007990 RID: 31120 RVA: 0x003725B4 File Offset: 0x003707B4
	public override string ToString()
	{
		if (!this.inited)
		{
			return string.Concat(new string[]
			{
				"[",
				this.protoId.ToString(),
				"] ",
				base.ToString(),
				" [not inited]"
			});
		}
		return string.Concat(new string[]
		{
			"[",
			this.protoId.ToString(),
			"] ",
			base.ToString()
		});
	}

	// Token: 0x04008B70 RID: 35696
	protected GameData gameData;

	// Token: 0x04008B71 RID: 35697
	protected long[] parameters;
}
