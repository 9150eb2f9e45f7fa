using System;
using UnityEngine;

// Where a fighter flies in its fleet's formation: the formation function, its slot's pose and
// the function's parameter.
[Serializable]
public struct ModuleFighterFormDesc
{
	public int formFunc;

	public Vector3 formPos;

	public Quaternion formRot;

	public float formParam0;
}
