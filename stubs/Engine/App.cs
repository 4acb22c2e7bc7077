// Stand-in for the game engine's services (UnityEngine): time, log, levels, saved preferences,
// screen, keyboard input, resources, web requests and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Method)] public class RPC : Attribute { }

	public static class Time
	{
		/// <summary>A fixed step, so runs are repeatable.</summary>
		public static float deltaTime = 1f / 60;
		public static int frameCount;
		/// <summary>
		/// Time.time here counts fixed steps, frameCount times deltaTime, with no tie to the wall
		/// clock. In Unity it is the time since start as the frames actually took it.
		/// </summary>
		public static float time { get { return frameCount * deltaTime; } }
	}

	public static class Debug
	{
		public static Action<string> output = Console.WriteLine;
		public static void Log(object message) { output(message == null ? "Null" : message.ToString()); }
	}

	public static class Application
	{
		public static string loadedLevelName = "";
		public static void LoadLevel(string name) { Engine.RequestLoad(name); }
		public static bool CanStreamedLevelBeLoaded(string name) { return name != null && Engine.scenes.ContainsKey(name); }
		/// <summary>Nothing streams here: every level is all there.</summary>
		public static float GetStreamProgressForLevel(string name) { return 1; }
	}

	/// <summary>Preferences kept in a file of key=value lines, so they last from one run to the next.</summary>
	public static class PlayerPrefs
	{
		static string file;
		static Dictionary<string, string> values = new Dictionary<string, string>();
		public static string path
		{
			get { return file; }
			set
			{
				file = value;
				values = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split(new[] { '=' }, 2)).Where(kv => kv.Length == 2)
					.ToDictionary(kv => kv[0], kv => Uri.UnescapeDataString(kv[1])) : new Dictionary<string, string>();
			}
		}
		static void Save()
		{
			if (file != null) File.WriteAllLines(file, values.Select(kv => kv.Key + "=" + Uri.EscapeDataString(kv.Value)));
		}
		public static int GetInt(string key) { string v; int n; return values.TryGetValue(key, out v) && int.TryParse(v, out n) ? n : 0; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { string v; return values.TryGetValue(key, out v) ? v : defaultValue; }
		/// <summary>
		/// Each set rewrites the whole file at once, with the values escaped. Unity keeps the
		/// change in memory until PlayerPrefs.Save or the application quits.
		/// </summary>
		public static void SetInt(string key, int value) { values[key] = value.ToString(); Save(); }
		public static void SetString(string key, string value) { values[key] = value; Save(); }
	}

	public static class Screen
	{
		public static int width = 1024, height = 768;
		public static bool lockCursor, showCursor = true;
	}

	public enum KeyCode { None, Return, Space, UpArrow, DownArrow, LeftArrow, RightArrow }

	/// <summary>Keys held for a number of frames and keys pressed once, as the player types them.</summary>
	public static class Input
	{
		static readonly Dictionary<string, int> held = new Dictionary<string, int>();
		static readonly HashSet<string> pressed = new HashSet<string>();
		public static Vector3 mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);

		static readonly Dictionary<KeyCode, string> names = new Dictionary<KeyCode, string> {
			{ KeyCode.Return, "return" }, { KeyCode.Space, "space" }, { KeyCode.UpArrow, "up" }, { KeyCode.DownArrow, "down" },
			{ KeyCode.LeftArrow, "left" }, { KeyCode.RightArrow, "right" } };

		public static void Hold(string key, int frames) { held[key.ToLower()] = frames; }
		public static void Press(string key)
		{
			key = key.ToLower();
			pressed.Add(key);
			if (!held.ContainsKey(key)) held[key] = 1;
			KeyCode code = names.FirstOrDefault(kv => kv.Value == key).Key;
			Event.current = new Event { type = EventType.keyDown, keyCode = code };
		}
		public static bool GetKey(string key) { return held.ContainsKey(key.ToLower()); }
		public static bool GetKey(KeyCode key) { return GetKey(names[key]); }
		public static bool GetKeyDown(string key) { return pressed.Contains(key.ToLower()); }
		public static bool GetKeyDown(KeyCode key) { return GetKeyDown(names[key]); }
		public static bool anyKey { get { return held.Count > 0; } }

		internal static void EndFrame()
		{
			pressed.Clear();
			foreach (string k in held.Keys.ToList()) if (--held[k] <= 0) held.Remove(k);
			Event.current = new Event();
		}
	}

	public enum EventType { Layout, keyDown }
	public class Event
	{
		public static Event current = new Event();
		public EventType type = EventType.Layout;
		public KeyCode keyCode;
	}

	/// <summary>Assets by name, as the start program's scene builders give them; anything else is null.</summary>
	public static class Resources
	{
		public static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		public static Object Load(string name) { Object o; return assets.TryGetValue(name, out o) ? o : null; }
	}

	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, string>(name, value)); }
	}

	/// <summary>A real HTTP request made in the background: a POST with the form's fields, else a GET.</summary>
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task<string> request;
		public WWW(string url) : this(url, null) { }
		public WWW(string url, WWWForm form)
		{
			request = Task.Run(async () =>
			{
				HttpResponseMessage r = form == null ? await client.GetAsync(url)
					: await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
				r.EnsureSuccessStatusCode();
				return await r.Content.ReadAsStringAsync();
			});
		}
		public bool isDone { get { return request.IsCompleted; } }
		public string error
		{
			get { return request.IsFaulted ? request.Exception.GetBaseException().Message : null; }
		}
		public string text { get { return request.IsCompletedSuccessfully ? request.Result : ""; } }
		/// <summary>
		/// Disposing does nothing here, so the request runs on. Unity's WWW aborts an ongoing
		/// download when disposed.
		/// </summary>
		public void Dispose() { }
	}
}
