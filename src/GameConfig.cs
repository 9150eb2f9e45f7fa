using System;
using System.IO;

/// <summary>
/// The running game's version and the folders and files it keeps its data in.
/// </summary>
public static class GameConfig
{
	public static Version gameVersion = new Version(0, 10, 28, 0);

	public static string gameSaveFolder;

	public static string blueprintFolder;

	public static string mechaFolder;

	public static string propertyFolder;

	public static string achievementFolder;

	public static string gameOptionPath;

	public static string gameXMLOptionPath;

	public static string versionFilename;

	/// <summary>
	/// Places every folder under the user's documents and creates the ones the game writes to.
	/// </summary>
	public static void Init()
	{
		string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
		if (string.IsNullOrEmpty(documents))
		{
			documents = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
		}
		string root = Path.Combine(documents, "SpaceFactory") + "/";
		GameConfig.gameSaveFolder = root + "Save/";
		GameConfig.blueprintFolder = root + "Blueprint/";
		GameConfig.mechaFolder = root + "Mecha/";
		GameConfig.propertyFolder = root + "Property/";
		GameConfig.achievementFolder = root + "Achievement/";
		GameConfig.gameOptionPath = root + "options.txt";
		GameConfig.gameXMLOptionPath = root + "options.xml";
		GameConfig.versionFilename = Path.Combine(AppContext.BaseDirectory, "versions.txt");
		Directory.CreateDirectory(GameConfig.gameSaveFolder);
		Directory.CreateDirectory(GameConfig.blueprintFolder);
		Directory.CreateDirectory(GameConfig.mechaFolder);
	}
}
