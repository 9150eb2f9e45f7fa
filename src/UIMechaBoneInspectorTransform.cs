/*
 * Bone inspector section with empty lifecycle hooks; it contributes no behavior beyond what the
 * base inspector provides.
 */
using UnityEngine;

public class UIMechaBoneInspectorTransform : UIMechaBoneInspectorBase
{
	protected override void _OnCreate()
	{
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		return true;
	}

	protected override void _OnFree()
	{
	}

	protected override void _OnOpen()
	{
	}

	protected override void _OnClose()
	{
	}

	protected override void _OnUpdate()
	{
	}
}
