/*
 * An empty ManualBehaviour skeleton. Every lifecycle override does nothing and _OnInit returns
 * true, so initialization succeeds with no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIZS_Template : ManualBehaviour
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


	protected override void _OnLateUpdate()
	{
		
	}

}
