/*
 * Draws the title screen: a full-screen background and four image buttons whose textures are
 * loaded by locale once the Android side calls AndroidGetLocaleLanguage. OnGUI records the pressed
 * button in selectButton and then acts on it in the same pass. It opens the game scene only after
 * csTitleImageLoad reports its image ready, or asks the Android activity to start one of three
 * activities. Other Android messages pass an ad height to the shared data manager or quit.
 */
using UnityEngine;

public class csGameTitle : MonoBehaviour {
	public GUISkin customSkin;
	public static string LocaleStr = string.Empty;

	private static Texture2D _main;
	private static GUIStyle _gameStart;
	private static GUIStyle _gallery;
	private static GUIStyle _apps;
	private static GUIStyle _my;
	/// <summary>
	/// Holds the pending choice, 0 for none and 1 to 4 per button; choice 1 stays set across frames
	/// until the image has loaded, so the scene change can happen on a later OnGUI pass.
	/// </summary>
	private static int selectButton;
	private csSingletonDataManager dataManager;

	void Awake(){
		_gameStart = new GUIStyle();
		_gallery = new GUIStyle();
		_apps = new GUIStyle ();
		_my = new GUIStyle ();
		selectButton = 0;
		dataManager = csSingletonDataManager.Instance;
	}
	
	public void KeyDownBack(string arg){
		Application.Quit();
	}
	
	/// <summary>
	/// Called from the Android side with the locale string; every texture is loaded here, so OnGUI
	/// draws nothing until this has run.
	/// </summary>
	public void AndroidGetLocaleLanguage(string arg){
		LocaleStr = arg;
		_main = LoadTexture ("main");
		_gameStart.normal.background = LoadTexture ("GameStart");
		_gameStart.active.background = LoadTexture ("GameStart_sel");
		_gallery.normal.background = LoadTexture ("Gallery");
		_gallery.active.background = LoadTexture ("Gallery_sel");
		_apps.normal.background = LoadTexture ("apps");
		_apps.active.background = LoadTexture ("apps_sel");
		_my.normal.background = LoadTexture ("my");
		_my.active.background = LoadTexture ("my_sel");
	}
	
	public void receiveAdScreenHeight(string arg){
		// The height arrives as text; Convert.ToInt32 throws on non-numeric text and returns zero
		// for null.
		dataManager.setAdScreenHeight (System.Convert.ToInt32(arg));
	}
	
	Texture2D LoadTexture(string filename){
		// Tries the locale folder first and falls back to the shared Images folder, so with locale
		// "ko" it tries "Images-ko/main" and then "Images/main"; the result is null if neither
		// exists.
		Texture2D result = Resources.Load("Images-" + LocaleStr + "/" + filename) as Texture2D;
		if (result == null) {
			result = Resources.Load("Images/"+filename) as Texture2D;
		}
		return result;
	}

	void OnGUI() {
		float screenWidth = Screen.width;
		float screenHeight = Screen.height;
		if (_gameStart.normal.background == null) {
			return;
		}
		// Button centres sit on a 1000-unit grid of the screen, while sizes scale from a 720x1280
		// design; on 1440x2560 a 200-pixel-wide texture gives buttonW 200, so the button is 400
		// wide and centred at x 446.4.
		float baseScreenValueWidth = screenWidth / 1000f;
		float baseScreenValueHeight = screenHeight / 1000f;
		float designValueWidth = screenWidth / 720f;
		float designValueHeight = screenHeight / 1280f;
		float buttonW = _gameStart.normal.background.width*designValueWidth/2;
		float buttonH = _gameStart.normal.background.height*designValueHeight/2;

		GUI.DrawTexture(new Rect(0, 0, screenWidth, screenHeight), _main);
		GUI.skin = customSkin;
		
		if(GUI.Button(new Rect(baseScreenValueWidth * 310 - buttonW, baseScreenValueHeight * 520 - buttonH, buttonW*2, buttonH*2), string.Empty, _gameStart)){
			selectButton = 1;
		}
		
		if(GUI.Button(new Rect(baseScreenValueWidth * 660 - buttonW, baseScreenValueHeight * 520 - buttonH, buttonW*2, buttonH*2), string.Empty, _gallery)){
			selectButton = 2;
		}
		
		if(GUI.Button(new Rect(baseScreenValueWidth * 310 - buttonW, baseScreenValueHeight * 720 - buttonH, buttonW*2, buttonH*2), string.Empty, _apps)){
			selectButton = 3;
		}
		
		if(GUI.Button(new Rect(baseScreenValueWidth * 660 - buttonW, baseScreenValueHeight * 720 - buttonH, buttonW*2, buttonH*2), string.Empty, _my)){
			selectButton = 4;
		}
		
		switch(selectButton){
			case 0:
			break;
			case 1:
			if(csTitleImageLoad.isFinishImageLoad){
				Application.LoadLevel ("GameMain");
				selectButton = 0;
			}
			break;
			case 2:
			csLocaleManager._plugins.Call("startActivity",0);
			selectButton = 0;
			break;
			case 3:
			csLocaleManager._plugins.Call("startActivity",1);
			selectButton = 0;
			break;
			case 4:
			csLocaleManager._plugins.Call("startActivity",2);
			selectButton = 0;
			break;
		}
		
		if(Input.GetKey(KeyCode.Escape)){
			Application.Quit();
			return;
		}
	}
}
