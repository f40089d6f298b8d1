/*
 * When enabled, shows and enables the linked shop button if the unlocked-characters array holds
 * true at the button's dogID. It only turns the button on and never hides or disables it.
 */
using UnityEngine;
public class UI_DogButtonActiveIfUnlocked : MonoBehaviour 
{
    public UI_ShopDogButton button;

	void OnEnable ()
    {
		if (GMRewrite.unlockedCharacters != null)
        {
            Debug.Log(GMRewrite.unlockedCharacters);
            Debug.Log(button);
            Debug.Log(button.dogID);

            // The length check keeps a dogID beyond the array from being used as an index.
            if (GMRewrite.unlockedCharacters.Length > button.dogID
                && GMRewrite.unlockedCharacters[button.dogID])
            {
                button.Interactible = true;
                button.gameObject.SetActive(true);
            }
        }
	}
}
