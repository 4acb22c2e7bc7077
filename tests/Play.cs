using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh run of the game for each test: the game's and the stand-ins' statics as at start, a
/// preferences file of its own, and the login server stand-in on a loopback port.
/// </summary>
public class Play
{
	public static readonly LoginServer server = new LoginServer("YOUR_SERVER_HASH", null, Path.Combine(AppContext.BaseDirectory, "news.txt"));
	public static readonly string url = server.Start(0);
	/// <summary>The game's statics as at start, restored for each test.</summary>
	static readonly Dictionary<FieldInfo, object> initial = new[] { typeof(phpLogin), typeof(MainMenu), typeof(Game), typeof(PhotonNetwork), typeof(GlassManager) }
		.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
		.Where(f => !f.IsLiteral && !f.IsInitOnly).ToDictionary(f => f, f => f.GetValue(null));

	public Play(string level = "Splash")
	{
		Debug.output = s => { };
		foreach (KeyValuePair<FieldInfo, object> f in initial) f.Key.SetValue(null, f.Value);
		PhotonNetwork.player = new PhotonPlayer(1, "");
		PhotonNetwork.Disconnect();
		GUI.controls = new List<GUIControl>();
		Engine.errors.Clear();
		Time.frameCount += 600;
		PlayerPrefs.path = Path.GetTempFileName();
		Scenes.Register(url);
		Engine.Load(level);
	}

	/// <summary>Steps frames; a script's exception fails the test.</summary>
	/// <summary>An account on the login server stand-in, with its XP.</summary>
	public static void Account(string login, string password, int xp)
	{
		server.Answer("playerLogin.php", new Dictionary<string, string> { { "hash", phpLogin.hash }, { "formLogin", login }, { "formPassword", password }, { "guiMode", "newAccount" } });
		server.Answer("playerUpdate.php", new Dictionary<string, string> { { "hash", phpLogin.hash }, { "loginName", login }, { "honorPoints", "" + xp } });
	}

	public void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }
	static void Frame()
	{
		Engine.Frame();
		Assert.True(Engine.errors.Count == 0, string.Join("\n", Engine.errors));
	}

	/// <summary>Steps frames until the condition holds, giving web requests real time to answer.</summary>
	public void Until(Func<bool> condition, int maxFrames = 2000)
	{
		for (int i = 0; i < maxFrames && !condition(); i++) { Frame(); Thread.Sleep(1); }
		Assert.True(condition(), "condition not reached; screen:\n" + Screen());
	}

	public string Screen() { return string.Join("\n", GUI.controls); }
	public bool Shows(string text) { return GUI.controls.Any(c => c.text.Contains(text)); }
	/// <summary>Clicks in one pass; the next pass shows what the click did.</summary>
	public void Click(string text) { GUI.Click(text); Frames(2); }
	public void Type(string label, string text)
	{
		GUIControl field = GUI.controls.SkipWhile(c => c.text != label).First(c => c.kind == "text");
		GUI.Type(field.number, text);
		Frames(1);
	}
	public static T Find<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }
}
