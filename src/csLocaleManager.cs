/*
 * Caches the current Android activity statically for other scripts and calls its GetLocaleLanguage
 * method on wake.
 */
using UnityEngine;

public class csLocaleManager : MonoBehaviour {
	public static AndroidJavaObject _plugins;

	void Awake() {
		AndroidJavaClass _jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		_plugins = _jc.GetStatic<AndroidJavaObject>("currentActivity");
		_plugins.Call ("GetLocaleLanguage");
	}
}
