/*
 * Keeps the ad screen height in one instance that lasts across scenes. Awake keeps the first
 * instance alive across scene loads and removes the component from later duplicates. Instance
 * creates a GameObject with the component if none exists yet.
 */
using UnityEngine;

public class csSingletonDataManager : MonoBehaviour {
	
	private static csSingletonDataManager instance = null;
	private int adScreenHeight;

	public static csSingletonDataManager Instance { 
		get {
			if(instance == null){
				Debug.LogWarning("No singleton exists! Creating new one.");
				GameObject obj = new GameObject("DataManager");
				instance = obj.AddComponent<csSingletonDataManager>();
			}
			return instance;
		}
	}

	void Awake(){
		if(instance == null){
			instance = this;
			DontDestroyOnLoad(gameObject);
		} else if(instance != this){
			Debug.LogWarning("A singleton already exists! Destroying new one.");
			Destroy(this);
		}
	}

	public void setAdScreenHeight(int adScreenHeight){
		this.adScreenHeight = adScreenHeight;
	}
	
	public int getAdScreenHeight(){
		return adScreenHeight;
	}
}
