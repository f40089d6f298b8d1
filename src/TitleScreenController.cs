/*
 * Keeps the start button locked while the screen fades in. After the fade it waits 3 seconds,
 * fades the button graphic to full alpha over 1 second, and enables the button 1.5 seconds later.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TitleScreenController : MonoBehaviour
{
    public Button startButton;

    void Awake()
    {
        startButton.interactable = false;

        Fader.instance.Fade(Color.black, 1.0f, true, () =>
        {
            FadeStartButton();
        });
    }
    void FadeStartButton() { StartCoroutine( fadeInStartButton() ); }
    IEnumerator fadeInStartButton()
    {
        yield return new WaitForSeconds(3.0f);
        startButton.targetGraphic.CrossFadeAlpha(1.0f, 1.0f, true);
        yield return new WaitForSeconds(1.5f);
        startButton.interactable = true;
    }

    public void LoadLevel(int i)
    {
        // Loads the scene by build index synchronously.
        SceneManager.LoadScene(i);
    }
}
