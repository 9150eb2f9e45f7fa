/*
 * Plain data holder for a save file's header values, with no logic beyond an empty constructor.
 */
using System;

public class GameSaveHeader
{
	public GameSaveHeader()
	{
	}

	public int headerVersion;
	public long fileSize;
	public Version lastSaveVersion;
	public long gameTick;
	public DateTime saveTime;
	public byte[] themeImage;
	public AccountData accountData;
	public ulong clusterGeneration;
}
