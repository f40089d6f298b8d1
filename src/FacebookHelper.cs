using System;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

public class FacebookHelper : MonoBehaviour {
	public static FacebookHelper instance;
	void Awake(){
		// The most recently awakened instance becomes the shared one.
		instance= this;	
		// Init runs once per app; later instances only record an app activation.
		if (!FB.IsInitialized) {
			FB.Init(InitCallback,OnHideUnity);
		} else {
			FB.ActivateApp();
		}
	}

	private void InitCallback ()
	{
		if (FB.IsInitialized) {
			// Signal an app activation App Event
			FB.ActivateApp();
		} else {
			Debug.Log("Failed to Initialize the Facebook SDK");
		}
	}
	
	private void OnHideUnity (bool isGameShown)
	{
				// Time scale 0 freezes the game while the SDK's UI covers it, and 1 restores
				// normal speed.
				if (!isGameShown) {
						// Pause the game - we will need to hide
						Time.timeScale = 0;
				} else {
						// Resume the game - we're getting focus again
						Time.timeScale = 1;
				}
		}	

	public void ShareOnFacebook(FacebookDelegate<IShareResult> callback ){	
		 FB.ShareLink(
			contentTitle: "Download Get 'Em",
			contentURL: new Uri("http://www.game-site.example"),
			contentDescription: "Now available in the APP store and GooglePlay!: http://www.game-site.example/the-game",
			photoURL: new Uri("http://www.game-site.example/images/title-screen.jpg"),
			callback: callback);
	}

		// Use this for initialization
		void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
