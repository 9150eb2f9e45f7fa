/*
 * Serializable pair of integers, id and value, set together by the constructor.
 */
using System;

[Serializable]
public struct EXECUTOR
{
	public EXECUTOR(int _id, int _value)
	{
		this.id = _id;
		this.value = _value;
	}

	public int id;

	public int value;
}
