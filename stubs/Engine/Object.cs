// Stand-in for the game engine's object model (UnityEngine): objects, game objects, components,
// transforms, scripts with coroutines and messages, and the frame loop that the engine's player
// runs. Plain: no renderer; see Physics.cs for the plain physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string objName = "";
		public virtual string name { get { return objName; } set { objName = value; } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && destroyed); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		/// <summary>
		/// Takes effect at once and sends no OnDestroy or OnDisable message, while Unity destroys
		/// at the end of the frame and sends those messages.
		/// </summary>
		public static void Destroy(Object o) { Engine.Destroy(o); }
		public static Object Instantiate(Object original) { return Engine.Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, position, rotation); }
		public static Object FindObjectOfType(Type type) { return Engine.Live(type).FirstOrDefault(); }
		public static Object[] FindObjectsOfType(Type type) { return Engine.Live(type).ToArray(); }
	}

	public sealed class GameObject : Object
	{
		public string tag = "Untagged";
		public Transform transform;
		internal bool selfActive = true;
		internal readonly List<Component> components = new List<Component>();

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			transform.go = this;
			components.Add(transform);
			Engine.objects.Add(this);
		}

		public bool active
		{
			get { return selfActive && (transform.parent == null || transform.parent.gameObject.active); }
			set { selfActive = value; }
		}

		public Component AddComponent(Type type)
		{
			// The new script is not woken here and gets Awake in the next Frame, whereas Unity's
			// AddComponent calls Awake before it returns.
			Component c = (Component)Activator.CreateInstance(type);
			c.go = this;
			components.Add(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(string type) { return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type); }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

		/// <summary>Calls the named method on every script of this object that has one.</summary>
		public void SendMessage(string method) { SendMessage(method, null); }
		/// <summary>
		/// A message no script handles is dropped silently, whereas Unity by default logs an error
		/// that it has no receiver.
		/// </summary>
		public void SendMessage(string method, object value)
		{
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour && !c.destroyed) Engine.Call(c, method, value);
		}

		/// <summary>
		/// Only an exact name matches, not a path with slashes as Unity allows.
		/// </summary>
		public static GameObject Find(string name) { return Engine.objects.FirstOrDefault(o => o.name == name && o.active); }
		/// <summary>
		/// An unknown tag gives an empty array, unlike Unity, which throws for a tag that is not
		/// defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.objects.Where(o => o.tag == tag && o.active).ToArray(); }
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public Renderer renderer { get { return go.renderer; } }
		public Rigidbody rigidbody { get { return go.rigidbody; } }
		public Collider collider { get { return go.collider; } }
		public Light light { get { return go.light; } }
		public ParticleEmitter particleEmitter { get { return go.particleEmitter; } }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T GetComponent<T>() where T : Component { return go.GetComponent<T>(); }
		public Component GetComponent(string type) { return go.GetComponent(type); }
		/// <summary>
		/// Inactive children are included, unlike Unity's default, which leaves out inactive game
		/// objects.
		/// </summary>
		public Component[] GetComponentsInChildren(Type type)
		{
			List<Component> found = new List<Component>();
			Collect(transform, type, found);
			return found.ToArray();
		}
		static void Collect(Transform t, Type type, List<Component> found)
		{
			found.AddRange(t.go.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)));
			foreach (Transform child in t.children) Collect(child, type, found);
		}
		public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type).FirstOrDefault(); }
		public void SendMessage(string method) { go.SendMessage(method, null); }
		public void SendMessage(string method, object value) { go.SendMessage(method, value); }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		public static void print(object message) { Debug.Log(message); }
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
	}

	public class Transform : Component
	{
		Vector3 lp = Vector3.zero;
		Quaternion lr = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		Transform parentTF;
		internal readonly List<Transform> children = new List<Transform>();

		public Transform parent
		{
			get { return parentTF; }
			set
			{
				// World position and rotation are kept, but localScale is left as it is, while
				// Unity keeps the world scale too.
				Vector3 p = position; Quaternion r = rotation;
				if (parentTF != null) parentTF.children.Remove(this);
				parentTF = value;
				if (value != null) value.children.Add(this);
				position = p; rotation = r;
			}
		}
		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }
		public Vector3 position
		{
			get { return parentTF == null ? lp : parentTF.TransformPoint(lp); }
			set { lp = parentTF == null ? value : parentTF.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentTF == null ? lr : parentTF.rotation * lr; }
			set { lr = parentTF == null ? value : Quaternion.Inverse(parentTF.rotation) * value; }
		}
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(localScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(l.x / localScale.x, l.y / localScale.y, l.z / localScale.z);
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public void Rotate(Vector3 eulerAngles) { lr = lr * Quaternion.Euler(eulerAngles); }
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public bool IsChildOf(Transform other)
		{
			for (Transform t = this; t != null; t = t.parent) if (t == other) return true;
			return false;
		}
		public void LookAt(Vector3 target) { rotation = Quaternion.LookRotation(target - position); }

		/// <summary>
		/// Only a direct child's exact name matches, not a path with slashes as in Unity.
		/// </summary>
		public Transform Find(string name) { return children.FirstOrDefault(c => c.go.name == name && !c.destroyed); }
		public Transform FindChild(string name) { return Find(name); }
		public Transform GetChild(int index) { return children[index]; }
		public int GetChildCount() { return children.Count; }
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal float waitUntil;
		internal Coroutine waitFor;
		internal bool done;
	}

	public sealed class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>
	/// The engine player's loop: scenes by name, the frame with its script calls in order, and
	/// coroutines. The start program registers the scene builders.
	/// </summary>
	public static class Engine
	{
		public static readonly List<GameObject> objects = new List<GameObject>();
		public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		static string levelToLoad;
		/// <summary>Run each frame after the scripts' Update, as the network library's service.</summary>
		public static event Action afterUpdate;
		static bool loading;

		/// <summary>Drops the scene's objects and builds the named scene.</summary>
		public static void Load(string level)
		{
			loading = true;
			foreach (GameObject o in objects.ToArray()) Destroy(o);
			objects.Clear();
			routines.Clear();
			Application.loadedLevelName = level;
			scenes[level]();
			loading = false;
		}
		internal static void RequestLoad(string level) { if (loading) Load(level); else levelToLoad = level; }

		public static void Frame()
		{
			List<MonoBehaviour> scripts = Scripts();
			foreach (MonoBehaviour s in scripts.Where(s => !s.awoken)) Wake(s);
			foreach (MonoBehaviour s in scripts.Where(s => !s.started && s.enabled && !s.destroyed))
			{
				s.started = true;
				Call(s, "Start");
			}
			// FixedUpdate and the physics step run exactly once a frame, while Unity runs them
			// zero or more times at a fixed timestep.
			Run(scripts, "FixedUpdate");
			Physics.Step();
			Run(scripts, "Update");
			if (afterUpdate != null) afterUpdate();
			foreach (Coroutine c in routines.ToArray())
			{
				if (c.done || c.owner.destroyed || !c.owner.gameObject.active) { routines.Remove(c); continue; }
				if ((c.waitFor != null && !c.waitFor.done) || Time.time + 1e-4f < c.waitUntil) continue;
				c.waitFor = null;
				Advance(c);
			}
			Run(scripts, "LateUpdate");
			GUI.BeginPass();
			// OnGUI runs once a frame, while Unity calls it once for each GUI event, at least a
			// layout and a repaint pass.
			Run(scripts, "OnGUI");
			GUI.EndPass();
			Input.EndFrame();
			Time.frameCount++;
			if (levelToLoad != null)
			{
				string level = levelToLoad;
				levelToLoad = null;
				Load(level);
			}
		}

		static List<MonoBehaviour> Scripts()
		{
			return objects.Where(o => o.active && !o.destroyed)
				.SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(s => !s.destroyed).ToList();
		}
		static void Wake(MonoBehaviour s)
		{
			s.awoken = true;
			Call(s, "Awake");
			if (!s.destroyed) Call(s, "Main");
		}
		static void Run(List<MonoBehaviour> scripts, string method)
		{
			foreach (MonoBehaviour s in scripts)
				if (s.started && s.enabled && !s.destroyed && s.gameObject.active) Call(s, method);
		}

		static readonly Dictionary<Tuple<Type, string>, MethodInfo[]> methods = new Dictionary<Tuple<Type, string>, MethodInfo[]>();
		internal static MethodInfo[] Methods(Type type, string name)
		{
			Tuple<Type, string> key = Tuple.Create(type, name);
			MethodInfo[] found;
			if (!methods.TryGetValue(key, out found))
			{
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.Name == name && !list.Any(b => b.GetBaseDefinition() == m.GetBaseDefinition())));
				methods[key] = found = list.ToArray();
			}
			return found;
		}

		/// <summary>Calls a script's method by name, with the value where it takes one.</summary>
		internal static void Call(Component target, string name, object value = null)
		{
			MethodInfo m = Methods(target.GetType(), name).FirstOrDefault(x => x.GetParameters().Length <= 1);
			if (m == null) return;
			object result;
			try { result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { value }); }
			catch (TargetInvocationException e) { Error(e.InnerException); return; }
			if (result is IEnumerator && target is MonoBehaviour) Engine.StartCoroutine((MonoBehaviour)target, (IEnumerator)result);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = owner };
			c.stack.Push(routine);
			routines.Add(c);
			Advance(c);
			return c;
		}

		/// <summary>A script's exceptions are logged, as the engine does, and kept for a look.</summary>
		public static readonly List<Exception> errors = new List<Exception>();
		static void Error(Exception e)
		{
			errors.Add(e);
			Debug.Log(e);
		}

		static void Advance(Coroutine c)
		{
			while (true)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Error(e); c.done = true; return; }
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) { c.done = true; return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
				if (y is WaitForSeconds) c.waitUntil = Time.time + ((WaitForSeconds)y).seconds;
				else if (y is Coroutine) c.waitFor = (Coroutine)y;
				return;
			}
		}

		internal static IEnumerable<Component> Live(Type type)
		{
			return objects.Where(o => o.active && !o.destroyed).SelectMany(o => o.components).Where(c => !c.destroyed && type.IsInstanceOfType(c));
		}

		internal static void Destroy(Object o)
		{
			if (ReferenceEquals(o, null) || o.destroyed) return;
			o.destroyed = true;
			GameObject g = o as GameObject;
			if (g != null)
			{
				foreach (Transform child in g.transform.children.ToArray()) Destroy(child.go);
				foreach (Component c in g.components) c.destroyed = true;
				if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
				objects.Remove(g);
			}
			else if (o is Component) ((Component)o).go.components.Remove((Component)o);
		}

		/// <summary>Takes an object and its children out of the scene: a prefab to clone from.</summary>
		public static T Prefab<T>(T o) where T : Object
		{
			GameObject g = o as GameObject ?? ((Component)(Object)o).gameObject;
			foreach (Transform t in g.transform.GetComponentsInChildren(typeof(Transform))) objects.Remove(t.go);
			return o;
		}

		/// <summary>
		/// Clones a game object with its children and components; references inside the clone
		/// point to the clone's own parts. New scripts are woken at once, as the engine does.
		/// </summary>
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Action<GameObject> prepare = null)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CloneTree(source, null, map);
			foreach (Component c in map.Values.OfType<Component>()) Remap(c, map);
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			if (prepare != null) prepare(copy);
			if (!loading)
				foreach (MonoBehaviour s in copy.transform.GetComponentsInChildren(typeof(MonoBehaviour))) if (!s.awoken && s.gameObject.active) Wake(s);
			return map[original];
		}
		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(parent == null ? source.name + "(Clone)" : source.name);
			copy.tag = source.tag;
			copy.selfActive = source.selfActive;
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.parent = parent;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components.Where(c => !(c is Transform)))
			{
				// A memberwise copy, so lists, arrays of plain values and other reference fields
				// stay shared with the original unless Remap replaces them. Unity's Instantiate
				// gives the clone its own copies of serialized arrays and lists.
				Component n = (Component)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, null);
				n.go = copy;
				if (n is Rigidbody) ((Rigidbody)n).inside = new HashSet<Collider>();
				MonoBehaviour s = n as MonoBehaviour;
				if (s != null) s.awoken = s.started = false;
				copy.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in source.transform.children.ToArray()) CloneTree(child.go, copy.transform, map);
			return copy;
		}
		static void Remap(Component c, Dictionary<Object, Object> map)
		{
			for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.Name == "go") continue;
					object v = f.GetValue(c);
					Object o = v as Object;
					Object mapped;
					if (o != null && map.TryGetValue(o, out mapped)) f.SetValue(c, mapped);
					Array a = v as Array;
					if (a != null && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
					{
						a = (Array)a.Clone();
						for (int i = 0; i < a.Length; i++)
							if (a.GetValue(i) != null && map.TryGetValue((Object)a.GetValue(i), out mapped)) a.SetValue(mapped, i);
						f.SetValue(c, a);
					}
				}
		}
	}
}
