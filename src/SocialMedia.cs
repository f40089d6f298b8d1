using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;


public class SocialMedia : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	}
	

	//Share a link to the game on Facebook
	public void OnClickFacebook (){
		// Requires a FacebookHelper to have woken in the scene, or instance is null here.
		FacebookHelper.instance.ShareOnFacebook(FBShareCallback);	
	}
	//share on Twitter a text and link to the game
	public void OnClickTwitter (){
		 StartCoroutine(TweetApp());
	}
	public void OnClickRateApp (){
		StartCoroutine(RateApp());
	}
	// Tweet a link to the game
	IEnumerator TweetApp(){
		
		string tweetText = "I'm playing Get 'Em, are you? Now available in the APP store and GooglePlay! Download Now! http://www.game-site.example/the-game";
		// The text is URL-escaped so its spaces and link stay inside the single text parameter.
		Application.OpenURL("http://twitter.com/intent/tweet?text=" + WWW.EscapeURL(tweetText));
		yield return new WaitForSeconds (1f);
		}
	
	IEnumerator RateApp(){
		//Open store page of app.
		Application.OpenURL("market://details?id=com.cylezo.lanrilor");
		yield return new WaitForSeconds (1f);
	}
		// Share callback that logs errors
		private void FBShareCallback (IShareResult result) {
		// Cancels are logged through the same path, and then Error may be empty.
		if (result.Cancelled || !string.IsNullOrEmpty(result.Error)) {
			Debug.Log("ShareLink Error: "+result.Error);
		}
}
}
