/*
 * Base for tutorial steps: by default a step never fails and never passes, since PassCheck returns
 * 0, so subclasses override these checks.
 */
using UnityEngine;

public abstract class UITutorialStep : MonoBehaviour
{
	public virtual void OnBegin()
	{
	}

	public virtual void OnPass(int passCode)
	{
	}

	public virtual void OnFail()
	{
	}

	public virtual bool FailCheck()
	{
		return false;
	}

	public virtual void OnUpdate()
	{
	}

	public virtual int PassCheck()
	{
		return 0;
	}

	public UITutorial tutorial;

	public int progress;

	public int progressMax;

	public int failIndex;
}
