// The start program: the engine player's part. It builds the scenes, runs the frame loop paced in
// real time, prints what the scripts print, and reads typed commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
	const string Help = "commands: show | click N|TEXT | type N TEXT | key KEY | hold KEY FRAMES | frames N | start LEVEL [race|arena] | quit";

	public static void Main(string[] args)
	{
		string Setting(string option, string env, string fallback)
		{
			int i = Array.IndexOf(args, option);
			return i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable(env) ?? fallback;
		}
		// The builders are registered and the prefs file is read before the first level loads, so
		// that level's scripts can use both.
		Scenes.Register(Setting("--php", "PHP_PATH", phpLogin.phpPath));
		PlayerPrefs.path = Setting("--prefs", "PLAYER_PREFS", "playerprefs.txt");
		PhotonNetwork.lobbyFile = Setting("--lobby", "PHOTON_LOBBY", PhotonNetwork.lobbyFile);
		Console.WriteLine(Help);
		Engine.Load("Splash");

		BlockingCollection<string> lines = new BlockingCollection<string>();
		// Console.ReadLine blocks, so a background thread feeds typed lines into a queue that the
		// frame loop polls without waiting. At the end of input the thread marks the queue
		// complete.
		new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
		Stopwatch clock = Stopwatch.StartNew();
		long frame = 0;
		while (true)
		{
			string line;
			while (lines.TryTake(out line))
				if (!Command(line.Trim())) return;
			// IsCompleted holds only once adding has ended and the queue is empty, so every line
			// typed before the end of input is carried out first.
			if (lines.IsCompleted) return;
			Engine.Frame();
			frame++;
			// Frame N is due N times deltaTime after the start. At 1/60 s a step, frame 60 is due
			// at 1000 ms, so with 980 ms gone the loop sleeps 20. A loop that runs behind skips
			// the sleep and catches up.
			int wait = (int)(frame * 1000 * Time.deltaTime - clock.ElapsedMilliseconds);
			if (wait > 0) Thread.Sleep(wait);
		}
	}

	/// <summary>Carries out one typed command; false to quit.</summary>
	public static bool Command(string line)
	{
		string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) return true;
		string rest = string.Join(" ", w.Skip(1));
		int n;
		switch (w[0])
		{
			case "quit": return false;
			case "show":
				foreach (GUIControl c in GUI.controls) Console.WriteLine(c);
				break;
			case "click":
				if (int.TryParse(rest, out n)) GUI.Click(n); else GUI.Click(rest);
				break;
			case "type":
				if (w.Length > 1 && int.TryParse(w[1], out n)) GUI.Type(n, string.Join(" ", w.Skip(2)));
				break;
			case "key":
				Input.Press(rest);
				break;
			case "hold":
				// The last word is the frame count and the words between name the key: "hold left
				// shift 30" holds "left shift" for 30 frames.
				if (w.Length > 2 && int.TryParse(w.Last(), out n)) Input.Hold(string.Join(" ", w.Skip(1).Take(w.Length - 2)), n);
				break;
			case "frames":
				if (int.TryParse(rest, out n)) for (int i = 0; i < n; i++) Engine.Frame();
				break;
			case "start":
				if (w.Length > 1 && Application.CanStreamedLevelBeLoaded(w[1])) Scenes.Start(w[1], w.Length > 2 ? w[2] : null);
				else Console.WriteLine("no level " + rest);
				break;
			default:
				Console.WriteLine(Help);
				break;
		}
		return true;
	}
}
