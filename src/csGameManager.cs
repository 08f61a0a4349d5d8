/*
 * Runs one round of a picture puzzle: an image is cut into a grid of tiles and shuffled, and the
 * player swaps pairs of tiles until every piece is back in place before the timer runs out. Update
 * drives a state machine: START builds the board, CLICK pairs two selected pieces, CHANGE swaps
 * them and tests for a solved board, and CLEAR and FAIL open their popups. OnGUI draws the HUD and
 * the popups and turns their buttons back into state changes. Stage, picture and time limit are
 * read from PlayerPrefs in Start and written in OnDestroy, and the next picture is decrypted in
 * the background while the current one is played.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;

public class csGameManager : MonoBehaviour {

	/// <summary>
	/// Decrypts the encrypted picture bytes in NextLoadImage and LoadImageEditor, using a
	/// per-picture key from getKey.
	/// </summary>
	private GalvelioAESDecryption decryption;

	/// <summary>
	/// getImageIndex adds this offset, so gallery picture n is entry n + 10 in the key and file
	/// maps.
	/// </summary>
	public const int COUNT_PROFILE_IMAGE = 10;
	/// <summary>
	/// Picture numbers wrap at this count, so picNum 38 preloads picture (39 % 39) = 0 next.
	/// </summary>
	public const int COUNT_GALLERY_IMAGE = 39;
	public const int COUNT_THUMBNAIL_IMAGE = 39;

	private csSingletonDataManager dataManager;

	/// <summary>
	/// img_Model textures every tile and the preview, and img_nextModel holds the preloaded picture
	/// until Next Stage swaps it in.
	/// </summary>
	public static Texture img_Model;
	public static Texture img_nextModel;
	/// <summary>
	/// Chooses the locale folder that LoadTexture searches first.
	/// </summary>
	private static String LocaleStr = String.Empty;

	public GUISkin skin;

	public static int  countX, countZ;	// 타일 수
	public static float sizeX, sizeZ;	// 타일 크기

	/// <summary>
	/// Board positions of the first and second selected pieces, found by ClickTile and swapped by
	/// ChangeTile.
	/// </summary>
	int pos1, pos2;
	/// <summary>
	/// cardNum is the latest selected piece number and lastNum the first piece of a pair, with -1
	/// meaning none; cardSelectNum counts 0, 1 or 2 selections.
	/// </summary>
	public static int cardNum = -1, lastNum = -1;
	public static int cardSelectNum = 0;
	/// <summary>
	/// Counts completed pairs in the current stage and is shown as up to three digits in the clear
	/// popup.
	/// </summary>
	private int cardHitCnt = 0;

    public const int COUNT_LEVEL = 5;

	static int stageNum = 1;
	static STATE state = STATE.START;
	/// <summary>
	/// Indexed by column or row count, and each width times its count gives 3.0 (4 × 0.75) and each
	/// depth gives 4.2 (5 × 0.84), so the board keeps one size at every stage.
	/// </summary>
	private float[] arTileSizeX = { 0, 0, 0, 1.0f, 0.75f, 0.6f , 0.5f };
	private float[] arTileSizeZ = { 0, 0, 0, 1.4f, 1.05f, 0.84f , 0.7f };

	/// <summary>
	/// Indexed by stageNum from 1 to 6, giving 3×3 = 9 tiles at stage 1 up to 5×6 = 30 at stage 6,
	/// which fits in arTiles.
	/// </summary>
	private int[] arPicCountX = { 0, 3, 3, 4, 4, 5, 5};
	private int[] arPicCountZ = { 0, 3, 4, 4, 5, 5, 6 };

	private String modelName;

	/// <summary>
	/// elapsedTime is Time.time minus stageStartTime, and stageTime is the limit in seconds that
	/// ends the stage as a fail.
	/// </summary>
	float stageStartTime;
	float elapsedTime;
	float stageTime;

	/// <summary>
	/// isWait is raised during swaps and popups and cleared 0.2 seconds after a swap, while
	/// isPushBackKey opens the exit popup and freezes the clock.
	/// </summary>
	public static bool isWait = false;
	public static bool isPushBackKey = false;
	private static bool isStageFinish = false;
	private static bool isStageFail = false;

	/// <summary>
	/// Update acts only on START, CLICK, CHANGE, CLEAR and FAIL, so nothing runs while the state is
	/// IDLE or WAIT.
	/// </summary>
	enum STATE
	{
		START, CLEAR, CLICK, FAIL, IDLE, WAIT, CHANGE
	} ;
	
	/// <summary>
	/// Maps board position to the piece shown there, and the board is solved when arTiles[i] == i
	/// for every position.
	/// </summary>
	public static int[] arTiles = new int[36];

	/// <summary>
	/// picNum counts pictures across stages, and picCount is the number of pictures per stage, set
	/// to 9 in Start.
	/// </summary>
	public static int picNum;
	private static int picCount;

	/// <summary>
	/// Takes the locale and first picture from the title scene and removes the loading object.
	/// dataManager must be set before imgInit, because the black bar texture is sized from its ad
	/// height.
	/// </summary>
	private void Awake()
	{
		decryption = new GalvelioAESDecryption ("3456789012");
		LocaleStr = csGameTitle.LocaleStr;
		img_Model = csTitleImageLoad.img_Model;

		GameObject loadImage = GameObject.FindWithTag("LOADIMAGE");
		Destroy (loadImage);

		dataManager = csSingletonDataManager.Instance;

		imgInit ();
	}

	private GUIStyle _back;
	private GUIStyle _more;

	private GUIStyle _cancel;
	private GUIStyle _exit;

	private GUIStyle _nextStage;

	private GUIStyle _retry;

	private GUIStyle _item_time;

	private Texture _top;
	private Texture _item_bg;
	private Texture _model_view;
	private Texture _popup_box;
	private Texture _game_close_text;
	private Texture _game_clear_img;
	private Texture _game_over_img;
	private Texture _retry_game_text;	

	private Texture _time_gauge;

	private Texture _num_img;
	private Texture _hit;
	private Texture2D adBackground;
	
	/// <summary>
	/// Images used by both locales come straight from Images/, while the ones that contain text go
	/// through LoadTexture so a locale version can replace them.
	/// </summary>
	private void imgInit() {

		_back = new GUIStyle ();
		_more = new GUIStyle ();

		_back.normal.background = Resources.Load ("Images/back") as Texture2D;
		_back.active.background = Resources.Load ("Images/back_sel") as Texture2D;
		
		_more.normal.background = Resources.Load ("Images/more") as Texture2D;
		_more.active.background = Resources.Load ("Images/more_sel") as Texture2D;

		_cancel = new GUIStyle ();
		_exit = new GUIStyle ();
		
		_nextStage = new GUIStyle ();
		
		_retry = new GUIStyle ();

		
		_cancel.normal.background = LoadTexture ("cancel");
		_cancel.active.background = LoadTexture ("cancel_sel");
		
		_exit.normal.background = LoadTexture ("exit");
		_exit.active.background = LoadTexture ("exit_sel");

		_nextStage.normal.background = LoadTexture ("next_stage");
		_nextStage.active.background = LoadTexture ("next_stage_sel");

		_retry.normal.background = LoadTexture ("retry");
		_retry.active.background = LoadTexture ("retry_sel");

		_item_time = new GUIStyle ();

		_item_time.normal.background = Resources.Load ("Images/item_time") as Texture2D;
		_item_time.active.background = Resources.Load ("Images/item_time_sel") as Texture2D;		
		
		_top = Resources.Load ("Images/top") as Texture;
		_item_bg = Resources.Load ("Images/item_bg") as Texture;
		_model_view = Resources.Load ("Images/model_view") as Texture;
		_popup_box = Resources.Load ("Images/popup_box") as Texture;
		_game_close_text = LoadTexture ("game_close_text");
		_game_clear_img =  LoadTexture ("game_clear_img");
		_game_over_img= LoadTexture ("game_over_img");
		_retry_game_text = LoadTexture("retry game_text");
		_hit = Resources.Load ("Images/hit") as Texture;
		_time_gauge = Resources.Load ("Images/time_gauge") as Texture;
		
		_num_img = LoadTexture ("num_0");

		// Builds a solid black texture as wide as the screen and as tall as the ad area, which
		// OnGUI draws across the bottom edge. Apply uploads the SetPixel changes to the texture.
		adBackground = new Texture2D(Screen.width,dataManager.getAdScreenHeight());
		for(int i=0; i<adBackground.height; i++){
			for(int j=0; j< adBackground.width; j++){
				adBackground.SetPixel(j, i, Color.black);
			}
		}
		adBackground.Apply();
	}
	
	/// <summary>
	/// Resets selection, timers and popup flags, then loads progress with defaults of stage 1,
	/// picture 0 and 30 seconds.
	/// </summary>
	void Start () {

		state = STATE.START;

		cardNum = -1;
		lastNum = -1;
		cardSelectNum = 0;
		
		pos1 = 0;
		pos2 = 0;

		stageStartTime = Time.time;
		elapsedTime = 0;

		stageNum = PlayerPrefs.GetInt ("stageNum", 1);
		picNum = PlayerPrefs.GetInt ("picNum", 0);
		stageTime = PlayerPrefs.GetFloat ("stageTime", 30);

		picCount = 9;

		cardHitCnt = 0;

		modelName = String.Empty;
		
		isWait = false;
		isPushBackKey = false;
		isStageFail = false;
		isStageFinish = false;

		csLocaleManager._plugins.Call("startBGM", new object[] {"start"});
	}

	void OnDestroy () {

		// Leaving the scene from the clear popup counts the picture as done, just as Next Stage
		// would. Example with picCount 9: picNum 8 is saved as 9. Since 9 % 9 == 0, stageNum goes
		// up (stage 6 is the last) and stageTime changes by -1 + 24.
		if (isStageFinish) {
			PlayerPrefs.SetInt("picNum", (picNum + 1));
			PlayerPrefs.SetInt("stageNum", stageNum);
			stageTime -= 1;
			if ((picNum + 1) % picCount == 0) {
				PlayerPrefs.SetInt("stageNum", Mathf.Min(stageNum + 1, arPicCountX.Length - 1));
				stageTime += picCount + 15;
			}
		} else {
			// Without a clear, the saved progress is unchanged, so the same picture is played
			// again next time.
			PlayerPrefs.SetInt("picNum", picNum);
			PlayerPrefs.SetInt("stageNum", stageNum);
		}
		PlayerPrefs.SetFloat ("stageTime", stageTime);
		PlayerPrefs.Save ();
	}


	/// <summary>
	/// The argument is ignored. This has the same effect as Escape in Update, and nothing happens
	/// once the clear popup is up.
	/// </summary>
	public void KeyDownBack(String arg) {
		if (!isStageFinish) {
			isPushBackKey = true;
		}
	}

	// Update is called once per frame
	void Update () {

		// Each handled state switches to another state on its first step, so it runs once per
		// transition. StageClear sets WAIT before its first yield, so only one coroutine is
		// started.
		switch (state) {
		case STATE.START:
			MakeStage();
			break;
		case STATE.CLICK:
			ClickTile();
			break;
		case STATE.CHANGE:
			ChangeTile();
			// CheckClear overwrites the IDLE that ChangeTile leaves, with CLICK or CLEAR, in the
			// same frame.
			CheckClear();
			break;
		case STATE.CLEAR:
			StartCoroutine(StageClear());
			break;
		case STATE.FAIL:
			FailStage();
			break;
		}

		if (Input.GetKey (KeyCode.Escape) && !isStageFinish) {
			isPushBackKey = true;
		}

		// The clock advances only while no popup is open. When time runs out, elapsedTime is
		// pinned to the limit so the gauge reads empty, and isStageFail keeps FAIL from being
		// entered again each frame.
		if (!isPushBackKey && !isStageFinish) {
			elapsedTime = Time.time - stageStartTime;
			if (elapsedTime >= stageTime && !isStageFail) {
				elapsedTime = stageTime;
				state = STATE.FAIL;
			}
		}

	}
	
	
	/// <summary>
	/// Maps the picture to its map entry, waits for the encrypted file to download, then decrypts
	/// it into a texture. LoadImage resizes the 1×1 placeholder to the image's size.
	/// </summary>
	IEnumerator NextLoadImage (int imgNum) {
				
		int indexNum = getImageIndex (imgNum);
		string path = getPath (indexNum);
		string key = getKey (indexNum);
				
		WWW www = new WWW (path+ ".jpg");
		yield return www;
				
		Texture2D texture = new Texture2D (1, 1);
		texture.LoadImage (decryption.AESDecrypt128 (www.bytes, key));
		img_nextModel = texture;
	}

	/// <summary>
	/// Reads the same encrypted file synchronously from disk and replaces the current picture, not
	/// the preloaded one.
	/// </summary>
	void LoadImageEditor (int imgNum) {

		int indexNum = getImageIndex (imgNum);
		string path = getPath (indexNum);
		string key = getKey (indexNum);

		Texture2D texture = new Texture2D (1, 1);
		
		FileStream fs = new FileStream(path+ ".jpg", FileMode.Open, FileAccess.ReadWrite);
		byte[] encryptedImage = new byte[fs.Length];
		fs.Read(encryptedImage,0,(int)fs.Length);
		fs.Close();
		
		texture.LoadImage (decryption.AESDecrypt128(encryptedImage, key));
		
		img_Model = texture;
	}
	
	string getKey(int indexNum){
		return csImageIndexMapKeyForClient.KEY_FILE_MAP[indexNum];
	}
	
	/// <summary>
	/// Drops the entry's first character, Base36-decodes the rest and uses the number's decimal
	/// string as a file name under StreamingAssets. Callers append ".jpg".
	/// </summary>
	string getPath(int indexNum){
		
		string mapEntry = csImageIndexMapIndexForClient.INDEX_FILE_MAP[indexNum];
		string fileName = Convert.ToString ( GalvelioAESDecryption.Base36Decode ( mapEntry.Substring (1) ) );
		return Path.Combine(Application.streamingAssetsPath, fileName);
	}

	public static int getImageIndex(int index){
		return COUNT_PROFILE_IMAGE + index;
	}

	/// <summary>
	/// Sets IDLE so Update does not call this again, requests the picture's name, starts preloading
	/// the next picture and then lays out the shuffled tiles.
	/// </summary>
	void MakeStage () {

		state = STATE.IDLE;

		csLocaleManager._plugins.Call("getModelName", new object[] {picNum % COUNT_GALLERY_IMAGE});
		StartCoroutine (NextLoadImage ((picNum + 1) % COUNT_GALLERY_IMAGE));

		stageStartTime = Time.time;
		elapsedTime = 0;
		
		cardNum = -1;
		lastNum = -1;
		cardSelectNum = 0;
		
		// Example for stage 2: countX 3 and countZ 4 give sizeX = arTileSizeX[3] = 1.0 and sizeZ =
		// arTileSizeZ[4] = 1.05.
		countX = arPicCountX[stageNum];
		countZ = arPicCountZ[stageNum];
		sizeX = arTileSizeX[countX];
		sizeZ = arTileSizeZ[countZ];		
		
		ShuffleTile();
		
		for (int tileIndex = 0; tileIndex < countX * countZ; tileIndex++) {
			
			// Position i sits in column i % countX and row i / countX, centred in its cell, with
			// rows going toward -z. With countX 3, index 4 is column 1, row 1, at x 1.5.
			int curTileX = tileIndex % countX;
			int curTileZ = tileIndex / countX;
			float posX = curTileX * sizeX + sizeX / 2;
			float posZ = curTileZ * sizeZ + sizeZ / 2;
			
			int curNum = arTiles[tileIndex];
			
			GameObject tile = (GameObject)Instantiate(Resources.Load("Prefabs/pfTile"));
			tile.transform.position = new Vector3(posX, 0, -posZ);
			tile.transform.localScale = new Vector3(sizeX - 0.01f, 0.05f, sizeZ -0.01f);
			// Tags follow the piece number, not the position, so ChangeTile and DeleteTiles can
			// find a tile by piece after swaps.
			tile.tag = "TILE" + curNum;
			
			// Each tile shows the slice of the picture for its piece. The V offset is measured
			// from the bottom of the texture, so rows are flipped. With a 3×4 grid, piece 5 is
			// column 2, row 1, giving scale (1/3, 1/4) and offset (2/3, 1 − 0.25 − 0.25 = 0.5).
			int arrayTileX = curNum % countX;
			int arrayTileZ = curNum / countX;
			
			float arrSizeX = 1.0f / countX;
			float arrSizeZ = 1.0f / countZ;
			float arrOffX = arrSizeX * arrayTileX;
			float arrOffZ = 1.0f - arrSizeZ * arrayTileZ - arrSizeZ;
			
			tile.renderer.material.mainTextureScale = new Vector2(arrSizeX, arrSizeZ);
			tile.renderer.material.mainTextureOffset = new Vector2(arrOffX, arrOffZ);
			tile.renderer.material.mainTexture = img_Model;
		}
		
		state = STATE.CLICK;
	}
	
	/// <summary>
	/// Starts from the solved order and makes count × 100 random pair swaps. Range's upper bound is
	/// exclusive, and a pair may pick the same slot twice.
	/// </summary>
	void ShuffleTile () {
		int count = countX * countZ;
		
		for (int i = 0; i < count; i++) {
			arTiles[i] = i;
		}
		
		for (int i = 0; i < count * 100; i++) {
			int tile1 = UnityEngine.Random.Range(0, count);
			int tile2 = UnityEngine.Random.Range(0, count);
			
			int temp = arTiles[tile1];
			arTiles[tile1] = arTiles[tile2];
			arTiles[tile2] = temp;
		}		
	}
	
	/// <summary>
	/// Every early return leaves the state at WAIT, and setStateClick brings it back to CLICK. With
	/// no selection both numbers are -1, so the first call after MakeStage takes the same-card
	/// branch.
	/// </summary>
	void ClickTile () {

		state = STATE.WAIT;

        // 이미 두 개가 클릭된 상태
        if (cardSelectNum == 2)
        {
			return;
		}
		// 같은 카드
		if (lastNum == cardNum)
		{
			return;
		}

        // The first piece of a pair is only remembered, and nothing moves yet.
        if (lastNum == -1)
        {
            lastNum = cardNum;
            cardSelectNum = 1;
            return;
        }
		
		// A second, different piece completes a pair, which counts as one hit whether or not the
		// swap helps.
		cardSelectNum = 2;
		cardHitCnt++;

		int count = countX * countZ;

        // 클릭한 첫 번째 카드 위치
		for (int i = 0; i < count; i++)
		{
			// Linear search from piece number to board position.
			if (lastNum == arTiles[i])
			{
				pos1 = i;
				break;
			}
		}
		
		// 클릭한 두 번째 카드 위치
		for (int i = 0; i < count; i++)
		{
			if (cardNum == arTiles[i])
			{
				pos2 = i;
				break;
			}
		}
		
		state = STATE.CHANGE;
	}
	
	/// <summary>
	/// Swaps the two pieces in arTiles and sends ChangeTile to both tile objects, found by their
	/// piece tags. DontRequireReceiver means nothing fails if no component handles the message.
	/// </summary>
	void ChangeTile () {

		state = STATE.WAIT;
		isWait = true;

		int temp = arTiles[pos1];
		arTiles[pos1] = arTiles[pos2];
		arTiles[pos2] = temp;
		
		GameObject card1 = GameObject.FindWithTag("TILE" + lastNum);
		card1.SendMessage("ChangeTile", SendMessageOptions.DontRequireReceiver);
		
		GameObject card2 = GameObject.FindWithTag("TILE" + cardNum);
		card2.SendMessage("ChangeTile", SendMessageOptions.DontRequireReceiver);
		
		// Clears the pair so the next selection starts fresh. The swap flag drops after the delay
		// in changeWaitFalse.
		cardNum = -1;
		lastNum = -1;
		cardSelectNum = 0;

		state = STATE.IDLE;
		StartCoroutine(changeWaitFalse());
	}

	IEnumerator changeWaitFalse() {
		yield return new WaitForSeconds (0.2f);
		isWait = false;
	}
	
	/// <summary>
	/// Defaults to CLICK, and switches to CLEAR and unlocks the current picture only when every
	/// position holds its own piece.
	/// </summary>
	void CheckClear () {

		state = STATE.CLICK;

		bool clear = true;
		
		int count = countX * countZ;
		
		for (int i = 0; i < count; i++) {
			if (arTiles[i] == i) continue;
			
			clear = false;
			break;
		}
		
		if (clear) {

			csLocaleManager._plugins.Call("unlockImage", new object[] {picNum});
			state = STATE.CLEAR;
		}
	}
	
	/// <summary>
	/// The clear popup appears 0.75 seconds after the clear sound starts, because isStageFinish is
	/// set only after the wait.
	/// </summary>
	IEnumerator StageClear () {

		state = STATE.WAIT;
		isWait = true;

		csLocaleManager._plugins.Call("gameClearSound", new object[] {"start"});

		yield return new WaitForSeconds (0.75f);

		isStageFinish = true;
	}
	
	void FailStage () {
		
		state = STATE.WAIT;
		isWait = true;

		csLocaleManager._plugins.Call("gameOverSound", new object[] {"start"});

		elapsedTime = stageTime;
		
		isStageFail = true;
	}
	
	/// <summary>
	/// Destroys tiles by piece tag from 0 to count − 1, so it must run before countX and countZ
	/// change for the next stage.
	/// </summary>
	void DeleteTiles () {
		
		for (int i = countX * countZ, j = 0; j < i; j++)
			Destroy(GameObject.FindWithTag("TILE"+j));
	}

	/// <summary>
	/// Returns the machine to CLICK so the next selection is handled.
	/// </summary>
	void setStateClick() {
		state = STATE.CLICK;
	}

	/// <summary>
	/// Positions are given on a 0–1000 grid across the screen, and each image is scaled from a
	/// 720×1280 layout at half size. On a 1080-wide screen, a 200-pixel texture draws 200 × 1.5 / 2
	/// = 150 pixels wide.
	/// </summary>
	void OnGUI(){
		GUI.skin = skin;

		float screenX = Screen.width;
		float screenY = Screen.height;

		float screenPerX = screenX / 1000;
		float screenPerY = screenY / 1000;

		float imageWidthRatio = screenX / 720;
		float imageHeightRatio = screenY / 1280;

		float cancelImgW = _cancel.normal.background.width * imageWidthRatio / 2;
		float cancelImgH = _cancel.normal.background.height * imageHeightRatio / 2;

		float moreImgW = _more.normal.background.width * imageWidthRatio / 2;
		float moreImgH =  _more.normal.background.height * imageHeightRatio / 2;

		float backImgW = _back.normal.background.width * imageWidthRatio / 2;
		float backImgH =  _back.normal.background.height * imageHeightRatio / 2;

		float itemImgW = _item_bg.width * imageWidthRatio / 2;
		float itemImgH =  _item_bg.height * imageHeightRatio / 2;

		float topImgW = _top.width  * imageWidthRatio / 2;
		float topImgH =  _top.height  * imageHeightRatio / 2;

		float modelViewImgW = _model_view.width  * imageWidthRatio / 2;
		float modelViewImgH =  _model_view.height  * imageHeightRatio / 2;

		// Scales the picture's width by the same factor that fits its height to the preview frame,
		// so its aspect ratio is kept.
		float modelImgW = img_Model.width*((float)_model_view.height/img_Model.height)  * imageWidthRatio / 2;
		float modelImgH =  _model_view.height  * imageHeightRatio / 2;

		float timeImgW = _time_gauge.width  * imageWidthRatio / 2;
		float timeImgH =  _time_gauge.height  * imageHeightRatio / 2;

		float popupImgW = _popup_box.width  * imageWidthRatio / 2;
		float popupImgH =  _popup_box.height  * imageHeightRatio / 2;

		float clearImgW = _game_clear_img.width  * imageWidthRatio / 2;
		float clearImgH =  _game_clear_img.height  * imageHeightRatio / 2;

		float closeImgW = _game_close_text.width  * imageWidthRatio / 2;
		float closeImgH =  _game_close_text.height  * imageHeightRatio / 2;

		float hitImgW = _hit.width  * imageWidthRatio / 2;
		float hitImgH =  _hit.height  * imageHeightRatio / 2;

		float numImgW = _num_img.width  * imageWidthRatio / 2;
		float numImgH =  _num_img.height  * imageHeightRatio / 2;
		
		float itemTimeImgW = _item_time.normal.background.width  * imageWidthRatio / 2;
		float itemTimeImgH =  _item_time.normal.background.height  * imageHeightRatio / 2;

		GUI.skin = skin;
		GUIStyle titleStyle = new GUIStyle (GUI.skin.button);
		titleStyle.onActive.textColor = Color.white;
		titleStyle.fontSize = 35;
		titleStyle.fontStyle = FontStyle.Bold;
		titleStyle.alignment = TextAnchor.MiddleCenter;
		
		GUI.DrawTexture (new Rect (screenPerX*500-topImgW , -0, topImgW * 2, topImgH*2), _top);
		// Shows the stage and the picture's place within it: stage 2 with picNum 12 reads "STAGE
		// 2-4", since 12 % 9 + 1 = 4.
		GUI.Button (new Rect (screenPerX*500-topImgW/2, 0, topImgW,topImgH*2), "STAGE "+stageNum + "-" + (picNum%picCount + 1), titleStyle);

		GUI.DrawTexture (new Rect (screenPerX*500-modelViewImgW , screenPerY*125-modelViewImgH, modelViewImgW * 2, modelViewImgH * 2), _model_view);
		GUI.DrawTexture (new Rect (screenPerX*75-modelImgW , screenPerY*125-modelImgH, modelImgW * 2, modelImgH * 2), img_Model);

		GUIStyle nameStyle = new GUIStyle (GUI.skin.button);
		nameStyle.normal.textColor = Color.black;
		nameStyle.font = Resources.Load("Fonts/NanumGothic") as Font;
		nameStyle.fontSize = 36;
		nameStyle.fontStyle = FontStyle.Normal;
		nameStyle.alignment = TextAnchor.MiddleCenter;

		GUI.Button (new Rect (screenPerX*500-topImgW/2, screenPerY*135-modelImgH, topImgW, topImgH*2), modelName, nameStyle);

		if(GUI.Button(new Rect(screenPerX*75 - backImgW, screenPerY*35 - backImgH, backImgW * 2, backImgH * 2), String.Empty, _back))
				isPushBackKey = true;

		if(GUI.Button(new Rect(screenPerX*900 - moreImgW, screenPerY*125 - moreImgH, moreImgW * 2, moreImgH * 2), String.Empty, _more))
			csLocaleManager._plugins.Call("startProfileActivity", new object[] {picNum});

		// Cancel closes the popup and resumes play. Exit loads the title scene, and OnDestroy
		// saves progress without advancing.
		if(isPushBackKey) {

			RenderSettings.ambientLight = Color.gray;
			// While the popup is open, stageStartTime is moved forward every frame so that
			// elapsedTime does not grow. When play resumes, the clock picks up where it stopped.
			stageStartTime = Time.time - elapsedTime;

			isWait = true;

			GUI.DrawTexture(new Rect(screenPerX*500 - popupImgW, screenPerY*500 - popupImgH, popupImgW * 2, popupImgH * 2), _popup_box);
			GUI.DrawTexture(new Rect(screenPerX*500 - closeImgW, screenPerY*480 - closeImgH, closeImgW*2, closeImgH*2), _game_close_text);
			
			if(GUI.Button(new Rect(screenPerX*300 - cancelImgW, screenPerY*600 - cancelImgH, cancelImgW * 2, cancelImgH * 2), String.Empty, _cancel)) {
					RenderSettings.ambientLight = Color.white;
					isPushBackKey = false;
					isWait = false;
			}

			if(GUI.Button(new Rect(screenPerX*700 - cancelImgW, screenPerY*600 - cancelImgH, cancelImgW * 2, cancelImgH * 2), String.Empty, _exit)) {
				RenderSettings.ambientLight = Color.white;
				csLocaleManager._plugins.Call("startBGM", new object[] {"stop"});
				Application.LoadLevel("GameTitle");
			}
		}
		
		// Shown after a clear, offering the title screen or the next picture.
		if (isStageFinish) {
			
			RenderSettings.ambientLight = Color.gray;

			GUI.DrawTexture(new Rect(screenPerX*500 - popupImgW, screenPerY*500 - popupImgH, popupImgW * 2, popupImgH * 2), _popup_box);
			GUI.DrawTexture(new Rect(screenPerX*500 - clearImgW, screenPerY*340 - clearImgH, clearImgW*2, clearImgH*2), _game_clear_img);

			GUI.DrawTexture(new Rect(screenPerX*450-hitImgW, screenPerY*520-hitImgH, hitImgW*2, hitImgH*2), _hit);
			
			// Draws the hit count as digit images. 123 shows 1, 2, 3, while 45 shows 4, 5 and 7
			// shows only 7.
			if((cardHitCnt/100) > 0) {
				GUI.DrawTexture(new Rect(screenPerX*550-numImgW, screenPerY*520-numImgH, numImgW*2,numImgH*2), LoadTexture("num_" + (cardHitCnt/100)));
			}
			if ((cardHitCnt/10) > 0) {
				GUI.DrawTexture(new Rect(screenPerX*590-numImgW, screenPerY*520-numImgH, numImgW*2, numImgH*2), LoadTexture("num_" + (cardHitCnt/10)%10));
			}
			GUI.DrawTexture(new Rect(screenPerX*630-numImgW, screenPerY*520-numImgH, numImgW*2,numImgH*2), LoadTexture("num_" + cardHitCnt%10));
			
			if(GUI.Button(new Rect(screenPerX*300 - cancelImgW, screenPerY*600 - cancelImgH, cancelImgW * 2, cancelImgH * 2), String.Empty, _exit)) {
				RenderSettings.ambientLight = Color.white;
				csLocaleManager._plugins.Call("startBGM", new object[] {"stop"});
				csLocaleManager._plugins.Call("gameClearSound", new object[] {"stop"});
				Application.LoadLevel("GameTitle");
			}
			
			if(GUI.Button(new Rect(screenPerX*700 - cancelImgW, screenPerY*600 - cancelImgH, cancelImgW * 2, cancelImgH * 2), String.Empty, _nextStage)) {
				RenderSettings.ambientLight = Color.white;
				
				DeleteTiles();
				picNum++;
				stageTime --; 
				// Every picCount pictures the stage goes up (stage 6 is the last) and the time limit
				// gets a bonus. With picCount 9 and stageTime 30, each clear takes off 1 second. The
				// ninth clear instead gives -1 + 24.
				if (picNum % picCount == 0) {
					stageTime += picCount + 15;
					stageNum = Mathf.Min(stageNum + 1, arPicCountX.Length - 1);
				}

				// However many clears shrink it, the limit never drops below 15 seconds.
				if (stageTime < 15) {
					stageTime = 15;
				}

				cardHitCnt = 0;

				elapsedTime = 0;

				state = STATE.START;
				
				isWait = false;
				isStageFinish = false;
				isStageFail = false;

				// Uses the picture preloaded by NextLoadImage, so MakeStage can texture the new
				// tiles at once.
				img_Model = img_nextModel;

				csLocaleManager._plugins.Call("gameClearSound", new object[] {"stop"});
			}
		}
		
		if (isStageFail) {
			
			RenderSettings.ambientLight = Color.gray;
			
			GUI.DrawTexture(new Rect(screenPerX*500 - popupImgW, screenPerY*500 - popupImgH, popupImgW * 2, popupImgH * 2), _popup_box);
			GUI.DrawTexture(new Rect(screenPerX*500 - clearImgW, screenPerY*340 - clearImgH, clearImgW*2, clearImgH*2), _game_over_img);
			GUI.DrawTexture(new Rect(screenPerX*500 - closeImgW, screenPerY*520 - closeImgH, closeImgW*2, closeImgH*2), _retry_game_text);
			
			if(GUI.Button(new Rect(screenPerX*300 - cancelImgW, screenPerY*600 - cancelImgH, cancelImgW * 2, cancelImgH * 2), String.Empty, _exit)) {
				RenderSettings.ambientLight = Color.white;
				csLocaleManager._plugins.Call("startBGM", new object[] {"stop"});
				csLocaleManager._plugins.Call("gameOverSound", new object[] {"stop"});
				Application.LoadLevel("GameTitle");
			}
			
			// Retry rebuilds the same picture at the same stage with an unchanged limit and a
			// fresh clock.
			if(GUI.Button(new Rect(screenPerX*700 - cancelImgW, screenPerY*600 - cancelImgH, cancelImgW * 2, cancelImgH * 2), String.Empty, _retry)) {
				RenderSettings.ambientLight = Color.white;
				
				DeleteTiles();
				
				cardHitCnt = 0;
				stageStartTime = Time.time;
				elapsedTime = 0;

				state = STATE.START;

				isWait = false;
				isStageFinish = false;
				isStageFail = false;
	
				csLocaleManager._plugins.Call("gameOverSound", new object[] {"stop"});
			}
		}
		
		// Fraction of time left: 12 of 30 seconds gone gives 0.6 and a green bar, 0.2 up to 0.5
		// gives orange, and anything lower gives red.
		float timePer = 1 - (elapsedTime/stageTime);

		GUI.DrawTexture(new Rect(screenPerX*500 - timeImgW, screenPerY*180 - timeImgH, timeImgW * 2, timeImgH * 2), _time_gauge);
		if (timePer >= 0.5) {
			GUI.DrawTexture (new Rect (screenPerX*500 - timeImgW, screenPerY*180 - timeImgH, (timeImgW * 2)*timePer, timeImgH * 2), (Texture)Resources.Load("Images/time_gauge_green"));
		} else if (timePer >= 0.2) {
			GUI.DrawTexture (new Rect (screenPerX*500 - timeImgW, screenPerY*180 - timeImgH, (timeImgW * 2)*timePer, timeImgH * 2), (Texture)Resources.Load("Images/time_gauge_orange"));
		} else {
			GUI.DrawTexture (new Rect (screenPerX*500 - timeImgW, screenPerY*180 - timeImgH, (timeImgW * 2)*timePer, timeImgH * 2), (Texture)Resources.Load("Images/time_gauge_red"));
		}

		// Covers the ad area at the bottom of the screen with the black bar.
		GUI.DrawTexture(new Rect(0, Screen.height - dataManager.getAdScreenHeight(), Screen.width, Screen.height), adBackground);
	}
	/// <summary>
	/// Tries the locale folder first and falls back to the shared Images folder when no locale
	/// version exists.
	/// </summary>
	private Texture2D LoadTexture(string filename) {
		Texture2D img = Resources.Load ("Images-" + LocaleStr + "/"+filename) as Texture2D;
		if (img == null)
			img = Resources.Load ("Images/"+filename) as Texture2D;
		return img;
	}

	/// <summary>
	/// Sets the label drawn under the picture preview.
	/// </summary>
	public void getModelName(String name) {
		
		modelName = name;
	}

	/// <summary>
	/// Convert.ToInt32 throws on a non-numeric string and returns 0 for null.
	/// </summary>
	public void receiveAdScreenHeight(String arg){
		dataManager.setAdScreenHeight(System.Convert.ToInt32(arg));
	}
}
