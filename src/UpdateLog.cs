/*
 * Unity asset that holds an array of update log entries.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class UpdateLog : ScriptableObject
{
	public UpdateLogEntry[] logs;
}
