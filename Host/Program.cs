// The start: does what the Unity player does: creates the first scene's objects (GameManager and its managers), runs the engine stand-in's
// frame loop until Application.Quit() or the frame count given as the first argument (default 600), and turns key names
// read from standard input (for example "Escape") into key presses.
using System;
using System.Text;
using System.Threading;
using UnityEngine;

public static class Program
{
	static int Main(string[] args)
	{
		Console.OutputEncoding = Encoding.UTF8;
		int frames = 600;
		if (args.Length > 0 && !int.TryParse(args[0], out frames))
		{
			Console.Error.WriteLine("usage: Host [frames]");
			return 2;
		}

		Thread keys = new Thread(ReadKeys) { IsBackground = true };
		keys.Start();

		FirstScene();

		int frame = 0;
		while (frame < frames && !EngineLoop.QuitRequested)
		{
			try { EngineLoop.Frame(); }
			catch (Exception e) { Debug.LogException(e); }
			frame++;
			Thread.Sleep(20);
		}
		if (!EngineLoop.QuitRequested) Application.Quit();
		Debug.Log("Host: stopped after " + frame + " frames");
		return 0;
	}

	// The first scene's objects: GameManager, whose persistent object also carries the room manager and its PhotonView,
	// Facebook (FB.Init at its Start) and the race background.
	public static void FirstScene()
	{
		GameObject first = new GameObject("GameManager");
		first.AddComponent(Type.GetType("GameManager, Assembly-CSharp", true));
		first.AddComponent(typeof(PhotonView));
		first.AddComponent(Type.GetType("MultiplayerManager, Assembly-CSharp", true));
		first.AddComponent(Type.GetType("FBManager, Assembly-CSharp", true));
		GameObject background = new GameObject("BackgroundManager");
		background.transform.parent = first.transform;
		background.AddComponent(Type.GetType("BackgroundManager, Assembly-CSharp", true));
	}

	static void ReadKeys()
	{
		string line;
		while ((line = Console.In.ReadLine()) != null)
		{
			KeyCode key;
			if (Enum.TryParse(line.Trim(), true, out key)) EngineLoop.PressKey(key);
			else if (line.Trim().Length > 0) Debug.LogWarning("Host: unknown key name '" + line.Trim() + "'");
		}
	}
}
