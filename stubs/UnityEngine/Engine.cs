// Stand-in for the Unity engine, not Unity's code: the player loop that Unity runs between the
// scripts' callbacks, written from what the game's scripts and the console player need of it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		public const float step = 1f / 30;
		public static readonly List<GameObject> objects = new List<GameObject>();
		public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		public static bool quit;
		internal static string levelToLoad;
		internal static int frame;
		internal static readonly List<Object> toDestroy = new List<Object>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<string[]> messages = new List<string[]>();

		/// <summary>
		/// A new start of the app: nothing of an earlier run stays alive, and the clock starts at 0.
		/// </summary>
		public static void Reset() {
			foreach (GameObject o in objects) {
				o.destroyed = true;
				o.components.ForEach(c => c.destroyed = true);
			}
			objects.Clear();
			coroutines.Clear();
			toDestroy.Clear();
			messages.Clear();
			Time.time = 0;
			frame = 0;
			quit = false;
			levelToLoad = null;
		}

		/// <summary>
		/// A message from the Java side; Unity delivers it at the start of the next frame.
		/// </summary>
		public static void UnitySendMessage(string gameObjectName, string methodName, string message) {
			messages.Add(new[] { gameObjectName, methodName, message });
		}

		/// <summary>
		/// Every object not kept by DontDestroyOnLoad is destroyed, then the scene is built.
		/// </summary>
		public static void Load(string scene) {
			foreach (GameObject o in objects.ToArray())
				if (!o.kept) DestroyNow(o);
			Console.WriteLine("scene: " + scene);
			scenes[scene]();
		}

		/// <summary>
		/// One frame, with a tap at a screen point (origin bottom left) or the back key held.
		/// </summary>
		public static void Frame(Vector3? tap, bool back) {
			Input.tapped = tap != null;
			Input.mousePosition = tap ?? Input.mousePosition;
			Input.back = back;
			string[][] queued = messages.ToArray();
			messages.Clear();
			foreach (string[] m in queued) {
				GameObject target = objects.Find(o => o.name == m[0]);
				if (target != null) Send(target, m[1], m[2]);
			}
			List<MonoBehaviour> live = Behaviours();
			foreach (MonoBehaviour b in live.Where(b => !b.started && !b.destroyed)) {
				b.started = true;
				Call(b, "Start", null);
			}
			foreach (MonoBehaviour b in live.Where(b => !b.destroyed)) Call(b, "Update", null);
			foreach (Coroutine c in coroutines.ToArray())
				if (c.owner.destroyed) coroutines.Remove(c);
				else if (frame >= c.frame && Time.time >= c.at) c.Next();
			foreach (GameObject o in objects.ToArray())
				o.components.OfType<Animation>().ToList().ForEach(a => a.Step());
			GUI.draws.Clear();
			foreach (MonoBehaviour b in Behaviours()) Call(b, "OnGUI", null);
			while (toDestroy.Count > 0) {
				Object o = toDestroy[0];
				toDestroy.RemoveAt(0);
				DestroyNow(o);
			}
			if (levelToLoad != null) {
				string scene = levelToLoad;
				levelToLoad = null;
				Load(scene);
			}
			Input.tapped = Input.back = false;
			frame++;
			Time.time = frame * step;
		}

		static List<MonoBehaviour> Behaviours() {
			return objects.ToArray().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
		}

		internal static void DestroyNow(Object o) {
			if (o.destroyed) return;
			GameObject go = o as GameObject;
			if (go != null) {
				foreach (Component c in go.components.ToArray()) DestroyNow(c);
				objects.Remove(go);
			} else {
				Component c = (Component)o;
				Call(c, "OnDestroy", null);
				c.gameObject.components.Remove(c);
			}
			o.destroyed = true;
		}

		/// <summary>
		/// SendMessage: every script of the object that has the method, private ones too.
		/// </summary>
		internal static void Send(GameObject target, string method, object arg) {
			foreach (Component c in target.components.ToArray()) Call(c, method, arg);
		}

		/// <summary>
		/// Calls a callback found by name, with zero or one argument; like Unity, an exception in a
		/// script is printed and the frame goes on.
		/// </summary>
		internal static void Call(object target, string method, object arg) {
			MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m == null) return;
			try {
				m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
			} catch (TargetInvocationException e) {
				Console.WriteLine(e.InnerException);
			}
		}
	}

	public sealed class Coroutine {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal int frame;
		internal float at;

		/// <summary>
		/// Runs to the next yield: null and WWW resume next frame, WaitForSeconds once its time has passed.
		/// </summary>
		internal void Next() {
			try {
				if (routine.MoveNext()) {
					WaitForSeconds wait = routine.Current as WaitForSeconds;
					at = wait == null ? 0 : Time.time + wait.seconds;
					frame = Engine.frame + 1;
					return;
				}
			} catch (Exception e) {
				Console.WriteLine(e);
			}
			Engine.coroutines.Remove(this);
		}
	}
}
