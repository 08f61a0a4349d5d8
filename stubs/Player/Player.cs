// The console player, a stand-in: it plays the part of Unity's player and of the game's Android
// activity. It builds the two scenes and the tile prefab that Unity keeps as assets, answers the
// activity's calls, and turns the commands read from standard input into frames.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class Player {
	public static string prefsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "picture-puzzle", "prefs");

	static void Main() {
		Start();
		string line;
		while (!Engine.quit && (line = Console.ReadLine()) != null) {
			Run(line);
		}
	}

	/// <summary>
	/// Starts the app afresh: saved progress read back, GameTitle loaded.
	/// </summary>
	public static void Start() {
		Engine.Reset();
		Application.dataPath = FindAssets();
		PlayerPrefs.Load(prefsFile);
		Engine.scenes["GameTitle"] = GameTitle;
		Engine.scenes["GameMain"] = GameMain;
		Resources.loaded["Prefabs/pfTile"] = Tile();
		AndroidJavaObject.activity = Activity;
		Engine.Load("GameTitle");
	}

	/// <summary>
	/// One command: tap X Y (GUI pixels), back, wait S, send OBJECT METHOD ARG, dump.
	/// </summary>
	public static void Run(string line) {
		string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) {
			return;
		}
		switch (w[0]) {
		case "tap":
			Engine.Frame(new Vector3(Number(w[1]), Screen.height - Number(w[2]), 0), false);
			break;
		case "back":
			Engine.Frame(null, true);
			break;
		case "wait":
			for (int i = (int)Math.Round(Number(w[1]) / Engine.step); i > 0; i--) {
				Engine.Frame(null, false);
			}
			break;
		case "send":
			Engine.UnitySendMessage(w[1], w[2], string.Join(" ", w, 3, w.Length - 3));
			Engine.Frame(null, false);
			break;
		case "dump":
			Dump();
			break;
		default:
			Console.WriteLine("commands: tap X Y, back, wait S, send OBJECT METHOD ARG, dump");
			break;
		}
	}

	/// <summary>
	/// The GUI point (origin top left) that taps the object through the main camera.
	/// </summary>
	public static Vector2 TapPoint(GameObject o) {
		Vector3 p = Camera.main.WorldToScreenPoint(o.transform.position);
		return new Vector2((float)Math.Round(p.x), (float)Math.Round(Screen.height - p.y));
	}

	static float Number(string text) {
		return float.Parse(text, CultureInfo.InvariantCulture);
	}

	static void Dump() {
		foreach (var draw in GUI.draws) {
			Console.WriteLine(draw.Key + " " + draw.Value);
		}
		foreach (GameObject o in Engine.objects) {
			string line = o.name + " [" + o.tag + "] " + o.transform.position;
			if (o.GetComponent<csTile>() != null) {
				Material m = o.renderer.material;
				line += " texture " + m.mainTexture + " offset " + m.mainTextureOffset + " scale " + m.mainTextureScale + " tap " + TapPoint(o);
			}
			Console.WriteLine(line);
		}
	}

	static string FindAssets() {
		for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent) {
			if (Directory.Exists(Path.Combine(d.FullName, "Assets/StreamingAssets"))) {
				return Path.Combine(d.FullName, "Assets");
			}
		}
		throw new DirectoryNotFoundException("no Assets/ above " + AppDomain.CurrentDomain.BaseDirectory);
	}

	static void GameTitle() {
		GameObject title = new GameObject("GameTitle");
		title.AddComponent<csGameTitle>();
		title.AddComponent<csLocaleManager>();
		GameObject loadImage = new GameObject("LoadImage");
		loadImage.tag = "LOADIMAGE";
		loadImage.AddComponent<csTitleImageLoad>();
	}

	/// <summary>
	/// The camera looks down on the board (x 0..3, z -4.2..0), placing it between the top bar and
	/// the ad strip.
	/// </summary>
	static void GameMain() {
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(1.5f, 10, -1.7f);
		camera.AddComponent<Camera>().orthographicSize = 3.2f;
		GameObject manager = new GameObject("GameManager");
		manager.tag = "GAMEMANAGER";
		manager.AddComponent<csGameManager>();
	}

	/// <summary>
	/// The prefab Prefabs/pfTile; its clip aniOpen shows the new piece mid-clip and frees the tile at its end.
	/// </summary>
	static GameObject Tile() {
		GameObject tile = new GameObject("pfTile");
		tile.AddComponent<csTile>();
		tile.AddComponent<Renderer>();
		tile.AddComponent<BoxCollider>();
		tile.AddComponent<Animation>().AddClip(new AnimationClip { events = new[] {
			new AnimationEvent { functionName = "OpenImage", time = 0.1f },
			new AnimationEvent { functionName = "onCardClosed", time = 0.2f } } }, "aniOpen");
		Engine.objects.Remove(tile);
		return tile;
	}

	/// <summary>
	/// The activity's answers come back as UnitySendMessage; every other call is only printed.
	/// </summary>
	static void Activity(string name, object[] args) {
		if (name == "GetLocaleLanguage") {
			Engine.UnitySendMessage("GameTitle", "AndroidGetLocaleLanguage", CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
			Engine.UnitySendMessage("GameTitle", "receiveAdScreenHeight", "100");
		} else if (name == "getModelName") {
			Engine.UnitySendMessage("GameManager", "getModelName", "Picture " + ((int)args[0] + 1));
		}
	}
}
