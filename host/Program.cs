// The start: plays Unity's part. It brings up the main scene's root objects, as Unity loads them from the
// scene, then runs the frame loop until the game quits or for the number of frames given on the command line.
using System;
using System.Reflection;
using UnityEngine;

public static class Program
{
	// The main scene's root objects, in the order the scene brings them up.
	public static readonly string[] sceneRoots =
	{
		"Configs", "SteamManager", "RailManager", "STEAMX", "RAILX", "XGPX", "DSPGame", "FPSController",
		"GameCamera", "AudioPool", "AudioPoolLF", "ColliderPool", "ColliderPoolLF", "VFEffectEmitter",
		"BGMController", "HttpManager", "UIRunner", "XConsole"
	};

	public static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : -1;
		LoadScene();
		for (int i = 0; (frames < 0 || i < frames) && !Engine.quitRequested; i++)
		{
			Engine.RunFrame();
		}
		if (!Engine.quitRequested)
		{
			Application.Quit();
			Engine.RunFrame();
		}
		return 0;
	}

	public static void LoadScene()
	{
		Assembly game = Assembly.Load("Assembly-CSharp");
		// The scene's event system, which Unity's UI reads its selection from.
		Engine.LoadSceneObject(typeof(UnityEngine.EventSystems.EventSystem));
		foreach (string name in sceneRoots)
		{
			Type type = game.GetType(name);
			if (type == null)
			{
				Console.Error.WriteLine("host: " + name + " is not in the build");
				continue;
			}
			// The game camera sits on the main camera: one object, tagged MainCamera, with the camera and its scripts.
			if (name == "GameCamera")
				Engine.LoadSceneObject("Main Camera", "MainCamera", typeof(Camera), game.GetType("MainCamera"), type);
			else
				Engine.LoadSceneObject(type);
		}
	}
}
