/*
 * Sends the current character's world position to this renderer's material as "_PlayerPosition"
 * every frame, and logs rather than throws on a null reference.
 */
using UnityEngine;

public class MaterialFadeIn : MonoBehaviour {

	// This calls the fade in + Lighting transition

	void Update () {
	    try
        {
            GetComponent<Renderer>().material.SetVector("_PlayerPosition", GMRewrite.currentCharacter.transform.position);
        }
        catch (System.NullReferenceException e)
        {
            Debug.LogError(e.Message);
        }
	}
}
