/*
 * Bone inspector section whose lifecycle hooks are all empty, so it adds nothing beyond the base
 * inspector's behavior.
 */
using UnityEngine;

public class UIMechaBoneInspectorMaterial : UIMechaBoneInspectorBase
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
