using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

// The start: `dotnet run --project host [-- SCENE] [--data DIR] [--script FILE]`, then commands on standard input
// (or from the script): touch NAME [N] (the Nth of that name from the top), drag NAME DX DY, hold NAME SECONDS, steer SECONDS, key NAME [SECONDS], wait SECONDS, screen, scene NAME, quit.
public static class Program
{
	// The words each command needs, its own included.
	static readonly Dictionary<string, int> wordCounts = new Dictionary<string, int>() {
		{ "touch", 2 }, { "drag", 4 }, { "hold", 3 }, { "steer", 2 }, { "key", 2 }, { "wait", 2 }, { "scene", 2 } };

	/// <summary>
	/// --data and --script take the next argument. Any other argument is the scene, and the last
	/// one wins.
	/// </summary>
	public static int Main(string[] _args)
	{
		string scene = "splash";
		TextReader input = Console.In;
		for (int i = 0; i < _args.Length; i++)
		{
			if (_args[i] == "--data")
				Application.persistentDataPath = _args[++i];
			else if (_args[i] == "--script")
				input = File.OpenText(_args[++i]);
			else
				scene = _args[i];
		}
		string shown = null;
		// The screen is printed only when it differs from the last print. The screen command
		// clears shown, so the next frame prints it again.
		Host.onFrame = () => {
			string screen = Host.Screen();
			if (screen != shown)
				Console.WriteLine(shown = screen);
		};
		Host.Start(scene);
		while (true)
		{
			// A frame runs before each line is read, so every line, blank or not, advances the
			// game by at least one frame.
			Host.Frame();
			if (Host.missingScene != null)
			{
				// Exit code 1 means a scene could not be built. A quit gives 0.
				Console.WriteLine("scene \"" + Host.missingScene + "\" has no builder yet: the host stops");
				return 1;
			}
			if (Engine.quitRequested)
				return 0;
			string line = input.ReadLine();
			if (line == null || line.Trim() == "quit")
				return 0;
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				continue;
			int count;
			// A command with too few words becomes the usage text, so the cases below can index
			// their words freely.
			if (wordCounts.TryGetValue(words[0], out count) && words.Length < count)
				words[0] = "usage";
			switch (words[0])
			{
				case "touch":
					if (!(words.Length > 2 ? Host.Touch(words[1], int.Parse(words[2])) : Host.Touch(words[1])))
						Console.WriteLine("no active control named " + words[1]);
					break;
				case "drag":
					UIControl control = Host.FindControl(words[1]);
					if (control == null)
						Console.WriteLine("no active control named " + words[1]);
					else
						Host.Drag(Host.ScreenPosition(control.gameObject), new Vector2(Number(words[2]), Number(words[3])));
					break;
				case "hold":
					if (!Host.Hold(words[1], Number(words[2])))
						Console.WriteLine("no active control named " + words[1]);
					break;
				case "steer":
					if (!Host.Steer(Number(words[1])))
						Console.WriteLine("no race wheel on screen");
					break;
				case "key":
					// Without a time, the key is held for one frame.
					Host.Key((KeyCode)Enum.Parse(typeof(KeyCode), words[1]), words.Length > 2 ? Number(words[2]) : 0f);
					break;
				case "wait":
					Host.Wait(Number(words[1]));
					break;
				case "scene":
					Host.Start(words[1]);
					break;
				case "screen":
					shown = null;
					break;
				default:
					Console.WriteLine("commands: touch NAME [N], drag NAME DX DY, hold NAME SECONDS, steer SECONDS, key NAME [SECONDS], wait SECONDS, screen, scene NAME, quit");
					break;
			}
		}
	}

	static float Number(string _word)
	{
		// The invariant culture reads "0.5" the same under any locale.
		return float.Parse(_word, CultureInfo.InvariantCulture);
	}
}
