/*
 * Drives the game's scripts with the console player's own commands and checks two things. The
 * first is the labels and Rects that the last frame's GUI calls left in GUI.draws. The second is
 * the printed lines, such as scene loads and calls to the Android activity. Helpers turn a draw
 * label or a tile into the tap point at its centre before feeding tap and wait commands to
 * Player.Run.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts the player afresh on GameTitle with no saved progress and drives the scripts
/// through frames, as a person would through the player's commands.
/// </summary>
public class GameTests {
	readonly StringWriter output = new StringWriter();

	public GameTests() {
		// The file is deleted first, so progress saved by one test never reaches the next.
		// Player.Start reads it through PlayerPrefs.Load.
		Player.prefsFile = Path.Combine(Path.GetTempPath(), "picture-puzzle-tests.prefs");
		File.Delete(Player.prefsFile);
		// This static field outlives Engine.Reset, so it is cleared by hand before each start.
		csGameManager.img_nextModel = null;
		// Captures all printed output, including the "scene:" and "android:" lines that the
		// assertions search.
		Console.SetOut(output);
		Player.Start();
	}

	static void Run(params string[] commands) {
		foreach (string command in commands) Player.Run(command);
	}

	static bool Drawn(string label) {
		return GUI.draws.Any(d => d.Key.StartsWith(label));
	}

	/// <summary>
	/// Takes the last matching draw, because a label can appear more than once in a frame. Matching
	/// is by prefix, so "button GameStart" matches a label that ends in the texture size.
	/// </summary>
	static Rect Draw(string label) {
		return GUI.draws.Last(d => d.Key.StartsWith(label)).Value;
	}

	static void Tap(string label) {
		Rect r = Draw(label);
		// Taps the Rect's centre in GUI pixels. Player.Run flips y to Unity's bottom-left origin
		// and GUI.Button flips it back. For example, Rect (0, 600, 240, 160) gives "tap 120 680".
		Run(string.Format("tap {0} {1}", r.x + r.width / 2, r.y + r.height / 2));
	}

	static void TapTile(int piece) {
		// Tags name pieces, not slots, and follow a piece when tiles swap, so this finds the tile
		// that now shows the piece.
		Vector2 p = Player.TapPoint(GameObject.FindWithTag("TILE" + piece));
		Run(string.Format("tap {0} {1}", p.x, p.y));
	}

	static void StartWith(string key, float value) {
		// stageTime is stored as a float and every other key as an int. Save writes every pref
		// held in memory, and Start then reads the file back.
		if (key == "stageTime") PlayerPrefs.SetFloat(key, value); else PlayerPrefs.SetInt(key, (int)value);
		PlayerPrefs.Save();
		Player.Start();
	}

	static void OpenGame() {
		// At 1/30 s per frame, this is six frames before the tap and fifteen after it.
		Run("wait 0.2");
		Tap("button GameStart");
		Run("wait 0.5");
	}

	/// <summary>
	/// Swaps the right piece into each slot in turn; returns the number of swaps.
	/// </summary>
	static int Solve() {
		int swaps = 0;
		// If slot i holds piece p, tapping p and then i swaps piece i into place. Each slot
		// therefore needs at most one swap.
		for (int i = 0; i < csGameManager.countX * csGameManager.countZ; i++) {
			if (csGameManager.arTiles[i] == i) continue;
			TapTile(csGameManager.arTiles[i]);
			TapTile(i);
			Run("wait 0.5");
			swaps++;
		}
		Run("wait 1");
		return swaps;
	}

	static string[] TileTags() {
		return Engine.objects.Where(o => o.GetComponent<csTile>() != null).Select(o => o.tag).OrderBy(t => t).ToArray();
	}

	string Output {
		get { return output.ToString(); }
	}

	[Fact]
	public void TitleShowsItsBackgroundAndFourButtons() {
		// A GUI pass before Android has answered with the locale, as on the first frames.
		Engine.objects.First(o => o.name == "GameTitle").SendMessage("OnGUI", SendMessageOptions.DontRequireReceiver);
		Assert.DoesNotContain("Exception", Output);
		Run("wait 0.1");
		Assert.True(Drawn("draw main"));
		foreach (string button in new[] { "GameStart", "Gallery", "apps", "my" }) {
			Assert.True(Drawn("button " + button + " 240x160"), button);
		}
	}

	[Fact]
	public void GameStartWaitsForTheDecryptedPictureThenOpensGameMain() {
		// GameMain must not load on the tap's own frame, but within the next three frames (wait
		// 0.1).
		Run("tap 223 666");
		Assert.DoesNotContain("scene: GameMain", Output);
		Run("wait 0.1");
		Assert.Contains("scene: GameMain", Output);
		Assert.Equal(300, csGameManager.img_Model.width);
		Assert.Equal(420, csGameManager.img_Model.height);
	}

	[Fact]
	public void GalleryAppsAndMyStartTheirActivities() {
		Run("wait 0.1");
		Tap("button Gallery");
		Tap("button apps");
		Tap("button my");
		// "\r" is removed so that Windows line endings still match.
		Assert.Contains("android: startActivity(0)\nandroid: startActivity(1)\nandroid: startActivity(2)", Output.Replace("\r", ""));
	}

	[Fact]
	public void BackKeyOrKeyDownBackOnTheTitleQuits() {
		Run("wait 0.1", "back");
		Assert.True(Engine.quit);
		// Start clears quit, so the second check tests the message alone. send delivers it on the
		// frame that send runs.
		Player.Start();
		Run("send GameTitle KeyDownBack x");
		Assert.True(Engine.quit);
	}

	[Fact]
	public void GameMainSetsUpAShuffledBoardOfTheStage() {
		OpenGame();
		Assert.Equal(Enumerable.Range(0, 9).Select(n => "TILE" + n).ToArray(), TileTags());
		foreach (GameObject tile in Engine.objects.Where(o => o.GetComponent<csTile>() != null)) {
			int piece = int.Parse(tile.tag.Substring(4));
			Material m = tile.renderer.material;
			Assert.Same(csGameManager.img_Model, m.mainTexture);
			// Piece p shows column p % 3 and row p / 3, with rows counted from the top. For
			// example, piece 5 gets offset x 2/3 and y 1 - 2/3 = 1/3.
			Assert.Equal(piece % 3 / 3f, m.mainTextureOffset.x, 3);
			Assert.Equal(1 - (piece / 3 + 1) / 3f, m.mainTextureOffset.y, 3);
			Assert.Equal(1 / 3f, m.mainTextureScale.x, 3);
		}
		Assert.True(Drawn("button STAGE 1-1"));
		Assert.True(Drawn("button Picture 1"));
		Assert.True(Drawn("draw time_gauge_green"));
		Assert.Contains("android: startBGM(start)", Output);
		Assert.NotNull(csGameManager.img_nextModel);
	}

	[Fact]
	public void TwoTappedTilesSwapTheirPieces() {
		OpenGame();
		int first = csGameManager.arTiles[0], second = csGameManager.arTiles[1];
		GameObject left = GameObject.FindWithTag("TILE" + first);
		TapTile(first);
		TapTile(second);
		Run("wait 0.5");
		Assert.Equal(new[] { second, first }, csGameManager.arTiles.Take(2));
		// The tile object stays in place, while its tag and texture offset change to the
		// swapped-in piece.
		Assert.Equal("TILE" + second, left.tag);
		Assert.Equal(second % 3 / 3f, left.renderer.material.mainTextureOffset.x, 3);
	}

	[Fact]
	public void TheSameTileTappedTwiceChangesNothing() {
		OpenGame();
		int[] board = csGameManager.arTiles.ToArray();
		TapTile(board[0]);
		TapTile(board[0]);
		Run("wait 0.5");
		Assert.Equal(board, csGameManager.arTiles);
		Assert.Equal(Enumerable.Range(0, 9).Select(n => "TILE" + n).ToArray(), TileTags());
	}

	[Fact]
	public void SolvedBoardClearsTheStageAndNextStageBringsTheNextPicture() {
		OpenGame();
		Texture first = csGameManager.img_Model;
		int hits = Solve();
		Assert.Contains("android: unlockImage(0)", Output);
		Assert.Contains("android: gameClearSound(start)", Output);
		Assert.True(Drawn("draw game_clear_img"));
		Assert.True(Drawn("draw num_" + hits));
		Run("send GameManager KeyDownBack x");
		Assert.False(Drawn("draw game_close_text"));
		Tap("button next_stage");
		Run("wait 0.5");
		Assert.Contains("android: getModelName(1)", Output);
		Assert.True(Drawn("button STAGE 1-2"));
		Assert.NotSame(first, csGameManager.img_Model);
		Assert.Equal(9, TileTags().Length);
	}

	[Fact]
	public void TimeOutBringsGameOverAndRetryStartsAFreshClock() {
		OpenGame();
		Run("wait 30");
		Assert.Contains("android: gameOverSound(start)", Output);
		Assert.True(Drawn("draw game_over_img"));
		Assert.True(Drawn("draw retry game_text"));
		Tap("button retry");
		Run("wait 0.2");
		Assert.True(Draw("draw time_gauge_green").width > 590);
		Assert.Equal(9, TileTags().Length);
		Assert.Same(csGameManager.img_Model, GameObject.FindWithTag("TILE0").renderer.material.mainTexture);
	}

	[Fact]
	public void PauseStopsTheClockUntilCancelAndExitGoesToTheTitle() {
		OpenGame();
		Tap("button back");
		// Forty paused seconds pass. Game over then arrives only between 28 and 30 seconds after
		// cancel, which shows the paused time was not counted.
		Run("wait 40");
		Assert.True(Drawn("draw game_close_text"));
		Tap("button cancel");
		Run("wait 28");
		Assert.DoesNotContain("gameOverSound(start)", Output);
		Run("wait 2");
		Assert.Contains("gameOverSound(start)", Output);
		Player.Start();
		OpenGame();
		Run("send GameManager KeyDownBack x");
		Assert.True(Drawn("draw game_close_text"));
		Tap("button exit");
		// Searching only after the last GameMain load shows that GameTitle was loaded on leaving
		// the game.
		Assert.Contains("scene: GameTitle", Output.Substring(Output.LastIndexOf("scene: GameMain")));
	}

	[Fact]
	public void ResumingAfterAPauseKeepsTheElapsedTime() {
		OpenGame();
		while (Time.time % 1 < 0.8f) Run("wait 0.03");
		float before = Draw("draw time_gauge_green").width;
		Run("back");
		Tap("button cancel");
		Run("wait 0.03");
		Assert.InRange(before - Draw("draw time_gauge_green").width, 0, 5);
	}

	[Fact]
	public void MoreStartsTheProfileOfThePicture() {
		OpenGame();
		Tap("button more");
		Assert.Contains("android: startProfileActivity(0)", Output);
	}

	[Fact]
	public void ProgressIsSavedOnLeavingAndReadBackAfterARestart() {
		// picNum 8 starts on STAGE 1-9, so one solve finishes stage 1.
		StartWith("picNum", 8);
		OpenGame();
		Solve();
		Tap("button exit");
		Assert.Contains("scene: GameTitle", Output.Substring(Output.LastIndexOf("scene: GameMain")));
		Player.Start();
		OpenGame();
		Assert.True(Drawn("button STAGE 2-1"));
		Assert.Equal(12, TileTags().Length);
		// The player's activity adds 1 to this argument in the name it sends back, giving "Picture
		// 10".
		Assert.Contains("android: getModelName(9)", Output);
	}

	[Fact]
	public void NextStageGoesUpAStageAfterTheNinthPictureOfOne() {
		StartWith("picNum", 8);
		OpenGame();
		Assert.True(Drawn("button STAGE 1-9"));
		Solve();
		Tap("button next_stage");
		Run("wait 0.5");
		Assert.True(Drawn("button STAGE 2-1"));
		Assert.Equal(12, TileTags().Length);
		Solve();
		Tap("button exit");
		Assert.Equal(52, PlayerPrefs.GetFloat("stageTime", 0));
		Assert.Equal(2, PlayerPrefs.GetInt("stageNum", 0));
		// Stage 6 is the last: its ninth picture leads to another stage 6 board.
		PlayerPrefs.SetInt("stageNum", 6);
		StartWith("picNum", 53);
		OpenGame();
		Solve();
		Tap("button next_stage");
		Run("wait 0.5");
		Assert.True(Drawn("button STAGE 6-1"));
		Assert.Equal(30, TileTags().Length);
	}

	[Fact]
	public void TimeLimitNeverDropsUnderFifteenSecondsAfterAClear() {
		StartWith("stageTime", 15);
		OpenGame();
		Solve();
		Tap("button next_stage");
		Run("wait 0.2", "back");
		Tap("button exit");
		Assert.Equal(15, PlayerPrefs.GetFloat("stageTime", 0));
	}

	[Fact]
	public void TitleWrapsASavedPictureNumberPastTheGallery() {
		StartWith("picNum", 40);
		OpenGame();
		Assert.Contains("scene: GameMain", Output);
		Assert.Contains("android: getModelName(1)", Output);
	}

	[Fact]
	public void AdStripFollowsTheHeightFromAndroid() {
		Run("wait 0.1", "send GameTitle receiveAdScreenHeight 160");
		OpenGame();
		// The ad strip is the frame's last draw: a 720x160 texture at y = 1280 - 160 = 1120.
		Assert.Equal("draw 720x160", GUI.draws.Last().Key);
		Assert.Equal(1280 - 160, GUI.draws.Last().Value.y);
	}

	[Fact]
	public void ALocaleWithoutItsOwnArtFallsBackToImages() {
		string localeArt = Path.Combine(Application.dataPath, "Resources", "Images-zz");
		Directory.CreateDirectory(localeArt);
		try {
			// Only GameStart gets locale art, a copy of back.png. Its 100x80 size shows the locale
			// folder was used, while Gallery keeps the 240x160 art from Images. The finally block
			// removes the folder so no other test sees it.
			File.Copy(Path.Combine(Application.dataPath, "Resources", "Images", "back.png"), Path.Combine(localeArt, "GameStart.png"));
			Run("send GameTitle AndroidGetLocaleLanguage zz");
			Assert.True(Drawn("button GameStart 100x80"));
			Assert.True(Drawn("button Gallery 240x160"));
		} finally {
			Directory.Delete(localeArt, true);
		}
	}

	[Fact]
	public void AesDecryptionOpensAShippedPictureAndBase36RejectsOtherCharacters() {
		// Entry 10 of the index map, less its first character, is decoded from base 36 to give the
		// file name.
		string file = Path.Combine(Application.streamingAssetsPath, GalvelioAESDecryption.Base36Decode(csImageIndexMapIndexForClient.INDEX_FILE_MAP[10].Substring(1)) + ".jpg");
		byte[] image = new GalvelioAESDecryption("3456789012").AESDecrypt128(File.ReadAllBytes(file), csImageIndexMapKeyForClient.KEY_FILE_MAP[10]);
		// The decrypted bytes must begin with the PNG signature and end with the IEND chunk and
		// its CRC.
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, image.Take(4));
		Assert.Equal(new byte[] { (byte)'I', (byte)'E', (byte)'N', (byte)'D', 0xAE, 0x42, 0x60, 0x82 }, image.Skip(image.Length - 8));
		// z is 35, so "zz" is 35 * 36 + 35 = 1295. A character outside base 36 gives -1.
		Assert.Equal(1295, GalvelioAESDecryption.Base36Decode("zz"));
		Assert.Equal(-1, GalvelioAESDecryption.Base36Decode("z-"));
	}
}
