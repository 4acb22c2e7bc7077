// Stand-in for the game engine's immediate-mode GUI (UnityEngine.GUI, GUILayout and styles).
// Nothing is drawn: each control of an OnGUI pass is recorded in order, and the player's input
// (a click on a button, text typed into a field) is handed to the control it names on the next pass.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class GUIStyleState { public Texture2D background; }

	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();
		public TextAnchor alignment;
		public float fixedWidth, fixedHeight;
		public GUIStyle() { }
		/// <summary>
		/// Copies only the name, the normal and hover backgrounds, the alignment and the fixed
		/// size. The copy's onActive and onFocused backgrounds stay empty, unlike Unity, whose copy
		/// constructor takes over every setting of the style.
		/// </summary>
		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			normal.background = other.normal.background;
			hover.background = other.hover.background;
			alignment = other.alignment;
			fixedWidth = other.fixedWidth;
			fixedHeight = other.fixedHeight;
		}
	}

	public class GUISkin : Object
	{
		public GUIStyle button = new GUIStyle(), label = new GUIStyle(), textArea = new GUIStyle(), verticalScrollbar = new GUIStyle();
		public GUIStyle[] customStyles = { new GUIStyle() };
		public GUIStyle GetStyle(string styleName) { return customStyles.FirstOrDefault(s => s.name == styleName) ?? new GUIStyle(); }
	}

	public class GUIContent
	{
		public string text = "", tooltip = "";
		public Texture image;
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }
		public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
		public GUIContent(Texture image, string tooltip) { this.image = image; this.tooltip = tooltip; }
	}

	public class GUILayoutOption { }

	/// <summary>One control of an OnGUI pass: its kind, its text (or tooltip), and a text field's value.</summary>
	public class GUIControl
	{
		public int number;
		public string kind, text;
		public override string ToString() { return number + ". " + kind + ": " + text; }
	}

	public static class GUI
	{
		static readonly GUISkin defaultSkin = new GUISkin();
		static GUISkin current = defaultSkin;
		public static GUISkin skin { get { return current; } set { current = value ?? defaultSkin; } }
		public static bool changed;
		public static string tooltip = "";

		/// <summary>The controls of the last whole pass.</summary>
		public static List<GUIControl> controls = new List<GUIControl>();
		static List<GUIControl> pass = new List<GUIControl>();
		static int clickNumber;
		static string clickText;
		static readonly Dictionary<int, string> typed = new Dictionary<int, string>();

		public static void Click(int number) { clickNumber = number; }
		public static void Click(string text) { clickText = text; }
		public static void Type(int number, string text) { typed[number] = text; }

		internal static void BeginPass() { pass = new List<GUIControl>(); changed = false; }
		internal static void EndPass()
		{
			controls = pass;
			clickNumber = 0;
			typed.Clear();
			clickText = null;
		}

		internal static bool Button(GUIContent content)
		{
			GUIControl c = Record("button", Text(content));
			// A press comes from Click naming this control's number, text or tooltip, not from a
			// mouse event as in Unity. The click is cleared at the first match, so a later button
			// with the same text in the pass stays false.
			bool hit = c.number == clickNumber || (clickText != null && (clickText == content.text || clickText == content.tooltip));
			if (hit) { clickNumber = 0; clickText = null; changed = true; }
			return hit;
		}
		internal static void Label(GUIContent content) { Record("label", Text(content)); }
		internal static string TextArea(string text, int maxLength)
		{
			GUIControl c = Record("text", text);
			string input;
			if (typed.TryGetValue(c.number, out input))
			{
				text = maxLength > 0 && input.Length > maxLength ? input.Substring(0, maxLength) : input;
				c.text = text;
				changed = true;
			}
			return text;
		}
		static string Text(GUIContent c)
		{
			return c.text.Length > 0 ? c.text : c.tooltip.Length > 0 ? c.tooltip : c.image ? "[image]" : "";
		}
		static GUIControl Record(string kind, string text)
		{
			GUIControl c = new GUIControl { number = pass.Count + 1, kind = kind, text = text ?? "" };
			pass.Add(c);
			return c;
		}

		public static void Label(Rect position, string text) { Label(new GUIContent(text)); }
		public static void Label(Rect position, string text, GUIStyle style) { Label(new GUIContent(text)); }
		public static void Label(Rect position, Texture image) { Label(new GUIContent(image)); }
		public static bool Button(Rect position, string text) { return Button(new GUIContent(text)); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Button(new GUIContent(text)); }
	}

	public static class GUILayout
	{
		/// <summary>
		/// Options carry no size here, and the layout groups and spaces do nothing, whereas Unity's
		/// fix sizes and arrange the controls.
		/// </summary>
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
		public static void BeginArea(Rect area) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }
		public static void Label(string text, params GUILayoutOption[] options) { GUI.Label(new GUIContent(text)); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Label(new GUIContent(text)); }
		public static void Label(GUIContent content, params GUILayoutOption[] options) { GUI.Label(content); }
		public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { GUI.Label(content); }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Button(new GUIContent(text)); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.Button(new GUIContent(text)); }
		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUI.Button(content); }
		public static string TextArea(string text, params GUILayoutOption[] options) { return GUI.TextArea(text, 0); }
		public static string TextArea(string text, int maxLength, params GUILayoutOption[] options) { return GUI.TextArea(text, maxLength); }
	}
}
