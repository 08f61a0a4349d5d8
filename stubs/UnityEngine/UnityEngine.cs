// Stand-in for the Unity engine, not Unity's code: only the members that the game's scripts, the
// console player and the tests call, written from their callers. Android's side of it hands every
// call to the player, which plays the activity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine {
	/// <summary>
	/// Unity also accepts a Component here and keeps its whole GameObject; this stub casts to
	/// GameObject, so passing a Component throws InvalidCastException.
	/// </summary>
	public class Object {
		public string name = "";
		internal bool destroyed;

		public static void Destroy(Object obj) {
			if (obj != null) Engine.toDestroy.Add(obj);
		}

		public static void DontDestroyOnLoad(Object target) {
			((GameObject)target).kept = true;
		}

		/// <summary>
		/// Copies a GameObject with its components, each Renderer with its own Material, then runs Awake.
		/// </summary>
		public static Object Instantiate(Object original) {
			GameObject source = (GameObject)original;
			GameObject copy = new GameObject(source.name + "(Clone)");
			copy.tag = source.tag;
			copy.components.Clear();
			foreach (Component c in source.components) {
				Component k = (Component)c.MemberwiseClone();
				k.gameObject = copy;
				copy.components.Add(k);
				Renderer r = k as Renderer;
				if (r != null) r.material = (Material)r.material.MemberwiseClone();
			}
			copy.transform = copy.GetComponent<Transform>();
			foreach (Component k in copy.components.ToArray()) Engine.Call(k, "Awake", null);
			return copy;
		}

		/// <summary>
		/// As in Unity, a destroyed object equals null.
		/// </summary>
		public static bool operator ==(Object x, Object y) {
			return ReferenceEquals(x, y) || Dead(x) && Dead(y);
		}

		public static bool operator !=(Object x, Object y) {
			return !(x == y);
		}

		static bool Dead(Object o) {
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public override bool Equals(object other) {
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}
	}

	public class GameObject : Object {
		public string tag = "Untagged";
		public Transform transform;
		internal bool kept;
		internal readonly List<Component> components = new List<Component>();

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			Engine.Call(component, "Awake", null);
			return component;
		}

		public T GetComponent<T>() where T : Component {
			return components.OfType<T>().FirstOrDefault();
		}

		public Renderer renderer {
			get { return GetComponent<Renderer>(); }
		}

		/// <summary>
		/// The options argument is ignored. Unity logs an error under RequireReceiver when no
		/// script has the method; this stub stays silent either way.
		/// </summary>
		public void SendMessage(string methodName, SendMessageOptions options) {
			Engine.Send(this, methodName, null);
		}

		/// <summary>
		/// A tag that no object has gives null, as in Unity. A tag that is not defined also gives
		/// null in this stub, where Unity throws.
		/// </summary>
		public static GameObject FindWithTag(string tag) {
			return Engine.objects.Find(o => o.tag == tag);
		}
	}

	public class Component : Object {
		public GameObject gameObject;

		public Transform transform {
			get { return gameObject.transform; }
		}

		public Renderer renderer {
			get { return gameObject.renderer; }
		}

		public Animation animation {
			get { return gameObject.GetComponent<Animation>(); }
		}
	}

	public class Transform : Component {
		public Vector3 position;
		public Vector3 localScale = new Vector3(1, 1, 1);
	}

	public class MonoBehaviour : Component {
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) {
			Coroutine c = new Coroutine { owner = this, routine = routine };
			Engine.coroutines.Add(c);
			c.Next();
			return c;
		}
	}

	public class Renderer : Component {
		public Material material = new Material();
	}

	public class Material : Object {
		public Texture mainTexture;
		public Vector2 mainTextureScale = new Vector2(1, 1);
		public Vector2 mainTextureOffset;
	}

	public class BoxCollider : Component {
	}

	public class AnimationEvent {
		public string functionName;
		public float time;
	}

	public class AnimationClip : Object {
		public AnimationEvent[] events;
	}

	/// <summary>
	/// Play starts a clip; its events reach the object's scripts in later frames as time passes.
	/// </summary>
	public class Animation : Component {
		Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
		AnimationClip playing;
		float playTime;
		int sent;

		public void AddClip(AnimationClip clip, string newName) {
			clips[newName] = clip;
		}

		public void Play(string animation) {
			playing = clips[animation];
			playTime = Time.time;
			sent = 0;
		}

		internal void Step() {
			while (playing != null && sent < playing.events.Length && playing.events[sent].time <= Time.time - playTime)
				Engine.Send(gameObject, playing.events[sent++].functionName, null);
		}
	}

	/// <summary>
	/// An orthographic camera looking straight down from its position.
	/// </summary>
	public class Camera : Component {
		public float orthographicSize = 5;

		public static Camera main {
			get {
				GameObject o = GameObject.FindWithTag("MainCamera");
				return o == null ? null : o.GetComponent<Camera>();
			}
		}

		float PixelsPerUnit {
			get { return Screen.height / 2f / orthographicSize; }
		}

		public Ray ScreenPointToRay(Vector3 position) {
			Vector3 eye = transform.position;
			return new Ray(new Vector3(eye.x + (position.x - Screen.width / 2f) / PixelsPerUnit, eye.y,
				eye.z + (position.y - Screen.height / 2f) / PixelsPerUnit), new Vector3(0, -1, 0));
		}

		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 eye = transform.position;
			return new Vector3(Screen.width / 2f + (position.x - eye.x) * PixelsPerUnit,
				Screen.height / 2f + (position.z - eye.z) * PixelsPerUnit, eye.y - position.y);
		}
	}

	public struct Ray {
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction) {
			this.origin = origin;
			this.direction = direction;
		}
	}

	public struct RaycastHit {
		public Transform transform;
	}

	public static class Physics {
		/// <summary>
		/// The nearest object whose BoxCollider (position +- localScale / 2) the ray crosses.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) {
			hitInfo = new RaycastHit();
			foreach (GameObject o in Engine.objects.Where(o => o.GetComponent<BoxCollider>() != null)) {
				Vector3 c = o.transform.position, s = o.transform.localScale;
				float near = 0, far = distance;
				for (int a = 0; a < 3; a++) {
					float d = ray.direction[a], lo = c[a] - s[a] / 2 - ray.origin[a], hi = c[a] + s[a] / 2 - ray.origin[a];
					if (d == 0) {
						if (lo > 0 || hi < 0) near = Mathf.Infinity;
					} else {
						near = Math.Max(near, Math.Min(lo / d, hi / d));
						far = Math.Min(far, Math.Max(lo / d, hi / d));
					}
				}
				if (near <= far) {
					distance = near;
					hitInfo.transform = o.transform;
				}
			}
			return hitInfo.transform != null;
		}
	}

	public class Texture : Object {
		public int width, height;

		public override string ToString() {
			return (name == "" ? "" : name + " ") + width + "x" + height;
		}
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// Pixels are not kept: nothing reads them back.
		/// </summary>
		public void SetPixel(int x, int y, Color color) {
		}

		/// <summary>
		/// Uploads the pixels to the graphics card; there is none here.
		/// </summary>
		public void Apply() {
		}

		/// <summary>
		/// Takes the size of a PNG or JPEG image; false when the bytes are none.
		/// </summary>
		public bool LoadImage(byte[] data) {
			try {
				using (Image image = Image.FromStream(new MemoryStream(data))) {
					width = image.Width;
					height = image.Height;
				}
				return true;
			} catch (ArgumentException) {
				return false;
			}
		}
	}

	public class Font : Object {
	}

	public enum FontStyle { Normal, Bold }

	public enum TextAnchor { MiddleCenter }

	public enum KeyCode { Escape }

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class GUIStyleState {
		public Texture2D background;
		public Color textColor;
	}

	public class GUIStyle {
		public GUIStyleState normal = new GUIStyleState(), active = new GUIStyleState(), onActive = new GUIStyleState();
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public Font font;

		public GUIStyle() {
		}

		public GUIStyle(GUIStyle other) {
			normal = Copy(other.normal);
			active = Copy(other.active);
			onActive = Copy(other.onActive);
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			alignment = other.alignment;
			font = other.font;
		}

		static GUIStyleState Copy(GUIStyleState state) {
			return new GUIStyleState { background = state.background, textColor = state.textColor };
		}
	}

	public class GUISkin : Object {
		public GUIStyle button = new GUIStyle();
	}

	public static class GUI {
		static GUISkin current;
		static readonly GUISkin builtin = new GUISkin();
		/// <summary>
		/// This frame's draws and buttons with their Rects, for the player's dump.
		/// </summary>
		public static readonly List<KeyValuePair<string, Rect>> draws = new List<KeyValuePair<string, Rect>>();

		/// <summary>
		/// Null stands for the default skin.
		/// </summary>
		public static GUISkin skin {
			get { return current ?? builtin; }
			set { current = value; }
		}

		public static void DrawTexture(Rect position, Texture image) {
			draws.Add(new KeyValuePair<string, Rect>("draw " + image, position));
		}

		/// <summary>
		/// True when this frame's tap lies in the Rect (GUI pixels, origin top left).
		/// </summary>
		public static bool Button(Rect position, string text, GUIStyle style) {
			draws.Add(new KeyValuePair<string, Rect>("button " + (text == "" ? (object)style.normal.background : text), position));
			return Input.tapped && position.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
		}
	}

	public struct Rect {
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public bool Contains(Vector2 point) {
			return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
		}

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture, "({0:0.#}, {1:0.#}, {2:0.#}, {3:0.#})", x, y, width, height);
		}
	}

	public static class Screen {
		/// <summary>
		/// These are fixed at 720 by 1280 pixels. In Unity they report the size of the running
		/// display.
		/// </summary>
		public const int width = 720, height = 1280;
	}

	public static class Input {
		/// <summary>
		/// Origin bottom left, as Unity gives it.
		/// </summary>
		public static Vector3 mousePosition;
		internal static bool tapped, back;

		/// <summary>
		/// The button name is ignored, so any tap frame gives true. Unity checks the named virtual
		/// button.
		/// </summary>
		public static bool GetButtonDown(string buttonName) {
			return tapped;
		}

		public static bool GetKey(KeyCode key) {
			return back && key == KeyCode.Escape;
		}
	}

	public static class Time {
		public static float time { get; internal set; }
	}

	public static class Application {
		public static string dataPath;

		public static string streamingAssetsPath {
			get { return Path.Combine(dataPath, "StreamingAssets"); }
		}

		/// <summary>
		/// Unity's player shuts down here. This stub only prints quit and sets the flag that ends
		/// the player's read loop before the next command.
		/// </summary>
		public static void Quit() {
			Console.WriteLine("quit");
			Engine.quit = true;
		}

		public static void LoadLevel(string name) {
			Engine.levelToLoad = name;
		}
	}

	public static class Resources {
		/// <summary>
		/// What was loaded once, and the prefabs that the player registers.
		/// </summary>
		public static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		/// <summary>
		/// A Texture2D for Assets/Resources/path.png or .jpg, a registered prefab, else null.
		/// </summary>
		public static Object Load(string path) {
			Object found;
			if (!loaded.TryGetValue(path, out found)) {
				string file = new[] { ".png", ".jpg" }.Select(e => Path.Combine(Application.dataPath, "Resources", path + e)).FirstOrDefault(File.Exists);
				if (file != null) {
					Texture2D texture = new Texture2D(1, 1) { name = Path.GetFileName(path) };
					texture.LoadImage(File.ReadAllBytes(file));
					found = texture;
				}
				loaded[path] = found;
			}
			return found;
		}
	}

	/// <summary>
	/// Kept in memory; Save writes them to the file that Load read at the start.
	/// </summary>
	public static class PlayerPrefs {
		static readonly Dictionary<string, string> prefs = new Dictionary<string, string>();
		static string file;

		public static void Load(string path) {
			file = path;
			prefs.Clear();
			if (File.Exists(path))
				foreach (string[] pair in File.ReadAllLines(path).Select(l => l.Split('=')))
					prefs[pair[0]] = pair[1];
		}

		public static int GetInt(string key, int defaultValue) {
			string value;
			return prefs.TryGetValue(key, out value) ? int.Parse(value) : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue) {
			string value;
			return prefs.TryGetValue(key, out value) ? float.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static void SetInt(string key, int value) {
			prefs[key] = value.ToString();
		}

		public static void SetFloat(string key, float value) {
			prefs[key] = value.ToString("R", CultureInfo.InvariantCulture);
		}

		public static void Save() {
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllLines(file, prefs.Select(p => p.Key + "=" + p.Value));
		}
	}

	public static class Random {
		static readonly System.Random random = new System.Random();

		public static int Range(int min, int max) {
			return random.Next(min, max);
		}
	}

	public static class Debug {
		public static void Log(object message) {
			Console.WriteLine(message);
		}

		public static void LogWarning(object message) {
			Console.WriteLine("warning: " + message);
		}
	}

	public static class Mathf {
		public const float Infinity = float.PositiveInfinity;

		public static int Min(int a, int b) {
			return Math.Min(a, b);
		}
	}

	/// <summary>
	/// Unlike Unity's Color, this struct has no alpha component.
	/// </summary>
	public struct Color {
		public float r, g, b;

		public Color(float r, float g, float b) {
			this.r = r;
			this.g = g;
			this.b = b;
		}

		public static Color black { get { return new Color(0, 0, 0); } }
		public static Color white { get { return new Color(1, 1, 1); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f); } }
	}

	public static class RenderSettings {
		public static Color ambientLight;
	}

	public struct Vector2 {
		public float x, y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###})", x, y);
		}
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public float this[int index] {
			get { return index == 0 ? x : index == 1 ? y : z; }
		}

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", x, y, z);
		}
	}

	/// <summary>
	/// Reads the file at once (a plain path or file://); a coroutine that yields it resumes next frame.
	/// </summary>
	public class WWW {
		public readonly byte[] bytes;

		public WWW(string url) {
			bytes = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring(7) : url);
		}
	}

	public class WaitForSeconds {
		internal readonly float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	/// <summary>
	/// Every call is printed and handed to the activity that the player sets.
	/// </summary>
	public class AndroidJavaObject {
		public static Action<string, object[]> activity = delegate { };

		public void Call(string methodName, params object[] args) {
			Console.WriteLine("android: " + methodName + "(" + string.Join(", ", args) + ")");
			activity(methodName, args);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject {
		/// <summary>
		/// The class name is ignored, and GetStatic returns a new AndroidJavaObject whatever field
		/// is named. Unity reaches the named Java class and reads that static field.
		/// </summary>
		public AndroidJavaClass(string className) {
		}

		/// <summary>
		/// UnityPlayer's currentActivity.
		/// </summary>
		public T GetStatic<T>(string fieldName) {
			return (T)(object)new AndroidJavaObject();
		}
	}
}
