using System;
using UnityEngine;

// One line of the update log: the build it came with, its heading, its text and an optional picture.
[Serializable]
public struct UpdateLogEntry
{
	public int build;

	public UpdateLogType type;

	public string log;

	public string logEn;

	public Texture2D picture;
}
