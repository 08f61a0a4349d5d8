/*
 * Loads one encrypted image at startup into a static texture and sets a static flag when done.
 * Start takes the saved picture number modulo the gallery count and offsets it past the profile
 * images. That index selects both a file name and a key; the coroutine reads the file from
 * streaming assets, decrypts it and decodes it as an image.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;

public class csTitleImageLoad : MonoBehaviour {
	public static Texture img_Model; 
	public static bool isFinishImageLoad;
	public const int COUNT_PROFILE_IMAGE = 10;
	public const int COUNT_GALLERY_IMAGE = 39;
	public const int COUNT_THUMBNAIL_IMAGE = 39;
	
	private GalvelioAESDecryption decryption;
	void Awake(){
		DontDestroyOnLoad (transform.gameObject);
		decryption = new GalvelioAESDecryption ("3456789012");
	}
	void Start () {
		isFinishImageLoad = false;
			// A saved picNum of 41 gives 41 % 39 = 2, and getImageIndex turns that into index 12.
			StartCoroutine(LoadImage(PlayerPrefs.GetInt("picNum",0) % COUNT_GALLERY_IMAGE));
	}
	
	void Update () {
	}
	IEnumerator LoadImage(int imgNum)
	{
		int indexNum = getImageIndex (imgNum);
		string path = getPath (indexNum);
		string key = getKey (indexNum);
		WWW www = new WWW(path +".jpg");
		yield return www;
		// The 1x1 size is only a placeholder; LoadImage resizes the texture to the decoded image.
		Texture2D texture = new Texture2D(1,1);
		texture.LoadImage(decryption.AESDecrypt128(www.bytes,key));
		img_Model = texture;
		isFinishImageLoad = true;
	}
	void LoadImageEditor(int imgNum){
		int indexNum = getImageIndex (imgNum);
		string path = getPath (indexNum);
		string key = getKey (indexNum);
		Texture2D texture = new Texture2D(1,1);
		FileStream fs = new FileStream(path +".jpg", FileMode.Open, FileAccess.ReadWrite);
		byte[] bytes = new byte[fs.Length];
		fs.Read (bytes, 0, (int)fs.Length);
		fs.Close();
		texture.LoadImage (decryption.AESDecrypt128 (bytes, key));
		img_Model = texture;
		isFinishImageLoad = true;
	}
	string getKey(int indexNum){
		return csImageIndexMapKeyForClient.KEY_FILE_MAP[indexNum];
	}
	string getPath(int indexNum){
		string mapEntry = csImageIndexMapIndexForClient.INDEX_FILE_MAP[indexNum]; 
		// Skips the entry's first character and decodes the rest from base 36 into the number used
		// as the file name.
		string fileName = Convert.ToString (GalvelioAESDecryption.Base36Decode(mapEntry.Substring(1))); 
		return Path.Combine (Application.streamingAssetsPath, fileName);
	}
	public static int getImageIndex(int index){
		return COUNT_PROFILE_IMAGE + index;
	}
}
